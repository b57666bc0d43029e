using Briteto.VELNETIX;

namespace Briteto.VELNETIX
{
    public static class TemperatureUnitsExtensions
    {
        static readonly string[] temperatureUnitLocalisationCodes =
        {
            "temperature_kelvin",
            "temperature_celsius",
            "temperature_fahrenheit"
        };

        static string[] FormatString = {
            "0",
            "0",
            "0"
        };

        public static bool IsValidTemperatureUnit(this TemperatureUnits temperatureUnits)
        {
            return temperatureUnits != TemperatureUnits.Count && temperatureUnits != TemperatureUnits.Unset;
        }

        public static string GetLocalisationCode(this TemperatureUnits temperatureUnits)
        {
            if (temperatureUnits.IsValidTemperatureUnit())
                return temperatureUnitLocalisationCodes[(int)temperatureUnits];

            return string.Empty;
        }

        /// <summary>
        /// Converts from a temperature unit back to Kelvin (SI standard)
        /// </summary>
        /// <param name="amount"></param>
        /// <param name="fromUnit"></param>
        /// <returns></returns>
        private static float ToKelvin(float amount, TemperatureUnits fromUnit)
        {

            switch (fromUnit)
            {
                case TemperatureUnits.Celsius:
                    return amount + 273.15f;
                case TemperatureUnits.Fahrenheit:
                    return (amount + 459.67f) * 5.0f / 9.0f;
                case TemperatureUnits.Kelvin:
                default:
                    return amount;
            }
        }

        /// <summary>
        /// Converts from Kelvin (SI standard) To a temperature unit
        /// </summary>
        /// <param name="amount"></param>
        /// <param name="toUnit"></param>
        /// <returns></returns>
        private static float FromKelvin(float amount, TemperatureUnits toUnit)
        {
            switch (toUnit)
            {
                case TemperatureUnits.Celsius:
                    return amount - 273.15f;
                case TemperatureUnits.Fahrenheit:
                    return (amount * 9.0f / 5.0f) - 459.67f;
                case TemperatureUnits.Kelvin:
                default:
                    return amount;
            }
        }

        /// <summary>
        /// Converts a temperature unit into another temperature unit.
        /// </summary>
        /// <param name="fromUnit"></param>
        /// <param name="amount"></param>
        /// <param name="ToUnit"></param>
        /// <returns></returns>

        public static float ConvertToTemeratureUnits(this TemperatureUnits fromUnit, float amount, TemperatureUnits ToUnit)
        {
            if (fromUnit == ToUnit)
                return amount;

            return ConvertTemperatureUnits(amount, fromUnit, ToUnit);
        }

        /// <summary>
        /// Converts a temperature unit into another temperature unit.
        /// </summary>
        /// <param name="fromUnit"></param>
        /// <param name="amount"></param>
        /// <param name="toUnit"></param>
        /// <returns></returns>
        public static float ConvertTemperatureUnits(float amount, TemperatureUnits fromUnit, TemperatureUnits toUnit)
        {
            if (fromUnit.IsValidTemperatureUnit() && toUnit.IsValidTemperatureUnit())
            {
                // convert to Kelvin (SI Units)
                float tempInKelvin = ToKelvin(amount, fromUnit);

                // then convert to the destination temperature unit
                return FromKelvin(tempInKelvin, toUnit);
            }
            else
            {
                FF7Debug.LogErrorFormat("Error converting temperature from {0} to {1}", fromUnit.ToString(), toUnit.ToString());
            }
            return 0f;
        }

        public static string GetFormatString(this TemperatureUnits fromUnit)
        {
            string formatString = "0";
            if (fromUnit.IsValidTemperatureUnit())
                formatString = FormatString[(int)fromUnit];

            return formatString;
        }
    }
}
