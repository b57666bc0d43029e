using UnityEngine;

namespace Briteto
{
	/// <summary>
	/// The framework's string hashing, the same hash as Animator.StringToHash so that both can be compared.
	/// </summary>
	public static class HashId
	{
		public static int HashString(string value, bool ignoreCase)
		{
			return Animator.StringToHash(ignoreCase ? value.ToLowerInvariant() : value);
		}
	}
}
