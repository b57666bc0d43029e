/*
 * Base class for a screen tied to one affiliate type T. Awake finds that affiliate, wires the
 * set-primary button and subscribes to the affiliate's account changes and the manager's
 * primary-affiliate changes. It then pushes the current state once, so the screen starts in sync
 * rather than waiting for the next event. Subclasses fill in UpdateUserAccountInformation, and
 * OnDestroy removes both subscriptions.
 */
using Briteto.ContentLibrary;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
	public abstract class AffiliateScreen<T> : ALVATIAScreen where T : Affiliate
	{
		protected T Affiliate { get; private set; }

		[Header("Primary Account Button")]
		[SerializeField] private Button SetPrimaryAffiliateButton;
		[SerializeField] private Briteto.ContentLibrary.UIModule.BritetoTextMeshProAddOn SetPrimaryAffiliateButtonText;
		[SerializeField] private Image SetPrimaryAffiliateButtonImage;
		private bool currentlyPrimary = false;

		protected override void Awake()
		{
			// If no affiliate is found, the button gets no listener and no account updates arrive,
			// but the primary check below still runs and compares against null.
			Affiliate = Briteto.VELNETIX.AffiliateManager.GetAffiliate<T>();
			if(Affiliate)
			{
				SetPrimaryAffiliateButton.onClick.AddListener(SetAsPrimaryAffiliate);
				Affiliate.SubscribeToUserAccountChanges(UpdateUserAccountInformation);

				if(Affiliate.IsLoggedIn)
				{
					UpdateUserAccountInformation(Affiliate);
				}
			}

			var affiliateManager = AffiliateManager.Instance;
			if (affiliateManager != null)
			{
				affiliateManager.SubscribeToPrimaryAffiliateChanged(PrimaryAffiliateChanged);
				// Called once right away so the button reflects whichever affiliate is already
				// primary.
				PrimaryAffiliateChanged(affiliateManager.PrimaryAffiliate);
			}

			base.Awake();
		}

		protected override void OnDestroy()
		{
			if (Affiliate != null)
			{
				Affiliate.UnsubscribeToUserAccountChanges(UpdateUserAccountInformation);
			}

			var affiliateManager = AffiliateManager.Instance;
			if(affiliateManager != null)
			{
				affiliateManager.UnsubscribeToPrimaryAffiliateChanged(PrimaryAffiliateChanged);
			}

			base.OnDestroy();
		}

		private void PrimaryAffiliateChanged(Affiliate newPrimaryAffiliate)
		{
			RefreshPrimaryDisay(newPrimaryAffiliate == Affiliate);
		}

		/// <summary>
		/// Because currentlyPrimary starts false, a first call with false changes nothing, and the
		/// button keeps its state as set in the scene.
		/// </summary>
		private void RefreshPrimaryDisay(bool primary)
		{
			if (currentlyPrimary != primary)
			{
				currentlyPrimary = primary;

				SetPrimaryAffiliateButtonText.SetText(currentlyPrimary ? "ui_affiliate_isPrimary" : "ui_affiliate_setPrimary");

				// Once this affiliate is primary, the button is disabled and its image hidden, so
				// it can't be set again.
				SetPrimaryAffiliateButton.interactable = !currentlyPrimary;
				SetPrimaryAffiliateButtonImage.enabled = !currentlyPrimary;
			}
		}

		private void SetAsPrimaryAffiliate()
		{
			var affiliateManager = AffiliateManager.Instance;
			if(affiliateManager != null)
			{
				affiliateManager.SetPrimaryAffiliate(Affiliate);
			}
		}

		/// <summary>
		/// Runs in Awake when already logged in, and again on each account change.
		/// </summary>
		protected abstract void UpdateUserAccountInformation(Affiliate affiliate);
	}
}
