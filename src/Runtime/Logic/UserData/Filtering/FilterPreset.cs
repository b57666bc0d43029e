/*
 * A named filter setting for JSON: Name and Filter are written and read through their private
 * setters, while BuiltIn is left out.
 */
using UnityEngine;
using Newtonsoft.Json;

namespace Briteto.VELNETIX
{
    public class FilterPreset
    {
        [JsonIgnore]
        public bool BuiltIn;

        [JsonProperty]
        public string Name { get; private set; }
        [JsonProperty]
        public FilterFormData Filter { get; private set; }


        public FilterPreset( string name, FilterFormData filterData )
        {
            Name = name;
            Filter = filterData;
        }
    }
}
