using System;
using Newtonsoft.Json;


namespace Briteto.VELNETIX {
	/// <summary>
	/// Converter type for serializing Nullable TimeSpan types to and from JSON objects.
	/// </summary>
	public class NullableTimeSpanConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(TimeSpan?);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			bool parsedValid = true;
			string jsonString = (string)reader.Value;
			if( !string.IsNullOrEmpty( jsonString ) ) {
				// this should be in the format of Minutes:Seconds:Milliseconds e.g. 1:15.20 = 1 minute, 15 seconds and 20 milliseconds
				// this should be used instead of the default timespan because of the hideous string representation when serialized with the default converter e.g. 15679.00:20:15.1250
				string[] jsonTimeSpanParts = jsonString.Split(new char[] { ':', '.' });
				int minutes;
				int seconds;
				int milliseconds;
				if( jsonTimeSpanParts.Length == 3 && 
					parsedValid & int.TryParse(jsonTimeSpanParts[0], out minutes) & 
					int.TryParse(jsonTimeSpanParts[1], out seconds) & 
					int.TryParse(jsonTimeSpanParts[2], out milliseconds)) {
					
					// timespans are accurate to the nearest 10,000,000 parts of a second, however only two decimal points are quoted in the json for this value
					// so we want to shift it across two orders of magnitude (0.01 vs 0.1) so it can be used
					milliseconds *= 10; 

					return new TimeSpan?( new TimeSpan(0, 0, minutes, seconds, milliseconds ) );
				}
			}
			return null;
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			throw new NotSupportedException();
		}
	}
}
