using UnityEngine;

namespace Briteto
{
	public static class AnimatorExtensions
	{
		/// <summary>
		/// Whether the layer is in the named state. While the layer is in a transition, the state transitioned from counts
		/// when includeCurrentWhileTransitioning is set, and the state transitioned to when includeNextWhileTransitioning is set.
		/// </summary>
		public static bool IsInState(this Animator animator, string stateName, int layerIndex = 0, bool includeCurrentWhileTransitioning = true, bool includeNextWhileTransitioning = true)
		{
			bool inTransition = animator.IsInTransition(layerIndex);
			if ((!inTransition || includeCurrentWhileTransitioning) && animator.GetCurrentAnimatorStateInfo(layerIndex).IsName(stateName))
			{
				return true;
			}
			return inTransition && includeNextWhileTransitioning && animator.GetNextAnimatorStateInfo(layerIndex).IsName(stateName);
		}
	}
}
