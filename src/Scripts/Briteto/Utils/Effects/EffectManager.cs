/*
 * Loads effect prefabs for named groups from Resources, pre-instantiates a fixed number of each
 * into pools under an "Effects" object owned by this manager, and hands them out by name for
 * playing. Group and effect names are lowercased everywhere, so lookups ignore case. Every play
 * method goes through CreateEffect, which searches all loaded groups for a pool with that name.
 * One-shot variants and StopAndRelease start a coroutine that waits until the effect is finished,
 * then puts it back into the pool keyed by its GroupName and PoolName. A group must be added
 * before its effects can be played.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Briteto {
	public class EffectManager : Singleton<EffectManager> {


		/// <summary>
		/// Maps a lowercase group name to that group's pools, which are keyed by lowercase effect
		/// name.
		/// </summary>
		private Dictionary<string, Dictionary<string, Pool<Effect>>> effectGroups;

		private Transform EffectPoolsParent;

		protected override void Awake() {
			base.Awake();
			DontDestroy();

			var parent = new GameObject( "Effects" );
			EffectPoolsParent = parent.transform;
			EffectPoolsParent.transform.parent = transform;

			effectGroups = new Dictionary<string, Dictionary<string, Pool<Effect>>>();
		}

		protected override void OnEnable() {
		}

		protected override void OnDisable() {
		}

		public void Initialise() {
		}

		public void AddEffectGroup( string groupName ) {
			groupName = groupName.ToLower();

			// A group that is already loaded is left alone, so repeated calls never duplicate its
			// pools.
			if( effectGroups.ContainsKey( groupName ) ) {
				return;
			}

			// For example, "Combat" loads every Effect prefab under "Game/Effects/Groups/combat".
			Effect[] effects = Resources.LoadAll<Effect>( string.Format( "Game/Effects/Groups/{0}", groupName ) );

			if( effects == null ) {
				return;
			}

			var groupGameObject = new GameObject( groupName );
			var groupTransform = groupGameObject.transform;
			groupTransform.SetParent( EffectPoolsParent );

			var effectPools = new Dictionary<string, Pool<Effect>>();

			for( int g = 0; g < effects.Length; g++ ) {
				Effect effect = effects[ g ];

				// Only a warning: an empty pool is still created, and CreateEffect will then
				// report it as exhausted on every request.
				if( effect.PoolInstances == 0 ) {
					Debug.Log( string.Format( "Effect set to 0 pool instances {0}", effect.name ) );
				}

				string effectName = effect.name.ToLower();

				var poolGameObject = new GameObject( effectName );
				var poolTransform = poolGameObject.transform;
				poolTransform.SetParent( groupTransform );

				var pool = new Effect[ effect.PoolInstances ];
				for( int i = 0; i < effect.PoolInstances; i++ ) {
					pool[ i ] = (Instantiate( effect.gameObject ) as GameObject).GetComponent<Effect>();
					// The group and pool keys passed here must match what ReleaseEffect later
					// reads back, or the effect cannot be returned.
					pool[ i ].InitialiseToPool( poolTransform, groupName, effectName );
				}

				// If two prefabs in one group share a lowercase name, the later one replaces the
				// earlier pool.
				effectPools[ effectName ] = new Pool<Effect>( pool, GetEffectCallback, PutEffectCallback );
			}

			effectGroups[ groupName ] = effectPools;
		}

		public void RemoveEffectGroup( string name ) {
			name = name.ToLower();

			if( effectGroups.ContainsKey( name ) ) {
				effectGroups.Remove( name );

				// Find checks only direct children, which matches the lowercase group object
				// created in AddEffectGroup.
				Transform groupTransform = EffectPoolsParent.Find( name );
				if( groupTransform != null ) {
					Destroy( groupTransform.gameObject );
				}
			}
		}

		private Effect CreateEffect( string name ) {
			name = name.ToLower();

			Pool<Effect> pool = null;

			// Find the pool containing this effect
			foreach( var effectGroup in effectGroups ) {
				Dictionary<string, Pool<Effect>> effectPools = effectGroup.Value;

				if( effectPools.ContainsKey( name ) ) {
					pool = effectPools[ name ];
					break;
				}
			}

			// If we didn't find the pool, return null
			if( pool == null ) {
				Debug.Log( string.Format( "Unable to find effect with name {0}!", name ) );
				return null;
			}

			Effect effect = null;

			// When the pool is empty this returns null, so every caller null-checks the result.
			if( 0 < pool.Items.Count ) {
				effect = pool.Get();
			} else {
				Debug.LogError( string.Format( "Pool for effect {0} is exhausted, increase pool or reduce rate of spawn of this type of effect", name ) );
			}

			return effect;
		}

		public Effect PlayEffect( string name ) {
			Effect effect = CreateEffect( name );

			if( null != effect ) {
				effect.Play();
			}

			return effect;
		}

		public Effect PlayEffectAtPosition( string name, Vector3 position ) {
			Effect effect = CreateEffect( name );

			if( null != effect ) {
				effect.PlayAtPosition( position );
			}

			return effect;
		}

		/// <summary>
		/// Plays with no offset, in world space.
		/// </summary>
		public Effect PlayEffectAttachedToTransform( string name, Transform tranform) {
			return PlayEffectAttachedToTransform( name, tranform, Vector3.zero, false );
		}

		public Effect PlayEffectAttachedToTransform( string name, Transform tranform, Vector3 offset, bool localSpaceOffset = false ) {
			Effect effect = CreateEffect( name );

			if( null != effect ) {
				effect.PlayAttached( tranform, offset, localSpaceOffset );
			}

			return effect;
		}

		/// <summary>
		/// Nothing is returned, because the release back to the pool happens automatically.
		/// </summary>
		public void PlayEffectOneShot( string name ) {
			Effect effect = PlayEffect( name );
			if( effect != null ) {
				StartCoroutine( ReleaseRoutine( effect ) );
			}
		}

		public void PlayEffectOneShotAtPosition( string name, Vector3 position ) {
			Effect effect = PlayEffectAtPosition( name, position );
			if( effect != null ) {
				StartCoroutine( ReleaseRoutine( effect ) );
			}
		}

		public void PlayEffectOneShotAttachedToTransform( string name, Transform tranform ) {
			PlayEffectOneShotAttachedToTransform( name, tranform, Vector3.zero, false );
		}

		public void PlayEffectOneShotAttachedToTransform( string name, Transform tranform, Vector3 offset, bool localSpaceOffset = false ) {
			Effect effect = PlayEffectAttachedToTransform( name, tranform, offset, localSpaceOffset );
			if( effect != null ) {
				StartCoroutine( ReleaseRoutine( effect ) );
			}
		}

		/// <summary>
		/// The effect is dereferenced, so it must not be null; it is stopped first and released
		/// only once it reports finished.
		/// </summary>
		public void StopAndRelease( Effect effect, bool immediately = false ) {
			effect.Stop( immediately );
			StartCoroutine( ReleaseRoutine( effect ) );
		}

		private void ReleaseEffect( Effect effect ) {
			effectGroups[ effect.GroupName ][ effect.PoolName ].Put( effect );
		}

		private IEnumerator ReleaseRoutine( Effect effect ) {
			// Unity's null check also catches a destroyed effect, which ends the wait without
			// returning the effect to its pool.
			while( effect != null && !effect.IsFinished() ) {
				yield return null;
			}

			if( effect != null ) {
				ReleaseEffect( effect );
			}
		}

		#region Pool Callbacks

		private void GetEffectCallback( Effect effect ) {
			effect.gameObject.SetActive( true );
		}

		private void PutEffectCallback( Effect effect ) {
			effect.KillAndReset();
		}

		#endregion
	}
}
