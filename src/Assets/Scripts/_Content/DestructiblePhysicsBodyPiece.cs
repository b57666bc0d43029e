/*
 * Groups one physics piece's rigidbody, renderer and collider with its starting position and
 * rotation.
 */
using UnityEngine;

namespace Briteto.ContentLibrary {

	public class DestructiblePhysicsBodyPiece {
		public Rigidbody rigidbody;
		public MeshRenderer meshRenderer;
		public Collider collider;
		public Vector3 startPosition = Vector3.zero;
		public Quaternion startRotation = Quaternion.identity;
	}

}
