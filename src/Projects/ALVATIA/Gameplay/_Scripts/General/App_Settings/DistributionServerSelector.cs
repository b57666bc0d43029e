/*
 * Component with serialized dropdown and version text references and a handler that takes the
 * selected option index.
 */
using Briteto.ContentLibrary;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
	public class DistributionServerSelector : BritetoBehaviour
	{
		[SerializeField]
		private Dropdown dropDownOptions;

		[SerializeField]
		private VersionText versionText;

		public void RegionSelected(int optionIndex)
		{
		}
	}
}
