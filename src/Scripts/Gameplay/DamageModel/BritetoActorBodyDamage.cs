/*
 * Gives an actor body a switchable trigger collider for damage checks and reports the bodies it
 * overlaps to bound callbacks. Awake finds the sphere, box and capsule colliders on the object and
 * disables them. EnableCollider later turns on one shape, sizes it and optionally moves the object
 * to a named layer. OnTriggerEnter looks for a BritetoActorBody on the touching object and passes
 * it, with the collider, to the bound delegates. Bindings are dropped when the object is
 * destroyed.
 */
using UnityEngine;

namespace Briteto.ContentLibrary.DamageModule
{
    public class BritetoActorBodyDamage : BritetoActorBody
    {
        #region Members
        public delegate void OverlappedActorBodyDelegate(BritetoActorBody overlappedActorBody, Collider overlappedCollider);
        /// <summary>
        /// Multicast delegate: the Bind and Unbind methods add and remove handlers, and OnDestroy
        /// clears it.
        /// </summary>
        protected OverlappedActorBodyDelegate OnOverlappedActorBody;

        private SphereCollider sphereCollider;
        private BoxCollider boxCollider;
        private CapsuleCollider capsuleCollider;
        #endregion

        #region Lifecycle
        protected override void Awake()
        {
            base.Awake();

            // Every shape present starts disabled. If several exist, the later checks win, so
            // myCollider prefers capsule, then box, then sphere.
            sphereCollider = GetComponent<SphereCollider>();
            if (sphereCollider)
            {
                sphereCollider.enabled = false;
                myCollider = sphereCollider;
            }

            boxCollider = GetComponent<BoxCollider>();
            if (boxCollider)
            {
                boxCollider.enabled = false;
                myCollider = boxCollider;
            }

            capsuleCollider = GetComponent<CapsuleCollider>();
            if (capsuleCollider)
            {
                capsuleCollider.enabled = false;
                myCollider = capsuleCollider;
            }
        }

        protected override void OnDestroy()
        {
            // Drops all subscribers before the base teardown runs.
            ClearBindings();

            base.OnDestroy();
        }
        #endregion




        #region OverlappedActorBody Delegate
        public void BindOverlappedActorBodyDelegate(OverlappedActorBodyDelegate overlappedActorBodyDelegate)
        {
            OnOverlappedActorBody += overlappedActorBodyDelegate;
        }

        public void UnbindOverlappedActorBodyDelegate(OverlappedActorBodyDelegate overlappedActorBodyDelegate)
        {
            OnOverlappedActorBody -= overlappedActorBodyDelegate;
        }

        private void ClearBindings()
        {
            OnOverlappedActorBody = null;
        }
        #endregion





        #region Collider (Enable, Get, Tick)
        public void EnableCollider(PhysicalColliderPrimitiveType colliderPrimitiveType, Vector3 colliderExtents, string collisionLayerName)
        {
            // An empty layer name keeps the object's current layer.
            if (collisionLayerName.Length > 0)
            {
                int collisionLayer = LayerMask.NameToLayer(collisionLayerName);
                gameObject.layer = collisionLayer;
            }

            // Each case disables the other two shapes first, so only the requested shape is
            // active.
            switch (colliderPrimitiveType)
            {
                case PhysicalColliderPrimitiveType.Sphere:
                    {
                        if (boxCollider) boxCollider.enabled = false;
                        if (capsuleCollider) capsuleCollider.enabled = false;

                        sphereCollider.enabled = true;
                        // The sphere radius uses extents.x; the other components are ignored.
                        sphereCollider.radius = colliderExtents.x;
                    }
                    break;
                case PhysicalColliderPrimitiveType.Box:
                    {
                        if (sphereCollider) sphereCollider.enabled = false;
                        if (capsuleCollider) capsuleCollider.enabled = false;

                        boxCollider.enabled = true;
                        // Extents are half-sizes: for example, (1, 0.5, 2) gives a box of size (2,
                        // 1, 4).
                        boxCollider.size = colliderExtents * 2.0f;
                    }
                    break;
                case PhysicalColliderPrimitiveType.Capsule:
                    {
                        if (sphereCollider) sphereCollider.enabled = false;
                        if (boxCollider) boxCollider.enabled = false;

                        capsuleCollider.enabled = true;
                        // The capsule radius takes extents.x and its height takes extents.y
                        // unchanged, not doubled as the box size is.
                        capsuleCollider.radius = colliderExtents.x;
                        capsuleCollider.height = colliderExtents.y;
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns the cached shape matching T, whether or not it is enabled. Any other Collider
        /// type yields null.
        /// </summary>
        public void GetCollider<T>(out T outCollider) where T : Collider
        {
            outCollider = null;

            if (typeof(T) == typeof(SphereCollider))
            {
                outCollider = sphereCollider as T;
            }
            else if (typeof(T) == typeof(BoxCollider))
            {
                outCollider = boxCollider as T;
            }
            else if (typeof(T) == typeof(CapsuleCollider))
            {
                outCollider = capsuleCollider as T;
            }
        }
        #endregion





        #region Trigger
        protected virtual void OnTriggerEnter(Collider collider)
        {
            GameObject actorObject = collider.gameObject;
            if (actorObject != null)
            {
                BritetoActorBody overlappedActorBody = actorObject.GetComponent<BritetoActorBody>();
                // Objects without a BritetoActorBody, and contacts while nothing is bound, are
                // ignored.
                if (overlappedActorBody != null && OnOverlappedActorBody != null)
                {
                    OnOverlappedActorBody(overlappedActorBody, collider);
                }
            }
        }
        #endregion





        public void DebugDrawCollider(Color clr, float displayTime = 0.0f)
        {
        }
    }
}
