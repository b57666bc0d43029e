namespace Briteto.VELNETIX
{
	/// <summary>
	/// Enumeration defining temperature unit types
	/// </summary>
	public enum TemperatureUnits
	{
		/// <summary>
		/// Invalid
		/// </summary>
		Unset = -1,

		/// <summary>
		/// degrees Kelvin
		/// </summary>
		Kelvin = 0,

		/// <summary>
		/// degrees Celsius
		/// </summary>
		Celsius,

		/// <summary>
		/// degrees Fahrenheit
		/// </summary>
		Fahrenheit,

		/// <summary>
		/// Number of content
		/// </summary>
		Count
	};
}
