/*
 * Stores a runner's weight in the unit it was supplied in and converts it on request. The target
 * unit comes from an explicit argument, then the active profile's preference, then the stored
 * unit, in that order. Conversions return new values and leave Total unchanged.
 */
using System;
using Briteto;
using Briteto.ContentLibrary;
using Newtonsoft.Json;

namespace Briteto.VELNETIX
{
    public class HorseWeight
    {
        public float Allocated { get; private set; }

        [JsonProperty]
        public float Total { get; private set; }

        public WeightUnits DefaultUnit => unit;
        
        [JsonProperty]
        [JsonConverter(typeof(StringEnumConverterWithDefault))]
        private WeightUnits unit = WeightUnits.Unset;

        public HorseWeight(float allocated, float total, WeightUnits weightUnits) {
            Allocated = allocated;
            Total = total;
            unit = weightUnits;
        }

        public float GetWeightInUnits(WeightUnits desiredUnits)
        {
            // Skips conversion when the units already match, so asking for kilograms when the
            // weight is stored in kilograms returns Total as is.
            return (desiredUnits != unit) ? WeightUnitsExtensions.ConvertUnits(unit, Total, desiredUnits) : Total;
        }

        public float GetWeightSIUnit()
        {
            return this.GetWeightInUnits(WeightUnits.Kilograms);
        }

        /// <summary>
        /// Falls back to the stored unit and the raw Total when there is no active profile or its
        /// unit is not valid, and reports the unit it chose through the out parameter.
        /// </summary>
        public float GetWeight(out WeightUnits weightUnits) {

            // Convert to the users preferred weight unit:
            var preferedUnits = WeightUnits.Unset;
            var profile = ProfileManager.Active;
            if (profile != null) {
                preferedUnits = profile.WeightUnits;
            }

            // If we have a valid profile weight unit use it instead?
            if (preferedUnits.IsValidWeightUnit()) {
                weightUnits = preferedUnits;
                return GetWeightInUnits(weightUnits); 
            }
            else {
                weightUnits = unit;
                return Total;
            }
        }

		public string GetWeightString(bool shortString = true, WeightUnits desiredUnits = WeightUnits.Unset)
		{
			// A valid explicit unit wins; otherwise the profile's unit is tried, then the stored
			// unit.
			if(!desiredUnits.IsValidWeightUnit()) {
				Profile profile = ProfileManager.Active;

				// If not profile do default to setting "unit".
				if (profile != null) {
					desiredUnits = profile.WeightUnits;
				}
			} 

			if (!desiredUnits.IsValidWeightUnit()) {
				desiredUnits = unit;
			}

			float weight = GetWeightInUnits(desiredUnits);
			// Formats the value with the unit's format string, then appends the unit's
			// localisation code in its short or long form depending on shortString.
			return weight.ToString(desiredUnits.GetFormatString()) + desiredUnits.GetLocalisationCode(shortString);
        }

        /// <summary>
        /// Return a new weight based on the weight in "unit" units.
        /// </summary>
        public Weight ToWeight() {
            return new Weight(Total, unit);
        }
    }
}
