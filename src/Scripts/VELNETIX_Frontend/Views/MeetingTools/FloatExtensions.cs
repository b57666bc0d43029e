/*
 * Rounds a float to the given decimals through double Math.Round.
 */
using System;

namespace Briteto
{
    public static class FloatExtensions
    {
        public static float Round(this float value, int decimals)
        {
            return (float)Math.Round(value, decimals);
        }
    }
}
