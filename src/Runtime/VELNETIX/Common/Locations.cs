/*
 * Holds a latitude and longitude pair, set only by the constructor and not range-checked.
 */
using Briteto.ContentLibrary;

namespace Briteto.VELNETIX
{
	public class WorldLocation
	{
		public float Latitude { get; private set; }
		public float Longitude { get; private set; }

		public WorldLocation( float latitude, float longitude )
		{
			Latitude = latitude;
			Longitude = longitude;
		}
	}
}
