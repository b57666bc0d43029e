/*
 * Holds one prize entry as a type string and an integer value, and a static factory builds an
 * entry whose type is the fixed total key.
 */
namespace Briteto.VELNETIX
{
    public class Prize
    {
        public const string TotalKey = "total_value";

        public string type;
        public int value;

        public Prize(string type, int value)
        {
            this.type = type;
            this.value = value;
        }

        public static Prize CreateTotalPrizeValue(int value)
        {
            return new Prize(TotalKey, value);
        }
    }
}
