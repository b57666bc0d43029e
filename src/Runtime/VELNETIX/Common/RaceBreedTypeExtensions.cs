/*
 * An empty class in the shared namespace that declares no fields or methods.
 */
namespace Briteto.VELNETIX
{
    public class RaceBreedTypeExtensions
    {
    }
}
