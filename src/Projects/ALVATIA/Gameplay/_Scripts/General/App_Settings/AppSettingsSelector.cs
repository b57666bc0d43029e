/*
 * Component holding serialized dropdown and version text references, with a handler that receives
 * the selected option index.
 */
using Briteto.ContentLibrary;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
	public class AppSettingsSelector : BritetoBehaviour
	{
		[SerializeField]
		private Dropdown dropDownOptions;

		[SerializeField]
		private VersionText versionText;

		public void AppSettingsSelected(int optionIndex)
		{
		}
	}
}
