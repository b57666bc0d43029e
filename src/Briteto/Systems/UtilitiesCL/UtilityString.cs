/*
 * Joins array items into one string with a separator. The items can be filtered by a null check or
 * by a predicate, and the conditional overloads can also take a custom formatter.
 */
using System;
using System.Text;

namespace Briteto.ContentLibrary
{
    public static class UtilityString
    {
        public static string Join<T>(string separator, T [] array, bool skipNull = false)
        {
            var sb = new StringBuilder ();
            for ( int i = 0 ; i < array.Length ; i++ )
            {
                if ( array[i] == null && skipNull )
                {
                    continue;
                }

                // The separator depends on the builder's length, not the item count. So [null,
                // "a"] with skipNull false gives "a", while ["a", null, "b"] gives "a,,b".
                if ( sb.Length > 0 )
                {
                    sb.Append ( separator );
                }

                if ( array [ i ] != null )
                {
                    sb.Append ( array [ i ].ToString () );
                }
            }
            return sb.ToString ();
        }

        /// <summary>
        /// Params form, so skipNull must be written out before the items, as in Join(",", true, a,
        /// b).
        /// </summary>
        public static string Join<T>( string separator, bool skipNull = false, params T [] array )
        {
            return Join ( separator, array, skipNull );
        }
        public static string JoinConditional<T>(string separator, T [] array, Func<T, bool> conditionalCheck, int initialCapacity = -1)
        {
            // The default formatter calls ToString on each item that passes the check.
            return JoinConditional ( separator, array, conditionalCheck, x => x.ToString (), initialCapacity );
        }
        public static string JoinConditional<T>(string separator, T [] array, Func<T, bool> conditionalCheck, Func<T, string> toStringMethod, int initialCapacity = -1)
        {
            StringBuilder sb;

            // If initial capacity is provided and is a valid value (greater than zero),
            // create the StringBuilder with that initial capacity.
            if ( initialCapacity > 0 )
            {
                // A capacity of zero or less, such as the default -1, falls back to the default
                // builder.
                sb = new StringBuilder ( initialCapacity );
            }
            else
            {
                // Otherwise, create a new StringBuilder with the default capacity.
                sb = new StringBuilder ();
            }

            // A flag tracks whether anything has been appended, not the builder length. So items
            // that format to empty still get separators: "" then "b" gives ",b".
            bool hasAppended = false;
            for ( int i = 0 ; i < array.Length ; i++ )
            {
                if ( conditionalCheck ( array [ i ] ) )
                {
                    if ( hasAppended )
                    {
                        sb.Append ( separator );
                    }
                    sb.Append ( toStringMethod ( array [ i ] ) );
                    hasAppended = true;
                }
            }

            return sb.ToString ();
        }

    }
}
