using Newtonsoft.Json;
using Briteto.ContentLibrary;

namespace Briteto.VELNETIX
{
	public class TrackData
	{
		public string Name;

		public string Country;

		public string State;

		// Eg, for Australia "ACT" or "VIC" are state codes
		// for U.S. race courses (tracks) the state codes are represented by the 2 letter state code (TX).
		public string Abbrev;

		//CLUB / Other
		public string Club;
		
		[JsonConverter(typeof(StringEnumConverterWithDefault))]
		public TrackLocation Location;

		public string GetLocationIDString() {
			return GetLocationIDString(Country, State, Abbrev);
		}

		public static string GetLocationIDString(string country, string state, string abbrev) {
			if (string.IsNullOrEmpty(country) || string.IsNullOrEmpty(abbrev)) {
				return null;
			}

			string divider = string.IsNullOrEmpty(state) ? string.Empty : "_";
			return string.Format("{0}{1}{2}_{3}", country, divider, state, abbrev);
		}
	}
	
	/// <summary>
	/// TrackCondition data comes down independently on the distribution of the result data.
	/// </summary>
	public class CourseData
	{
		[JsonConverter(typeof(StringEnumConverterWithDefault))]
		public TrackSurface Surface;

		// the condition the track is in when the race occurred.
		[JsonConverter(typeof(StringEnumConverterWithDefault))]
		public TrackCondition Condition;

		public CourseData()
		{

		}

		public CourseData(TrackSurface surface, TrackCondition condition)
		{
			Surface = surface;
			Condition = condition;
		}
	}
}
