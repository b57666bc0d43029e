using UnityEngine;

namespace Briteto.VELNETIX
{
    public static class DistanceUnitsExtensions
    {
        static readonly string[] distanceUnitLocalisationCodes =
        {
            "distance_metres",
            "distance_feet",
            "distance_yards",
            "distance_furlongs",
            "distance_miles"
        };
		
        static readonly string[] distanceUnitShortLocalisationCodes =
        {
            "distance_metres_short",
            "distance_feet_short",
            "distance_yards_short",
            "distance_furlongs_short",
            "distance_miles_short"
        };
        
        // this is just an approximate conversion to meters! values are from Wikipedia.
        static float[] approxUnitsInMeters =
        {
            1.0f,
            3.28084f,
            1.0936f,
            0.00497096f,
            0.000621371f
        };

        static string[] FormatString =
        {
            "0",
            "0",
            "0",
            "0.##",
            "0.##",
        };

        public static bool IsValidDistanceUnit(this DistanceUnits distanceUnit)
        {
            return distanceUnit != DistanceUnits.Count && distanceUnit != DistanceUnits.Unset;
        }

        public static string GetLocalisationCode(this DistanceUnits distanceUnit, bool shortString = true)
        {
            if (distanceUnit.IsValidDistanceUnit())
            {
                if (shortString)
                    return distanceUnitShortLocalisationCodes[(int)distanceUnit];
                else return distanceUnitLocalisationCodes[(int)distanceUnit];
            }

            return string.Empty;
        }

        public static float ConvertToDistanceUnits(this DistanceUnits fromUnit, float amount, DistanceUnits ToUnit)
        {
            return ConvertDistanceUnits(amount, fromUnit, ToUnit);
        }

        /// <summary>
        /// honestly this is just an estimate and doesn't really work well when converting ranges at long distances.
        /// </summary>
        /// <param name="amount"></param>
        /// <param name="fromUnit"></param>
        /// <param name="ToUnit"></param>
        /// <returns></returns>
        public static float ConvertDistanceUnits(float amount, DistanceUnits fromUnit, DistanceUnits ToUnit)
        {
            
            if (fromUnit.IsValidDistanceUnit() && ToUnit.IsValidDistanceUnit())
            {
                return (amount / approxUnitsInMeters[(int)fromUnit]) * approxUnitsInMeters[(int)ToUnit];
            }
            else
            {
                FF7Debug.LogErrorFormat("Error converting distance from {0} to {1}", fromUnit.ToString(), ToUnit.ToString());
            }

            return 0f;
        }

        /// <summary>
        /// is this unit part of the metric system
        /// </summary>
        /// <param name="unit"></param>
        /// <returns></returns>
        public static bool IsMetricUnit(this DistanceUnits unit)
        {
            return unit == DistanceUnits.Metres;
        }

        /// <summary>
        /// Is this unit part of the imperial system
        /// </summary>
        /// <param name="unit"></param>
        /// <returns></returns>
		public static bool IsImperialUnit(this DistanceUnits unit)
		{
            return unit == DistanceUnits.Feet || unit == DistanceUnits.Yard || unit == DistanceUnits.Mile || unit == DistanceUnits.Furlong;
        }

        /// <summary>
        /// get the format string for this DistanceUnit type
        /// Better precision at short distances.
        /// </summary>
        /// <param name="fromUnit"></param>
        /// <returns></returns>
        public static string GetFormatString(this DistanceUnits fromUnit)
        {
            string formatString = "0";
			if (fromUnit.IsValidDistanceUnit())
                formatString = FormatString[(int)fromUnit];

            return formatString;
        }
    }
}
