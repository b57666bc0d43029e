/*
 * Enumerates seven wager modifiers: Straight is zero and the rest follow consecutively up to 6.
 */
namespace Briteto.VELNETIX.AmWager.API
{
	public enum WagerModifier
	{
		Straight = 0,
		Wheel,
		Box,
		PowerBox,
		Leading,
		KeyWheel,
		KeyBox,
	}
}
