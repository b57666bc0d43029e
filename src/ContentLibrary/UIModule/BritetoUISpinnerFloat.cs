/*
 * Float spinner that steps by stepSize, clamps to minimum and maximum, parses typed text with
 * float.TryParse and formats with an optional numeric format string. Overrides come from
 * floatToTextOverrides and are matched with Equals, so a stepped value must equal the stored float
 * exactly to show its text.
 */
using System;
using UnityEngine;

namespace Briteto.ContentLibrary.UIModule
{
    public class BritetoUISpinnerFloat : BritetoUISpinner<float>
    {
        [Serializable]
        protected class FloatToTextOverride : ValueToTextOverride { }

        [SerializeField] private float stepSize;
        [SerializeField] private string valueFormatString;
        [SerializeField] private float minimum;
        [SerializeField] private float maximum;
        [SerializeField] private FloatToTextOverride[] floatToTextOverrides;

        public float StepSize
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

        /// <summary>
        /// A null or empty format falls back to plain ToString; with F2, for example, 0.5 is shown
        /// as 0.50 using the culture's decimal separator.
        /// </summary>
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

        public override void MinusStepValue()
        {
            Value -= stepSize;
        }
        public override void PlusStepValue()
        {
            Value += stepSize;
        }
        /// <summary>
        /// Unparseable text returns the current Value, so a bad entry leaves the spinner unchanged.
        /// </summary>
        public override float ValidateInputString(string textInput)
        {
            float output;
            if (float.TryParse(textInput, out output))
            {
                return output;
            }

            return Value;
        }
        /// <summary>
        /// When minimum is above maximum no clamp is possible, so an error is logged and the
        /// current value is kept. Example: with range 0 to 1, an input of 1.3 gives 1.
        /// </summary>
        public override float ValidateValue(float newValue)
        {
            if (minimum <= maximum)
            {
                newValue = Mathf.Clamp(newValue, minimum, maximum);
                return newValue;
            }
            TDebug.LogError("Minumin value is not lower than the maximum");
            return Value;
        }
        protected override ValueToTextOverride[] GetValueStringOverrides()
        {
            ValueToTextOverride[] overrides = floatToTextOverrides;
            return overrides;
        }



        /// <summary>
        /// With refreshValue false, a value outside the new range stays until the next assignment.
        /// </summary>
        public void SetMinMax(float newMinimum, float newMaximum, bool refreshValue = true)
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
