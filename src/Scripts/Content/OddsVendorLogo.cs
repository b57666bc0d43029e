/*
 * Fills a bookmaker badge. The background takes the vendor's colour and the name text appears at
 * once. The logo image stays hidden until the vendor's image load calls back with a sprite, and
 * then the name is hidden. A null vendor clears the colour and the name.
 */
using Briteto.ContentLibrary;
using Briteto.ContentLibrary.UIModule;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
    /// <summary>
    /// Shows an odds vendor (bookmaker): its name until its downloaded logo arrives, on its background colour.
    /// </summary>
    public class OddsVendorLogo : BritetoBehaviour
    {
        [SerializeField]
        private Image logoImage = null;

        [SerializeField]
        private Image backgroundImage = null;

        [SerializeField]
        private BritetoTextMeshProAddOn nameText = null;

        private OddVendor oddVendor;

        public Color BackgroundColor { get; private set; } = Color.clear;

        public void SetBookmaker(OddVendor vendor)
        {
            oddVendor = vendor;
            BackgroundColor = vendor == null ? Color.clear : UtilityColor.FromRGBColor(vendor.BgHexColor, 1f);

            if (backgroundImage != null)
            {
                backgroundImage.color = BackgroundColor;
            }

            if (nameText != null)
            {
                nameText.ShouldLocalise = false;
                nameText.SetText(vendor == null ? string.Empty : vendor.Name);
                nameText.gameObject.SetActive(true);
            }

            // Clears the previous vendor's logo so it doesn't show while the new one loads.
            logoImage.sprite = null;
            logoImage.enabled = false;

            if (vendor != null)
            {
                vendor.LoadVendorImage(LogoLoaded);
            }
        }

        private void LogoLoaded(Sprite sprite, OddVendor vendor)
        {
            // Ignores a callback that arrives after this object was destroyed, or after
            // SetBookmaker moved on to another vendor, so a late load can't show the wrong logo.
            if (this == null || vendor != oddVendor)
            {
                return;
            }

            logoImage.sprite = sprite;
            logoImage.enabled = sprite != null;

            if (nameText != null)
            {
                // With no sprite, the name stays visible in place of the logo.
                nameText.gameObject.SetActive(sprite == null);
            }
        }
    }
}
