/*
 * Drives one projectile through the states not fired, fired, exploded and finished, with commands
 * arriving as input bits on the parent ProjectileActor's brain controller and consumed each
 * update. Firing places the body, and one tick later it enables the collider and graphics and
 * plays fire effects. That tick is a fixed step with a Rigidbody and a frame otherwise. Exploding
 * hides the graphics, freezes the Rigidbody, swaps fire effects for explosion effects and sends up
 * to three damage requests to the damage manager. Reset returns the body to its pre-fire state so
 * it can fire again, and IsFinishedEffects lets callers wait for particles and looping sounds to
 * end.
 */
using System.Collections.Generic;
using UnityEngine;
using Rewired;

using Briteto.ContentLibrary.Audio;
using Briteto.ContentLibrary.InputModule;
using Briteto.ContentLibrary.DamageModule;

namespace Briteto.ContentLibrary
{
    public class ProjectileBody : BritetoActorBody
    {
        // Delegates
        public delegate void OnTriggerEnterDelegate(Collider other);
        public delegate void OnCollisionEnterDelegate(Collision other);
        public delegate void OnExplodeDelegate(ProjectileActor actor);

        // Properties
        public ProjectileState State { get { return state; } }

        // Public Singleton Variables
        public OnTriggerEnterDelegate onTriggerEnterDelegate;
        public OnCollisionEnterDelegate onCollisionEnterDelegate;
        public OnExplodeDelegate onExplodeDelegate;

        [Space]
        public bool autoRotate = false;
        public Vector3 rotationPerSecond = Vector3.zero;
        public Vector3 initRotation = Vector3.zero;

        public bool lookAtTarget = false;
        public Transform lookAtTargetTarget = null;

        [Space]
        [SerializeField, Tooltip("If onExplodeGraphics set, this object will be deactivated when projectile explodes")]
        MeshRenderer graphics = null;
        [SerializeField, Tooltip("If onExplodeGraphics set, these objects will be deactivated when projectile explodes")]
        MeshRenderer[] additionalGraphics = null;
        [SerializeField, Tooltip("If set, this object will be activated when projectile explodes")]
        MeshRenderer explodedGraphics = null;
        [SerializeField]
        TrailRenderer trailRenderer = null;
        [SerializeField]
        ParticleSystem trailParticleEffect = null;

        [Space]
        [SerializeField, Tooltip("Effects triggered when projectile is fired. If any looping will be stopped on impact")]
        ParticleSystem[] onFireParticles = null;
        [SerializeField, Tooltip("Sounds triggered when projectile is fired. If any looping will be stopped on impact")]
        AudioCue[] onFireAudio = null;

        [SerializeField, Tooltip("Effects triggered when projectile explodes")]
        ParticleSystem[] onExplodeParticles = null;
        [SerializeField, Tooltip("Sounds triggered when projectile explodes")]
        AudioCue[] onExplodeAudio = null;

        // Private Variables
        List<AudioSource> onFireAudioSources;
        List<AudioSource> onExplodeAudioSources;
        ProjectileState state = ProjectileState.NotFired;

        /// <summary>
        /// The Rigidbody kinematic flag as it was at Start, restored by Reset because Explode
        /// forces it to true.
        /// </summary>
        bool isKinematicCached = false;
        /// <summary>
        /// Set to 1 by FireProjectile; the next tick that calls UpdatePlayOnFire brings it to zero
        /// and reveals the projectile.
        /// </summary>
        int updatesUntilPlayOnFire = 0;
        /// <summary>
        /// Guards Reset so it does nothing until Start has cached the kinematic flag and created
        /// the audio lists.
        /// </summary>
        bool startHasRun = false;

        // Functions

        // Unity Functions
        protected virtual void Start()
        {
            if (Rigidbody != null)
            {
                isKinematicCached = Rigidbody.isKinematic;
            }

            if (onFireAudio.Length > 0)
            {
                onFireAudioSources = new List<AudioSource>();
            }

            if (onExplodeAudio.Length > 0)
            {
                onExplodeAudioSources = new List<AudioSource>();
            }

            // Explosion graphics stay hidden from the start until Explode turns them on.
            if (explodedGraphics)
            {
                explodedGraphics.enabled = false;
            }

            BritetoBehaviourManager.AddUpdate(this);
            // Sets the local rotation, while FireProjectile later sets the world rotation.
            transform.localEulerAngles = initRotation;

            startHasRun = true;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            BritetoBehaviourManager.AddUpdate(this, (int)BritetoUpdateType.Normal);

            // Expects this body to sit under a ProjectileActor, whose GravityMult decides whether
            // built-in gravity is replaced by the scaled force added in FixedUpdateScript.
            ProjectileActor actor = GetParentActor<ProjectileActor>();
            if (Rigidbody)
            {
                // A positive multiplier turns off Unity gravity so only the force added each fixed
                // step applies; for example, GravityMult 0.5 gives half of Physics.gravity. With
                // zero or less, the Rigidbody keeps its own useGravity setting and no force is
                // added.
                if (actor.GravityMult > 0.0f)
                {
                    Rigidbody.useGravity = false;
                }

                // Only a body with a Rigidbody needs fixed updates, and OnDisable removes them
                // under the same condition.
                BritetoBehaviourManager.AddFixedUpdate(this, (int)BritetoUpdateType.Normal);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            BritetoBehaviourManager.RemoveUpdate(this);
            if (Rigidbody)
            {
                BritetoBehaviourManager.RemoveFixedUpdate(this);
            }
        }

        protected override void OnDestroy()
        {
            onTriggerEnterDelegate = null;
            onCollisionEnterDelegate = null;
            onExplodeDelegate = null;

            base.OnDestroy();
        }

        public override void UpdateScript()
        {
            // Input is handled first, so a fire command consumed this frame has already set the
            // countdown before UpdatePlayOnFire runs below.
            UpdateInput();

            if (autoRotate)
            {
                transform.Rotate(rotationPerSecond * Time.deltaTime);
            }
            else if (lookAtTarget && lookAtTargetTarget)
            {
                transform.LookAt(lookAtTargetTarget);
            }

            // Without a Rigidbody the reveal countdown advances per frame; with one it advances in
            // FixedUpdateScript instead, so it is never advanced twice per tick.
            if (Rigidbody == null)
            {
                UpdatePlayOnFire();
            }
        }

        public override void FixedUpdateScript()
        {
            if (Rigidbody)
            {
                ProjectileActor actor = GetParentActor<ProjectileActor>();
                if (actor.GravityMult > 0.0f)
                {
                    Rigidbody.AddForce(Physics.gravity * actor.GravityMult);
                }

                UpdatePlayOnFire();
            }
        }

        // Public Functions
        public virtual void Reset()
        {
            // Before Start runs, isKinematicCached and the audio lists are not set up, so a reset
            // would restore wrong values.
            if (!startHasRun)
            {
                return;
            }

            // Going back to NotFired is what lets FireProjectile accept the next fire command.
            state = ProjectileState.NotFired;

            StopAllEffects();

            if (onFireAudioSources != null)
            {
                onFireAudioSources.Clear();
            }
            if (onExplodeAudioSources != null)
            {
                onExplodeAudioSources.Clear();
            }

            if (Rigidbody != null)
            {
                Rigidbody.isKinematic = isKinematicCached;
                Rigidbody.velocity = Vector3.zero;
                Rigidbody.angularVelocity = Vector3.zero;
            }

            if (explodedGraphics)
            {
                explodedGraphics.enabled = false;
            }

            // The collider and graphics stay off until the next fire's countdown reaches zero in
            // UpdatePlayOnFire.
            if (Collider != null)
            {
                Collider.enabled = false;
            }

            if (graphics != null)
            {
                graphics.enabled = false;
            }

            if (additionalGraphics != null)
            {
                for (int i = 0, iMax = additionalGraphics.Length; i < iMax; ++i)
                {
                    if (additionalGraphics[i])
                    {
                        additionalGraphics[i].enabled = false;
                    }
                }
            }
        }

        // Protected Functions
        protected virtual void UpdateInput()
        {
            ProjectileInputController inputController = GetInputController();
            // Fire, explode and finish are checked in that order and only one runs per update; a
            // lower bit stays set and is handled on a later update. Each bit is cleared before its
            // action, so each command is handled once.
            if (inputController.GetInputBit((int)ProjectileInputBitTypes.FireProjectile))
            {
                inputController.ClearInputBit((int)ProjectileInputBitTypes.FireProjectile);

                FireProjectile(inputController.spawnPosition, inputController.spawnRotation, inputController.spawnVelocity, inputController.spawnAngularVelocity);
            }
            else if (inputController.GetInputBit((int)ProjectileInputBitTypes.Explode))
            {
                inputController.ClearInputBit((int)ProjectileInputBitTypes.Explode);

                Explode();
            }
            else if (inputController.GetInputBit((int)ProjectileInputBitTypes.Finish))
            {
                inputController.ClearInputBit((int)ProjectileInputBitTypes.Finish);

                Finish();
            }

            // StopEffects is checked separately, so it can run in the same update as any one of
            // the commands above.
            if (inputController.GetInputBit((int)ProjectileInputBitTypes.StopEffects))
            {
                inputController.ClearInputBit((int)ProjectileInputBitTypes.StopEffects);

                StopAllEffects();
            }
        }

        protected virtual void OnTriggerEnter(Collider other)
        {
            if(onTriggerEnterDelegate != null)
            {
                onTriggerEnterDelegate(other);
            }
        }

        protected virtual void OnCollisionEnter(Collision other) {
            if(onCollisionEnterDelegate != null)
            {
                onCollisionEnterDelegate(other);
            }
        }

        protected virtual void FireProjectile(Vector3 spawnPosition, Quaternion spawnRotation, Vector3 spawnVelocity, Vector3 spawnAngularVelocity)
        {
            // Only a NotFired projectile can fire; after firing, exploding or finishing, Reset is
            // needed before it fires again.
            if (state != ProjectileState.NotFired)
            {
                return;
            }

            state = ProjectileState.Fired;

            // With a Rigidbody, the pose and both velocities go through the body; without one,
            // only the transform is placed and the spawn velocities go unused.
            if (Rigidbody != null)
            {
                Rigidbody.position = spawnPosition;
                Rigidbody.rotation = spawnRotation;

                Rigidbody.velocity = spawnVelocity;
                Rigidbody.angularVelocity = spawnAngularVelocity;
            }
            else
            {
                transform.position = spawnPosition;
                transform.rotation = spawnRotation;
            }

            // Defers showing the projectile and playing fire effects to the next tick, through
            // UpdatePlayOnFire.
            updatesUntilPlayOnFire = 1;
        }

        public virtual void PlayExplodeEffects()
        {
            PlayEffects(onExplodeParticles, onExplodeAudio, onExplodeAudioSources);
        }

        protected virtual void Explode() 
        {
            // Explode works from NotFired or Fired, so even an unfired projectile can explode, but
            // an exploded or finished one cannot explode again.
            if (state != ProjectileState.NotFired && state != ProjectileState.Fired)
            {
                return;
            }

            state = ProjectileState.Exploded;

            // The handler runs with the state already Exploded but before effects, graphics,
            // Rigidbody and damage are changed.
            if (onExplodeDelegate != null)
            {
                onExplodeDelegate(GetParentActor<ProjectileActor>());
            }

            StopEffects(onFireParticles, onFireAudioSources);

            PlayEffects(onExplodeParticles, onExplodeAudio, onExplodeAudioSources);

            if (explodedGraphics)
            {
                explodedGraphics.enabled = true;
            }

            if (Collider != null)
            {
                Collider.enabled = false;
            }

            if (graphics != null)
            {
                graphics.enabled = false;
            }

            if (additionalGraphics != null)
            {
                for (int i = 0, iMax = additionalGraphics.Length; i < iMax; ++i)
                {
                    if (additionalGraphics[i])
                    {
                        additionalGraphics[i].enabled = false;
                    }
                }
            }

            if(Rigidbody != null)
            {
                Rigidbody.isKinematic = true;
            }

            // No damage is sent when the damage manager singleton is absent. Otherwise each kind
            // is sent only when its definition hash differs from None, so a projectile can deal
            // any combination of physical, area and direct damage.
            if (Singleton<BritetoDamageManager>.Instance)
            {
                ProjectileActor projectileActor = GetParentActor<ProjectileActor>();

                // Physical
                if (projectileActor.PhysicalDamageDefinitionHash != (int)StaticDamageNameHash.None)
                {
                    DoPhysicalDamage(projectileActor.PhysicalDamageDefinitionHash, projectileActor.DamageCauser);
                }

                // AoE
                if (projectileActor.AOEDamageDefinitionHash != (int)StaticDamageNameHash.None)
                {
                    DoAOEDamage(projectileActor.AOEDamageDefinitionHash, projectileActor.DamageCauser);
                }

                // Direct
                if (projectileActor.DirectDamageDefinitionHash != (int)StaticDamageNameHash.None)
                {
                    DoDirectDamage(projectileActor.DirectDamageDefinitionHash, projectileActor.DamageCauser);
                }
            }
        }

        protected virtual void Finish()
        {
            // Finish is accepted from any other state, including NotFired, and only stops effects;
            // it leaves the collider, graphics and Rigidbody as they are.
            if (state == ProjectileState.Finished)
            {
                return;
            }
            state = ProjectileState.Finished;

            StopAllEffects();
        }

        /// <summary>
        /// Each of the three damage builders fills the same shared fields, with zero amount, force
        /// and flags, and differs only in its damage class; this one attaches the hit to the
        /// projectile actor and marks it to destroy itself.
        /// </summary>
        protected virtual void DoPhysicalDamage(int damageDefinitionNameHash, BritetoActor actorAttacker)
        {
            DoDamageData<DamageClassPhysical> doDamageData = new DoDamageData<DamageClassPhysical>();

            DamageClassPhysical damageClassPhysical = new DamageClassPhysical();
            damageClassPhysical.spawnPosition = transform.position;
            damageClassPhysical.spawnRotation = transform.rotation;
            damageClassPhysical.attachActor = GetParentActor<ProjectileActor>();
            damageClassPhysical.autoDestroy = true;

            doDamageData.damageData.actorAttacker = actorAttacker;
            // The attacker's allegiance is read here, so actorAttacker must not be null for any
            // damage kind.
            doDamageData.damageData.allegiance = actorAttacker.Allegiance;
            doDamageData.damageData.attackForce = Vector3.zero;
            doDamageData.damageData.damageClassTypeHash = DamageClassType.Physical;
            doDamageData.damageData.damageDefinitionNameHash = damageDefinitionNameHash;
            doDamageData.damageData.damageAmount = 0.0f;
            doDamageData.damageData.damageFlags = 0x0;

            doDamageData.damageClass = damageClassPhysical;

            BritetoDamageManager.DoDamage(doDamageData);
        }

        protected virtual void DoDirectDamage(int damageDefinitionNameHash, BritetoActor actorAttacker)
        {
            DoDamageData<DamageClassDirect> doDamageData = new DoDamageData<DamageClassDirect>();

            DamageClassDirect damageClassDirect = new DamageClassDirect();
            damageClassDirect.spawnPosition = transform.position;
            damageClassDirect.spawnRotation = transform.rotation;
            // Direct damage targets the parent actor's SpecificVictim rather than searching around
            // the spawn position.
            damageClassDirect.actorVictim = GetParentActor<ProjectileActor>().SpecificVictim;

            doDamageData.damageData.actorAttacker = actorAttacker;
            doDamageData.damageData.allegiance = actorAttacker.Allegiance;
            doDamageData.damageData.attackForce = Vector3.zero;
            doDamageData.damageData.damageClassTypeHash = DamageClassType.Direct;
            doDamageData.damageData.damageDefinitionNameHash = damageDefinitionNameHash;
            doDamageData.damageData.damageAmount = 0.0f;
            doDamageData.damageData.damageFlags = 0x0;

            doDamageData.damageClass = damageClassDirect;

            BritetoDamageManager.DoDamage(doDamageData);
        }

        protected virtual void DoAOEDamage(int damageDefinitionNameHash, BritetoActor actorAttacker)
        {
            DoDamageData<DamageClassAoE> doDamageData = new DoDamageData<DamageClassAoE>();

            DamageClassAoE damageClassAoE = new DamageClassAoE();
            damageClassAoE.spawnPosition = transform.position;
            damageClassAoE.spawnRotation = transform.rotation;
            // Area damage is placed at the projectile's pose but attached to no actor, unlike
            // physical damage.
            damageClassAoE.attachActor = null;

            doDamageData.damageData.actorAttacker = actorAttacker;
            doDamageData.damageData.allegiance = actorAttacker.Allegiance;
            doDamageData.damageData.attackForce = Vector3.zero;
            doDamageData.damageData.damageClassTypeHash = DamageClassType.AoE;
            doDamageData.damageData.damageDefinitionNameHash = damageDefinitionNameHash;
            doDamageData.damageData.damageAmount = 0.0f;
            doDamageData.damageData.damageFlags = 0x0;

            doDamageData.damageClass = damageClassAoE;

            BritetoDamageManager.DoDamage(doDamageData);
        }

        /// <summary>
        /// Called from UpdateScript or FixedUpdateScript depending on whether a Rigidbody exists,
        /// so the reveal happens on the first matching tick after FireProjectile; once the
        /// countdown is zero, calls do nothing.
        /// </summary>
        protected void UpdatePlayOnFire()
        {
            if (updatesUntilPlayOnFire > 0)
            {
                --updatesUntilPlayOnFire;
                if (updatesUntilPlayOnFire <= 0)
                {
                    if (Collider != null)
                    {
                        Collider.enabled = true;
                    }

                    if (graphics != null)
                    {
                        graphics.enabled = true;
                    }

                    if (additionalGraphics != null)
                    {
                        for (int i = 0, iMax = additionalGraphics.Length; i < iMax; ++i)
                        {
                            if (additionalGraphics[i])
                            {
                                additionalGraphics[i].enabled = true;
                            }
                        }
                    }

                    // Fire sounds are collected in onFireAudioSources, where Explode and
                    // StopAllEffects later find the looping ones to stop.
                    PlayEffects(onFireParticles, onFireAudio, onFireAudioSources);
                }
            }
        }

        protected void PlayEffects(ParticleSystem[] particleSystems, AudioCue[] audioCues, List<AudioSource> audioSources)
        {
            // Every call emits one trail particle, both when fire effects and when explosion
            // effects play.
            if (trailParticleEffect != null)
            {
                trailParticleEffect.Emit(1);
            }

            for (int i = 0, iMax = particleSystems.Length; i < iMax; ++i)
            {
                particleSystems[i].Play();
            }

            // Without an audio manager instance no sounds play and the source list is left
            // unchanged.
            if (Singleton<BritetoAudioManager>.Instance)
            {
                for (int i = 0, iMax = audioCues.Length; i < iMax; ++i)
                {
                    // Only sources that are returned and set to loop are tracked; one-shot sounds
                    // are left to end on their own.
                    AudioSource audioSource = Singleton<BritetoAudioManager>.Instance.PlayAudioCue(audioCues[i], transform, true);
                    if ((audioSource != null) && (audioSource.loop))
                    {
                        audioSources.Add(audioSource);
                    }
                }
            }
        }

        /// <summary>
        /// Clears both trails and stops fire and explosion effects; Reset, Finish and the
        /// StopEffects input bit all come here.
        /// </summary>
        protected virtual void StopAllEffects()
        {
            if (trailRenderer != null)
            {
                trailRenderer.Clear();
            }
            if (trailParticleEffect != null)
            {
                trailParticleEffect.Clear();
            }

            StopEffects(onFireParticles, onFireAudioSources);
            StopEffects(onExplodeParticles, onExplodeAudioSources);
        }

        protected void StopEffects(ParticleSystem[] particleSystems, List<AudioSource> audioSources)
        {
            if (particleSystems != null)
            {
                for (int i = 0, iMax = particleSystems.Length; i < iMax; ++i)
                {
                    // StopEmittingAndClear also removes particles already emitted, and the true
                    // argument applies the stop to child systems too.
                    particleSystems[i].Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                }
            }

            if (audioSources != null)
            {
                for (int i = 0, iMax = audioSources.Count; i < iMax; ++i)
                {
                    audioSources[i].Stop();
                    audioSources[i] = null;
                }
                audioSources.Clear();
            }
        }

        /// <summary>
        /// Returns false while any tracked effect still runs and true once all have ended,
        /// including when no effects are configured.
        /// </summary>
        public bool IsFinishedEffects()
        {
            if (onFireParticles != null)
            {
                for (int i = 0, iMax = onFireParticles.Length; i < iMax; ++i)
                {
                    // Paused fire particles count as finished, while explosion particles count as
                    // running whenever they are alive.
                    if (onFireParticles[i] && ((bool)onFireParticles[i].IsAlive())  && (!onFireParticles[i].isPaused))
                    {
                        return false;
                    }
                }
            }

            if (onExplodeParticles != null)
            {
                for (int i = 0, iMax = onExplodeParticles.Length; i < iMax; ++i)
                {
                    if (onExplodeParticles[i] && ((bool)onExplodeParticles[i].IsAlive()))
                    {
                        return false;
                    }
                }
            }

            if (onFireAudioSources != null)
            {
                for (int i = 0, iMax = onFireAudioSources.Count; i < iMax; ++i)
                {
                    // These lists hold only looping sources, so one-shot sounds never hold the
                    // result at false.
                    if (onFireAudioSources[i] && onFireAudioSources[i].isPlaying)
                    {
                        return false;
                    }
                }
            }

            if (onExplodeAudioSources != null)
            {
                for (int i = 0, iMax = onExplodeAudioSources.Count; i < iMax; ++i)
                {
                    if (onExplodeAudioSources[i] && onExplodeAudioSources[i].isPlaying)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        protected ProjectileInputController GetInputController()
        {
            // Commands are read from the controller of the parent actor's ProjectileBrain, so
            // body, actor and brain must be set up together for UpdateInput to work.
            return GetParentActor<ProjectileActor>().GetActorBrain<ProjectileBrain>().GetInputController<ProjectileInputController>();
        }
    }
}
