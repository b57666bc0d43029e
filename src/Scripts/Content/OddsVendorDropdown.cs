/*
 * Builds the bookmaker picker once, at Start. It creates one logo from the prefab under the
 * selector parent for each visible odds vendor that OddsManager reports, and wires each logo's
 * button so that a click makes that vendor the active profile's default bookie.
 */
using Briteto.ContentLibrary;
using Briteto.ContentLibrary.UIModule;

using UnityEngine;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
    public class OddsVendorDropdown : BritetoBehaviour
    {
        #region Private Fields
        [Header("Prefabs")]
        [SerializeField]
        private OddsVendorLogo oddsVendorLogoPrefab = null;

        [Header("Scene Objects")]
        [SerializeField]
        private Button dropdownButton = null;

        [SerializeField]
        private RectTransform oddsVendorSelectorParentTransform = null;
        #endregion Private Fields

        #region Methods        
        public void Start()
        {
            OddsManager oddsManager = Singleton<OddsManager>.Instance;
            if (null != oddsManager)
            {
                var visableOddsVendors = oddsManager.GetVisibleOddVendors();
                // With zero or one visible vendor there is nothing to choose between, so the
                // dropdown button is disabled.
                dropdownButton.interactable = visableOddsVendors.Count > 1;
                for (int i = 0; i < visableOddsVendors.Count; i++)
                {
                    OddsVendorLogo newOddsVendorLogo = UtilityGameObject.InstantiatePrefab(oddsVendorLogoPrefab, oddsVendorSelectorParentTransform);

                    newOddsVendorLogo.SetBookmaker(visableOddsVendors[i]);
                    OddVendor vendor = visableOddsVendors[i];
                    // The vendor is copied into a local inside the loop so each lambda captures
                    // its own vendor; the ?. makes a click do nothing when no profile is active.
                    newOddsVendorLogo.GetComponent<Button>().onClick.AddListener(() => ProfileManager.Active?.SetDefaultBookieID(vendor));
                }
            }
        }
        #endregion Methods
    }
}
