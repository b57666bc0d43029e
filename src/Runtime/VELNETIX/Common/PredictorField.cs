/*
 * Count (3) tallies only the first three fields; HorseNo, CumulativeOdds and DisplayedOdds (4 to
 * 6) fall outside that range.
 */
namespace Briteto.VELNETIX
{
	public enum PredictorField
	{
		TimeAvg,
		BarrierNumber,
		WeightCarried,

		Count,

		HorseNo,
		CumulativeOdds,
		DisplayedOdds
	}
}
