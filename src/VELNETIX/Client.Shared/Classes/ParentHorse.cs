/*
 * Pairs a parent horse's name and country, which cannot be set from outside the struct;
 * JsonProperty lets the JSON serializer fill the private setters.
 */
using Newtonsoft.Json;

namespace Briteto.VELNETIX
{
    public struct ParentHorse
    {
        [JsonProperty]
        public string Name { get; private set; }
        [JsonProperty]
        public string Country { get; private set; }

        public ParentHorse(string name, string country)
        {
            this.Name = name;
            this.Country = country;
        }
    }
}
