/*
 * Converts and describes weight units using tables indexed by the enum's integer value, which give
 * localisation keys, display formats and a units-per-kilogram factor. Conversions pass through
 * kilograms: divide by the source factor, then multiply by the target factor. Invalid units are
 * logged and yield 0, so the tables must stay in the same order as the enum.
 */
using UnityEngine;

namespace Briteto.VELNETIX
{
    public static class WeightUnitsExtensions
    {
        static readonly string[] localisedCodesShort =
        {
            "weight_kilograms_short",
            "weight_pounds_short",
        };

        static readonly string[] localisedCodes =
        {
            "weight_kilograms",
            "weight_pounds",
        };

        static string[] FormatString = {
            "0.#",
            "0.#",
        };

        /// <summary>
        /// Units per one kilogram. Kilograms is 1, so it is the base that every conversion passes
        /// through.
        /// </summary>
        static float[] approxUnitsInKilograms =
        {
            1.0f,
            2.20462f,
        };

        public static string GetLocalisationCode(this WeightUnits weightUnit, bool shortString = true)
        {
            int unit = (int)weightUnit;
            // The bounds check uses the table length rather than IsValidWeightUnit, so an index
            // outside the arrays falls back to a generic key instead of throwing.
            if (unit >= 0 && unit < localisedCodes.Length)
            {
                if (shortString)
                    return localisedCodesShort[unit];
                else return localisedCodes[unit];
            }
            return "datatype_unknown";
        }

        public static bool IsValidWeightUnit(this WeightUnits weightUnit)
        {
            return weightUnit != WeightUnits.Count && weightUnit != WeightUnits.Unset;
        }

        public static float ConvertUnits(this WeightUnits fromUnit, float amount, WeightUnits ToUnit)
        {
            return ConvertWeightUnits(amount, fromUnit, ToUnit);
        }

        /// <summary>
        /// Converts a weight unit to another.
        /// </summary>
        /// <param name="amount"></param>
        /// <param name="fromUnit"></param>
        /// <param name="toUnit"></param>
        /// <returns></returns>
        public static float ConvertWeightUnits(float amount, WeightUnits fromUnit, WeightUnits toUnit)
        {
            // Relies on Unset sorting below and Count above every real unit. If either unit is out
            // of range, an error is logged and 0 is returned.
            if (fromUnit <= WeightUnits.Unset || fromUnit >= WeightUnits.Count || toUnit <= WeightUnits.Unset || toUnit >= WeightUnits.Count)
            {
                TDebug.LogError("Error converting distance from {0} to {1}", fromUnit.ToString(), toUnit.ToString());
                return 0;
            }

            if (fromUnit == toUnit)
                return amount;

            // Example: 10 kilograms to pounds is 10 / 1 * 2.20462 = 22.0462; converting back
            // divides by 2.20462 to give 10.
            return amount / approxUnitsInKilograms[(int)fromUnit] * approxUnitsInKilograms[(int)toUnit];
        }

        public static string GetFormatString( this WeightUnits unit )
		{
			string formatString = "0";
			// Invalid units keep the whole-number "0" format instead of indexing the table.
			if( unit.IsValidWeightUnit() )
				formatString = FormatString[ (int)unit ];

			return formatString;
		}

		/// <summary>
		/// is this measure part of the metric system
		/// </summary>
		/// <param name="unit"></param>
		/// <returns></returns>
		public static bool IsMetricUnit(this WeightUnits unit)
		{
			return unit == WeightUnits.Kilograms;
		}

		/// <summary>
		/// is this measure part of the imperial system
		/// </summary>
		/// <param name="unit"></param>
		/// <returns></returns>
		public static bool IsImperialUnit(this WeightUnits unit)
		{
			return unit == WeightUnits.Pounds;
		}
	}
}
