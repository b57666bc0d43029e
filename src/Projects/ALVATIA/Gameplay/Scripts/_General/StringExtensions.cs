namespace Briteto
{
	public static class StringExtensions
	{
		/// <summary>
		/// The string's hash (see HashId), taken of the lower-cased string when ignoreCase is set.
		/// </summary>
		public static int ToHash(this string value, bool ignoreCase = false)
		{
			return HashId.HashString(value, ignoreCase);
		}
	}
}
