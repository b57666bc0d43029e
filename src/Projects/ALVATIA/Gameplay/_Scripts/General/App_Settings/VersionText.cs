using Briteto.ContentLibrary.UIModule;
using UnityEngine;

namespace Briteto.VELNETIX
{
	/// <summary>
	/// Shows the app's version (GameConstants.Version) on the login screen and the app settings.
	/// </summary>
	public class VersionText : BritetoBehaviour
	{
		[SerializeField]
		private BritetoTextMeshProAddOn versionText;

		protected override void Awake()
		{
			base.Awake();

			RefreshVersionText();
		}

		public void HideVersionText()
		{
			versionText.gameObject.SetActive(false);
		}

		public void RefreshVersionText()
		{
			versionText.SetText("{0}", GameConstants.Version.ToString());
			versionText.gameObject.SetActive(true);
		}
	}
}
