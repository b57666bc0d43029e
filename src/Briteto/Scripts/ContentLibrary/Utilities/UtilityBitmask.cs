/*
 * Static helpers that treat an int as a set of bit flags. They build masks from bit indices, test,
 * set, clear and toggle flags, and count how many bits are set.
 */
namespace Briteto.ContentLibrary
{
    public static class UtilityBitmask
    {
        /// <summary>
        /// C# uses only the low five bits of an int shift count, so index 31 gives int.MinValue and
        /// index 32 gives 1.
        /// </summary>
        public static int ToBitFlag(int bitIndex)
        {
            return 1 << bitIndex;
        }

        public static int ToBitFlag(params int[] bitIndices)
        {
            int enumFlag = 0;
            if (bitIndices != null)
            {
                for (int i = 0, iMax = bitIndices.Length; i < iMax; ++i)
                {
                    // Example: indices {0,3} give 1|8 = 9. A null or empty array gives 0.
                    enumFlag = enumFlag | (1 << bitIndices[i]);
                }
            }

            return enumFlag;
        }

        public static bool IsSet(int value, int flags)
        {
            // True when any of the given flags is set, not only when all of them are.
            return (value & flags) != 0;
        }

        public static int Set(int value, int flags)
        {
            return value | flags;
        }

        public static int Unset(int value, int flags)
        {
            return value & ~flags;
        }

        public static int Flip(int value, int flags)
        {
            return value ^ flags;
        }

        public static int NumberOfFlagsSet(int flags)
        {
            return RecursiveNumberOfFlagsSet(flags, 0);
        }

        /// <summary>
        /// Clears bits from index 0 upward, adding 1 each time clearing changes the value, and
        /// stops once nothing is left. Example: 5 (101) gives 1+0+1 = 2.
        /// </summary>
        private static int RecursiveNumberOfFlagsSet(int flags, int bitIndex)
        {
            if (flags == 0)
            {
                return 0;
            }

            int flagTest = 1 << bitIndex;
            int testFlags = flags & ~flagTest;
            int currentBitResult = (testFlags != flags) ? 1 : 0;

            return currentBitResult + RecursiveNumberOfFlagsSet(testFlags, bitIndex + 1);
        }
    }
}
