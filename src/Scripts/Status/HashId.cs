using UnityEngine;

namespace Briteto
{
	/// <summary>
	/// The framework's string hashing: spaces are removed and, with ignoreCase, the case is ignored before hashing,
	/// so that names typed with other spacing or case give the same hash.
	/// </summary>
	public static class HashId
	{
		public static int HashString(string value, bool ignoreCase)
		{
			string key = value.Replace(" ", string.Empty);
			return Animator.StringToHash(ignoreCase ? key.ToLowerInvariant() : key);
		}
	}
}
