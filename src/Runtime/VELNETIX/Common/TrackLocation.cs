/*
 * Unknown at zero, three locations numbered 1 to 3, and Count equal to 4.
 */
namespace Briteto.VELNETIX
{
    public enum TrackLocation
    {
        Unknown = 0,
        Metropolitan,
        Provincial,
        Country,
        Count
    }
}
