using Newtonsoft.Json;
using UnityEngine;

namespace Briteto.VELNETIX
{
    /// <summary>
    /// wrapper class for holding a distance quantity (e.g. 500) and distancemeasure (e.g. Metres).
    /// </summary>
    public class Distance
    {
        [JsonProperty]
        [JsonConverter(typeof(StringEnumConverterWithDefault))]
        private DistanceUnits unit = DistanceUnits.Unset;

        [JsonProperty]
        private float amount;
		
		[JsonIgnore]
        public DistanceUnits DefaultUnit
        {
            get
            {
                return unit;
            }
        }

        /// <summary>
        /// checks if the measure is set to a valid unit and the distance is not 0, if not its an invalid distance
        /// </summary>
        /// <returns></returns>
        public bool HasValidDistance()
        {
            return amount != 0f && unit != DistanceUnits.Unset && unit != DistanceUnits.Count;
        }


        /// <summary>
        /// get the distance in SI unit - meters returns 0 if not a valid distance measure.
        /// </summary>
        /// <returns></returns>
        public float GetDistanceSIUnit()
        {
            return GetDistance(DistanceUnits.Metres);
        }

        /// <summary>
        /// get the distance desired unit
        /// </summary>
        /// <param name="desiredUnits"></param>
        /// <returns></returns>
        public float GetDistance(DistanceUnits desiredUnits)
        {
            if (unit != desiredUnits)
                return unit.ConvertToDistanceUnits(amount, desiredUnits);

            return amount;
        }

        /// <summary>
        /// prints a human readable string (does not take localised distance unit strings into account)
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return $"{string.Format("{0:N}", amount)} {unit}";
        }

        /// <summary>
        /// gets the distance measure in the units set in the localisation
        /// </summary>
        /// <param name="distanceUnits"></param>
        /// <returns></returns>
        public float GetDistance(out DistanceUnits distanceUnits)
        {
            DistanceUnits localisationUnit = DistanceUnits.Unset;

            Profile profile = ProfileManager.Active;

            if (profile != null)
                localisationUnit = profile.DistanceUnits;

            if (localisationUnit.IsValidDistanceUnit())
            {
                distanceUnits = localisationUnit;
                return GetDistance(distanceUnits);
            }
            distanceUnits = unit;
            return amount;
        }
	}
}
