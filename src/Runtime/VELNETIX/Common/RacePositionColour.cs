namespace Briteto.VELNETIX
{
	/// <summary>
	/// Index of a finish position's colour in GameConstants.RacePositionColours and the "Position" form grid colour scheme.
	/// </summary>
	public enum RacePositionColour
	{
		/// <summary>
		/// First is pinned to 0 so each value can index colour arrays directly.
		/// </summary>
		First = 0,
		Second,
		Third,
		Fourth,
		Unplaced
	}

	/// <summary>
	/// Names of StaticReferences' form grid colour schemes.
	/// </summary>
	public enum GridColorScheme
	{
		Default,
		Position
	}
}
