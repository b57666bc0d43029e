/*
 * Holds an affiliate event id as a name, a type name and a JSON string, and deserialises the data
 * into an object of that type when it is constructed. Both constructors end by calling
 * SetAffiliateDataObject, and GetEventId, IsDataValid and ToDebugString then read that cached
 * object. A deserialisation failure is logged and leaves the object null.
 */
using Newtonsoft.Json;
using System;

namespace Briteto.VELNETIX
{
    /// <summary>
    /// This class stores a serialised affiliate event Id. 
    /// Use this class to store the event id as a string, then call GetEventId to unpack the 
    /// data into an event id object.
    /// </summary>
    public class AffiliateEventIdContainer
    {
        [JsonIgnore]
        private object affiliateDataObject;

        public string Name { get; private set; }
        public string Data { get; private set; }
        public string Type { get; private set; }
        
        [JsonIgnore]
        public Type DataType { get; private set; }

        [JsonConstructor]
        public AffiliateEventIdContainer(string name, string type, string data)
        {
            this.Name = name;
            this.Data = data;
            this.Type = type;
            // DataType is null when the name can't be resolved, and a type not derived from
            // AffiliateEventId is also set to null, so no object gets deserialised.
            DataType = System.Type.GetType(Type);
            if (DataType != null && !typeof(AffiliateEventId).IsAssignableFrom(DataType))
            {
                DataType = null;
            }
            SetAffiliateDataObject();
        }

        public AffiliateEventIdContainer(string name, Type dataType, string data)
        {
            this.Name = name;
            this.Data = data;
            this.DataType = dataType;
            this.Type = dataType.FullName;
            SetAffiliateDataObject();
        }

        private void SetAffiliateDataObject()
        {
            try
            {
                if (DataType != null)
                {
                    affiliateDataObject = JsonConvert.DeserializeObject(this.Data, DataType);
                }
            }
            catch
            {
                FF7Debug.LogError($"Unable to deserialse affiliate data for {Name}");
            }
        }

        public T GetEventId<T>()
        {
            // Returns default(T) when the data is missing or T isn't assignable from the stored
            // type, so asking for an unrelated type gives null or zero rather than throwing.
            if (DataType != null && affiliateDataObject != null && typeof(T).IsAssignableFrom(DataType))
            {
                return (T)affiliateDataObject;
            }
            return default(T);
        }

        public bool IsDataValid()
        {
            return affiliateDataObject != null;
        }

        public string ToDebugString()
        {
            var meetingId = (AffiliateEventId)affiliateDataObject;
            if (meetingId != null)
            {
                return $"{Name} ({meetingId.ToDebugString()})";
            }
            // With no deserialised data, only the name is returned.
            return Name;
        }
    }
}
