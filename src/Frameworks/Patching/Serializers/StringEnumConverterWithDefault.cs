using System;
using Newtonsoft.Json;

namespace Briteto.VELNETIX {
	/// <summary>
	/// Simple converter type for serializing Enums to and from JSON objects.
	/// This implementation requires the enum values to be strings rather than the usual integers, which allows easier consumption of most APIs for users.
	/// In addition, you can set a "default" value that will be used in the event of an error parsing the string (broken API, unexpected value) rather than
	/// throwing an exception and severing the service.
	/// </summary>
	public class StringEnumConverterWithDefault : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType.IsEnum;
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			string value = (string)reader.Value;
			try {
				// Matching ignores case. A null or unrecognised name returns existingValue instead
				// of throwing, so one bad value does not fail the whole read.
				return Enum.Parse(objectType, value, true);
			} catch {
				return existingValue;
			}
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			// Writes the enum name, not its number, so ReadJson can parse it back.
			writer.WriteValue(value.ToString());
		}
	}
}
