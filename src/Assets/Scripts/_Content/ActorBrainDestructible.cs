/*
 * On each update, the brain sets the destroy button of its InputControllerDestructible to true
 * once the parent ActorDestructible's health is at or below zero. Both are looked up in Start, so
 * UpdateScript needs Start to have run first.
 */
using Briteto.ContentLibrary.DamageModule;
using Briteto.ContentLibrary.InputModule;
using UnityEngine;

namespace Briteto.ContentLibrary {
    [RequireComponent(typeof(InputControllerDestructible))]
    public class ActorBrainDestructible : BritetoActorBrain {

        protected ActorDestructible actor;
        protected InputControllerDestructible input;

        public override void UpdateScript() {
            base.UpdateScript();

            input.ButtonDestroy = actor.Health.HealthCurrent <= 0f;
        }

        protected override void Start() {
            base.Start();

            actor = this.GetParentActor<ActorDestructible>();
            input = this.GetInputController<InputControllerDestructible>();
        }
    }

}
