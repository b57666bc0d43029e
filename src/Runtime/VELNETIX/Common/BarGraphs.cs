namespace Briteto.VELNETIX
{
	/// <summary>
	/// Named bar graph modes of the historical bets screen: the track configuration is the day-interval mode, the one whose
	/// interval slider picks how many days each bar sums.
	/// </summary>
	public static class BarGraphs
	{
		public const GraphManager.BarGraphMode TrackConfiguration = GraphManager.BarGraphMode.DAYS;
	}
}
