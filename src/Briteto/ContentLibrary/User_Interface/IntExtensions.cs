namespace Briteto
{
    public static class IntExtensions
    {
        /// <summary>
        /// Whether the value lies in [minInclusive, maxExclusive), e.g. is a valid index of a collection of that length.
        /// </summary>
        public static bool IsInRange(this int value, int minInclusive, int maxExclusive)
        {
            return value >= minInclusive && value < maxExclusive;
        }

        public static string Ordinal(this int value)
        {
            return HelperFunctions.Ordinal(value);
        }
    }
}
