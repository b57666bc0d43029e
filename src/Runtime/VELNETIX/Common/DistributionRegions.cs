/*
 * Enumerates deployment regions; None aliases Invalid (0), and Unknown aliases Count (8).
 */
namespace Briteto.VELNETIX
{
	public enum DistributionRegion
	{
		Invalid,
		Localhost,
		LocalNetwork,
		Development,
		Australia,
		AustraliaStaging,
		Japan,
		NorthAmerica,
		Count,
		Unknown = Count,
		None = Invalid
	}
}
