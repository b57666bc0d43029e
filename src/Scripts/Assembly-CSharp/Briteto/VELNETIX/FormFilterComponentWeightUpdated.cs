/*
 * Edits a weight range as two rows of single-digit dial spinners, one row per bound, each read in
 * tenths. A change on any spinner rebuilds that row's whole number, stores it as the bound and
 * triggers the base callback, which writes both bounds to the filter. Loading a preset copies
 * WeightFrom and WeightTo from the filter, spreads their digits back over the spinners and shows
 * the filter's unit label on every unit display.
 */
namespace Briteto.VELNETIX
{
    using ContentLibrary;
    using ContentLibrary.UIModule;
    using System;
    using System.Globalization;
    using UnityEngine;

    public class FormFilterComponentWeightUpdated : FormFilterComponentUpdated
    {
        [Header("Scene objects")]
        [SerializeField]
        private DialSpinner[] fromWeightSpinners;

        [SerializeField]
        private DialSpinner[] toWeightSpinners;

        /// <summary>
        /// Labels that show the filter's weight units; each receives the same localisation code.
        /// </summary>
        [SerializeField]
        private BritetoTextMeshProAddOn[] unitTypeDisplay;

        /// <summary>
        /// Set to false in Awake and not changed elsewhere in this class; it is passed to
        /// SetWeightData as the relative flag.
        /// </summary>
        private Boolean relativeWeight;
        /// <summary>
        /// The bounds as last built from the spinners or loaded from the preset.
        /// ApplyToFormFilterData writes these fields, not the spinners.
        /// </summary>
        private Single absoluteMinWeight;
        private Single absoluteMaxWeight;

        /// <summary>
        /// Per-spinner digit buffers, sized in Awake to match each row.
        /// </summary>
        private Int32[] fromWeightValue;
        private Int32[] toWeightValue;

        protected override void Awake()
        {
            base.Awake();
            Int32 fromSpinnersLength = fromWeightSpinners.Length;
            Int32 toSpinnersLength = toWeightSpinners.Length;
            fromWeightValue = new Int32[fromSpinnersLength];
            toWeightValue = new Int32[toSpinnersLength];

            for (Int32 i = 0; i < fromSpinnersLength; ++i)
            {
                fromWeightSpinners[i].OnValueChanged.AddListener(FromSpinnerValueChanged);
            }

            for (Int32 i = 0; i < toSpinnersLength; ++i)
            {
                toWeightSpinners[i].OnValueChanged.AddListener(ToSpinnerValueChanged);
            }

            relativeWeight = false;
        }

        protected override void ApplyFilterPreset(RaceData currentRaceData, FilterFormData filter, out Boolean doesFilterComponentApplyToRace)
        {
            doesFilterComponentApplyToRace = true;
            // The bounds are stored first because the digit-spreading methods format these fields.
            absoluteMinWeight = filter.WeightFrom;
            absoluteMaxWeight = filter.WeightTo;

            SetFromWeightDialSpinnerValues();
            SetToWeightDialSpinnerValues();

            if (unitTypeDisplay != null)
            {
                for (Int32 i = 0; i < unitTypeDisplay.Length; ++i)
                {
                    // The localisation code comes from the filter's own WeightUnits.
                    unitTypeDisplay[i].SetText(filter.WeightUnits.GetLocalisationCode(true));
                }
            }
        }

        protected override void ApplyToFormFilterData(FilterFormData filterData)
        {
            Single boxedAbsoluteMinWeight = absoluteMinWeight;
            Single boxedAbsoluteMaxWeight = absoluteMaxWeight;


            // Always writes WeightUnits.Unset as the units, whatever units the filter held,
            // together with the fixed relativeWeight flag.
            filterData.SetWeightData(boxedAbsoluteMinWeight, boxedAbsoluteMaxWeight, relativeWeight, WeightUnits.Unset);
        }

        private void FromSpinnerValueChanged(Int32 newValue)
        {
            Int32 spinnersLength = fromWeightSpinners.Length;
            for (Int32 i = 0; i < spinnersLength; ++i)
            {
                fromWeightValue[i] = fromWeightSpinners[i].Value;
            }

            String minWeightValueAsString = fromWeightValue.JoinToString("", false);
            // Digits are joined, parsed and divided by 10; e.g. spinners 0,5,7,5 give "0575", then
            // 575, then 57.5.
            var minValue = float.Parse(minWeightValueAsString);
            absoluteMinWeight = minValue / 10;
            FilterUpdateCallback(absoluteMinWeight);
        }

        private void ToSpinnerValueChanged(Int32 newValue)
        {
            Int32 spinnersLength = toWeightSpinners.Length;
            for (Int32 i = 0; i < spinnersLength; ++i)
            {
                toWeightValue[i] = toWeightSpinners[i].Value;
            }

            String maxWeightValueAsString = toWeightValue.JoinToString("", false);
            // Same rebuild for the upper bound; e.g. 0,6,0,0 gives 600, then 60.
            var maxValue = float.Parse(maxWeightValueAsString);
            absoluteMaxWeight = maxValue / 10;
            FilterUpdateCallback(absoluteMaxWeight);
        }

        private void SetFromWeightDialSpinnerValues()
        {
            Int32 spinnersLength = fromWeightSpinners.Length;
            // Format "000.0" with invariant culture gives three integer digits and one decimal
            // digit in any locale; e.g. 57.5 becomes "057.5", giving 0,5,7,5. The point is
            // skipped, and digits past the spinner count are dropped.
            Char[] characters = absoluteMinWeight.ToString("000.0", CultureInfo.InvariantCulture).ToCharArray();
            Int32 spinnersIndex = 0;
            for (Int32 i = 0; i < characters.Length; ++i)
            {
                if (characters[i] != '.' && spinnersIndex < spinnersLength && spinnersIndex >= 0)
                {
                    fromWeightValue[spinnersIndex] = Int32.Parse(characters[i].ToString());
                    fromWeightSpinners[spinnersIndex].Value = fromWeightValue[spinnersIndex];
                    spinnersIndex++;
                }
            }
        }

        private void SetToWeightDialSpinnerValues()
        {
            Int32 spinnersLength = toWeightSpinners.Length;
            // Same spreading for the upper bound; e.g. 60 becomes "060.0", giving 0,6,0,0.
            Char[] characters = absoluteMaxWeight.ToString("000.0", CultureInfo.InvariantCulture).ToCharArray();
            Int32 spinnersIndex = 0;
            for (Int32 i = 0; i < characters.Length; ++i)
            {
                if (characters[i] != '.' && spinnersIndex < spinnersLength && spinnersIndex >= 0)
                {
                    toWeightValue[spinnersIndex] = Int32.Parse(characters[i].ToString());
                    toWeightSpinners[spinnersIndex].Value = toWeightValue[spinnersIndex];
                    spinnersIndex++;
                }
            }
        }
    }
}
