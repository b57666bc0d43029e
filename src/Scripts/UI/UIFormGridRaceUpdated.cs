/*
 * One cell of a race form grid. It shows a main label and a sub label, colours its background with
 * text colour picked for contrast, and sets its share of the row width through flexibleWidth.
 * SetCellData stores the form data, sets the distance and weight unit arguments, writes the run
 * time into the sub label and, when a speed figure exists, shows it on a coloured badge. A click
 * opens the form information screen with the stored CellData.
 */
using UnityEngine;
using UnityEngine.UI;
using Briteto.ContentLibrary.UIModule;

using Briteto.ContentLibrary;

namespace Briteto.VELNETIX
{
    public class UIFormGridRaceUpdated : BritetoBehaviour
    {
        #region Private Fields
        [Header("Scene Objects")]
        [SerializeField]
        private Button buttonBG = null;
        [SerializeField]
        private Image imageBG = null;
        [SerializeField]
        private Image imageEquibaseBG = null;

        [SerializeField]
        private Image overlayImage = null;
        [SerializeField]
        private LayoutElement layoutElement = null;

        [SerializeField]
        private BritetoTextMeshProAddOn text = null;

        [SerializeField]
        private DistanceUnitTextArgument distanceTextArg = null;
        [SerializeField]
        private WeightUnitTextArgument weightTextArg = null;

        [SerializeField]
        private BritetoTextMeshProAddOn subText = null;

        [SerializeField]
        private BritetoTextMeshProAddOn equibaseText = null;

        [Header("Sprites")]
        [SerializeField]
        private Sprite activeSprite = null;
        [SerializeField]
        private Sprite inactiveSprite = null;

        public RaceFormCellData CellData { get; private set; }
        #endregion Private Fields

        #region Methods

        /// <summary>
        /// Both labels are overwritten on each call; leaving out subText passes null to the sub
        /// label.
        /// </summary>
        public void UpdateText(string text, string subText = null)
        {
            this.text.SetText(text, false);
            
            this.subText.SetText(subText, false);
        }


        public void UpdateBGColor(Color color)
        {
            imageBG.color = color;

            // The text colour is derived from the background's brightness so labels stay readable
            // on light or dark fills.
            var usedTextColor = UtilityColor.GetForgroundColorByBackgroundBrightness(color);
            text.TextComponent.color = usedTextColor;
            subText.TextComponent.SetColorOnly(usedTextColor);
        }

        public void UpdateLayout(int cellValue)
        {
            if (layoutElement != null)
            {
                // Unity layout groups share spare width in proportion to flexibleWidth, so a cell
                // given 2 gets twice the extra width of a cell given 1.
                layoutElement.flexibleWidth = cellValue;
            }
        }

        public void SetButtonInteractable(bool interactable)
        {
            buttonBG.interactable = interactable;
            // The overlay image is shown only while the button can be clicked.
            overlayImage.enabled = interactable;
        }

        public void SetCellData(RaceFormCellData cellData)
        {
            // The badge is cleared first so a cell that is reused does not keep a speed figure
            // from its previous data.
            if (equibaseText != null)
            {
                equibaseText.SetText("");
            }
            if (imageEquibaseBG != null)
            {
                imageEquibaseBG.enabled = false;
            }
            CellData = cellData;

            if (cellData != null && cellData.Form != null)
            {
                distanceTextArg.SetUnit(cellData.Form.Distance);
                weightTextArg.SetUnit(cellData.Form.Weight);

                // This writes the same sub label that UpdateText sets, so whichever of the two
                // runs last decides what the sub label shows.
                subText.SetText(cellData.Form.CalculatedRunTime.ToStringReadable());
                if (cellData.Form.SpeedFigure != null)
                {
                    if (imageEquibaseBG != null)
                    {
                        // If the vendor is not found, the badge is still shown, keeping whatever
                        // colour it already had.
                        OddVendor equibase = Singleton<OddsManager>.Instance.GetOddVendor(29);
                        if (equibase != null)
                        {
                            imageEquibaseBG.color = UtilityColor.FromRGBColor(equibase.BgHexColor, 1f);
                        }
                        imageEquibaseBG.enabled = true;
                    }
                    if (equibaseText != null)
                    {
                        equibaseText.SetText(cellData.Form.SpeedFigure.ToString());
                    }
                }
            }
            else
            {
                // Without form data, both unit arguments are reset to null.
                distanceTextArg.SetUnit(null);
                weightTextArg.SetUnit(null);
            }
        }

        public void ShowFormInfo_OnClick()
        {
            // CellData may be null if SetCellData was never called or was given null.
            ScreenManagerTormeTia.EnableScreenWithData(GameConstants.ScreenFormInformationNameHash, CellData);
        }
    }
    #endregion Methods
}
