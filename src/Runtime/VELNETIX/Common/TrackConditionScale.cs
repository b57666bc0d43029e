/*
 * Unknown is zero, three scales follow at 1 to 3 as commented, and count is 4.
 */
namespace Briteto.VELNETIX
{
	public enum TrackConditionScale
	{
		Unknown = 0,
		AusTrackRatings, // 1
		JpnTrackCondition, // 2
		UsaTrackConditions, // 3

		count
	}
}
