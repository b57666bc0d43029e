/*
 * Extension methods on SpeedUnits that use each unit's integer value as an index into parallel
 * tables of localisation codes, format strings and factors relative to metres per second.
 * Conversions between units go through those factors. The order of each table must follow the enum
 * order.
 */
using UnityEngine;

namespace Briteto.VELNETIX
{   
    public static class TimeUnitsExtensions
    {
        // quantity per time, e.g. miles per hour, metres per second
        static readonly string[] timeUnitLocalisationCodes =
        {
            "speed_meters_per_second",
            "speed_kilometers_per_hour",
            "speed_miles_per_hour",
        };

        /// <summary>
        /// Metres per second are shown as whole numbers; the other two units get one decimal place.
        /// </summary>
        static string[] FormatString =
        {
            "0",
            "0.#",
            "0.#",
        };

        /// <summary>
        /// Dividing by the source factor gives metres per second, and multiplying by the target
        /// factor gives the result. For example, 36 km/h / 3.6 = 10 m/s, and 10 × 2.23694 ≈ 22.37
        /// mph.
        /// </summary>
        static float[] unitsInMetersSeconds =
        {
            1.0f, // seconds
            3.6f, // Kilometers per Hour
            2.23694f, // MilesPerHour
        };

        /// <summary>
        /// Any value other than Count and Unset is used directly as a table index.
        /// </summary>
        public static bool IsValidUnit(this SpeedUnits units)
        {
            return units != SpeedUnits.Count && units != SpeedUnits.Unset;
        }

        public static string GetLocalisationCode(this SpeedUnits units)
        {
            if (units.IsValidUnit())
                return timeUnitLocalisationCodes[(int)units];

            return string.Empty;
        }

        public static float ConvertUnits(this SpeedUnits fromUnit, float amount, SpeedUnits ToUnit)
        {
            // Identical units return early, before any validity check, so even Unset to Unset
            // returns the amount.
            if (fromUnit == ToUnit)
                return amount;

            return ConvertUnits(amount, fromUnit, ToUnit);
        }

        public static float ConvertUnits(float amount, SpeedUnits fromUnit, SpeedUnits toUnit)
        {
            if (fromUnit == toUnit)
                return amount;

            if (fromUnit.IsValidUnit() && toUnit.IsValidUnit())
            {
                return (amount / unitsInMetersSeconds[ (int)fromUnit]) * unitsInMetersSeconds[(int)toUnit];
            }else
            {
                FF7Debug.LogErrorFormat("Error converting temperature from {0} to {1}", fromUnit.ToString(), toUnit.ToString());
            }
            return 0f;
        }

        /// <summary>
        /// returns the formatstring for the unit - higher precision of smaller units.
        /// </summary>
        /// <param name="unit"></param>
        /// <returns></returns>
		public static string GetFormatString(this SpeedUnits unit)
		{
            // Unlike the distance and temperature versions, an invalid unit yields null here
            // rather than "0".
            string formatString = null;
			
            if (unit.IsValidUnit())
                formatString = FormatString[(int)unit];

            return formatString;
		}
	}
}
