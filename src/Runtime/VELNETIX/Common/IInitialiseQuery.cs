/*
 * Exposes a read-only Initialised flag for callers to check before use.
 */
namespace Briteto.VELNETIX
{
    public interface IInitialiseQuery
    {
        bool Initialised { get; }
    }
}
