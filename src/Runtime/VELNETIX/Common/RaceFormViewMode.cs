/*
 * Three view modes numbered 0 to 2; None shares Count's value, 3, outside the valid range.
 */
namespace Briteto.VELNETIX
{
	public enum RaceFormViewMode
	{
		Summary = 0,
		Packed,
		Weekly,

		Count,
		None = Count
	}
}
