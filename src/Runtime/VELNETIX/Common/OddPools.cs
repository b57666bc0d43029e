/*
 * Flags enum of odds pools, one bit each, so several pools can combine in one value.
 */
using System;

namespace Briteto.VELNETIX
{
	[Flags]
	public enum OddPools
	{
		None = 0,
		Top1 = 0x01,
		Top2 = 0x02,
		Top3 = 0x04,
		Quinella = 0x08,
		Exacta = 0x10,
		Trifecta = 0x20,
		SuperFecta = 0x40,
	}
}
