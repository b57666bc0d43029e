/*
 * Switches a destructible actor body between an intact state and a destroyed state, following the
 * destroy button of the input controller reached through the parent actor's brain. Entering the
 * destroyed state hides the renderer, collider and optional static mesh, makes the main rigidbody
 * kinematic and fires the DestructiblePhysicsBody pieces with the input's force. Entering idle
 * restores all of these and resets the pieces. The state machine is built in Awake, first entered
 * in Start, and ticked from UpdateScript.
 */
using UnityEngine;
using Briteto.ContentLibrary;

namespace Briteto.ContentLibrary {
    public class ActorBodyDestructible : BritetoActorBody {

        protected StateMachine stateMachine;
        private State stateIdle;
        private State stateDestroyed;

        [SerializeField]
		DestructiblePhysicsBody physicsBody = null;

        [SerializeField]
        GameObject staticMeshObject = null;

        private InputControllerDestructible input;

        /// <summary>
        /// The Rigidbody's kinematic flag as found in Awake, before any state change; idle restores
        /// it.
        /// </summary>
        private bool defaultKinematic = false;

        public bool HasBeenDestroyed() {
            return stateMachine.CurrentState == stateDestroyed;
        }


        public GameObject StaticMeshObject {
            get { return staticMeshObject; }
            set { staticMeshObject = value; }
        }

        public override void UpdateScript() {
            base.UpdateScript();

            // Runs the current state's update handler, which checks ButtonDestroy on every tick.
            stateMachine.Update();
        }

        public DestructiblePhysicsBody PhysicsBody {
            get { return physicsBody; }
            set { physicsBody = value; }
        }

        protected override void Awake() {
            base.Awake();

            defaultKinematic = Rigidbody.isKinematic;

            stateMachine = new StateMachine();

            stateIdle = new State(StateIdle_Enter,StateIdle_Update);
            stateDestroyed = new State(StateDestroyed_Enter,StateDestroyed_Update);

            BritetoBehaviourManager.AddUpdate(this,1000);
        }

        protected virtual void Start() {

            // Cached here and read by both update handlers, so it must be set before the idle
            // state is entered below.
            input = GetInputController();

            stateMachine.ChangeState(stateIdle);
        }

        protected virtual void StateIdle_Enter(StateMachine stateMachine) {

            if(staticMeshObject != null) {
                staticMeshObject.SetActive(true);
            }

            Renderer.enabled = true;
            Collider.enabled = true;

            Rigidbody.isKinematic = defaultKinematic;
            if(physicsBody != null) {
                physicsBody.Reset();
            }
        }

        protected virtual void StateIdle_Update(StateMachine stateMachine) {

            // The two checks mirror each other: the body stays destroyed only while ButtonDestroy
            // is true, and it returns to idle on the first update where it is false.
            if(input.ButtonDestroy) {
                stateMachine.ChangeState(stateDestroyed);
            }
        }

        protected virtual void StateDestroyed_Enter(StateMachine stateMachine) {
            if(staticMeshObject != null) {
                staticMeshObject.SetActive(false);
            }

            Renderer.enabled = false;
            Collider.enabled = false;

            // The hidden main body stays kinematic while destroyed; idle later restores the stored
            // default.
            Rigidbody.isKinematic = true;

            // physics body force
            var input = GetInputController();

            if(physicsBody != null) {
                physicsBody.Trigger( input.DestroyForceDescription );
            }
        }

        protected virtual void StateDestroyed_Update(StateMachine stateMachine) {

            if(!input.ButtonDestroy) {
                stateMachine.ChangeState(stateIdle);
            }
        }

        private InputControllerDestructible GetInputController() {
            return this.GetParentActor<BritetoActor>().GetActorBrain<BritetoActorBrain>().GetInputController<InputControllerDestructible>();
        }

    }

}
