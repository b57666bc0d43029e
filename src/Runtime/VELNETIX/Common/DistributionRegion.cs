/*
 * Converts region data between forms. A comma-separated string of integers becomes a
 * DistributionRegion array. A region is turned into its login version string or its server time
 * zone id through parallel arrays indexed by the enum's integer value. Both arrays must therefore
 * stay in step with DistributionRegion's order.
 */
using System;
using System.Collections.Generic;
using Briteto.ContentLibrary;


namespace Briteto.VELNETIX
{
	public static class DistributionRegionUtils
	{
		/// <summary>
		/// Converts the string to region array.
		/// </summary>
		/// <returns>The string to region array.</returns>
		/// <param name="distributionRegionsString">Distribution regions string.</param>
		public static DistributionRegion[] ConvertStringToRegionArray( string distributionRegionsString )
		{
			List<DistributionRegion> distributionRegionList = new List<DistributionRegion>();
			if( !string.IsNullOrEmpty( distributionRegionsString ) )
			{
				foreach( string value in distributionRegionsString.Split( ',' ) )
				{
					// Count is passed as the fallback and then filtered out, so for "4,abc,6" any
					// piece that parses to Count is skipped and the valid regions are kept.
					DistributionRegion region = UtilityEnum.TryParseIntString<DistributionRegion>( value, DistributionRegion.Count );
					if( region != DistributionRegion.Count ) distributionRegionList.Add( region );
				}
			}

			return distributionRegionList.ToArray();
		}
	}

	public static class DistributionRegionExtensions
	{
		private static string[] versionString =
		{
			"x", "localhost", "localNetwork", "d", "AU", "AU-s",
			"JP","NA"													
		};

		//time zone identifiers can be found here: https://www.unicode.org/cldr/charts/33/supplemental/zone_tzid.html
		//region below should match the timezone values on the server
		private static string[] timezoneId =
		{
			"UTC-02", "UTC-02", "UTC-02", "UTC-02", "AUS Eastern Standard Time", "AUS Eastern Standard Time",
			"Tokyo Standard Time", "Central Standard Time"
		};

		public static string GetLoginRegionVersionString(this DistributionRegion region)
		{
		    // A value outside the checked range falls back to the first entry.
		    if (((int) region).IsInRange(0, versionString.Length))
				return versionString[(int)region];

			return versionString[0];
		}

		public static string GetTimeZoneId( this DistributionRegion region )
		{
			// Count and undefined values become Invalid before indexing, so the array needs an
			// entry at Invalid's index.
			if( (region == DistributionRegion.Count) || !Enum.IsDefined( typeof( DistributionRegion ), region ) )
			{
				region = DistributionRegion.Invalid;
			}

			return timezoneId[(int)region];
		}
	}
}
