/*
 * Pairs a world position with an IANA time zone name.
 */
namespace Briteto.VELNETIX
{
	public class GeoData
	{
		public WorldLocation WorldLocation;
		public string TimezoneIANA;
	}
}
