/*
 * Enumerates four spreadsheet configurations, numbered from zero in declaration order.
 */
namespace Briteto.Spreadsheet
{
	public enum SpreadsheetConfigurationType
	{
		RaceAnalysis = 0,
		HorseForm,
		OddsComparison,
		BetHistory,
	}
}
