/*
 * Lets the user set two decimal filter values, a length and a barrier adjustment, using rows of
 * single-digit dial spinners. Each spinner change rebuilds its total from every digit in its row
 * and divides by 100, so the last two spinners are hundredths. Loading a preset runs the other
 * way: it formats the stored total and writes its digits back into the spinners. The totals are
 * kept in fields between those calls and handed to the filter data by ApplyToFormFilterData. Awake
 * must run first, since it sizes the digit arrays.
 */
namespace Briteto.VELNETIX
{
    using Briteto.ContentLibrary;
    using UnityEngine;
    using System;
    using UIWidgets;

    public class FormFilterComponentDefinitionsUpdated : FormFilterComponentUpdated
    {
        [SerializeField]
        DialSpinner[] lengthSpinners;
        [SerializeField]
        DialSpinner[] barrierAdjustmentSpinners;

        [SerializeField]
        GameObject decimalPoint;
        [SerializeField, Range(0,3)]
        int decimalPoints;

        /// <summary>
        /// Last digit read from or written to each length spinner, one slot per spinner in display
        /// order; sized in Awake.
        /// </summary>
        int[] lengthValue;
        int[] barrierValue;

        /// <summary>
        /// Decimal value built from the spinner digits with two digits after the point: digits
        /// 1,2,5,0 give 12.5.
        /// </summary>
        float totalLengthValue;
        float totalBarrierValue;

        protected override void Awake()
        {
            base.Awake();

            // The arrays must be sized here before ApplyFilterPreset or any spinner change writes
            // into them; every spinner in a group shares one listener.
            var lengthSpinHandCount = this.lengthSpinners.Length;
            var barrierSpinHandCount = this.barrierAdjustmentSpinners.Length;

            this.lengthValue = new int[lengthSpinHandCount];
            this.barrierValue = new int[barrierSpinHandCount];

            for (int i = 0; i < lengthSpinHandCount; i++)
            {
                lengthSpinners[i].OnValueChanged.AddListener(SetLengthValue);
            }

            for (int i = 0; i < barrierSpinHandCount; i++)
            {
                barrierAdjustmentSpinners[i].OnValueChanged.AddListener(SetBarrierValue);
            }
        }
        /// <summary>
        /// Always reports that it applies to the race; it copies the stored totals in, then pushes
        /// them out to the dials.
        /// </summary>
        protected override void ApplyFilterPreset(RaceData currentRaceData, FilterFormData filter, out bool doesFilterComponentApplyToRace)
        {
            doesFilterComponentApplyToRace = true;
            this.totalLengthValue = filter.DefinitionLength;
            this.totalBarrierValue = filter.DefinitionBarrier;

            SetLengthDialSpinnerValues();
            SetBarrierDialSpinnerValues();
        }

        protected override void ApplyToFormFilterData(FilterFormData filterData)
        {
            filterData.SetDefinitionData(totalLengthValue, totalBarrierValue);
        }

        void SetLengthValue(int value)
        {
            // The changed value argument is not used; the whole number is rebuilt from every
            // spinner, so spinner order sets each digit's place.
            int spinnerCount = this.lengthSpinners.Length;
            for (int i = 0; i < spinnerCount; i++)
            {
                this.lengthValue[i] = this.lengthSpinners[i].Value;
            }

            string toString = String.Join("", lengthValue);
            // Dividing by 100 puts the last two spinners after the decimal point: "1250" becomes
            // 12.5.
            totalLengthValue = float.Parse(toString) /100;
            FilterUpdateCallback(totalLengthValue);
        }

        void SetBarrierValue(int value)
        {
            int spinnerCount = this.barrierAdjustmentSpinners.Length;
            for (int i = 0; i < spinnerCount; i++)
            {
                this.barrierValue[i] = this.barrierAdjustmentSpinners[i].Value;
            }

            string toString = String.Join("", barrierValue);
           totalBarrierValue = float.Parse(toString) / 100;
            FilterUpdateCallback(totalBarrierValue);

        }

        void SetLengthDialSpinnerValues()
        {
            int dialSpinCount = this.lengthSpinners.Length;
            float currentValue = totalLengthValue;
            // The fixed "00.00" pattern with invariant culture gives at least two digits on each
            // side and a '.' separator whatever the device locale, e.g. 3.5 becomes "03.50".
            char[] numberToSplit = currentValue.ToString("00.00", System.Globalization.CultureInfo.InvariantCulture).ToCharArray();
            int result = 0;
            // Each non-point character goes to the next spinner in order, so 3.5 fills four
            // spinners with 0,3,5,0; once the spinners run out, any remaining digits are dropped.
            for (int i = 0; i < numberToSplit.Length; i++)
            {
                if (numberToSplit[i] != '.')
                {
                    if (result < dialSpinCount && result >= 0)
                    {
                        this.lengthValue[result] = int.Parse(numberToSplit[i].ToString());
                        lengthSpinners[result].Value = lengthValue[result];

                        result++;
                    }
                }
            }
        }

        /// <summary>
        /// Same digit split as for length, applied to the barrier spinners.
        /// </summary>
        void SetBarrierDialSpinnerValues()
        {
            int dialSpinCount = this.barrierAdjustmentSpinners.Length;
            float currentValue = totalBarrierValue;
            char[] numberToSplit = currentValue.ToString("00.00", System.Globalization.CultureInfo.InvariantCulture).ToCharArray();
            int result = 0;
            for (int i = 0; i < numberToSplit.Length; i++)
            {
                if (numberToSplit[i] != '.')
                {
                    if (result < dialSpinCount && result >= 0)
                    {
                        this.barrierValue[result] = int.Parse(numberToSplit[i].ToString());
                        barrierAdjustmentSpinners[result].Value = barrierValue[result];

                        result++;
                    }
                }
            }
        }
    }
}
