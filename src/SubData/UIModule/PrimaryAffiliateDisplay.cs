/*
 * Shows the primary affiliate's name, logo, colour, user name and balance, and keeps them current.
 * Awake draws the present primary affiliate and subscribes to primary-affiliate changes. Each
 * change moves the account-change subscription from the old affiliate to the new one and then
 * redraws. OnDestroy removes both subscriptions, so neither the manager nor the affiliate calls
 * into a destroyed component.
 */
using Briteto.ContentLibrary.UIModule;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
    public class PrimaryAffiliateDisplay : BritetoBehaviour
    {
        [Header("Scene Objects")]
        [SerializeField]
        private BritetoTextMeshProAddOn affiliateNameText;
        [SerializeField]
        private Image affiliateLogo;
        [SerializeField]
        private Graphic affiliateBackground;
        [SerializeField]
        private BritetoTextMeshProAddOn accountUserNameText;
        [SerializeField]
        private BritetoTextMeshProAddOn accountBalanceText;

        [Header("Updated Objects")]
        [SerializeField]
        private BritetoTextMeshProAddOn accountInformationText;

        /// <summary>
        /// The affiliate whose account-change event is subscribed; it is kept so the handler can be
        /// removed from it on a change or on destroy.
        /// </summary>
        private Affiliate currentAffiliate;

        protected override void Awake()
        {
            base.Awake();
            var affiliateManager = Singleton<AffiliateManager>.Instance;
            if (affiliateManager != null)
            {
                // Draws the present primary affiliate at once instead of waiting for the next
                // change event.
                PrimaryAffiliateChanged(affiliateManager.PrimaryAffiliate);
                affiliateManager.SubscribeToPrimaryAffiliateChanged(PrimaryAffiliateChanged);
            }
        }


        protected override void OnDestroy()
        {
            base.OnDestroy();
            var affiliateManager = Singleton<AffiliateManager>.Instance;
            if (affiliateManager != null)
            {
                affiliateManager.UnsubscribeToPrimaryAffiliateChanged(PrimaryAffiliateChanged);
            }

            if (this.currentAffiliate != null)
            {
                this.currentAffiliate.UnsubscribeToUserAccountChanges(RefreshAffiliteDisplay);
            }
            this.currentAffiliate = null;
        }

        private void PrimaryAffiliateChanged(Affiliate affiliate)
        {
            // Unsubscribing from the previous affiliate first leaves only one account-change
            // subscription, so updates from an old affiliate cannot overwrite the panel.
            if (this.currentAffiliate != null)
            {
                this.currentAffiliate.UnsubscribeToUserAccountChanges(RefreshAffiliteDisplay);
            }

            this.currentAffiliate = affiliate;
            if (this.currentAffiliate != null)
            {
                this.currentAffiliate.SubscribeToUserAccountChanges(RefreshAffiliteDisplay);
            }

            RefreshAffiliteDisplay(this.currentAffiliate);
        }

        private void RefreshAffiliteDisplay(Affiliate affiliate)
        {
            // With no current affiliate nothing is changed, so the last drawn values stay on
            // screen. Each UI reference is optional and is skipped when not assigned.
            if (this.currentAffiliate != null)
            {
                if (affiliateNameText != null)
                {
                    affiliateNameText.SetText(affiliate.Name);
                }
                if (affiliateLogo != null)
                {
                    affiliateLogo.sprite = affiliate.Icon;
                }
                if (affiliateBackground != null)
                {
                    affiliateBackground.color = affiliate.PrimaryColour;
                }
                if (accountUserNameText != null)
                {
                    accountUserNameText.SetText(affiliate.AccountUserName);
                }
                if (accountBalanceText != null)
                {
                    // "n2" adds group separators and two decimals, so 1234.5 shows as $1,234.50 in
                    // a culture that groups with commas.
                    accountBalanceText.SetText("$" + affiliate.AccountBalance.ToString("n2"));
                }
                if (accountInformationText != null)
                {
                    // Rich-text tags make the user name bold and put the balance on the next line
                    // at size 40 in half-transparent white.
                    accountInformationText.SetText($"<b>{affiliate.AccountUserName}</b>\n <size=40><color=#FFFFFF80>${affiliate.AccountBalance.ToString("n2")}");
                }
            }
        }
    }
}
