/*
 * Extension and static helpers: turn an affiliation into a localisation code, format money with an
 * explicit sign, and scale barrier numbers by a barrier width.
 */
using UnityEngine;

namespace Briteto.VELNETIX
{
	public static class AfflilationExtensions
	{
		/// <summary>
		/// Indexed by the affiliation's integer value, so the order here must follow the enum;
		/// index 0 maps to an empty string rather than a code.
		/// </summary>
		public static readonly string[] localiseCode = new string[5]
		{
			string.Empty,
			"affiliation_east",
			"affiliation_west",
			"affiliation_regional",
			"affiliation_foreign"
		};

		public static string GetLocalisationCode(this Affilation affiliation)
		{
			int index = (int)affiliation;
			// Any value outside the array, whether negative or past the last entry, gets a
			// fallback code instead of throwing.
			if (index < 0 || index >= localiseCode.Length)
			{
				return "datatype_unknown";
			}
			return localiseCode[index];
		}
	}

	public static class CurrencyExtentions
	{
		public static string ToCurrencyString(this float currency)
		{
			bool isPositive;
			return currency.ToCurrencyString(out isPositive);
		}

		public static string ToCurrencyString(this float currency, out bool isPositive)
		{
			// Zero counts as positive, so 0 formats as "+$0.00" under an English culture.
			isPositive = currency >= 0f;
			if (isPositive)
			{
				return $"+${currency:n}";
			}
			// The value is negated so the "n" format never adds its own minus sign, e.g. -1234.5
			// becomes "-$1,234.50" under an English culture.
			return $"-${-1f * currency:n}";
		}

		public static string ToCurrencyString(this int currency)
		{
			bool isPositive;
			return currency.ToCurrencyString(out isPositive);
		}

		public static string ToCurrencyString(this int currency, out bool isPositive)
		{
			return ((float)currency).ToCurrencyString(out isPositive);
		}
	}

	public static class UtilityTormeTia
	{
		public static float GetBarrierAdjustmentDistance(int barrierNumber)
		{
			Profile active = ProfileManager.Active;
			// With no active profile, the default width is used; e.g. a width of 2 and barrier 3
			// give 6.
			return (((active != null) ? active.BarrierWidth : Profile.BarrierWidthDefault) * (float)barrierNumber);
		}
	}
}
