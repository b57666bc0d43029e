/*
 * Holds one runner's race-card fields and derives a display number with a coupled-entry letter,
 * which is kept out of JSON.
 */
using Newtonsoft.Json;
using Briteto.VELNETIX;

namespace Briteto.VELNETIX
{
	/// <summary>
	/// Race taller data used for the classic gameplay of Challenge racing.
	/// </summary>
	public class HorseSummary
	{
		public int Number;

		public int CoupledIndex;
	 
		public string HorseName;

		public int? BarrierNo;

		public string JockeyName;

		public HorseWeight Weight;

		[System.Obsolete("Last required Client v0.58.0")]
		public bool Emergency;

		public string EmergencyIndicator;

		public string ProgramNumber { get; set; }

		[JsonIgnore]
		public string DisplayedHorseNumber {
			get {
				// CoupledIndex 2 gives 'A' - 1 + 2 = 'B', so Number 3 shows as "3B"; an index of
				// zero or less adds nothing.
				return Number.ToString() + ((CoupledIndex > 0) ? ((char)(('A' - 1) + CoupledIndex)).ToString() : string.Empty);
			}
		}
	}
}
