using System.Globalization;

namespace Briteto
{
    public static class HelperFunctions
    {
        /// <summary>
        /// The number with its English ordinal suffix: 1st, 2nd, 3rd, 4th, 11th, 21st...
        /// </summary>
        public static string Ordinal(int number)
        {
            int lastTwoDigits = System.Math.Abs(number) % 100;
            string suffix = "th";
            if (lastTwoDigits < 11 || lastTwoDigits > 13)
            {
                switch (lastTwoDigits % 10)
                {
                    case 1: suffix = "st"; break;
                    case 2: suffix = "nd"; break;
                    case 3: suffix = "rd"; break;
                }
            }
            return number + suffix;
        }

        /// <summary>
        /// The text as a float, or null when it is not a number.
        /// </summary>
        public static float? AsFloat(string value)
        {
            float result;
            if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
            {
                return result;
            }
            return null;
        }
    }
}
