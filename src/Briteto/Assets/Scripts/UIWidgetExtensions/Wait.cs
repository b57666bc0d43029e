using UnityEngine;

namespace Briteto
{
	/// <summary>
	/// Shared yield instructions, so that coroutines do not allocate a new one each time.
	/// </summary>
	public static class Wait
	{
		public static readonly WaitForEndOfFrame EndOfFrame = new WaitForEndOfFrame();
	}
}
