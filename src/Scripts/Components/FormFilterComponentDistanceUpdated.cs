/*
 * Edits a from/to distance filter using two rows of single-digit dial spinners and a switch
 * between absolute and relative modes, each mode keeping its own pair of bounds. ApplyFilterPreset
 * takes the unit from the race and the bounds from the saved filter, then fills the spinners.
 * Spinner changes rebuild the number for the current mode, and ApplyToFormFilterData writes the
 * active pair back with the relative lower bound negated. Furlong values are scaled by 100 for the
 * spinners so two digits sit after the decimal point; the profile's unit listener shows or hides
 * the decimal point markers.
 */
namespace Briteto.VELNETIX
{
    using Briteto.ContentLibrary;
    using Briteto.ContentLibrary.UIModule;
    using UnityEngine;
    using UIWidgets;
    using UnityEngine.UI;

    public class FormFilterComponentDistanceUpdated : FormFilterComponentUpdated
    {
        [Header("Scene objects")]
        [SerializeField]
        BritetoTextMeshProAddOn currentDistanceDisplay;

        [SerializeField]
        Switch relativeSwitch;

        [SerializeField]
        DialSpinner[] fromDistanceSpinners;
        [SerializeField]
        DialSpinner[] toDistanceSpinners;

        [SerializeField]
        BritetoTextMeshProAddOn[] unitTypeDisplay;
        [SerializeField]
        GameObject[] decimalPoints;

        /// <summary>
        /// One digit per spinner, in display order; sized in Awake.
        /// </summary>
        int[] fromDistanceValue;
        int[] toDistanceValue;

        /// <summary>
        /// There are two independent ranges, one per switch position, so flipping the switch shows
        /// the other pair rather than converting. 4000 and 200 are also the defaults
        /// ApplyFilterPreset restores for the mode the filter does not use.
        /// </summary>
        float absoluteMaxDistance = 4000f;
        float relativeMinDistance = 200f;
        float relativeMaxDistance = 200f;

        DistanceUnits distanceUnits;
        float absoluteMinDistance;
        /// <summary>
        /// True only for furlongs. It is set only in UpdateDistanceUnit and read by
        /// ApplyToFormFilterData to decide whether to floor.
        /// </summary>
        bool includeDecimals = false;

        protected override void Awake()
        {
            base.Awake();
            // The digit arrays are sized before any listener can fire. The profile listener is
            // added only if a profile is active at Awake.
            var fromSpinHandCount = fromDistanceSpinners.Length;
            var toSpinHandCount = toDistanceSpinners.Length;

            fromDistanceValue   = new int[fromSpinHandCount];
            toDistanceValue     = new int[toSpinHandCount];

            relativeSwitch.OnValueChanged.AddListener(RelativeModeChanged);

            Profile profile = ProfileManager.Active;

            if(profile != null)
            {
                profile.AddPreferedDistanceUnitChangedListener(UpdateDistanceUnit);
            }

            for (int i = 0; i < fromSpinHandCount; i++)
            {
                fromDistanceSpinners[i].OnValueChanged.AddListener(FromSpinnerValueChanged);
            }

            for (int i = 0; i < toSpinHandCount; i++)
            {
                toDistanceSpinners[i].OnValueChanged.AddListener(ToSpinnerValueChanged);
            }
        }
        protected override void ShowPanel()
        {
            // Re-runs the unit update with the unit already held, so decimal point visibility
            // matches it each time the panel shows.
            base.ShowPanel();

            UpdateDistanceUnit(this.distanceUnits);
        }


        void UpdateDistanceUnit(DistanceUnits newDistanceUnit)
        {
            // When decimalPoints is null nothing changes, not even the stored unit. Otherwise each
            // decimal point object is shown for furlongs and hidden for other units, and SetActive
            // is called only on those in the wrong state.
            if (decimalPoints != null)
            {
                if (distanceUnits != newDistanceUnit)
                {
                    distanceUnits = newDistanceUnit;
                }
                includeDecimals = distanceUnits == DistanceUnits.Furlong;
                for (int i = 0, count = decimalPoints.Length; i < count; i++)
                {
                    if (decimalPoints[i].activeSelf == (!includeDecimals))
                    {
                        decimalPoints[i].SetActive(includeDecimals);
                    }
                }
            }
        }
        protected override void ApplyFilterPreset(RaceData currentRaceData, FilterFormData filter, out bool doesFilterComponentApplyToRace)
        {
            doesFilterComponentApplyToRace = true;
            // GetDistance also sets distanceUnits from the race, which the spinner scaling and
            // unit labels below then use.
            var distanceMetres = currentRaceData.Distance.GetDistance(out distanceUnits);
            currentDistanceDisplay.SetText("{0} " +  distanceUnits.GetLocalisationCode(true), distanceMetres.ToString());

            // Only the pair for the filter's mode comes from the filter; the other pair resets to
            // defaults (0 to 4000 absolute, 200 and 200 relative). Abs undoes the negated relative
            // lower bound written by ApplyToFormFilterData.
            this.absoluteMinDistance = !filter.IsDistanceRelative ? Mathf.Abs(filter.DistanceFrom) : 0;
            this.absoluteMaxDistance = !filter.IsDistanceRelative ? Mathf.Abs(filter.DistanceTo)   : 4000;

            this.relativeMinDistance = filter.IsDistanceRelative  ? Mathf.Abs(filter.DistanceFrom) : 200;
            this.relativeMaxDistance = filter.IsDistanceRelative  ? Mathf.Abs(filter.DistanceTo)   : 200;

            // The switch must be set before the spinners are filled, since both fill methods pick
            // their pair from relativeSwitch.IsOn.
            relativeSwitch.IsOn = filter.IsDistanceRelative;

            SetFromDistanceDialSpinnerValues();
            SetToDistanceDialSpinnerValues();

            if (unitTypeDisplay != null)
            {
                for (int i = 0; i < unitTypeDisplay.Length; i++)
                {
                    unitTypeDisplay[i].SetText(distanceUnits.GetLocalisationCode(true));
                }
            }
        }

        protected override void ApplyToFormFilterData (FilterFormData filterData)
        {
            float distanceFrom = relativeSwitch.IsOn ? relativeMinDistance : absoluteMinDistance;
            float distanceTo = relativeSwitch.IsOn ? relativeMaxDistance : absoluteMaxDistance;
            // Without decimals both bounds are floored, e.g. 1200.7 becomes 1200.
            if (!includeDecimals)
            {
                distanceFrom = Mathf.Floor(distanceFrom);
                distanceTo = Mathf.Floor(distanceTo);
            }
            // In relative mode the lower bound is stored negated, e.g. relative 200 and 300 become
            // -200 and 300; the mode flag and unit are stored with them.
            filterData.SetDistanceData(relativeSwitch.IsOn ? -distanceFrom : distanceFrom, distanceTo, relativeSwitch.IsOn, distanceUnits);
        }

        void RelativeModeChanged(bool boolValue)
        {
            // The spinners are refilled from the pair for the new switch position before the
            // update callback.
            SetFromDistanceDialSpinnerValues();
            SetToDistanceDialSpinnerValues();
            FilterUpdateCallback();
        }

        void FromSpinnerValueChanged(int newValue)
        {
            // The changed value argument is ignored; every "from" spinner is read to rebuild the
            // number.
            var arraySize = fromDistanceSpinners.Length;
            for (int i = 0; i < arraySize; i++)
            {
                fromDistanceValue[i] = fromDistanceSpinners[i].Value;
            }

            var valueFrom = float.Parse(string.Join("", fromDistanceValue));

            // Furlong digits hold hundredths: digits 0,6,5,0 give 650, then 6.5 furlongs.
            if (distanceUnits == DistanceUnits.Furlong)
            {
                valueFrom = valueFrom / 100;
            }

            // The result goes only to the pair for the current mode; the other pair keeps its
            // value.
            if (relativeSwitch.IsOn)
            {
                relativeMinDistance = valueFrom;
            }
            else
            {
                absoluteMinDistance = valueFrom;
            }
            FilterUpdateCallback(valueFrom);
        }

        void ToSpinnerValueChanged(int newValue)
        {
            // Mirror of FromSpinnerValueChanged for the upper bound.
            var arraySize = toDistanceSpinners.Length;
            for (int i = 0; i < arraySize; i++)
            {
                toDistanceValue[i] = toDistanceSpinners[i].Value;
            }
            var valueTo = float.Parse(string.Join("", toDistanceValue));

            if (distanceUnits == DistanceUnits.Furlong)
            {
                valueTo = valueTo / 100;
            }

            if (relativeSwitch.IsOn)
            {
                relativeMaxDistance = valueTo;
            }
            else
            {
                absoluteMaxDistance = valueTo;
            }
            FilterUpdateCallback(valueTo);
        }

        void SetFromDistanceDialSpinnerValues()
        {
            int dialSpinCount = this.fromDistanceSpinners.Length;
            float currentValue = relativeSwitch.IsOn ? relativeMinDistance : absoluteMinDistance;

            // Furlongs are scaled up by 100 so two spinners show the fraction: 6.5 becomes 650 and
            // "0650". Metres pass through as they are, so 1200 gives "1200".
            float metersToDistanceType = distanceUnits == DistanceUnits.Furlong ? 100f : 1;
            currentValue = currentValue * metersToDistanceType;
            // The "0000" pattern rounds to a whole number and pads to four digits; digits beyond
            // the spinner count are dropped.
            char[] numberToSplit = currentValue.ToString("0000").ToCharArray();
            int result = 0;

            for (int i = 0; i < numberToSplit.Length; i++)
            {
                if(numberToSplit[i] != '.')
                {
                    if(result < dialSpinCount && result >= 0)
                    {
                        this.fromDistanceValue[result] = int.Parse(numberToSplit[i].ToString());
                        fromDistanceSpinners[result].Value = fromDistanceValue[result];

                        result++;
                    }
                }
            }
        }

        void SetToDistanceDialSpinnerValues()
        {
            // Mirror of the lower bound fill, using the upper bound of the current mode.
            int dialSpinCount = this.toDistanceSpinners.Length;
            float currentValue = relativeSwitch.IsOn ? relativeMaxDistance : absoluteMaxDistance;

            float metersToDistanceType = distanceUnits == DistanceUnits.Furlong ? 100f : 1;
            currentValue = currentValue * metersToDistanceType;
            char[] numberToSplit = currentValue.ToString("0000").ToCharArray();
            int result = 0;

            for (int i = 0; i < numberToSplit.Length; i++)
            {
                if (numberToSplit[i] != '.')
                {
                    if (result < dialSpinCount && result >= 0)
                    {
                        this.toDistanceValue[result] = int.Parse(numberToSplit[i].ToString());
                        toDistanceSpinners[result].Value = toDistanceValue[result];

                        result++;
                    }
                }
            }
        }
    }
}
