using System;
using UnityEngine;

namespace Briteto.ContentLibrary
{
    public static class UtilityRandom
    {
        /// <summary>
        /// Returns -1 or 1
        /// </summary>
        public static int Sign ()
        {
            // Range(0, 2) gives 0 or 1, and times 2 minus 1 maps these to -1 and 1.
            return ( UnityEngine.Random.Range ( 0, 2 ) * 2 ) - 1;
        }

        /// <summary>
        /// Returns a randome True or False based on a 50% chance.
        /// </summary>
        public static bool RandomBool ()
        {
            return UnityEngine.Random.Range ( 0, 2 ) == 0;
        }

        /// <summary>
        /// Returns a random True or False between 0 and 1
        /// </summary>
        public static bool Chance ( float odds )
        {
            // Random.value can be exactly 0 or 1, so these checks make odds of 0 never pass and
            // odds of 1 always pass.
            if(odds <= 0f ) { return false; }
            if ( odds >= 1f) { return true; }

            return UnityEngine.Random.value <= odds;
        }

        /// <summary>
        /// Returns a random enum based on a generic type.
        /// </summary>
        /// <typeparam name="T">An enum type.</typeparam>
        /// <returns>A random enum value of the specified type.</returns>
        public static T RandomEnum<T> () where T : struct, IConvertible
        {
            Type type = typeof ( T );
            if ( type.IsEnum )
            {
                Array values = Enum.GetValues ( type );
                // GetValues lists every named member, so members sharing a number are picked more
                // often. An enum with no members makes GetValue throw.
                int randomIndex = UnityEngine.Random.Range ( 0, values.Length );
                return ( T ) values.GetValue ( randomIndex );
            }

            // Return default(T) if T is not an enum type.
            return default ( T );
        }

        /// <summary>
        /// Returns a random amount of enums in an array based on a count and by one enum type.
        /// </summary>
        /// <typeparam name="T">An enum type.</typeparam>
        /// <returns>A random array of enums values of the specified type.</returns>
        public static T[] RandomEnums<T> ( int count ) where T : struct, IConvertible
        {
            Type type = typeof ( T );
            // For a non-enum T the array comes back filled with default values, and a negative
            // count throws.
            T [] values = new T [ count ];

            if ( type.IsEnum )
            {
                Array array = Enum.GetValues ( type );
                int validValues = array.Length;

                for ( int i = 0 ; i < count ; i++ )
                {
                    int randomIndex = UnityEngine.Random.Range ( 0, validValues );
                    values [ i ] = ( T ) array.GetValue ( randomIndex );
                }
            }

            return values;
        }

        public static T RandomValueFromList<T> ( params T [] objects )
        {

            return objects.RandomValue ();
        }

        /// <summary>
        /// Calls the random function with the provided seed.
        /// </summary>
        public static T Seeded<T> ( int seed, Func<T> action )
        {
            // Random number states.
            UnityEngine.Random.State rand_state;
            // Cache the current state.
            rand_state = UnityEngine.Random.state;
            // Give provided seed to the random function instead.
            UnityEngine.Random.InitState ( seed );

            // Output the current function with the seed.
            var returnValue = action ();

            // Return the state.
            UnityEngine.Random.state = rand_state;

            // The global state has already been restored here, so unseeded calls after this
            // continue the sequence they had before.
            return returnValue;
        }

        // Random.Range with ints is exclusive on the max
        // To make an inclusive range we just add 1 to the max
        public static int RangeInclusive ( int minInclusive, int maxInclusive )
        {
            // With maxInclusive of int.MaxValue the plus one overflows.
            return UnityEngine.Random.Range ( minInclusive, maxInclusive + 1 );
        }

        public static int RangeInclusive ( int minInclusive, int maxInclusive, int seed )
        {
            // The same seed and bounds always give the same result.
            return Seeded ( seed, delegate { return RangeInclusive ( minInclusive, maxInclusive ); } );
        }

        public static int Range ( int minInclusive, int maxExclusive, int seed )
        {
            return Seeded ( seed, delegate { return UnityEngine.Random.Range ( minInclusive, maxExclusive ); } );
        }

        public static float Range ( float minInclusive, float maxExclusive, int seed )
        {
            return Seeded ( seed, delegate { return UnityEngine.Random.Range ( minInclusive, maxExclusive ); } );
        }

        public static int RangeNoRepeat ( int minInclusive, int maxExclusive, int previousValue )
        {
            if ( minInclusive == maxExclusive )
            {
                return minInclusive;
            }

            if ( !previousValue.IsInRange ( minInclusive, maxExclusive ) )
            {
                return UnityEngine.Random.Range ( minInclusive, maxExclusive );
            }

            // Draws from one value fewer, then moves results at or above previousValue up by one
            // to skip it. Example: range [0, 5) with previous 2 draws from 0 to 3, and 2 becomes 3
            // and 3 becomes 4, giving {0, 1, 3, 4}.
            int value = UnityEngine.Random.Range ( minInclusive, maxExclusive - 1 );
            if ( previousValue.IsInRange ( minInclusive, maxExclusive ) && value >= previousValue )
            {
                return value + 1;
            }

            return value;
        }

        
        public static int RangeNoRepeat ( int minInclusive, int maxExclusive, int previousValue, int seed )
        {
            return Seeded ( seed, delegate { return RangeNoRepeat ( minInclusive, maxExclusive, previousValue ); } );
        }


        /// <summary>
        /// Once an instance has returned every value in the domain randomly once, it resets and can return those values again. No value is returned repeated twice, until it returns every other value again, where it can repeat itself.
        /// </summary>
        public struct RangeNoRepeatAll
        {
            /// <summary>
            /// Being a struct, each copy keeps its own currentIndex, so read and advance it through
            /// one variable.
            /// </summary>
            private int[] shuffledValues;
            private int currentIndex;
            private int valueCount;

            public const int DefaultValue = 0;
            public const int InvalidIndex = -1;

            public int Count
            {
                get
                {
                    return valueCount;
                }
            }

            public int Value
            {
                get
                {
                    if ( valueCount == 0 )
                    {
                        return DefaultValue;
                    }

                    // Reading Value before any NextValue makes the first element current, so the
                    // following NextValue returns the second element. Without that read, NextValue
                    // returns the first.
                    if ( currentIndex == InvalidIndex )
                    {
                        currentIndex = 0;
                    }

                    return shuffledValues [ currentIndex ];
                }
            }

            public int NextValue
            {
                get
                {
                    ++currentIndex;
                    if ( currentIndex >= valueCount )
                    {
                        // The last value of the finished pass goes to ShuffleNoRepeat so that the
                        // new order can avoid starting with it.
                        ShuffleValues ( shuffledValues [ valueCount - 1 ] );
                        // Reset after the shuffle, because ShuffleValues sets the index back to
                        // InvalidIndex. With a count of 1 there is no reshuffle and the single
                        // value repeats.
                        currentIndex = 0;
                    }

                    return shuffledValues [ currentIndex ];
                }
            }

            /// <summary>
            /// Covers 0 up to maxExclusive. A negative argument is swapped, so -3 gives -3, -2 and
            /// -1.
            /// </summary>
            public RangeNoRepeatAll ( int maxExclusive )
            {
                int minInclusive = 0;
                int maxInclusive = maxExclusive;
                if ( minInclusive > maxInclusive )
                {
                    MathCL.Swap ( ref minInclusive, ref maxInclusive );
                }

                valueCount = maxInclusive - minInclusive;
                // Empty and one-value ranges only warn. The struct is still built, and when empty,
                // Value returns DefaultValue.
                if ( valueCount <= 1 )
                {
                    Debug.LogWarning ( "RangeNoRepeatAll: No range to randomly select values from" );
                }

                shuffledValues = new int [ valueCount ];
                currentIndex = InvalidIndex;

                for ( int i = 0 ; i < valueCount ; ++i )
                {
                    shuffledValues [ i ] = minInclusive + i;
                }

                // The first shuffle passes DefaultValue as the value to avoid.
                ShuffleValues ();
            }

            /// <summary>
            /// Example: (5, 2) is swapped to 2 up to 5 exclusive, which gives the three values 2, 3
            /// and 4.
            /// </summary>
            public RangeNoRepeatAll ( int minInclusive, int maxExclusive )
            {
                int minInclusive2 = minInclusive;
                int maxInclusive = maxExclusive;
                if ( minInclusive2 > maxInclusive )
                {
                    MathCL.Swap ( ref minInclusive2, ref maxInclusive );
                }

                valueCount = maxInclusive - minInclusive2;
                if ( valueCount <= 1 )
                {
                    Debug.LogWarning ( "RangeNoRepeatAll: No range to randomly select values from" );
                }

                shuffledValues = new int [ valueCount ];
                currentIndex = InvalidIndex;

                for ( int i = 0 ; i < valueCount ; ++i )
                {
                    shuffledValues [ i ] = minInclusive2 + i;
                }

                ShuffleValues ();
            }

            public void ShuffleValues ( int lastValue = DefaultValue )
            {
                if ( 1 < valueCount )
                {
                    shuffledValues = shuffledValues.ShuffleNoRepeat ( lastValue );
                    currentIndex = InvalidIndex;
                }
            }
        }

        /// <summary>
        /// Once an instance has returned every value in the domain randomly once, it resets and can return those values again. No value is returned repeated twice, until it returns every other value again, where it can repeat itself.
        /// </summary>
        public struct RangeNoRepeatAll<T>
        {
            private T[] shuffledValues;
            private int currentIndex;
            private int valueCount;

            public const int InvalidIndex = -1;

            public int Count
            {
                get
                {
                    return valueCount;
                }
            }

            public T Value
            {
                get
                {
                    if ( valueCount == 0 )
                    {
                        return default ( T );
                    }

                    if ( currentIndex == InvalidIndex )
                    {
                        currentIndex = 0;
                    }

                    return shuffledValues [ currentIndex ];
                }
            }

            public T NextValue
            {
                get
                {
                    ++currentIndex;
                    if ( currentIndex >= valueCount )
                    {
                        ShuffleValues ( shuffledValues [ valueCount - 1 ] );
                        currentIndex = 0;
                    }

                    return shuffledValues [ currentIndex ];
                }
            }

            public RangeNoRepeatAll ( T[] values )
            {
                // With a count of 1 or less ShuffleValues leaves the index alone, so it stays 0
                // rather than InvalidIndex.
                currentIndex = 0;
                shuffledValues = values;
                valueCount = values.Length;
                if ( valueCount <= 1 )
                {
                    Debug.LogWarning ( "No range to randomly select values from" );
                }

                ShuffleValues ();
            }

            public void ShuffleValues ()
            {
                Debug.LogWarning ( "ShuffleValues" );
                if ( 1 < valueCount )
                {
                    shuffledValues = shuffledValues.Shuffle ();
                    currentIndex = InvalidIndex;
                }
            }

            public void ShuffleValues ( T lastValue )
            {
                Debug.LogWarning ( "ShuffleValues(T lastValue)" );
                if ( 1 < valueCount )
                {
                    shuffledValues = shuffledValues.ShuffleNoRepeat ( lastValue );
                    currentIndex = InvalidIndex;
                }
            }
        }
    }
}
