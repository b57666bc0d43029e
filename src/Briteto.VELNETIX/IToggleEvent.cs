/*
 * Exposes an on state that can be both read and set, for anything acting as a toggle.
 */
namespace Briteto.VELNETIX
{
	public interface IToggleEvent
	{
		bool IsOn { get; set; }
	}
}
