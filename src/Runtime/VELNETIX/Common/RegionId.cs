/*
 * Invalid is 0 and Count is 3; Other, at 4, lies beyond Count.
 */
namespace Briteto.VELNETIX
{
	public enum RegionId
	{
		Invalid = 0,
		AsiaPacific,
		NorthAmerica,
		Count,
		Other
	}
}
