/*
 * Enumerates five statuses, Open through Cancelled, with implicit values 0 to 4.
 */
namespace Briteto.VELNETIX.AmWager.API
{
	public enum Status
	{
		Open = 0,
		Closed,
		Post,
		Final,
		Cancelled,
	}
}
