/*
 * Wraps a group of particle systems as one poolable effect instance. A pool owner calls
 * InitialiseToPool to name the instance and park it, inactive, under its pool parent;
 * InitialiseToPool relies on Awake having cached the transform. Play, PlayAtPosition or
 * PlayAttached then start every emitter, and LateUpdate keeps an attached effect on its target
 * each frame. KillAndReset stops everything and returns the object to its parked state.
 */
using UnityEngine;

namespace Briteto {
	public class Effect : MonoBehaviour {
		public int PoolInstances = 0;
		public ParticleSystem[] ParticleEmitters;

		public string GroupName {
			get;
			private set;
		}

		public string PoolName {
			get;
			private set;
		}

		public void Awake() {
			cachedTransform = transform;

			for( int i = 0; i < ParticleEmitters.Length; i++ ) {
				ParticleSystem.MainModule main = ParticleEmitters[ i ].main;
				// Turning this off means the emitters start only through Play.
				if( main.playOnAwake ) {
					Debug.Log( "Particle systems controlled by EffectManager can not be set to play on awake." );
					// This causes systems to play until completion...
					main.playOnAwake = false;
				}
			}
		}

		public void InitialiseToPool( Transform originalParent, string groupName, string effectName) {
			gameObject.SetActive( false );
			PoolName = effectName;
			GroupName = groupName;
			this.originalParent = originalParent;

			cachedTransform.SetParent( originalParent );
		}

		public void Play() {
			for( int i = 0; i < ParticleEmitters.Length; i++ ) {
				ParticleEmitters[ i ].Play();
			}
		}

		public void PlayAtPosition( Vector3 position ) {
			cachedTransform.position = position;
			Play();
		}

		public void PlayAttached( Transform transform) {
			PlayAttached( transform, Vector3.zero, false );
		}

		public void PlayAttached( Transform transform, Vector3 vectorOffset, bool localSpaceOffset = false ) {
			attachedTransform = transform;
			attachedOffset = vectorOffset;
			attachedOffsetIsLocalSpace = localSpaceOffset;

			UpdateEffectPosition();
			Play();
		}

		public bool IsFinished() {
			for( int i = 0; i < ParticleEmitters.Length; i++ ) {
				// Null emitters are skipped, so an empty or all-null array counts as finished.
				if( ParticleEmitters[i] != null && ParticleEmitters[ i ].IsAlive() ) {
					return false;
				}
			}

			return true;
		}

		private void UpdateEffectPosition() {
			if( attachedTransform != null ) {
				cachedTransform.rotation = attachedTransform.rotation;
				cachedTransform.position = attachedTransform.position;

				if( attachedOffsetIsLocalSpace ) {
					// The local offset is added in the effect's parent space after the world
					// position is copied, not in the target's space.
					cachedTransform.localPosition += attachedOffset;
				} else {
					cachedTransform.position += attachedOffset;
				}

				// The target's world scale becomes the effect's local scale.
				cachedTransform.localScale = attachedTransform.lossyScale;
			}
		}

		private void LateUpdate() {
			UpdateEffectPosition();
		}

		public void Stop( bool immediately = false ) {
			for( int i = 0; i < ParticleEmitters.Length; i++ ) {
				ParticleEmitters[ i ].Stop( true );

				// A normal stop keeps the attachment, so existing particles keep following the
				// target as they die out. An immediate stop also clears them and detaches the
				// effect.
				if( immediately ) {
					ParticleEmitters[ i ].Clear( true );
					attachedTransform = null;
				}
			}
		}

		public void KillAndReset() {
			Stop( true );

			if( cachedTransform.parent != originalParent ) {
				cachedTransform.SetParent( originalParent );
			}

			// The position is reset in world space, while rotation and scale are reset in local
			// space.
			cachedTransform.position = Vector3.zero;
			cachedTransform.localEulerAngles = Vector3.zero;
			cachedTransform.localScale = Vector3.one;

			gameObject.SetActive( false );
		}

		private Transform originalParent;
		private Transform cachedTransform;

		private Transform attachedTransform;
		private Vector3 attachedOffset;
		private bool attachedOffsetIsLocalSpace;

		private void OnDestroy() {
		}

		public bool IsLoopingEffect() {
			for( int i = 0; i < ParticleEmitters.Length; i++ ) {
				// Returns true if any emitter loops, and false for an empty array.
				if( ParticleEmitters[i].main.loop ) {
					return true;
				}
			}
			return false;
		}
	}
}
