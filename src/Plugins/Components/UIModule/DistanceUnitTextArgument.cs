/*
 * Writes a distance, or a placeholder when none is set, into one format argument of a text add-on.
 * It rewrites that argument whenever the language or the active profile's preferred distance unit
 * changes. Listeners are added in Awake and removed in OnDestroy, each time against whichever
 * profile is active then.
 */
using Briteto.ContentLibrary;
using Briteto.ContentLibrary.LocalisationModule;
using Briteto.ContentLibrary.UIModule;
using UnityEngine;

namespace Briteto.VELNETIX
{
    public class DistanceUnitTextArgument : BritetoBehaviour, ILocalisationLanguageChanged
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

        private Distance distance;


        private void OnValidate()
        {
            if(britetoTextAddon == null)
            {
                // In the editor, fills the reference from the same GameObject when it is left
                // empty.
                britetoTextAddon = GetComponent<BritetoTextMeshProAddOn>();
            }
        }


        protected override void Awake()
        {
            base.Awake();

            LocalisationManager.AddLanguageChangedListener(this);

            // check for profile
            Profile activeProfile = ProfileManager.Active;
            if(activeProfile != null)
            {
                activeProfile.AddPreferedDistanceUnitChangedListener(PreferedUnitChanged);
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
                activeProfile.RemovePreferedDistanceUnitChangedListener(PreferedUnitChanged);
            }
        }

        public void SetUnit(Distance distance)
        {
            this.distance = distance;
            UpdateTextElementParameter();
        }


        private void UpdateTextElementParameter()
        {
            if(britetoTextAddon != null)
            {
                // Makes sure the argument list reaches textParameterIndex before that argument is
                // replaced.
                britetoTextAddon.EnsureFormatArgsSize(textParameterIndex);
                string unit;

                // check if we have distance
                if(distance != null)
                {
                    DistanceUnits distanceUnits;
                    // GetDistance returns both the number and the unit it is expressed in, so the
                    // label and the format string follow that unit.
                    float distanceQuantity = distance.GetDistance(out distanceUnits);

                    unit = showUnits == false
                        ? ""
                        : LocalisationManager.Get(distanceUnits.GetLocalisationCode(useAbbreviatedUnits), false);

                    // The unit is appended with no space. If the value formats as 3.5 and the
                    // abbreviated localised unit is km, the text is 3.5km.
                    string formattedValue = distanceQuantity
                        .ToString(distanceUnits.GetFormatString()) + unit;

                    britetoTextAddon.ReplaceFormatArg(textParameterIndex, formattedValue, true);
                }

                // don't have distance
                else
                {
                    // Without a distance, the argument shows emptyString, which is "-" by default.
                    britetoTextAddon.ReplaceFormatArg(textParameterIndex, emptyString, true);
                }
            }
        }

        /// <summary>
        /// Both change events re-render from the stored distance, so the distance does not have to
        /// be passed again.
        /// </summary>
        public void OnLanguageChanged(string newLanguageCode)
        {
            UpdateTextElementParameter();
        }

        private void PreferedUnitChanged(DistanceUnits unit)
        {
            UpdateTextElementParameter();
        }

    }
}
