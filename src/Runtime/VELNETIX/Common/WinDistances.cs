/*
 * Pairs a whole-number distance with a whole-number count of wins.
 */
namespace Briteto.VELNETIX
{
    public struct WinDistances
    {
        public int distance;
        public int wins;
    }
}
