/*
 * Fills one format argument of a localised text with a weight, shown in the units the weight
 * reports and with an optional localised unit name. The text is rebuilt when SetUnit gives a new
 * weight, when the language changes, and when the active profile's preferred weight unit changes,
 * since each can alter the label or the figure. Listeners are added in Awake and removed in
 * OnDestroy against whichever profile is active at each of those times.
 */
using Briteto.ContentLibrary;
using Briteto.ContentLibrary.LocalisationModule;
using Briteto.ContentLibrary.UIModule;
using UnityEngine;

namespace Briteto.VELNETIX
{
    public class WeightUnitTextArgument : BritetoBehaviour, ILocalisationLanguageChanged
    {

        [SerializeField]
        private BritetoTextMeshProAddOn britetoTextAddon;
        [SerializeField]
        private int textParameterIndex;

        [SerializeField]
        private bool showUnits = true;
        [SerializeField]
        private bool useAbbreviatedUnits = true;
        [SerializeField]
        private string emptyString = "-";

        private Weight weight;


        protected override void Awake()
        {
            base.Awake();

            LocalisationManager.AddLanguageChangedListener(this);

            // check for profile
            Profile activeProfile = ProfileManager.Active;
            if(activeProfile != null)
            {
                activeProfile.AddPreferedWeightUnitChangedListener(PreferedUnitChanged);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            LocalisationManager.RemoveLanguageChangedListener(this);

            // check for profile
            Profile activeProfile = ProfileManager.Active;
            if(activeProfile != null)
            {
                activeProfile.RemovePreferedWeightUnitChangedListener(PreferedUnitChanged);
            }
        }

        public void SetUnit(Weight weight)
        {
            this.weight = weight;
            UpdateTextElementParameter();
        }


        private void UpdateTextElementParameter()
        {
            if(britetoTextAddon != null)
            {
                // Grows the text's argument list to cover textParameterIndex before that argument
                // is replaced.
                britetoTextAddon.EnsureFormatArgsSize(textParameterIndex);

                // check if we have weight
                if(weight != null)
                {
                    WeightUnits weightUnits;
                    // GetWeight returns the figure and its units together, so the label and number
                    // format below follow whichever units it chose.
                    float weightQuantity = weight.GetWeight(out weightUnits);

                    string unit = showUnits == false
                        ? ""
                        : LocalisationManager.Get(weightUnits.GetLocalisationCode(useAbbreviatedUnits), false);

                    // The figure is formatted with the units' own format string and the unit text
                    // is appended with nothing between them, so any space must come from the
                    // localised string.
                    string formattedValue = weightQuantity
                        .ToString(weightUnits.GetFormatString()) + unit;

                    britetoTextAddon.ReplaceFormatArg(textParameterIndex, formattedValue, true);
                }

                // don't have weight
                else
                {
                    // With no weight set, or one cleared with null, the argument shows
                    // emptyString, "-" by default.
                    britetoTextAddon.ReplaceFormatArg(textParameterIndex, emptyString, true);
                }
            }
        }

        public void OnLanguageChanged(string newLanguageCode)
        {
            UpdateTextElementParameter();
        }

        private void PreferedUnitChanged(WeightUnits unit)
        {
            UpdateTextElementParameter();
        }

    }
}
