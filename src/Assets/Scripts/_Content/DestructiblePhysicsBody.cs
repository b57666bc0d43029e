/*
 * Keeps a set of rigidbody pieces hidden and kinematic until Trigger releases them. Awake turns
 * each non-null serialized rigidbody into a piece that records its starting local pose, then
 * disables it. Trigger activates the pieces, applies the force and registers them with
 * BritetoBehaviourManager, and Reset puts them back. The isTriggered flag makes Reset and
 * OnDestroy remove pieces from the manager only after Trigger has added them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Briteto.ContentLibrary {
	public class DestructiblePhysicsBody : BritetoBehaviour {

		[SerializeField] private List<Rigidbody> rigidbodies = new List<Rigidbody>();

		private List<DestructiblePhysicsBodyPiece> pieces = new List<DestructiblePhysicsBodyPiece>();
		private bool isTriggered;

		public virtual void Trigger(ForceDescription force) {

			for ( var i = 0; i < pieces.Count; ++i ) {
				var piece = pieces [i];

				piece.rigidbody.isKinematic = false;
				piece.rigidbody.gameObject.SetActive( true );

				ForceDescription.Apply( force, piece.rigidbody );

				BritetoBehaviourManager.AddRigidbody( piece.rigidbody );
			}

			isTriggered = true;
		}

		public virtual void Reset() {
			for ( var i = 0; i < pieces.Count; ++i ) {
				var piece = pieces [i];

				piece.rigidbody.transform.localPosition = piece.startPosition;
				piece.rigidbody.transform.localRotation = piece.startRotation;
				piece.rigidbody.gameObject.SetActive( false );
				piece.rigidbody.isKinematic = true;

				// Pieces are removed only after a Trigger, so the manager is never asked to remove
				// bodies it did not receive.
				if ( isTriggered ) {
					BritetoBehaviourManager.RemoveRigidbody( piece.rigidbody );
				}
			}

			isTriggered = false;
		}

		/// <summary>
		/// Returns the serialized list itself; pieces are built from it once in Awake, so later
		/// edits to the list add no pieces.
		/// </summary>
		public System.Collections.Generic.List<Rigidbody> Rigidbodies {
			get {
				return rigidbodies;
			}
		}

		protected override void OnDestroy() {
			base.OnDestroy();

			if ( isTriggered ) {
				for ( var i = 0; i < pieces.Count; ++i ) {
					BritetoBehaviourManager.RemoveRigidbody( pieces [i].rigidbody );
				}
			}
		}

		protected override void Awake() {
			base.Awake();

			for ( var i = 0; i < rigidbodies.Count; ++i ) {

				if ( rigidbodies [i] == null ) {
					Debug.LogError( "DestructiblePhysicsBody " + gameObject.name + " has a null rigidbody at index " + i );
					// A null entry is logged and skipped, so a piece's position in pieces can
					// differ from its index in rigidbodies.
					continue;
				}

				var piece = new DestructiblePhysicsBodyPiece();

				piece.rigidbody = rigidbodies [i];
				piece.meshRenderer = rigidbodies [i].GetComponent<MeshRenderer>();
				piece.collider = rigidbodies [i].GetComponent<Collider>();
                piece.startPosition = rigidbodies [i].transform.localPosition;
                piece.startRotation = rigidbodies [i].transform.localRotation;

                pieces.Add( piece );

				piece.rigidbody.gameObject.SetActive( false );
				piece.rigidbody.isKinematic = true;
			}
		}
	}

}
