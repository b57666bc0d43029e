/*
 * Value type grouping three float prices (mid, opening and starting), each zero by default.
 */
namespace Briteto.VELNETIX
{
    public struct DecimalPrices
    {
        public float mid;
        public float opening;
        public float starting;
    }
}
