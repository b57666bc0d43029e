/*
 * Checks that the distance, speed, weight and temperature types convert through SI units, with
 * unset units converting to 0, and that the custom JSON converters read their formats and fall
 * back on bad input.
 */
using System;
using Briteto.VELNETIX;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

namespace Briteto.Tests
{
	public class UnitsAndConvertersTests
	{
		[Fact]
		public void DistanceConvertsThroughMetres()
		{
			var furlongs = JsonConvert.DeserializeObject<Distance>("{\"unit\":\"Furlong\",\"amount\":6}");
			// Six furlongs come to about 1207 m, and at eight furlongs to the mile they make 0.75
			// mile.
			Assert.Equal(1207f, furlongs.GetDistanceSIUnit(), 0);
			Assert.Equal(0.75f, furlongs.GetDistance(DistanceUnits.Mile), 2);
			Assert.True(furlongs.HasValidDistance());
			// A value in the unset unit converts to 0.
			Assert.Equal(0f, DistanceUnitsExtensions.ConvertDistanceUnits(5f, DistanceUnits.Unset, DistanceUnits.Metres));
		}

		[Fact]
		public void SpeedWeightAndTemperatureConvert()
		{
			// 10 m/s × 3.6 gives 36 km/h.
			Assert.Equal(36f, new Speed(10f, SpeedUnits.MetersPerSecond).GetSpeed(SpeedUnits.KilometersPerHour), 3);
			Assert.Equal(22.37f, SpeedUnits.MetersPerSecond.ConvertUnits(10f, SpeedUnits.MilesPerHour), 2);
			// 57 kg × 2.2046 gives about 125.66 lb.
			Assert.Equal(125.66f, new Weight(57f, WeightUnits.Kilograms).GetWeightInUnits(WeightUnits.Pounds), 2);
			Assert.Equal(0f, WeightUnitsExtensions.ConvertWeightUnits(1f, WeightUnits.Unset, WeightUnits.Pounds));
			Assert.Equal(212f, TemperatureUnits.Celsius.ConvertToTemeratureUnits(100f, TemperatureUnits.Fahrenheit), 2);
			Assert.Equal(273.15f, new Temperature(0f, TemperatureUnits.Celsius).GetSIUnit(), 2);
		}

		class Times { [JsonConverter(typeof(NullableTimeSpanConverter))] public TimeSpan? Run; }
		class Tinted { [JsonConverter(typeof(ColorConverter))] public Color Tint; }
		class Scaled { [JsonConverter(typeof(LegacyFloatDataConverter))] public Speed Pace; }
		class Ranked { [JsonConverter(typeof(StringEnumConverterWithDefault))] public TrackSurface Surface = TrackSurface.Unknown; }

		[Fact]
		public void JsonConvertersReadTheirFormats()
		{
			// "1:15.20" reads as minutes, seconds and hundredths: 1 min 15.2 s. A bare "75" is not
			// in that form and reads as null.
			Assert.Equal(new TimeSpan(0, 0, 1, 15, 200), JsonConvert.DeserializeObject<Times>("{\"Run\":\"1:15.20\"}").Run);
			Assert.Null(JsonConvert.DeserializeObject<Times>("{\"Run\":\"75\"}").Run);

			string json = JsonConvert.SerializeObject(new Tinted { Tint = new Color(1f, 0.5f, 0f, 1f) });
			Assert.Equal(new Color(1f, 0.5f, 0f, 1f), JsonConvert.DeserializeObject<Tinted>(json).Tint);
			// Text that is not a colour reads as Color.clear.
			Assert.Equal(Color.clear, JsonConvert.DeserializeObject<Tinted>("{\"Tint\":\"not a colour\"}").Tint);

			Assert.Equal(16.5f, JsonConvert.DeserializeObject<Scaled>("{\"Pace\":16.5}").Pace.GetSpeed(SpeedUnits.MetersPerSecond));

			Assert.Equal("{\"Surface\":\"Turf\"}", JsonConvert.SerializeObject(new Ranked { Surface = TrackSurface.Turf }));
			// Names match without regard to case, and an unknown name leaves the field's Unknown
			// default.
			Assert.Equal(TrackSurface.Turf, JsonConvert.DeserializeObject<Ranked>("{\"Surface\":\"turf\"}").Surface);
			Assert.Equal(TrackSurface.Unknown, JsonConvert.DeserializeObject<Ranked>("{\"Surface\":\"lava\"}").Surface);
		}
	}
}
