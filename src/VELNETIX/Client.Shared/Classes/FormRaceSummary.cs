/*
 * Holds the name and number of a past race; IsTrial treats any name containing "trl", in any
 * letter case, as a trial.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Briteto.VELNETIX
{
    public struct FormRaceSummary
    {
        public string Name;
        public int Number;

        [System.Obsolete("Has been replaced with IsBarrierTrial in HorseForm - update file version to 4")]
        [JsonIgnore]
        public bool IsTrial { get { return !string.IsNullOrEmpty(Name) && Name.ToLower().Contains("trl"); } }
    }
}
