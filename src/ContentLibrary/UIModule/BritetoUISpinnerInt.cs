/*
 * Integer spinner with the same step, parse, format and override flow as the float version, plus
 * optional wrap-around. Helpers append override text for an enum or integer range. The helpers
 * grow intToTextOverrides and can widen minimum and maximum to cover the new values. They do not
 * call RefreshText, so the display catches up on the next Value assignment.
 */
using System;
using UnityEngine;

namespace Briteto.ContentLibrary.UIModule
{
    public class BritetoUISpinnerInt : BritetoUISpinner<int>
    {
        [Serializable]
        protected class IntToTextOverride : ValueToTextOverride { }

        [SerializeField] private int stepSize;
        [SerializeField] private string valueFormatString;
        [SerializeField] private int minimum;
        [SerializeField] private int maximum;
        [SerializeField] private bool wrapContent;
        [SerializeField] private IntToTextOverride[] intToTextOverrides;
        
        public int StepSize
        {
            get { return stepSize; }
            set { stepSize = value; }
        }
        public string ValueFormatString
        {
            get { return valueFormatString; }
            set 
            { 
                valueFormatString = value;
                RefreshText();
            }
        }

        protected override string ValueToText()
        {
            if (string.IsNullOrEmpty(valueFormatString))
            {
                return base.ValueToText();
            }
            else
            {
                return Value.ToString(valueFormatString);
            }
        }

        /// <summary>
        /// Acts only when T is an enum and ignores other types. It appends one override for each
        /// integer from min to max minus one, cast back to the enum and named by GetLocalisedString
        /// or by ToString. Example: arguments 0 and 4 add four entries and, with
        /// expandSpinnerMinMax, make the range cover at least 0 to 3. Existing entries for the same
        /// value come first, so RefreshText keeps showing them.
        /// </summary>
        public void AddTextOverrideForEnumValues<T>(T minumumInclusive, T MaximumExclusive, Func<T, string> GetLocalisedString = null, bool expandSpinnerMinMax = true) where T : struct, IConvertible, IComparable
        {
            Type ourType = typeof(T);
            if (ourType.IsEnum)
            {
                int min = minumumInclusive.ToInt32(null);
                int max = MaximumExclusive.ToInt32(null);
                int pRearSize = intToTextOverrides.Length;
                // The array grows by max minus min, which requires max not to be below min.
                Array.Resize(ref intToTextOverrides, intToTextOverrides.Length + (max - min));
                for(int i = min; i < max; ++i)
                {
                    T ourEnum = (T)Enum.ToObject(ourType, i);
                    intToTextOverrides[pRearSize] = new IntToTextOverride();
                    intToTextOverrides[pRearSize].value = i;
                    if (GetLocalisedString != null)
                    {
                        intToTextOverrides[pRearSize].stringOverride = GetLocalisedString(ourEnum);
                    }
                    else
                    {
                        intToTextOverrides[pRearSize].stringOverride = ourEnum.ToString();
                    }
                    ++pRearSize;
                }
                if (expandSpinnerMinMax)
                {
                    minimum = Math.Min(minimum, min);
                    // The exclusive upper bound becomes an inclusive maximum, hence max minus 1.
                    maximum = Math.Max(maximum, max - 1);
                }
            }
        }

        /// <summary>
        /// Same as the enum helper, but for plain integers; a null GetLocalisedString uses the
        /// number's own text.
        /// </summary>
        public void AddTextOverrideForIntRange(int minumumInclusive, int MaximumExclusive, Func<int, string> GetLocalisedString, bool expandSpinnerMinMax = true)
        {
            int min = minumumInclusive;
            int max = MaximumExclusive;
            int pRearSize = intToTextOverrides.Length;
            Array.Resize(ref intToTextOverrides, intToTextOverrides.Length + (max - min));
            for (int i = min; i < max; ++i)
            {
                intToTextOverrides[pRearSize] = new IntToTextOverride();
                intToTextOverrides[pRearSize].value = i;
                if (GetLocalisedString != null)
                {
                    intToTextOverrides[pRearSize].stringOverride = GetLocalisedString(i);
                }
                else
                {
                    intToTextOverrides[pRearSize].stringOverride = i.ToString();
                }
                ++pRearSize;
            }
            if (expandSpinnerMinMax)
            {
                minimum = Math.Min(minimum, min);
                maximum = Math.Max(maximum, max - 1);
            } 
        }
        public override void MinusStepValue()
        {
            Value -= stepSize;
        }
        public override void PlusStepValue()
        {
            Value += stepSize;
        }
        public override int ValidateInputString(string textInput)
        {
            int output;
            if (int.TryParse(textInput, out output))
            {
                return output;
            }

            return Value;
        }
        /// <summary>
        /// Wrapping treats the range as a cycle of maximum+1-minimum values. Example with 0 to 9:
        /// -1 becomes 9 and 10 becomes 0; without wrapping they clamp to 0 and 9.
        /// </summary>
        public override int ValidateValue(int newValue)
        {
            if (minimum <= maximum)
            {
                if (wrapContent)
                {
                    if (newValue < minimum)
                    {
                        // Shifts up by one range length first, because C# % keeps the sign of a
                        // negative left operand.
                        newValue += maximum + 1 - minimum;
                    }
                    newValue = (newValue - minimum) % (maximum+1 - minimum) + minimum;
                }
                else
                {
                    newValue = Mathf.Clamp(newValue, minimum, maximum);
                }
                return newValue;
            }
            TDebug.LogError("Minumin value is not lower than the maximum");
            return Value;
        }
        protected override ValueToTextOverride[] GetValueStringOverrides()
        {
            ValueToTextOverride[] overrides = intToTextOverrides;
            return overrides;
        }

        /// <summary>
        /// With refreshValue false, a value outside the new range stays until the next assignment.
        /// </summary>
        public void SetMinMax(int newMinimum, int newMaximum, bool refreshValue = true)
        {
            minimum = newMinimum;
            maximum = newMaximum;
            if (refreshValue)
            {
                Value = Value; // The setter clamps to the new range and also updates UI
            }
        }
    }
}
