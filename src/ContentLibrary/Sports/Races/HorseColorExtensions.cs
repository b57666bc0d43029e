/*
 * Turns a flags-style colour value into a comma-separated list of localisation keys, one for each
 * enum member whose bits overlap the value.
 */
using System.Collections.Generic;
using Briteto.ContentLibrary;


namespace Briteto.VELNETIX
{
    public static class HorseColorExtensions
    {
        #region Content Code Methods
        public static string GetLocalisedCode(this HorseColor horseColor)
        {
            List<string> colours = new List<string>();
            int colorInt = (int)horseColor;
            foreach (System.Enum enumValue in System.Enum.GetValues(horseColor.GetType()))
            {
                int compareValue = System.Convert.ToInt32(enumValue);
                // Tests for overlap rather than equality, so a value of 5 lists both members 1 and
                // 4; a member equal to zero never matches.
                if((colorInt & compareValue) != 0)
                {
                    colours.Add("colour_" + ((HorseColor)compareValue).ToString());
                }
            }

            return colours.ToJoinString(", ");
        }
        #endregion
    }
}
