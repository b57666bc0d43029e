/*
 * Callback signature reporting an asynchronous outcome as a success flag, a message and optional
 * string arguments.
 */
namespace Briteto.VELNETIX
{
	public delegate void AsyncFunctionComplete(bool success, string message, params string[] args);
}
