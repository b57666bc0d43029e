/*
 * Exposes the most negative placing code, RanOff's -7, as an int constant.
 */
namespace Briteto.VELNETIX
{
    public static class UtilityHorsePlacingValues
    {
        public const int LowestPlacingValue = (int)HorsePlacingValues.RanOff;
    }
}
