/*
 * Pairs a sectional distance with a time span that goes to and from JSON as a string of total
 * seconds, through the time property.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;

namespace Briteto.VELNETIX
{
    public struct FormSectional
    {
        public int distance;

        [JsonIgnore]
        public System.TimeSpan time;

        [JsonProperty("time")]
        public string time_ValueString
        {
            get
            {
                return time.TotalSeconds.ToString();
            }

            set
            {
                // When AsFloat gives no value, the time falls back to zero seconds instead of
                // throwing.
                double parsed = (double)HelperFunctions.AsFloat(value).GetValueOrDefault(0f);
                time = System.TimeSpan.FromSeconds(parsed);
            }
        }
    }
}
