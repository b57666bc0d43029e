/*
 * Delegates and a State that bundles enter, update and exit callbacks. StateMachine calls them
 * through the internal methods, passing itself so that a callback can change state. Each callback
 * may be null and is then skipped.
 */
namespace Briteto
{
    public delegate void EnterState(StateMachine stateMachine);
    public delegate void UpdateState(StateMachine stateMachine);
    public delegate void ExitState(StateMachine stateMachine);

    /// <summary>
    /// A state of a StateMachine: called on entering, on each StateMachine.Update while current, and on exiting.
    /// </summary>
    public class State
    {
        private readonly EnterState onEnter;
        private readonly UpdateState onUpdate;
        private readonly ExitState onExit;

        /// <summary>
        /// Optional; it is only stored here.
        /// </summary>
        public string Name { get; private set; }

        public State(EnterState onEnter, UpdateState onUpdate = null, ExitState onExit = null, string name = null)
        {
            this.onEnter = onEnter;
            this.onUpdate = onUpdate;
            this.onExit = onExit;
            Name = name;
        }

        internal void Enter(StateMachine stateMachine)
        {
            onEnter?.Invoke(stateMachine);
        }

        internal void Update(StateMachine stateMachine)
        {
            onUpdate?.Invoke(stateMachine);
        }

        internal void Exit(StateMachine stateMachine)
        {
            onExit?.Invoke(stateMachine);
        }
    }
}
