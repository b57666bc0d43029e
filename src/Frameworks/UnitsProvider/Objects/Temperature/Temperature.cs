using Newtonsoft.Json;

namespace Briteto.VELNETIX
{
    /// <summary>
    /// wrapper class for holding a temperature quantity (e.g. 206.5) and temperature measure(e.g. Celsius).
    /// </summary>
    /// 
    public class Temperature
    {
        [JsonProperty]
        [JsonConverter(typeof(StringEnumConverterWithDefault))]
        private TemperatureUnits unit = TemperatureUnits.Unset;

        [JsonProperty]
        private float amount;

        [JsonIgnore]
        public TemperatureUnits DefaultUnit
        {
            get
            {
                return unit;
            }
        }

        public Temperature(float amount, TemperatureUnits unit)
        {
            this.amount = amount;
            this.unit = unit;
        }

        /// <summary>
        /// checks if the measure is set to a valid unit and the temperature is not 0, if not its an invalid temperature
        /// </summary>
        /// <returns></returns>
        public bool HasValidTemperature()
        {
            return amount != 0f && unit != TemperatureUnits.Unset && unit != TemperatureUnits.Count;
        }

        /// <summary>
        /// get the temperature in SI unit - degrees kelvin returns 0 if not a valid temperature measure.
        /// </summary>
        /// <returns></returns>
        public float GetSIUnit()
        {
            return GetTemperature( TemperatureUnits.Kelvin );
        }

        /// <summary>
        /// get the temperature desired unit
        /// </summary>
        /// <param name="desiredUnits"></param>
        /// <returns></returns>
        public float GetTemperature(TemperatureUnits desiredUnits)
        {
            return unit.ConvertToTemeratureUnits(amount, desiredUnits);

        }
    }
}
