/*
 * Shows one affiliate as a row in the primary-affiliate dropdown. Initialise must run before
 * anything else: it colours the row, subscribes to authentication and primary changes, and shows
 * the open-screen button only if the manager has a screen for that affiliate's type. Every event
 * leads to RefreshDisplay, which rebuilds the set-as-primary control and the status text from
 * current state. The two click handlers either make this affiliate primary, or close the parent
 * dropdown and open the affiliate's screen.
 */
using Briteto.ContentLibrary;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
	public class PrimaryAffiliateButton : BritetoBehaviour
	{
		[Header("Scene Objects")]
		[SerializeField] private Image affiliateLogo = null;
		[SerializeField] private GameObject openScreenButton = null;
		[SerializeField] private CanvasGroup setAsPrimaryCanvasGroup = null;
		[SerializeField] private Briteto.ContentLibrary.UIModule.BritetoTextMeshProAddOn affiliateNameText = null;
		[SerializeField] private Briteto.ContentLibrary.UIModule.BritetoTextMeshProAddOn affiliateAuthenticatedText = null;

		[SerializeField] private Graphic affiliateBackground = null;

		private Affiliate parentAffiliate = null;
		private DropDownUpdated parentDropdownMenu = null;

		public void Initialise(Affiliate affiliate, DropDownUpdated dropdownMenu)
		{
			parentAffiliate = affiliate;
			parentDropdownMenu = dropdownMenu;

			affiliateLogo.sprite = parentAffiliate.Icon;

			affiliateBackground.color = parentAffiliate.PrimaryColour;

			// The text colour is picked from the background's brightness with a 0.5 threshold, so
			// names stay readable on light or dark brand colours.
			var foregroundColour = UtilityColor.GetForgroundColorByBackgroundBrightness(parentAffiliate.PrimaryColour, 0.5f);

			// The affiliate name is shown as it is, not as a localisation key.
			affiliateNameText.ShouldLocalise = false;
			affiliateNameText.TextComponent.color = foregroundColour;
			affiliateNameText.SetText(parentAffiliate.Name);

			affiliateAuthenticatedText.TextComponent.color = foregroundColour;

			parentAffiliate.SubscribeToAuthenticationStatusChanged(AuthenticationStatusUpdated);

			var affiliateManager = AffiliateManager.Instance;
			if (affiliateManager != null)
			{
				affiliateManager.SubscribeToPrimaryAffiliateChanged(PrimaryAffiliateChanged);
			}

			var hasScreen = affiliateManager.DoesAffiliateScreenExist(affiliate.GetType());
			openScreenButton.SetActive(hasScreen);

			RefreshDisplay();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (parentAffiliate != null)
			{
				parentAffiliate.UnsubscribeToAuthenticationStatusChanged(AuthenticationStatusUpdated);
				parentAffiliate = null;
			}

			var affiliateManager = AffiliateManager.Instance;
			if (affiliateManager != null)
			{
				affiliateManager.UnsubscribeToPrimaryAffiliateChanged(PrimaryAffiliateChanged);
			}
		}

		/// <summary>
		/// The argument is ignored because any change of primary can change whether this row is
		/// primary.
		/// </summary>
		private void PrimaryAffiliateChanged(Affiliate affiliate)
		{
			RefreshDisplay();
		}

		private void AuthenticationStatusUpdated(Affiliate affiliate)
		{
			// Refreshes only for events about this row's own affiliate.
			if(affiliate == parentAffiliate)
			{
				RefreshDisplay();
			}
		}

		private void RefreshDisplay()
		{
			var atiliateIsPrimary = AffiliateManager.Instance.PrimaryAffiliate == parentAffiliate;

			var affiliateIsAuthenticated = parentAffiliate.IsLoggedIn;

			// Example: logged in and not primary shows the control; logged in and primary, or
			// logged out, hides it.
			setAsPrimaryCanvasGroup.SetCanvasActive(!atiliateIsPrimary && affiliateIsAuthenticated);

			if (affiliateIsAuthenticated)
			{
				// The flag is set before each SetText because the same text shows either a raw
				// user name or the login key.
				affiliateAuthenticatedText.ShouldLocalise = false;

				affiliateAuthenticatedText.SetText(parentAffiliate.AccountUserName);
			}
			else
			{
				affiliateAuthenticatedText.ShouldLocalise = true;

				affiliateAuthenticatedText.SetText("ui_Header_Login");
			}
		}

		public void SetPrimaryAffiliate_OnClick()
		{
			var affiliateManager = AffiliateManager.Instance;
			if (affiliateManager != null && parentAffiliate != null)
			{
				affiliateManager.SetPrimaryAffiliate(parentAffiliate);
			}
		}

		public void OpenAffiliateScreen_OnClick()
		{
			// Closes the dropdown before opening the screen.
			if (parentDropdownMenu != null)
			{
				parentDropdownMenu.CloseDropDown();
			}

			var affiliateManager = AffiliateManager.Instance;
			if (affiliateManager != null)
			{
				affiliateManager.OpenScreenForAffiliate(parentAffiliate.GetType());
			}
		}
	}

}
