/*
 * Enumerates twenty-seven WebSocket command codes, TI being zero and the rest consecutive, so
 * reordering members changes their numbers.
 */
namespace Briteto.VELNETIX.AmWager.WebSockets
{
	public enum Command
	{
		TI = 0,
		TO,
		TC,
		TS,
		TD,
		TE,
		RO,
		RB,
		ES,
		URC,
		RCN,
		UC,
		RCL,
		PO,
		FI,
		RUO,
		PM,
		STI,
		STC,
		SST,
		STS,
		TIC,
		STR,
		TP,
		BAL,
		FUS,
		FUC,
	}
}
