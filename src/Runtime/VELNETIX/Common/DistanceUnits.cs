namespace Briteto.VELNETIX
{
	/// <summary>
	/// Enumeration defining distance unit types
	/// </summary>
	public enum DistanceUnits
	{
		/// <summary>
		/// Invalid
		/// </summary>
		Unset = -1,

		/// <summary>
		/// meter
		/// </summary>
		Metres = 0,

		/// <summary>
		/// feet
		/// </summary>
		Feet,

		/// <summary>
		/// yard
		/// </summary>
		Yard,

		/// <summary>
		/// furlong
		/// </summary>
		Furlong,

		/// <summary>
		/// mile
		/// </summary>
		Mile,

		/// <summary>
		/// Number of content
		/// </summary>
		Count
	};
}
