using UnityEngine;

namespace Briteto.ContentLibrary
{
	/// <summary>
	/// Holds the Animator an actor body drives (BritetoActorBody requires it beside itself)
	/// </summary>
	public class BritetoAnimator : BritetoBehaviour
	{
		public Animator animator;

		protected override void Awake()
		{
			base.Awake();

			if (animator == null)
				animator = GetComponentInChildren<Animator>();
		}
	}
}
