namespace Briteto.VELNETIX
{
	/// <summary>
	/// Enumeration defining track condition
	/// </summary>
	public enum TrackCondition
	{
		/// <summary>
		/// Unknown
		/// </summary>
		Unknown = 0,

		/// <summary>
		/// Fast
		/// </summary>
		AusFast1,

		/// <summary>
		/// Fast
		/// </summary>
		AusFast2,

		/// <summary>
		/// Good
		/// </summary>
		AusGood3,

		/// <summary>
		/// Good
		/// </summary>
		AusGood4,

		/// <summary>
		/// Soft
		/// </summary>
		AusSoft5,

		/// <summary>
		/// Soft
		/// </summary>
		AusSoft6,

		/// <summary>
		/// Soft
		/// </summary>
		AusSoft7,

		/// <summary>
		/// Heavy
		/// </summary>
		AusHeavy8,

		/// <summary>
		/// Heavy
		/// </summary>
		AusHeavy9,

		/// <summary>
		/// Heavy
		/// </summary>
		AusHeavy10,

		/// <summary>
		/// Synthetic
		/// </summary>
		AusSynthetic,

		/// <summary>
		/// Good
		/// </summary>
		JpnGood = 12,

		/// <summary>
		/// Slight Weight
		/// </summary>
		JpnSlightWeight,

		/// <summary>
		/// Heavy
		/// </summary>
		JpnHeavy,

		/// <summary>
		/// Bad
		/// </summary>
		JpnBad,

		/// <summary>
		/// Dirt
		/// </summary>
		UsaDFast = 16,

		/// <summary>
		/// Dirt
		/// </summary>
		UsaDWetFast,

		/// <summary>
		/// Dirt
		/// </summary>
		UsaDGood,

		/// <summary>
		/// Dirt
		/// </summary>
		UsaDSlow,

		/// <summary>
		/// Dirt
		/// </summary>
		UsaDSloppy,

		/// <summary>
		/// Dirt
		/// </summary>
		UsaDMuddy,

		/// <summary>
		/// Dirt
		/// </summary>
		UsaDHeavy,

		/// <summary>
		/// Turf
		/// </summary>
		UsaTFirm = 24,

		/// <summary>
		/// Turf
		/// </summary>
		UsaTGood,

		/// <summary>
		/// Turf
		/// </summary>
		UsaTHard,

		/// <summary>
		/// Turf
		/// </summary>
		UsaTYielding,

		/// <summary>
		/// Turf
		/// </summary>
		UsaTSoft,

		/// <summary>
		/// Dirt
		/// </summary>
		UsaDFrozen = 23,

		/// <summary>
		/// Turf
		/// </summary>
		UsaGoodToSoft = 29,

		/// <summary>
		/// Turf
		/// </summary>
		UsaGoodToFirm = 30,

		/// <summary>
		/// Synthetic
		/// </summary>
		UsaWet = 31,

		/// <summary>
		/// Synthetic
		/// </summary>
		UsaHeavy,

		/// <summary>
		/// Synthetic
		/// </summary>
		UsaDead,

		/// <summary>
		/// Synthetic
		/// </summary>
		UsaEasy = 34,

		/// <summary>
		/// Synthetic
		/// </summary>
		UsaStandard = 35,

		/// <summary>
		/// Count
		/// </summary>
		Count
	}
}
