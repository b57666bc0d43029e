namespace Briteto.VELNETIX
{
	/// <summary>
	/// Enumeration defining weight unit types
	/// </summary>
	public enum WeightUnits
	{
		/// <summary>
		/// Invalid
		/// </summary>
		Unset = -1,

		/// <summary>
		/// kilogram
		/// </summary>
		Kilograms = 0,

		/// <summary>
		/// pound
		/// </summary>
		Pounds,

		/// <summary>
		/// Number of content
		/// </summary>
		Count
	};
}
