/*
 * Chooses a pickup's behaviour with three goal states, whose conditions are checked on every
 * update. Waiting for interaction holds while HasInteracted is false. Interacting holds once
 * PickupActor sets HasInteracted and the body is not yet picked up. Picked up holds once the body
 * reports IsPickedUp. The interacting action presses ButtonPickup on this brain's input
 * controller, and PickupBody reads that in its waiting state to switch to picked up. The exit
 * handlers release the button again.
 */
using System.Collections;
using Briteto.ContentLibrary.InputModule;
using UnityEngine;

namespace Briteto.ContentLibrary
{
    public class PickupBrain : BritetoActorBrain
    {
        protected GoalState pickedUp;
        protected GoalState interacting;
        protected GoalState waitingForInteraction;

        public BritetoInputControllerCharacter InputController;

        protected PickupBody body;
        protected bool hasInteracted = false;

        public virtual bool HasInteracted
        {
            get { return hasInteracted; }
            set { hasInteracted = value; }
        }

        protected override void Start()
        {
            var britetoActor = this.GetParentActor<BritetoActor>(true);

            body = GetParentActor<PickupActor>(true).ActorBody as PickupBody;
            InputController = GetComponent<BritetoInputControllerCharacter>();

            // priority++ hands out 0, 1 and 2 in the order the goals are built, so pickedUp gets
            // 0, interacting 1 and waitingForInteraction 2.
            var priority = 0;
            // Pickup GoalState
            pickedUp = new GoalState(britetoActor, priority++, GoalStateCondition_pickedUp, GoalStateAction_pickedUp, GoalStateAction_pickedUpExit);
            interacting = new GoalState(britetoActor, priority++, GoalStateCondition_interacting, GoalStateAction_interacting, GoalStateAction_interactingExit);
            waitingForInteraction = new GoalState(britetoActor, priority++, GoalStateCondition_waitingForInteraction, GoalStateAction_waitingForInteraction, GoalStateAction_waitingForInteractionExit);

            goalStateMachine.Add(pickedUp);
            goalStateMachine.Add(interacting);
            goalStateMachine.Add(waitingForInteraction);
        }

        // Called every update.
        public override void UpdateScript()
        {
            base.UpdateScript();

            goalStateMachine.CheckConditions();
        }

        #region GoalState_pickedUp
        private bool GoalStateCondition_pickedUp(BritetoActor insertingActor)
        {
            return body.IsPickedUp;
        }

        /// <summary>
        /// Never finishes; the pickup idles in this goal until the actor is destroyed.
        /// </summary>
        private IEnumerator GoalStateAction_pickedUp()
        {

            while (true)
            {
                yield return null;
            }
        }

        private void GoalStateAction_pickedUpExit()
        {

        }
        #endregion

        #region GoalState_interacting

        private bool GoalStateCondition_interacting(BritetoActor insertingActor)
        {
            // Checking IsPickedUp stops this condition from holding once the body has switched
            // state, so pickedUp is the only one of the three still true.
            return HasInteracted && !body.IsPickedUp;
        }

        private IEnumerator GoalStateAction_interacting()
        {
            // Holds the button down until the body reports picked up. PickupBody sees ButtonPickup
            // in its waiting state and changes state on its next update.
            InputController.ButtonPickup = true;

            while (!body.IsPickedUp)
            {
                yield return null;
            }


            yield return null;
        }

        private void GoalStateAction_interactingExit()
        {
            InputController.ButtonPickup = false;
        }

        #endregion

        #region goalState_waitingForInteraction

        private bool GoalStateCondition_waitingForInteraction(BritetoActor insertingActor)
        {
            return !HasInteracted;
        }

        private IEnumerator GoalStateAction_waitingForInteraction()
        {
            // Loops forever so the goal stays active until its condition stops holding.
            while (true)
            {
                yield return null;
            }
        }

        private void GoalStateAction_waitingForInteractionExit()
        {
            InputController.ButtonPickup = false;
        }
        #endregion
    }
}
