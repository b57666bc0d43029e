/*
 * Edits the start-sample settings: a maximum number of starts and a within-weeks window, each
 * entered as a row of single-digit dial spinners, plus two on/off switches. A spinner change
 * rebuilds the full integer from every digit in its row and stores it. A switch change only
 * triggers the base callback. Either way the callback then writes all four settings together
 * through SetStartSamplesData. Loading a preset does the reverse: it takes StartsMax,
 * StartsWithinWeeks and the two flags from the filter, and spreads each number's digits over its
 * spinner row.
 */
namespace Briteto.VELNETIX
{
    using ContentLibrary;
    using System;
    using UnityEngine;

    public class FormFilterComponentStartSamplesUpdated : FormFilterComponentUpdated
    {
        [Header("Scene Objects")]
        [SerializeField]
        private DialSpinner[] startSamplesSpinners;

        [SerializeField]
        private DialSpinner[] withinWeeksSpinners;

        [SerializeField]
        private ToggleGraphicColor toFirstRestSwitch;

        [SerializeField]
        private ToggleGraphicColor IncludeUnofficialSwitch;

        /// <summary>
        /// The current totals, last built from the spinners or loaded from the preset.
        /// ApplyToFormFilterData writes these fields, not the spinners.
        /// </summary>
        private Int32 totalStartSamplesValue;
        private Int32 totalWithinWeeksValue;

        /// <summary>
        /// Per-spinner digit buffers, sized in Awake to match their spinner rows.
        /// </summary>
        private Int32[] startSamplesValue;
        private Int32[] withinWeeksValue;

        protected override void Awake()
        {
            base.Awake();
            Int32 startsSpinnersLength = startSamplesSpinners.Length;
            Int32 weeksSpinnersLength = withinWeeksSpinners.Length;
            startSamplesValue = new Int32[startsSpinnersLength];
            withinWeeksValue = new Int32[weeksSpinnersLength];

            for (Int32 i = 0; i < startsSpinnersLength; ++i)
            {
                startSamplesSpinners[i].OnValueChanged.AddListener(StartSamplesSpinnerValueChanged);
            }

            for (Int32 i = 0; i < weeksSpinnersLength; ++i)
            {
                withinWeeksSpinners[i].OnValueChanged.AddListener(WithinWeeksSpinnerValueChanged);
            }

            // Switch states are read directly at write time, so these listeners only need to
            // trigger a write.
            toFirstRestSwitch.OnValueChanged.AddListener(FilterUpdateCallback);
            IncludeUnofficialSwitch.OnValueChanged.AddListener(FilterUpdateCallback);
        }

        protected override void ApplyFilterPreset(RaceData currentRaceData, FilterFormData filter, out Boolean doesFilterComponentApplyToRace)
        {
            doesFilterComponentApplyToRace = true;
            // The totals are set first because the digit-spreading methods format these fields,
            // not the filter values.
            totalStartSamplesValue = filter.StartsMax;
            totalWithinWeeksValue = filter.StartsWithinWeeks;

            SetStartSamplesDialSpinnerValues();
            SetWithinWeeksDialSpinnerValues();
            toFirstRestSwitch.IsOn = filter.ToFirstRest;
            IncludeUnofficialSwitch.IsOn = filter.IncludeUnofficialRaces;
        }

        protected override void ApplyToFormFilterData(FilterFormData filterData)
        {
            filterData.SetStartSamplesData(totalStartSamplesValue, totalWithinWeeksValue, toFirstRestSwitch.IsOn, IncludeUnofficialSwitch.IsOn);
        }

        private void StartSamplesSpinnerValueChanged(Int32 newValue)
        {
            Int32 spinnersLength = startSamplesSpinners.Length;
            for (Int32 i = 0; i < spinnersLength; ++i)
            {
                startSamplesValue[i] = startSamplesSpinners[i].Value;
            }

            String marginValueAsString = startSamplesValue.JoinToString<Int32>("", false);
            // Digits are concatenated and parsed as a plain integer; e.g. spinners showing 1 and 2
            // give "12", then 12. Every spinner is re-read, so the argument itself is not needed.
            totalStartSamplesValue = Int32.Parse(marginValueAsString);
            FilterUpdateCallback(totalStartSamplesValue);
        }

        private void WithinWeeksSpinnerValueChanged(Int32 newValue)
        {
            Int32 spinnersLength = withinWeeksSpinners.Length;
            for (Int32 i = 0; i < spinnersLength; ++i)
            {
                withinWeeksValue[i] = withinWeeksSpinners[i].Value;
            }

            String marginValueAsString = withinWeeksValue.JoinToString<Int32>("", false);
            // Same rebuild for the weeks row; e.g. spinners 0 and 8 give "08", then 8.
            totalWithinWeeksValue = Int32.Parse(marginValueAsString);
            FilterUpdateCallback(totalWithinWeeksValue);
        }

        private void SetStartSamplesDialSpinnerValues()
        {
            Int32 spinnersLength = startSamplesSpinners.Length;
            // Format "00" pads to at least two digits; e.g. 5 becomes "05", giving digits 0 and 5.
            // A three-digit value such as 120 gives three characters, and any past the spinner
            // count are skipped.
            Char[] characters = totalStartSamplesValue.ToString("00").ToCharArray();
            Int32 spinnersIndex = 0;
            for (Int32 i = 0; i < characters.Length; ++i)
            {
                if (characters[i] != '.' && spinnersIndex < spinnersLength && spinnersIndex >= 0)
                {
                    startSamplesValue[spinnersIndex] = Int32.Parse(characters[i].ToString());
                    startSamplesSpinners[spinnersIndex].Value = startSamplesValue[spinnersIndex];
                    spinnersIndex++;
                }
            }
        }

        private void SetWithinWeeksDialSpinnerValues()
        {
            Int32 spinnersLength = withinWeeksSpinners.Length;
            // Same digit spread for the weeks value; e.g. 8 becomes "08", giving 0 and 8.
            Char[] characters = totalWithinWeeksValue.ToString("00").ToCharArray();
            Int32 spinnersIndex = 0;
            for (Int32 i = 0; i < characters.Length; ++i)
            {
                if (characters[i] != '.' && spinnersIndex < spinnersLength && spinnersIndex >= 0)
                {
                    withinWeeksValue[spinnersIndex] = Int32.Parse(characters[i].ToString());
                    withinWeeksSpinners[spinnersIndex].Value = withinWeeksValue[spinnersIndex];
                    spinnersIndex++;
                }
            }
        }
    }
}
