// Stand-in for Unity: Random, a seedable generator on System.Random (seed 0 at start, so runs repeat).
using System;
namespace UnityEngine
{
    public static class Random
    {
        // A saved point of the sequence: the seed and how many values were drawn since.
        public struct State
        {
            internal int seed;
            internal long draws;
        }

        static int seed;
        static long draws;
        static System.Random generator = new System.Random(0);

        public static void InitState(int seed)
        {
            Random.seed = seed;
            draws = 0;
            generator = new System.Random(seed);
        }

        public static State state
        {
            get => new State { seed = seed, draws = draws };
            set
            {
                InitState(value.seed);
                while (draws < value.draws) Next();
            }
        }

        static double Next()
        {
            draws++;
            return generator.NextDouble();
        }

        // From 0 to 1, both inclusive.
        public static float value => (float)Next();

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive <= minInclusive) return minInclusive;
            return (int)(minInclusive + (long)Math.Floor(Next() * ((long)maxExclusive - minInclusive)));
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                double z = Range(-1f, 1f), angle = Range(0f, 2f * Mathf.PI), r = Math.Sqrt(1 - z * z);
                return new Vector3((float)(r * Math.Cos(angle)), (float)(r * Math.Sin(angle)), (float)z);
            }
        }
    }
}
