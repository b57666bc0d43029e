using Newtonsoft.Json;
using UnityEngine;

namespace Briteto.VELNETIX
{
    /// <summary>
    /// container class for storing a weight and its units.
    /// </summary>
    public class Weight
    {
        [JsonProperty]
        [JsonConverter(typeof(StringEnumConverterWithDefault))]
        private WeightUnits unit = WeightUnits.Unset;

        [JsonProperty]
        private float Amount;

        [JsonIgnore]
        public WeightUnits DefaultUnit
        {
            get
            {
                return unit;
            }
        }

        public Weight(float amount, WeightUnits unit)
        {
            if (unit == WeightUnits.Unset || unit == WeightUnits.Count)
                FF7Debug.LogError("Invalid weight type set!");

            Amount = amount;
            this.unit = unit;
        }

        /// <summary>
        /// get the weight in the specified unit (e.g. instead of default it can be Kg or lbs)
        /// </summary>
        /// <param name="desiredUnits"></param>
        /// <returns></returns>
        public float GetWeightInUnits(WeightUnits desiredUnits)
        {
            if (desiredUnits != unit)
                return unit.ConvertUnits(Amount, desiredUnits);
            else return Amount;
        }

        /// <summary>
        /// get the weight in SI units (in Kg);
        /// </summary>
        /// <returns></returns>
        public float GetWeightSIUnit()
        {
            return GetWeightInUnits(WeightUnits.Kilograms);
        }

        /// <summary>
        /// gets the weight in the localisation unit. will return the units set this weight is using if no localisation has been set.
        /// </summary>
        /// <param name="weightUnits"></param>
        /// <returns></returns>
        public float GetWeight(out WeightUnits weightUnits)
        {
            WeightUnits localisationUnit = WeightUnits.Unset;

            Profile profile = ProfileManager.Active;
            if (profile != null)
                localisationUnit = profile.WeightUnits;

            if (localisationUnit.IsValidWeightUnit())
            {
                weightUnits = localisationUnit;
                return GetWeightInUnits(weightUnits);
            }
            else
            {
                weightUnits = unit;
                return Amount;
            }
        }
    }
}
