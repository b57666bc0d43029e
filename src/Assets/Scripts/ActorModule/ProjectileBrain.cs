/*
 * Runs a projectile's lifecycle from its parent ProjectileActor's state, and asks for each change
 * by setting a bit on the ProjectileInputController instead of changing the state itself. Start
 * hooks the trigger and collision callbacks on the ProjectileBody, and OnDestroy unhooks them.
 * OnEnable and OnDisable add and remove UpdateScript from BritetoBehaviourManager. Each hit goes
 * through ShouldIgnoreCollision, and OnImpact explodes the projectile only while it is Fired.
 * Lifetime timers count up in the Fired and Exploded states, and Reset clears them along with the
 * list of colliders to ignore.
 */
using UnityEngine;
using Rewired;

using Briteto.ContentLibrary.Audio;

using Briteto.ContentLibrary.DamageModule;
using Briteto.ContentLibrary.InputModule;

namespace Briteto.ContentLibrary
{
    public class ProjectileBrain : BritetoActorBrain
    {
        // Properties
        public bool DestroyProjectileOnCollision { get { return destroyProjectileOnCollision; } set { destroyProjectileOnCollision = value; } }
        public bool KeepTrajectoryOnCollision { get { return keepTrajectoryOnCollision; } set { keepTrajectoryOnCollision = value; } }

        // Protected Variables
        protected Collider[] collidersToIgnore;

        /// <summary>
        /// Both timers add Time.deltaTime only while below their maximum, and only Reset sets them
        /// back to zero.
        /// </summary>
        protected float lifetimeFiredTimer = 0.0f;
        protected float lifetimeExplodeTimer = 0.0f;

        // Private Variables
        private bool destroyProjectileOnCollision = true;
        private bool keepTrajectoryOnCollision = false;

        // Functions
        public void DestroyProjectile(ProjectileActor actor)
        {
            if(actor.onFinishedDelegate != null)
            {
                actor.onFinishedDelegate(actor.gameObject);
            }
            else
            {
                Destroy(actor.gameObject);
            }
        }

        protected override void Start()
        {
            // If no ProjectileBody is found, nothing is subscribed and the projectile never reacts
            // to hits.
            ProjectileBody body = GetParentActor<ProjectileActor>(true).GetActorBody<ProjectileBody>();
            if(body != null)
            {
                body.onTriggerEnterDelegate += OnTriggerEnter;
                body.onCollisionEnterDelegate += OnCollisionEnter;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            BritetoBehaviourManager.AddUpdate(this, (int)BritetoUpdateType.Normal);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            BritetoBehaviourManager.RemoveUpdate(this);
        }

        protected override void OnDestroy()
        {
            ProjectileBody body = GetParentActor<ProjectileActor>(true).GetActorBody<ProjectileBody>();
            if (body != null)
            {
                body.onTriggerEnterDelegate -= OnTriggerEnter;
                body.onCollisionEnterDelegate -= OnCollisionEnter;
            }

            base.OnDestroy();
        }

        /// <summary>
        /// Example with MaxLifetimeFired of 2 at 60 fps: after about 120 frames the timer reaches
        /// 2, and that frame sends Explode or StopEffects. Later frames find the timer no longer
        /// below the maximum, so they wait for the body's effects and then call Finish. A maximum
        /// of zero or less means a Fired projectile never times out here.
        /// </summary>
        public override void UpdateScript()
        {
            ProjectileActor projectileActor = GetParentActor<ProjectileActor>(true);
            if(projectileActor.State == ProjectileState.Fired)
            {
                if(projectileActor.MaxLifetimeFired > 0.0f)
                {
                    if(lifetimeFiredTimer < projectileActor.MaxLifetimeFired)
                    {
                        lifetimeFiredTimer += Time.deltaTime;
                        if(lifetimeFiredTimer >= projectileActor.MaxLifetimeFired)
                        {
                            if(projectileActor.ExplodeWhenMaxLifetimeFiredExpired)
                            {
                                Explode();
                            }
                            else
                            {
                                StopAllEffects();
                            }
                        }
                    }
                    else if(projectileActor.GetActorBody<ProjectileBody>().IsFinishedEffects())
                    {
                        Finish();
                    }
                }
            }
            else if(projectileActor.State == ProjectileState.Exploded)
            {
                // With MaxLifetimeExplode of zero or less, only finished effects end the
                // explosion. Otherwise the effects check is skipped while the timer runs,
                // including the frame it expires and StopAllEffects is sent, so Finish comes on a
                // later frame at the earliest.
                bool  alsoCheckIfEffectsFinished = true;
                if(projectileActor.MaxLifetimeExplode > 0.0f)
                {
                    if(lifetimeExplodeTimer < projectileActor.MaxLifetimeExplode)
                    {
                        alsoCheckIfEffectsFinished = false;

                        lifetimeExplodeTimer += Time.deltaTime;
                        if(lifetimeExplodeTimer >= projectileActor.MaxLifetimeExplode)
                        {
                            StopAllEffects();
                        }
                    }
                }
                if(alsoCheckIfEffectsFinished && projectileActor.GetActorBody<ProjectileBody>().IsFinishedEffects())
                {
                    Finish();
                }
            }
            else if(projectileActor.State == ProjectileState.Finished)
            {
                // This runs on every update while Finished. With the flag false, the object stays
                // in the Finished state.
                if (destroyProjectileOnCollision)
                {
                    DestroyProjectile(projectileActor);
                }
            }
        }


        /// <summary>
        /// Acts only in the NotFired state. It stores the spawn values on the input controller and
        /// sets the FireProjectile bit, so the move to Fired happens wherever that bit is consumed.
        /// </summary>
        public virtual void FireProjectile(Vector3 spawnPosition, Quaternion spawnRotation, Vector3 spawnVelocity, Vector3 spawnAngularVelocity, BritetoActor damageCauser)
        {
            ProjectileActor actor = GetParentActor<ProjectileActor>(true);
            if (actor.State == ProjectileState.NotFired)
            {
                ProjectileInputController inputController = GetInputController<ProjectileInputController>();
                if (inputController)
                {
                    inputController.spawnPosition = spawnPosition;
                    inputController.spawnRotation = spawnRotation;
                    inputController.spawnVelocity = spawnVelocity;
                    inputController.spawnAngularVelocity = spawnAngularVelocity;
                    inputController.SetInputBit((int)ProjectileInputBitTypes.FireProjectile);
                }

                if (actor.IgnoreCollisionDamageCauser)
                {
                    // Reads actor.DamageCauser, not the damageCauser parameter.
                    collidersToIgnore = actor.DamageCauser.GetComponentsInChildren<Collider>();
                }
            }
        }

        public virtual void Explode()
        {
            ProjectileActor projectileActor = GetParentActor<ProjectileActor>(true);
            // Calls made after the projectile has exploded or finished do nothing, so a second hit
            // or timeout cannot explode it twice.
            if (projectileActor.State == ProjectileState.NotFired || projectileActor.State == ProjectileState.Fired)
            {
                ProjectileInputController inputController = GetInputController<ProjectileInputController>();
                inputController.SetInputBit((int)ProjectileInputBitTypes.Explode);
            }
        }

        protected virtual void Finish()
        {
            ProjectileActor projectileActor = GetParentActor<ProjectileActor>(true);
            // Finish keeps being called from UpdateScript until the state changes, and this guard
            // stops it from asking again once Finished.
            if (projectileActor.State != ProjectileState.Finished)
            {
                ProjectileInputController inputController = GetInputController<ProjectileInputController>();
                inputController.SetInputBit((int)ProjectileInputBitTypes.Finish);
            }
        }

        protected virtual void StopAllEffects()
        {
            ProjectileInputController inputController = GetInputController<ProjectileInputController>();
            inputController.SetInputBit((int)ProjectileInputBitTypes.StopEffects);
        }

        /// <summary>
        /// Only this brain's own data is cleared here, and the actor's state is left unchanged.
        /// </summary>
        public virtual void Reset()
        {
            collidersToIgnore = null;
            lifetimeFiredTimer = 0.0f;
            lifetimeExplodeTimer = 0.0f;
        }

        protected virtual void OnTriggerEnter(Collider other)
        {
            ProjectileActor actor = GetParentActor<ProjectileActor>(true);

            if (ShouldIgnoreCollision(actor, other))
            {
                return;
            }

            // A projectile that keeps its path and is not destroyed passes through what it touches
            // without an impact.
            if (KeepTrajectoryOnCollision && !DestroyProjectileOnCollision)
            {
                return;
            }

            OnImpact();
        }

        protected virtual void OnCollisionEnter(Collision other)
        {
            Collider hitCollider = other.collider;

            ProjectileActor actor = GetParentActor<ProjectileActor>(true);

            if (ShouldIgnoreCollision(actor, hitCollider))
            {
                return;
            }

            if (KeepTrajectoryOnCollision && !DestroyProjectileOnCollision)
            {
                return;
            }

            OnImpact();
        }

        /// <summary>
        /// The trigger check comes first, so a trigger collider is ignored before the causer list
        /// is scanned. The scan compares each collider by reference and stops at the first match.
        /// </summary>
        protected bool ShouldIgnoreCollision(ProjectileActor actor, Collider other)
        {
            bool ignoreCollision = false;

            if (actor.IgnoreCollisionTriggers && other.isTrigger)
            {
                ignoreCollision = true;
            }
            else if (actor.IgnoreCollisionDamageCauser && collidersToIgnore != null)
            {
                for (int i = 0, iMax = collidersToIgnore.Length; i < iMax; ++i)
                {
                    if (collidersToIgnore[i] == other)
                    {
                        ignoreCollision = true;
                        break;
                    }
                }
            }

            return ignoreCollision;
        }

        protected virtual void OnImpact()
        {
            ProjectileActor projectileActor = GetParentActor<ProjectileActor>(true);
            // Hits before firing or after exploding are ignored, so only a Fired projectile can
            // explode on impact.
            if (projectileActor.State != ProjectileState.Fired)
            {
                return;
            }

            if (keepTrajectoryOnCollision && !destroyProjectileOnCollision)
            {
                return;
            }

            Explode();
        }
    }
}
