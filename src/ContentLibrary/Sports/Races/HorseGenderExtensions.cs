/*
 * Maps a gender enum to a localisation key: either a specific key from a table indexed by the
 * enum's integer value, or a male/female grouping.
 */
namespace Briteto.VELNETIX
{
	public static class HorseGenderExtensions
	{
		#region Private Variables

		/// <summary>
		/// The order must match the enum's integer values, because the cast value is used as the
		/// index; entry 0 doubles as the fallback.
		/// </summary>
		public readonly static string[] localisedCodes = new string[]
		{
			"datatype_unknown",
			"gender_stallion",
			"gender_gelding",
			"gender_rig",
			"gender_colt",
			"gender_mare",
			"gender_spayedmare",
			"gender_filly",
		};

		#endregion

		#region Content Code Methods

		public static string GetLocalisedCode(this HorseGender gender, bool maleFemaleOnly = false)
		{
			if (maleFemaleOnly)
			{
				switch (gender)
				{
					case HorseGender.Stallion:
					case HorseGender.Gelding:
					case HorseGender.Rig:
					case HorseGender.Colt:
						return "gender_male";
					
					case HorseGender.Mare:
					case HorseGender.SpayedMare:
					case HorseGender.Filly:
						return "gender_female";
					
					default:
						return "datatype_unknown";
				}
			}
			else
			{
				var index = (int)gender;

				// Out-of-range values such as -1 or 8 fall back to entry 0.
				if (index >= 0 && index < localisedCodes.Length)
				{
					return localisedCodes[index];
				}

				return localisedCodes[0];
			}
		}

		#endregion
	}
}
