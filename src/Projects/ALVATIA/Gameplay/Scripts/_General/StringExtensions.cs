namespace Briteto
{
	public static class StringExtensions
	{
		/// <summary>
		/// The string's hash (see HashId): spaces removed and, by default, case-insensitive.
		/// </summary>
		public static int ToHash(this string value, bool ignoreCase = true)
		{
			return HashId.HashString(value, ignoreCase);
		}
	}
}
