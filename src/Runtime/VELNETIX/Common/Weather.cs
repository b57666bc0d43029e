/*
 * Holds one weather reading for JSON: temperature is always stored in Celsius, and wind speed uses
 * a chosen unit that defaults to metres per second. The parameterless constructor sets zero
 * temperature and wind speed. WeatherDesc is ignored by JSON, so it is not written and is lost in
 * a round trip.
 */
using Newtonsoft.Json;

namespace Briteto.VELNETIX
{
	public class Weather
	{
		public Weather()
        {
			Temperature = new Temperature( 0.0f, TemperatureUnits.Celsius );
			WindSpeed = new Speed( 0.0f, SpeedUnits.MetersPerSecond );
		}

		public Weather( string weatherDesc, string weatherIcon, float temperatureInCelsius, float humidity, float windDirection, float windSpeed,
			SpeedUnits windSpeedUnits = SpeedUnits.MetersPerSecond )
		{
			WeatherDesc = weatherDesc;
			WeatherIcon = weatherIcon;
			Temperature = new Temperature( temperatureInCelsius, TemperatureUnits.Celsius );
			Humidity = humidity;
			WindDirection = windDirection;
			WindSpeed = new Speed( windSpeed, windSpeedUnits );
		}

		[JsonIgnore]
		public string WeatherDesc { get; private set; }

		[JsonProperty]
		public string WeatherIcon { get; private set; }

		[JsonProperty]
		public Temperature Temperature { get; private set; }

		[JsonProperty]
		public float Humidity { get; private set; }

		[JsonProperty]
		public float WindDirection { get; private set; }

		[JsonProperty]
		public Speed WindSpeed { get; private set; }
	}
}
