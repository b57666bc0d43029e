/*
 * Odds comparison column header that, once set up as an odds vendor, shows that vendor's logo,
 * uses its background colour and offers a favourite button. InitialiseAsOddsVendor looks up the
 * vendor from the custom odds parameter in ItemData, stores the favourite callback and subscribes
 * RefreshFavouredButtonState to OddsManager vendor changes. OnDestroy removes that subscription.
 * RemoveOddsVendor only hides the favourite button.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto.Spreadsheet
{
    public class SpreadsheetComponentElementOddsComparison : SpreadsheetComponentElementButton
    {
        [SerializeField]
        private VELNETIX.OddsVendorLogo oddVendorLogo;
        [SerializeField]
        private Button favouriteButton;
        [SerializeField]
        private Animator favouriteButtonAnimator;

        private VELNETIX.OddVendor oddVendorData;
        private Action<VELNETIX.OddVendor> favouriteButtonCallback;
        /// <summary>
        /// Animator parameter hashes are computed once and shared by every instance.
        /// </summary>
        private static int AnimatorBoolSelectedId = Animator.StringToHash("Selected");
        private static int AnimatorTriggerNormalId = Animator.StringToHash("Normal");

        public void RemoveOddsVendor()
        {
            if (favouriteButton != null)
            {
                favouriteButton.gameObject.SetActive(false);
            }
        }

        public void InitialiseAsOddsVendor(Action<VELNETIX.OddVendor> favouriteButtonCallback)
        {
            if (favouriteButton != null)
            {
                favouriteButton.gameObject.SetActive(true);
            }

            var oddsManager = Singleton<VELNETIX.OddsManager>.Instance;
            // Expects ItemData to be set and its CustomParameterData to be a CustomOddsParameter,
            // otherwise the cast throws.
            VELNETIX.HorseOddsSpreadsheetData.CustomOddsParameter customOdds = (VELNETIX.HorseOddsSpreadsheetData.CustomOddsParameter)ItemData.CustomParameterData;
            oddVendorData = oddsManager.GetOddVendor(customOdds.OddsVendorId);

            // If no vendor matches the id, the logo, colours, callback and subscription are all
            // skipped. Favourite clicks then do nothing, and OnDestroy skips unregistering.
            if (oddVendorData != null)
            {
                oddVendorLogo.SetBookmaker(oddVendorData);
                // The same colour is passed as default and active, so the background does not
                // change when this column becomes the active sort.
                SetButtonColor(oddVendorLogo.BackgroundColor, oddVendorLogo.BackgroundColor);

                oddsManager.RegisterVendorChangedCallback(RefreshFavouredButtonState, true);
                this.favouriteButtonCallback = favouriteButtonCallback;
            }
        }

        public void FavouriteButtonClicked()
        {
            if (null != favouriteButtonCallback)
            {
                favouriteButtonCallback(oddVendorData);
            }
        }

        private void RefreshFavouredButtonState(params VELNETIX.OddVendor[] vendors)
        {
            if (null != oddVendorData)
            {
                // Only the first favouriteOddVendorCount entries of vendors count as favourites.
                // For example, with a count of 3 and vendors [A, B, C, D], the header for D is not
                // selected.
                int favouriteOddVendorCount = VELNETIX.UILayoutExtensions.FavouriteOddVendorCount(Singleton<VELNETIX.ScreenManager>.Instance.UILayout);

                bool selected = false;
                for (int i = 0; i < favouriteOddVendorCount && i < vendors.Length; ++i)
                {
                    if (null != vendors[i])
                    {
                        if (vendors[i].Id == oddVendorData.Id)
                        {
                            selected = true;
                            break;
                        }
                    }
                }

                favouriteButtonAnimator.SetBool(AnimatorBoolSelectedId, selected);
                favouriteButtonAnimator.SetTrigger(AnimatorTriggerNormalId);
                // A favoured vendor's button cannot be clicked while it stays selected.
                favouriteButton.interactable = !selected;
            }
        }

        protected override void OnDestroy()
        {
            // Unregisters only when InitialiseAsOddsVendor found a vendor and subscribed. The
            // OddsManager instance can be null here, hence the second check.
            if (null != oddVendorData)
            {
                var oddsManager = Singleton<VELNETIX.OddsManager>.Instance;
                if (null != oddsManager)
                {
                    oddsManager.UnregisterVendorChangedCallback(RefreshFavouredButtonState);
                }
            }

            base.OnDestroy();
        }
    }
}
