using UnityEngine;

namespace Briteto
{
	/// <summary>
	/// Component that runs TransitionManager transitions which are started without an owner.
	/// </summary>
	public class TransitionController : MonoBehaviour
	{
	}
}
