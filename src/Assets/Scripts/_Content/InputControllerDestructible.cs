/*
 * Carries the destroy flag set by ActorBrainDestructible and the force stored by
 * ActorDestructible.
 */
using Briteto.ContentLibrary.InputModule;
using UnityEngine;

namespace Briteto.ContentLibrary {
    public class InputControllerDestructible : BritetoInputController {
		public bool ButtonDestroy {
			get;
			set;
		}

		public ForceDescription DestroyForceDescription {
			get;
			set;
		}
    }

}
