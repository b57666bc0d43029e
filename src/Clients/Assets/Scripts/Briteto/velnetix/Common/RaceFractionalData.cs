using System;
using Newtonsoft.Json;

namespace Briteto.VELNETIX
{
    public class RaceFractional
    {
        /// <summary>
        /// Fractional number 1-7
        /// </summary>
        [JsonProperty]
        public int Fraction;
        /// <summary>
        /// Overrides Fraction Number if set
        /// </summary>
        [JsonProperty]
        public bool IsFinalStretch;
        /// <summary>
        /// Overrides Fraction Number if set,
        /// Also overrides IsFinalStretch if IsFinalStretch is not, just answering the question, which was the last called result!
        /// </summary>
        [JsonProperty]
        public bool IsFinalCall;
        /// <summary>
        /// Use to say what position this horse was in when this fractional was recorded (if not last)
        /// 0 means position was not recorded.
        /// </summary>
        [JsonProperty]
        public int Position;

        [JsonProperty]
        public Distance Distance;

        [JsonProperty]
        public float Margin;

        [JsonProperty]
        public TimeSpan Time;

        public bool ShouldSerializeFraction()
        {
            return Fraction > 0;
        }

        public bool ShouldSerializeIsFinalStretch()
        {
            return IsFinalStretch;
        }

        public bool ShouldSerializeIsFinalCall()
        {
            return IsFinalCall;
        }

        public bool ShouldSerializePosition()
        {
            return Position > 0;
        }

        public bool ShouldSerializeFinalPosition()
        {
            return Distance != null && Distance.HasValidDistance();
        }

        public bool ShouldSerializeMargin()
        {
            return Margin != 0;
        }

        public bool IsValidFractional()
        {
            int foundCount = 0;
            if (Fraction > 0)
                ++foundCount;

            if (IsFinalStretch)
                ++foundCount;

            if (IsFinalCall)
                ++foundCount;

            // Only 1 is valid, multiple or zero is a faliure
            return foundCount == 1;
        }
    }
}
