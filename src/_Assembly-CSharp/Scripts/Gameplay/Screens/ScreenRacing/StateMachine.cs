/*
 * Keeps one current State. ChangeState calls Exit on the old state, sets the new one, then calls
 * Enter on it, and Update forwards to the current state. A null state is allowed and means no
 * state.
 */
namespace Briteto
{
    /// <summary>
    /// Holds the current State. Changing state exits the current one, then enters the new one.
    /// </summary>
    public class StateMachine
    {
        public State CurrentState { get; private set; }

        public StateMachine()
        {
        }

        public StateMachine(State initialState)
        {
            ChangeState(initialState);
        }

        public void ChangeState(State newState, bool canTransitionToSelf = false)
        {
            // Changing to the same state is skipped unless canTransitionToSelf is set, in which
            // case Exit and Enter both run on it.
            if (newState == CurrentState && !canTransitionToSelf)
            {
                return;
            }

            State previousState = CurrentState;
            if (previousState != null)
            {
                previousState.Exit(this);
            }

            // CurrentState is set before Enter, so an Enter callback sees its own state as current
            // and may change state again.
            CurrentState = newState;
            if (newState != null)
            {
                newState.Enter(this);
            }
        }

        public void Update()
        {
            if (CurrentState != null)
            {
                CurrentState.Update(this);
            }
        }
    }
}
