/*
 * A plain struct of four float rating fields, each defaulting to zero.
 */
namespace Briteto.VELNETIX
{
    public struct FormRating
    {
        public float adjusted;
        public float handicap;
        public float post_handicap;
        public float unadjusted;
    }
}
