/*
 * Stores a Unity Color as a JSON string that itself holds a nested JSON object of the four
 * channels; writing builds that inner text from a private struct, and reading parses it back into
 * a Color.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace Briteto.VELNETIX
{
    public class ColorConverter : JsonConverter
    {
        public override bool CanConvert(System.Type objectType)
        {
            return objectType == typeof(Color);
        }

        /// <summary>
        /// Any text that fails to parse as channel JSON becomes Color.clear (all channels zero)
        /// instead of an exception, so one bad value does not abort the whole read.
        /// </summary>
        public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
        {
            string serializedColor = (string)reader.Value;
            try
            {
                SerializableColor colorData = JsonConvert.DeserializeObject<SerializableColor>(serializedColor);
                return colorData.ToColor();
            }
            catch
            {
                return Color.clear;
            }
        }

        /// <summary>
        /// For example, opaque red is written as the string value
        /// {"R":1.0,"G":0.0,"B":0.0,"A":1.0}.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            Color color = (Color)value;
            string serCol = JsonConvert.SerializeObject(new SerializableColor(color));
            writer.WriteValue(serCol);
        }

        /// <summary>
        /// The four public fields are the names the inner JSON uses, so reading and writing must
        /// agree on them.
        /// </summary>
        private struct SerializableColor
        {
            public float R;
            public float G;
            public float B;
            public float A;

            public SerializableColor(Color baseColor)
            {
                this.R = baseColor.r;
                this.G = baseColor.g;
                this.B = baseColor.b;
                this.A = baseColor.a;
            }

            public Color ToColor()
            {
                return new Color(R, G, B, A);
            }
        }
    }
}
