/*
 * Describes one force as plain data so it can be stored, for example on
 * InputControllerDestructible, and applied to a Rigidbody later. Each factory sets the type and
 * only the fields that type reads. Apply switches on the type to call AddForce, AddForceAtPosition
 * or AddExplosionForce.
 */
using UnityEngine;

namespace Briteto.ContentLibrary {
	public struct ForceDescription {
		public Vector3 direction;
		public Vector3 position;

		public ForceDescriptionType type;
		public ForceMode mode;
		public float magnitude;
		public float radius;
		public float upwardsModifier;

		public static void Apply(ForceDescription force, Rigidbody rigidbody) {
			switch ( force.type ) {

			case ForceDescriptionType.Direct:
				// Direction is not normalized here, so its length also scales the force.
				rigidbody.AddForce( force.direction * force.magnitude, force.mode );
				break;

			case ForceDescriptionType.DirectPoint:
				rigidbody.AddForceAtPosition( force.direction * force.magnitude, force.position, force.mode );
				break;

			case ForceDescriptionType.Explosion:
				// Explosion ignores direction; Unity scales the push by the body's distance from
				// position within radius.
				rigidbody.AddExplosionForce( force.magnitude, force.position, force.radius, force.upwardsModifier, force.mode );
				break;
			}
		}

		/// <summary>
		/// A zero-magnitude Direct force. Apply then adds a zero vector using the default
		/// ForceMode, Force.
		/// </summary>
		public static ForceDescription None() {
			return new ForceDescription {
				type = ForceDescriptionType.Direct,
				magnitude = 0f
			};
		}

		public static ForceDescription Direct(Vector3 direction, float magnitude, ForceMode mode = ForceMode.Impulse) {
			return new ForceDescription {
				type = ForceDescriptionType.Direct,
				direction = direction,
				magnitude = magnitude,
				mode = mode
			};
		}

		public static ForceDescription DirectPoint(Vector3 direction, float magnitude, Vector3 worldPosition, ForceMode mode = ForceMode.Impulse) {
			return new ForceDescription {
				type = ForceDescriptionType.DirectPoint,
				direction = direction,
				magnitude = magnitude,
				position = worldPosition,
				mode = mode
			};
		}

		public static ForceDescription Explosion(float magnitude, float radius, Vector3 center, float upwardsModifier = 0f, ForceMode mode = ForceMode.Impulse) {
			return new ForceDescription {
				type = ForceDescriptionType.Explosion,
				magnitude = magnitude,
				radius = radius,
				position = center,
				upwardsModifier = upwardsModifier,
				mode = mode
			};
		}
	}

}
