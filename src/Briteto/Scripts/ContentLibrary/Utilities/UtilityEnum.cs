/*
 * Converts strings to enum values with a fallback value, and counts enum values.
 */
using System;

namespace Briteto.ContentLibrary
{
    public static class UtilityEnum
    {
        public static T ParseDefault<T>(string enumString, T defaultEnum) where T : struct, IConvertible
        {
            // Matches defined names exactly, so the numeric string "1" is not a name and returns
            // the default. A null string throws from Enum.IsDefined.
            if (Enum.IsDefined(typeof(T), enumString) == true)
            {
                return (T)Enum.Parse(typeof(T), enumString);
            }

            return defaultEnum;
        }

        public static T TryParseIntString<T>(string intString, T defaultEnum) where T : struct, IConvertible
        {
            int intValue = default;
            if (int.TryParse(intString, out intValue) && Enum.IsDefined(typeof(T), intValue) == true)
            {
                return (T)Enum.Parse(typeof(T), intString, true);
            }

            return defaultEnum;
        }

        public static int GetNumValues<T>()
        {
            Array values = Enum.GetValues(typeof(T));
            // Returns the last value plus one. For a 0-based contiguous enum this equals the
            // count; values {0,1,5} give 6.
            return (int)values.GetValue(values.Length - 1) + 1;
        }
    }
}
