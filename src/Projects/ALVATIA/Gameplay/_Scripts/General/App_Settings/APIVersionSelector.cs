/*
 * Component holding serialized references to a dropdown and a version text, plus a handler that
 * receives the chosen option index.
 */
using Briteto.ContentLibrary;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
	public class ApiVersionSelector : BritetoBehaviour
	{
		[SerializeField]
		private Dropdown dropDownOptions;

		[SerializeField]
		private VersionText versionText;

		private void Start()
		{
		}

		public void SetApiVersion(int optionIndex)
		{
		}
	}
}
