/*
 * Reads JSON into any type either by passing a bare number to the type's float-taking constructor,
 * or by populating an object from the JSON when that fails; writing emits the value unchanged.
 */
using Newtonsoft.Json;

namespace Briteto.VELNETIX {
    public class LegacyFloatDataConverter : JsonConverter
    {
        public override bool CanConvert (System.Type objectType)
        {
            return true;
        }
		
        public override bool CanRead
        {
            get { return true; }
        }
		
        public override object ReadJson (JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
        {
            try {
                float floatValue;
                // A scalar token such as 2.5 or "2.5" parses here, while an object's start token
                // has a null Value and goes straight to the populate path.
                if (reader.Value != null && float.TryParse (reader.Value.ToString (), out floatValue)) {
                    return System.Activator.CreateInstance (objectType, floatValue);
                }
            } catch (System.MissingMethodException) {
                FF7Debug.LogErrorFormat ("Class {0} requires a constructor that takes a float", objectType.ToString ());
            } catch (System.Exception ex) {
                FF7Debug.LogException (ex);
            }
			
            // This is reached when parsing or construction fails. A missing existing instance is
            // made by the serializer's default creator for the type.
            existingValue = existingValue ?? serializer.ContractResolver.ResolveContract (objectType).DefaultCreator ();
            serializer.Populate (reader, existingValue);
            return existingValue;
        }
		
        public override void WriteJson (JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue (value);
        }
    }
}
