/*
 * An actor with one point of health, destroyed either by a damaging hit or by a DirectDestroy
 * call. Unless takesDamage is off, a hit stores a push-away force on the brain's
 * InputControllerDestructible, removes health, and raises OnDestroyedEvent once health is at or
 * below zero. The brain watches the same health to press its destroy button, while
 * HasBeenDestroyed asks the actor body rather than checking health.
 */
using System;
using Briteto.ContentLibrary.DamageModule;
using UnityEngine;

namespace Briteto.ContentLibrary {

    public class ActorDestructible : BritetoActor {

        [SerializeField] private bool takesDamage = true;

        public Boolean Invulnerable
        {
            get { return !this.takesDamage; }

        }

        ActorBodyDestructible cachedBody = null;

        public event Action<ActorDestructible> OnDestroyedEvent = null;

        protected virtual void Start() {
            Health.HealthMax = 1f;
            Health.HealthCurrent = 1f;

            cachedBody = this.GetActorBody<ActorBodyDestructible>();
        }

        public bool HasBeenDestroyed() {
            // Retried here because this may run before Start has cached the body.
            if ( !cachedBody ) {
                cachedBody = this.GetActorBody<ActorBodyDestructible>();
            }

            if ( cachedBody && cachedBody.HasBeenDestroyed() ) {
                return true;
            }

            return false;
        }

        public void DirectDestroy(ForceDescription force) {
            // Removes all current health, stores the force and raises the event without checking
            // takesDamage, so invulnerable actors can still be destroyed this way.
            Health.TakeHealth(Health.HealthCurrent);
            SetForceInput(force);
            OnDestroyDestructible();
        }

        public override void OnDoDamage(ActorVictimHitData actorHitData,out ActorVictimHitResponse actorHitResponse) {
            // An out struct must be fully assigned before returning, so the unused fields are
            // zeroed first.
            actorHitResponse.userData = null;
            actorHitResponse.customFloatData = 0.0f;
            actorHitResponse.customIntData = 0;

            actorHitResponse.actorVictim = this;
            actorHitResponse.damageDefinitionNameHash = actorHitData.damageData.damageDefinitionNameHash;
            if ( actorHitData.damageData.damageActor ) {
                actorHitResponse.damagePosition = actorHitData.damageData.damageActor.ActorBody.transform.position;
            } else {
                actorHitResponse.damagePosition = Vector3.zero;
            }

            if ( takesDamage ) {
                // Stored before health drops so the force is already in place when destruction is
                // triggered.
                var destroyForce = GetHitDestroyForce( actorHitData );
                SetForceInput( destroyForce );
                
                Health.TakeHealth(actorHitData.damageData.damageAmount);
                actorHitResponse.damageTaken = actorHitData.damageData.damageAmount;
                actorHitResponse.victimResponseTypeHash = VictimHitResponseType.FullDamage;

               
                if ( Health.HealthCurrent <= 0 ) {
                    OnDestroyDestructible();
					return;
                }
                
            } else {
                actorHitResponse.damageTaken = 0.0f;
                actorHitResponse.victimResponseTypeHash = VictimHitResponseType.NoDamage;
            }
        }

        protected virtual ForceDescription GetHitDestroyForce(ActorVictimHitData actorHitData) {
            var body = this.GetActorBody<BritetoActorBody>();
            var attacker = actorHitData.damageData.actorAttacker.ActorBody;

            var vector = ( body.transform.position - attacker.transform.position ).normalized;

            // Points from attacker to victim as an impulse of 8. If both stand on the same spot,
            // the vector is zero and nothing is pushed.
            return ForceDescription.Direct( vector,8,ForceMode.Impulse );
        }

        void SetForceInput(ForceDescription force) {
            // With no ActorBrainDestructible, the force is dropped.
            var brain = GetActorBrain<ActorBrainDestructible>();
            if ( brain != null ) {
                brain.GetInputController<InputControllerDestructible>().DestroyForceDescription = force;
            }
        }

        protected virtual void OnDestroyDestructible() {
            if ( OnDestroyedEvent != null ) {
                OnDestroyedEvent.Invoke( this );
            }


        }
    }

}
