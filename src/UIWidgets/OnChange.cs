/*
 * Parameterless void callback type used by the collection and observable change events.
 */
namespace UIWidgets
{
	public delegate void OnChange();
}
