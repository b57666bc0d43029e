/*
 * Flags enum of horse colours, one bit per member from 0x02 upward so values combine with bitwise
 * OR; Unknown is zero, meaning no bits set.
 */
using System;

namespace Briteto.VELNETIX
{
	/// <summary>
	/// Defines possible horse colour types
	/// </summary>
	[Flags]
	public enum HorseColor
	{
		Unknown = 0,
		
		Sorrel = 0x02,
		Chestnut = 0x04,
		DarkChestnut = 0x08,

		Bay = 0x10,
		DarkBay = 0x20,

		Brown = 0x40,
		Black = 0x80,
		Grey = 0x100,
		White = 0x200,
		Roan = 0x400,
		
		J08 = 0x20000000,
		J09 = 0x40000000,
		/// <summary>
		/// 0x80000000 exceeds int.MaxValue, so unchecked is required; the cast yields int.MinValue,
		/// the sign bit.
		/// </summary>
		J10 = unchecked((int)0x80000000),
	}
}
