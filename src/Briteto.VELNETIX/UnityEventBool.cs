/*
 * A serializable UnityEvent that carries a bool argument.
 */
using System;
using UnityEngine.Events;

namespace Briteto.VELNETIX
{
	[Serializable]
	public class UnityEventBool : UnityEvent<bool>
	{
	}
}
