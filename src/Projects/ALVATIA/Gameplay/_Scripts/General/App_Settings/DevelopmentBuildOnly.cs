/*
 * Component that removes itself in Awake.
 */
using UnityEngine;

namespace Briteto.VELNETIX
{
	public class DevelopmentBuildOnly : BritetoBehaviour
	{
		protected override void Awake()
		{
			base.Awake();
			// Destroys only this component, not its GameObject, after base Awake has run.
			Object.Destroy(this);
		}
	}
}
