/*
 * Lists affiliations from None at zero; Count equals 5, the number of members before it, None
 * included.
 */
namespace Briteto.VELNETIX
{
	public enum Affilation
	{
		None = 0,
		East,
		West,
		RegionalInvitation,
		ForeignInvitation,
		Count
	}
}
