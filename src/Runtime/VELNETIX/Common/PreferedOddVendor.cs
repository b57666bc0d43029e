/*
 * Two odds-vendor choices, 0 and 1, with Count equal to 2.
 */
namespace Briteto.VELNETIX
{
	public enum PreferedOddVendor
	{
		PreferedOddVendor1 = 0,
		PreferedOddVendor2,

        Count
	}
}
