/*
 * Runs a two-state machine for a pickup. It waits until the brain's input controller reports
 * ButtonPickup, then switches to picked up, which destroys the whole pickup actor. The states and
 * machine are built in Start, and the body registers for UpdateScript only after that, so no
 * update runs before the machine exists. The brain reads IsPickedUp to choose its goal state.
 */
using Briteto.ContentLibrary.InputModule;
using UnityEngine;

namespace Briteto.ContentLibrary
{
    public class PickupBody : BritetoActorBody
    {
        protected State gameStateWaitingToBePickedUp;
        protected State gameStatePickedUp;
        protected StateMachine gameStateMachine;

        public bool IsPickedUp
        {
            get
            {
                return gameStateMachine.CurrentState == gameStatePickedUp;
            }
        }

        [SerializeField] protected GameObject newPickUpItem;

        protected override void Awake()
        {
            base.Awake();

        }

        private void Start()
        {
            gameStateWaitingToBePickedUp = new State(GameStateWaitingToBePickedUp_Enter, GameStateWaitingToBePickedUp_Update, GameStateWaitingToBePickedUp_Exit);
            gameStatePickedUp = new State(GameStatePickedUp_Enter, GameStatePickedUp_Update, GameStatePickedUp_Exit);
            gameStateMachine = new StateMachine();

            gameStateMachine.ChangeState(gameStateWaitingToBePickedUp);
            BritetoBehaviourManager.AddUpdate(this);
        }

        // Called every update.
        public override void UpdateScript()
        {
            base.UpdateScript();

            gameStateMachine.Update();
        }

        protected virtual void CheckInputController(BritetoInputControllerCharacter inputController)
        {
            if (inputController && inputController.ButtonPickup)
            {
                // Only the waiting state's update reaches this, so a single frame with
                // ButtonPickup held moves the pickup to picked up.
                gameStateMachine.ChangeState(gameStatePickedUp);
            }
        }

        #region GameStateWaitingToBePickedUp

        private void GameStateWaitingToBePickedUp_Enter(StateMachine stateMachine)
        {
        }

        private void GameStateWaitingToBePickedUp_Update(StateMachine stateMachine)
        {
            // Looks up the brain through the parent PickupActor on every frame. The brain itself
            // sets ButtonPickup while it is in its interacting goal.
            var brain = GetParentActor<PickupActor>().GetActorBrain<PickupBrain>();
            var inputController = brain.InputController;

            CheckInputController(inputController);
        }

        private void GameStateWaitingToBePickedUp_Exit(StateMachine stateMachine)
        {
        }
        #endregion

        #region GameStatePickedUp

        private void GameStatePickedUp_Enter(StateMachine stateMachine)
        {
            // Destroys the whole parent pickup actor, not only this body; Unity carries out the
            // destruction at the end of the current frame.
            Destroy(GetParentActor<PickupActor>().gameObject);
        }

        private void GameStatePickedUp_Update(StateMachine stateMachine)
        {

        }

        private void GameStatePickedUp_Exit(StateMachine stateMachine)
        {

        }
        #endregion
    }
}
