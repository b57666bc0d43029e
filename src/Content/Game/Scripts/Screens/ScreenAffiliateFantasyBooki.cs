/*
 * Runs the FantasyBooki account screen: it shows the account's name, balance and balance reset
 * date, and passes balance reset clicks to the affiliate. Guest users are stopped before any reset
 * request is sent. The screen is disabled, the callback reports failure with a localization key,
 * and the guest-disallowed screen opens instead.
 */
using Briteto.ContentLibrary;
using Briteto.ContentLibrary.UIModule;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Briteto.VELNETIX.FantasyBooki
{
    public class ScreenAffiliateFantasyBooki : AffiliateScreen<AffiliateFantasyBooki>
    {
        [Header("Account Elements")]
        [SerializeField]
        private BritetoTextMeshProAddOn accountNameText;
        [SerializeField]
        private BritetoTextMeshProAddOn accountBalanceText;
        [SerializeField]
        private BritetoTextMeshProAddOn accountBalanceResetDateText;
        [SerializeField]
        private BritetoTextMeshProAddOn resetBalanceErrorText;

        public void ResetBalance_OnClick(AsyncFunctionComplete callback)
        {
            if (ProfileManager.Active.UserAccountDetails.Guest == true)
            {
                Disable(false);

                callback.Invoke(false, "ui_guest_disallowed");

                ScreenManagerTormeTia.EnableScreen(GameConstants.ScreenGuestDisallowedNameHash);
                return;
            }

            // When no affiliate is bound, nothing happens and the callback is never invoked.
            if (Affiliate != null)
            {
                Affiliate.ResetFantasyBookiAccount(callback);
            }
        }

        protected override void UpdateUserAccountInformation(Affiliate affiliate)
        {
            AffiliateFantasyBooki fantasyBooki = affiliate as AffiliateFantasyBooki;
            // Affiliates of any other type leave the fields unchanged.
            if (fantasyBooki != null)
            {
                accountNameText.SetFormatArg(0, fantasyBooki.AccountUserName);
                // The "n2" format gives two decimals and group separators, so 1234.5 becomes
                // "1,234.50" under an en-US culture.
                accountBalanceText.SetFormatArg(0, fantasyBooki.AccountBalance.ToString("n2"));
                accountBalanceResetDateText.SetText(fantasyBooki.BalanceResetDateUser.ToStringReadable());
            }
        }

        private void ClearUserAccountInformation()
        {
            accountNameText.SetFormatArg(0, string.Empty);
            accountBalanceText.SetFormatArg(0, string.Empty);
            accountBalanceResetDateText.SetText(string.Empty);
        }
    }
}
