namespace Briteto.VELNETIX
{
	/// <summary>
	/// Enumeration defining speed unit types
	/// </summary>
	public enum SpeedUnits
	{
		/// <summary>
		/// Invalid
		/// </summary>
		Unset = -1,

		MetersPerSecond = 0,

		KilometersPerHour,

		MilesPerHour,

		/// <summary>
		/// Number of content
		/// </summary>
		Count
	};
}
