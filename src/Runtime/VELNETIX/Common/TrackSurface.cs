/*
 * Unknown at zero; Dirt, Turf and Synthetic at 1 to 3; Count at 4.
 */
namespace Briteto.VELNETIX
{
    public enum TrackSurface
    {
        Unknown = 0,
        Dirt,
        Turf,
        Synthetic,
        Count
    }
}
