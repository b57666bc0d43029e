/*
 * Lists the app variations and converts each to a two-letter code by indexing a table that follows
 * the enum's order.
 */
namespace Briteto.VELNETIX
{
    public enum ApplicationVariation
    {
        Australia = 0,
        NorthAmerica,
        Europe,
        Japan,
        Count,
    }

    public static class ApplicationVariationExtensions
    {
        private static string[] variationCode = { "AU", "NA", "EU", "JP" };

        public static string ToVariationCode(this ApplicationVariation variation)
        {
            // Count is 4 and the table has 4 entries, so Count and any cast value outside 0–3 both
            // give "??".
            return (int)variation < 0 || (int)variation >= variationCode.Length
                ? "??"
                : variationCode[(int)variation];
        }
    }
}
