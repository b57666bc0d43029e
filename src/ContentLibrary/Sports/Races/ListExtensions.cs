/*
 * Joins the strings with the separator between each pair; an empty list gives an empty string.
 */
using System.Collections.Generic;

namespace Briteto
{
	public static class ListExtensions
	{
		public static string ToJoinString(this List<string> list, string separator)
		{
			return string.Join(separator, list);
		}
	}
}
