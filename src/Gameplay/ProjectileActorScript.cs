/*
 * Holds a projectile's settings and firing context and forwards its lifecycle calls to
 * ProjectileBrain and ProjectileBody. Inspector fields set the lifetimes, collision filtering,
 * extra gravity and the names of the damage definitions. Awake turns each non-empty damage name
 * into a hash once, and the accessors expose these values read-only. FireProjectile records the
 * damage causer and the optional victim, then hands the spawn pose and velocities to the brain.
 * Explode, DestroyProjectile and Reset also delegate to the brain or body, and State reads the
 * body's current state.
 */
using UnityEngine;
using Briteto;

namespace Briteto.ContentLibrary
{
    public class ProjectileActor : BritetoActor
    {
        /// <summary>
        /// Receives the projectile's GameObject. The field is public, so any code can assign
        /// subscribers, and it is cleared in OnDestroy.
        /// </summary>
        public delegate void OnFinishedDelegate(GameObject projectileObject);
        public OnFinishedDelegate onFinishedDelegate;

        [Tooltip("The max lifetime of the projectile while in the fired state. <= 0 is untimed. Mostly a fallback if it fails to hit something")]
        [SerializeField] private float maxLifetimeFired = 0.0f;

        [Tooltip("The max lifetime of the projectile while in the explode state. <= 0 is untimed and relies on explode effects having a finite lifetime")]
        [SerializeField] private float maxLifetimeExplode = 0.0f;

        [Tooltip("Should the projectile explode if maxLifetimeFired expires or go straight to Finished state and clean up")]
        [SerializeField] private bool explodeWhenMaxLifetimeFiredExpired = false;

        [Tooltip("Should the projectile ignore collisions with the damage causer. Is valid to change this from true to false after projectile fired.")]
        [SerializeField] private bool ignoreCollisionDamageCauser = true;

        [Tooltip("Should the projectile ignore collisions with any collider that is a trigger.\nNote Should generally keep this as false and use layers to exclude unwanted collisions.")]
        [SerializeField] private bool ignoreCollisionTriggers = false;

        [Tooltip("Physical damage to trigger on explode")]
        [SerializeField] private string physicalDamageDefinitionName = null;

        [Tooltip("AOE damage to trigger on explode")]
        [SerializeField] private string aoeDamageDefinitionName = null;

        [Tooltip("Direct damage to trigger on explode")]
        [SerializeField] private string directDamageDefinitionName = null;

        [Tooltip("if non zero an extra force is applied to simulate gravity at the specified multiplier. Gravity should probably be disabled on the rigid body.")]
        [SerializeField] private float gravityMult = 0.0f;

        [Tooltip("Should the projectile align its a axis to its velocity. Currently not handled by projectile, but spawning code should align projectile to launch dir")]
        [SerializeField] private bool alignToVelocity = false;

        private BritetoActor damageCauser;
        private BritetoActor specificVictim;

        /// <summary>
        /// Cached ids for the three damage definitions, read through the accessors below. Each one
        /// stays 0 when its name is null or empty.
        /// </summary>
        private int physicalDamageDefinitionHash;
        private int aoeDamageDefinitionHash;
        private int directDamageDefinitionHash;
        public int TypeNameHashId { get; set; }

        #region Unity Life Cycle

        protected override void Awake()
        {
            base.Awake();

            // Each name is hashed only once, here. The same ToHash(true) call is used for all
            // three names, so their ids are produced the same way.
            if (!string.IsNullOrEmpty(physicalDamageDefinitionName))
            {
                physicalDamageDefinitionHash = physicalDamageDefinitionName.ToHash(true);
            }

            if (!string.IsNullOrEmpty(aoeDamageDefinitionName))
            {
                aoeDamageDefinitionHash = aoeDamageDefinitionName.ToHash(true);
            }

            if (!string.IsNullOrEmpty(directDamageDefinitionName))
            {
                directDamageDefinitionHash = directDamageDefinitionName.ToHash(true);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Dropping the subscribers on destroy means a later invocation finds null. It also
            // stops the delegate from keeping its targets referenced.
            onFinishedDelegate = null;
        }

        #endregion

        #region Accessors
        public ProjectileState State
        {
            // Fetches the body on every read instead of caching it.
            get { return GetActorBody<ProjectileBody>().State; }
        }

        public BritetoActor DamageCauser
        {
            get { return damageCauser; }
        }

        public BritetoActor SpecificVictim
        {
            get { return specificVictim; }
        }

        public float MaxLifetimeFired
        {
            get { return maxLifetimeFired; }
        }

        public float MaxLifetimeExplode
        {
            get { return maxLifetimeExplode; }
        }

        public bool ExplodeWhenMaxLifetimeFiredExpired
        {
            get { return explodeWhenMaxLifetimeFiredExpired; }
        }

        public bool IgnoreCollisionDamageCauser
        {
            get { return ignoreCollisionDamageCauser; }
        }

        public bool IgnoreCollisionTriggers
        {
            get { return ignoreCollisionTriggers; }
        }

        public int PhysicalDamageDefinitionHash
        {
            get { return physicalDamageDefinitionHash; }
        }

        public int AOEDamageDefinitionHash
        {
            get { return aoeDamageDefinitionHash; }
        }

        public int DirectDamageDefinitionHash
        {
            get { return directDamageDefinitionHash; }
        }
        public float GravityMult
        {
            get { return gravityMult; }
        }
        public bool AlignToVelocity
        {
            get { return alignToVelocity; }
        }
        #endregion


        public void DestroyProjectile()
        {
            // Delegates to the brain and passes this actor as the projectile to destroy.
            GetActorBrain<ProjectileBrain>().DestroyProjectile(this);
        }

        public virtual void Reset()
        {
            // Resets the brain first and then the body; both are looked up on each call.
            GetActorBrain<ProjectileBrain>().Reset();
            GetActorBody<ProjectileBody>().Reset();
        }

        public virtual void FireProjectile(Vector3 spawnPosition, Quaternion spawnRotation, Vector3 spawnVelocity,
            Vector3 spawnAngularVelocity, BritetoActor damageCauser, BritetoActor specificVictim = null)
        {
            // The causer and victim are stored before the brain is called, so DamageCauser and
            // SpecificVictim already return them while the brain handles the launch.
            // specificVictim defaults to null, and only damageCauser is passed on to the brain.
            this.damageCauser = damageCauser;
            this.specificVictim = specificVictim;

            GetActorBrain<ProjectileBrain>().FireProjectile(spawnPosition, spawnRotation, spawnVelocity, spawnAngularVelocity, damageCauser);
        }

      


        public virtual void Explode()
        {
            // Delegates entirely to the brain; this class keeps no explode state of its own.
            GetActorBrain<ProjectileBrain>().Explode();
        }
    }
}
