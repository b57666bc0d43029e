/*
 * Joins an array of class names into one comma-separated string, giving null when the array is
 * null or empty.
 */
namespace Briteto.VELNETIX
{
	public static class RaceClassRestrictions
    {
        public static string GetClassRestrictionDescription(string[] classes)
        {
            int length = (classes != null) ? classes.Length : 0;
            if (length == 0) return null;

            string classesFormatted = classes[0];
            // Example: {"A","B","C"} becomes "A, B" and then "A, B, C".
            for (int i = 1; i < length; i++)
            {
                classesFormatted = string.Format("{0}, {1}", classesFormatted, classes[i]);
            }
            return classesFormatted;
        }
	}
}
