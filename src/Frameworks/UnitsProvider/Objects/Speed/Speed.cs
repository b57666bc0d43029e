/*
 * Holds a speed amount and its unit as private JSON fields, with the unit written as an enum name,
 * and converts it to other units through the SpeedUnits extensions.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace Briteto.VELNETIX
{
    public class Speed
    {
        /// <summary>
        /// Used when deserializing: unit stays Unset and amount stays 0 until the JSON fields are
        /// filled.
        /// </summary>
        [JsonConstructor]
        public Speed() { }

        /// <summary>
        /// A bare amount is taken to be in metres per second.
        /// </summary>
        public Speed(float amount)
        {
            this.amount = amount;
            unit = SpeedUnits.MetersPerSecond;
        }

        public Speed(float amount, SpeedUnits unit)
        {
            this.amount = amount;
            this.unit = unit;
        }

        [JsonProperty]
        [JsonConverter(typeof(StringEnumConverterWithDefault))]
        private SpeedUnits unit = SpeedUnits.Unset;

        [JsonProperty]
        private float amount;

        [JsonIgnore]
        public SpeedUnits DefaultSpeedUnit
        {
            get
            {
                return unit;
            }
        }

        /// <summary>
        /// checks if the measure is set to a valid unit
        /// </summary>
        /// <returns></returns>
        public bool HasValidUnits()
        {
            return unit != SpeedUnits.Unset && unit != SpeedUnits.Count;
        }

        /// <summary>
        /// get the speed in the desired unit
        /// </summary>
        /// <param name="desiredUnits"></param>
        /// <returns></returns>
        public float GetSpeed(SpeedUnits desiredUnits)
        {
            // A matching unit returns the stored amount as it is. Otherwise the conversion returns
            // 0 and logs an error if either unit is Unset or Count.
            if (unit != desiredUnits)
                return unit.ConvertUnits(amount, desiredUnits);

            return amount;
        }
    }
}
