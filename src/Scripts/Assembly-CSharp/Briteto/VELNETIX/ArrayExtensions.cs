using Briteto.ContentLibrary;

namespace Briteto
{
    public static class ArrayExtensions
    {
        public static string JoinToString<T>(this T[] array, string separator = "", bool skipNull = false)
        {
            return UtilityString.Join(separator, array, skipNull);
        }

        /// <summary>
        /// A copy of the array in random order.
        /// </summary>
        public static T[] Shuffle<T>(this T[] array)
        {
            T[] shuffled = (T[])array.Clone();
            for (int i = shuffled.Length - 1; i > 0; i--)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                MathCL.Swap(ref shuffled[i], ref shuffled[j]);
            }
            return shuffled;
        }

        /// <summary>
        /// A copy of the array in random order that does not begin with lastValue, so that no value repeats across shuffles.
        /// </summary>
        public static T[] ShuffleNoRepeat<T>(this T[] array, T lastValue)
        {
            T[] shuffled = Shuffle(array);
            if (shuffled.Length > 1 && Equals(shuffled[0], lastValue))
            {
                MathCL.Swap(ref shuffled[0], ref shuffled[UnityEngine.Random.Range(1, shuffled.Length)]);
            }
            return shuffled;
        }

        public static T RandomValue<T>(this T[] array)
        {
            return array.Length == 0 ? default(T) : array[UnityEngine.Random.Range(0, array.Length)];
        }
    }
}
