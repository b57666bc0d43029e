/*
 * Six form data types numbered 0 to 5; None shares Count's value, 6.
 */
namespace Briteto.VELNETIX
{
	public enum RaceFormDataType
	{
		Position = 0,
		Distance,
		Weight,
		Condition,
		TrackLocation,
		Margin,

		Count,
		None = Count
	}
}
