/*
 * Edits a margin threshold as a row of single-digit dial spinners whose digits together form a
 * number in hundredths. Any spinner change rebuilds the whole value from every spinner's digit and
 * pushes it to the filter. Loading a preset runs the other way: it formats the filter's
 * MarginDifference and spreads its digits back over the spinners.
 */
namespace Briteto.VELNETIX
{
    using ContentLibrary;
    using ContentLibrary.UIModule;
    using System;
    using System.Globalization;
    using UnityEngine;

    public class FormFilterComponentMarginUpdated : FormFilterComponentUpdated
    {
        [SerializeField]
        private DialSpinner[] MarginThresholdSpinners;

        /// <summary>
        /// One digit per spinner, in spinner order. It is sized in Awake, so Awake must run before
        /// either conversion method.
        /// </summary>
        private Int32[] marginValue;
        private Single totalMarginValue;

        protected override void Awake()
        {
            base.Awake();
            Int32 spinnersLength = MarginThresholdSpinners.Length;
            marginValue = new Int32[spinnersLength];

            for (Int32 i = 0; i < spinnersLength; ++i)
            {
                MarginThresholdSpinners[i].OnValueChanged.AddListener(SetMarginValue);
            }
        }

        protected override void ApplyFilterPreset(RaceData currentRaceData, FilterFormData filter, out Boolean doesFilterComponentApplyToRace)
        {
            doesFilterComponentApplyToRace = true;
            totalMarginValue = filter.MarginDifference;
            SetMarginDialSpinnerValues();
        }

        protected override void ApplyToFormFilterData(FilterFormData filterData)
        {
            filterData.SetMarginData(totalMarginValue);
        }

        private void SetMarginValue(Int32 value)
        {
            Int32 spinnersLength = MarginThresholdSpinners.Length;
            for (Int32 i = 0; i < spinnersLength; ++i)
            {
                marginValue[i] = MarginThresholdSpinners[i].Value;
            }

            String marginValueAsString = marginValue.JoinToString<Int32>("", false);
            // The digits are joined and read as a whole number, then divided by 100; spinners
            // showing 0,3,5,0 give "0350", then 350, then 3.5.
            totalMarginValue = float.Parse(marginValueAsString) / 100;
            FilterUpdateCallback(totalMarginValue);
        }

        private void SetMarginDialSpinnerValues()
        {
            Int32 spinnersLength = MarginThresholdSpinners.Length;
            // Formats with two integer and two decimal places in invariant culture; e.g. 3.5
            // becomes "03.50". Skipping the point leaves digits 0,3,5,0, and any digits beyond the
            // spinner count are dropped.
            Char[] characters = totalMarginValue.ToString("00.00", CultureInfo.InvariantCulture).ToCharArray();
            Int32 spinnersIndex = 0;
            for (Int32 i = 0; i < characters.Length; ++i)
            {
                if (characters[i] != '.' && spinnersIndex < spinnersLength && spinnersIndex >= 0)
                {
                    marginValue[spinnersIndex] = Int32.Parse(characters[i].ToString());
                    MarginThresholdSpinners[spinnersIndex].Value = marginValue[spinnersIndex];
                    spinnersIndex++;
                }
            }
        }
    }
}
