/*
 * Gathers an actor's Rigidbody, animator, main collider and main renderer, and switches visibility
 * and collision for the main and extra parts together. Awake fetches the Rigidbody and animator,
 * runs Initialise to fill in the collider and renderer, then registers the Rigidbody with
 * BritetoBehaviourManager. OnDestroy removes that registration again. Subclasses can override
 * Initialise to ask for narrower collider or renderer types.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Briteto.ContentLibrary
{
	[RequireComponent( typeof( BritetoAnimator ) )]
	public class BritetoActorBody : BritetoBehaviour
	{
		public Rigidbody Rigidbody { get; protected set; }

		private BritetoAnimator britetoAnimator;
		protected BritetoAnimator BritetoAnimator { set { britetoAnimator = value; } }
		/// <summary>
		/// Yields null when no BritetoAnimator was found in Awake.
		/// </summary>
		public Animator Animator { get { return britetoAnimator != null ? britetoAnimator.animator : null; } }

		[SerializeField]
		protected bool hideAnimatorWarnings = true;

		[SerializeField]
		protected Renderer myRenderer;
		[SerializeField]
		protected List<Renderer> additionalRenderers = new List<Renderer>();

		[SerializeField]
		protected bool requireRenderer = true;
		public Collider Collider { get { return myCollider; } }
		public Renderer Renderer { get { return myRenderer; } }

		[SerializeField]
		protected Collider myCollider;
		[SerializeField]
		protected List<Collider> additionalColliders = new List<Collider>();

		[SerializeField]
		protected bool requireCollider = true;

		public bool IsGrounded { get; protected set; }

		protected override void Awake()
		{
			base.Awake();

			Rigidbody = GetComponent<Rigidbody>();

			BritetoAnimator = GetComponent<BritetoAnimator>();

			Initialise();

			// Bodies without a Rigidbody are never registered, so OnDestroy applies the same check
			// before removing.
			if( Rigidbody != null )
			{
				BritetoBehaviourManager.AddRigidbody( Rigidbody );
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if( Rigidbody != null )
			{
				BritetoBehaviourManager.RemoveRigidbody( Rigidbody );
			}
		}

		protected virtual void Initialise()
		{
			PopulateCollider<Collider>();
			PopulateRenderer<Renderer>();
		}

		protected void PopulateCollider<T>() where T : Collider
		{
			// An assigned collider of type T is kept; otherwise the first T on this object or its
			// children replaces it. With T as Collider, any assigned collider stays.
			if( !( myCollider is T ) && GetComponentInChildren<T>() != null )
			{
				myCollider = GetComponentInChildren<T>();
			}

			if( myCollider == null )
			{
				// A CharacterController is itself a Collider, so this fallback only matters when T
				// is a narrower type and none was found.
				myCollider = GetComponentInChildren<CharacterController>();
			}

			if( requireCollider == true && myCollider == null )
			{
				Debug.LogWarning( "Warning: BritetoActorBody without a collider.", this );
			}
		}

		protected void PopulateRenderer<T>() where T : Renderer
		{
			if( !( myRenderer is T ) && GetComponentInChildren<T>() != null )
			{
				myRenderer = GetComponentInChildren<T>();
			}

			if( requireRenderer == true && myRenderer == null )
			{
				Debug.LogWarning( "Warning: BritetoActorBody without a renderable object.", this );
			}
		}

		protected virtual void SetVisible( bool isVisible )
		{
			if( Renderer != null )
			{
				Renderer.enabled = isVisible;
			}

			// Extra renderers are switched even when there is no main renderer.
			for( int i = 0; i < additionalRenderers.Count; ++i )
			{
				additionalRenderers[ i ].enabled = isVisible;
			}
		}

		protected virtual void SetCollides( bool collides )
		{
			if( Collider != null )
			{
				Collider.enabled = collides;
			}

			for( int i = 0; i < additionalColliders.Count; ++i )
			{
				additionalColliders[ i ].enabled = collides;
			}
		}

		/// <summary>
		/// Only the direct parent is checked, not further ancestors; the result is null without a
		/// parent or matching component.
		/// </summary>
		public T GetParentActor<T>() where T : BritetoActor
		{
			Transform parent = transform.parent;

			T result = default( T );

			if( parent != null )
			{
				result = parent.gameObject.GetComponent<T>();
			}

			return result;
		}

		public List<Renderer> GetAdditionalRenderers()
		{
			// This is the live list, so a caller's changes affect what SetVisible toggles.
			return additionalRenderers;
		}
	}
}
