/*
 * Runs an actor's decision logic as a prioritised set of goal states. Each GoalState pairs a
 * Condition, evaluated against the actor that inserted it, with a coroutine action wrapped in a
 * CoroutineController. The nested GoalStateMachine keeps them in a PriorityList and re-sorts it
 * when a priority changes. In CheckConditions it starts the action of the first state whose
 * condition holds and exits the previous one. The brain owns the machine, registers for managed
 * updates at priority 500 on Awake and links its input controller to the parent actor; pausing
 * pauses or resumes the current action, and destruction aborts it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Briteto.ContentLibrary.InputModule;

namespace Briteto.ContentLibrary
{
	[DisallowMultipleComponent]
	[RequireComponent( typeof( BritetoInputController ) )]
	public class BritetoActorBrain : BritetoBehaviour
	{
		public BritetoInputController BritetoInputController { get; protected set; }

		[Obsolete( "[TV] Please use GetParentActor<T>()" )]
		public T GetActor<T>() where T : BritetoActor
		{
			T result = myTransform.parent.gameObject.GetComponent<T>();

			return result;
		}

		public T GetImmediateParentActor<T>() where T : BritetoActor
		{
			// Looks only at the immediate parent, so deeper ancestors are not found; the transform
			// must have a parent.
			T result = myTransform.parent.gameObject.GetComponent<T>();

			return result;
		}

		protected bool shouldStartUpdatingOnAwake = true;

		private BritetoActor parentActorCache;
		public T GetParentActor<T>( bool useCache = true ) where T : BritetoActor
		{
			// With useCache false, the nearest T above is searched on every call and the cache is
			// left unchanged.
			if( !useCache )
			{
				return transform.GetComponentInParent<T>();
			}

			// The cache holds the nearest BritetoActor of any subtype; when that actor is not a T,
			// a fresh search for T runs and its result is not cached.
			if( parentActorCache == null )
			{
				parentActorCache = transform.GetComponentInParent<BritetoActor>();
			}
			T retActor = parentActorCache as T;
			if( retActor == null )
			{
				retActor = transform.GetComponentInParent<T>();
			}
			return retActor;
		}

		public T GetInputController<T>() where T : BritetoInputController
		{
			// The as-cast yields null when the controller is not a T.
			return BritetoInputController as T;
		}

		public override void SetPaused( bool isPause, int pauseType )
		{
			base.SetPaused( isPause, pauseType );

			// Runs after base.SetPaused: a running action is paused, and when IsPaused is false a
			// coroutine that is not running is resumed.
			GoalState currentState = goalStateMachine.CurrentGoalState;
			
			if( currentState != null )
			{
				if( IsPaused() && currentState.IsActionRunning() )
				{
					currentState.CoroutineController.Pause();
				}
				else if( !IsPaused() && !currentState.IsActionRunning() )
				{
					currentState.CoroutineController.Resume();
				}
			}
		}

		protected GoalStateMachine goalStateMachine;

		protected override void Awake()
		{
			base.Awake();

			BritetoInputController = GetComponent<BritetoInputController>();
			if( BritetoInputController )
			{
				// The controller is told which actor it drives; this GetParentActor call also
				// fills the parent cache.
				BritetoInputController.controllingActor = GetParentActor<BritetoActor>();
			}

			goalStateMachine = new GoalStateMachine( this );

			// Subclasses that set shouldStartUpdatingOnAwake to false before base.Awake skip this
			// registration.
			if( shouldStartUpdatingOnAwake == true )
			{
				BritetoBehaviourManager.AddUpdate( this, brainScriptPriority );
			}
		}

		protected virtual void Start()
		{

		}

		protected override void OnDestroy()
		{
			// Unregisters first, then aborts the current goal state, which runs its exit callback
			// and stops its coroutine, before base cleanup.
			BritetoBehaviourManager.RemoveUpdate( this );

			if( goalStateMachine != null )
			{
				goalStateMachine.OnDestroy();
			}

			base.OnDestroy();
		}

		public void AddGoalState( GoalState newGoalState )
		{
			// A state already present is ignored, so adding it twice does not register the
			// completion handler twice.
			if( !goalStateMachine.Contains( newGoalState ) )
			{
				goalStateMachine.Add( newGoalState );
			}
		}

		public void RemoveGoalState( GoalState removeGoalState )
		{
			if( goalStateMachine.Contains( removeGoalState ) )
			{
				goalStateMachine.Remove( removeGoalState );
			}
		}

		public bool IsRunningGoalState( GoalState goalStateRunning )
		{
			return goalStateMachine.CurrentGoalState == goalStateRunning;
		}

		public const int brainScriptPriority = 500;

		// Sorted list of Conditions
		// Each Condition will have an action

		public delegate bool Condition( BritetoActor insertingActor );

		// Represents a possible action a character can be performing
		public class GoalState : IComparable<GoalState>
		{
			/// <summary>
			/// The Priority setter flags PriorityDirty whenever the value changes. The constructor
			/// goes through it, so a new state with priority 5 starts dirty and triggers a sort on
			/// the next CheckConditions, while priority 0 does not.
			/// </summary>
			private int priority = 0;
			public bool PriorityDirty { get; set; }
			public int Priority
			{
				get
				{
					return priority;
				}
				set
				{
					PriorityDirty = ( priority == value ) ? false : true;
					priority = value;
				}
			}

			public CoroutineController CoroutineController { get; private set; }

			public BritetoActor InsertingActor { get; private set; }

			public GoalState( 
				BritetoActor insertingActor, 
				int priority, 
				Condition condition, 
				CoroutineController.CoroutineFunction action,
				Action actionExitedCallback = null,
				Action actionCompletedCallback = null )
			{
				InsertingActor = insertingActor;
				Priority = priority;
				Condition = condition;
				Action = action;
				actionExited = actionExitedCallback;
				actionCompleted = actionCompletedCallback;

				// One controller per goal state wraps the action; the completed callback fires
				// from its finish event, whereas the exited callback fires only from Exit.
				CoroutineController = new CoroutineController( action );

				if( actionCompleted != null )
				{
					CoroutineController.OnFinishCallback += 
						( CoroutineController coroutineController ) => { actionCompleted(); };
				}
			}
			public Condition Condition { get; private set; }
			public CoroutineController.CoroutineFunction Action { get; private set; }

			private Action actionCompleted;
			private Action actionExited;

			public int CompareTo( GoalState that )
			{
				// Orders by priority value: 3 against 5 gives -2, so the lower number comes first
				// under an ascending sort.
				return Priority - that.Priority;
			}

			public bool IsActionRunning()
			{
				return CoroutineController.State == CoroutineState.Running;
			}

			public bool IsActionComplete()
			{
				return CoroutineController.State == CoroutineState.Finished;
			}

			public void Exit()
			{
				// The exit callback runs before Stop, while the controller still holds its
				// pre-stop state.
				if( actionExited != null )
				{
					actionExited();
				}
				CoroutineController.Stop();
			}
		}

		public class GoalStateMachine
		{
			public BritetoActorBrain ActorBrain { get; private set; }

			public GoalState CurrentGoalState { get; private set; }

			private PriorityList<GoalState> priorityList = new PriorityList<GoalState>();

			public GoalStateMachine( BritetoActorBrain brain )
			{
				ActorBrain = brain;
			}

			public void OnDestroy()
			{
				AbortCurrentGoalState();
			}

			/// <summary>
			/// Registered on the finish event of every added state, so whichever action finishes
			/// clears the current state.
			/// </summary>
			private void OnGoalStateCompleted( CoroutineController coroutineController )
			{
				CurrentGoalState = null;
			}

			public int Add( GoalState item )
			{
				int addedIndex = priorityList.Add( item );
				item.CoroutineController.OnFinishCallback += OnGoalStateCompleted;

				return addedIndex;
			}

			public void Remove( GoalState item )
			{
				item.CoroutineController.OnFinishCallback -= OnGoalStateCompleted;
				priorityList.Remove( item );
			}

			public bool Contains( GoalState item )
			{
				return priorityList.Contains( item );
			}

			protected virtual bool CheckGoalStateCondition( GoalState goalState )
			{
				// Check if the instance has the required stats to perform the goalState
				if( goalState.Condition != null && goalState.Condition( goalState.InsertingActor ) )
                {
                    // Check if the instance is already performing it
                    if ( !goalState.IsActionRunning() )
					{
						// If the instance is already performing a previous goalState, get that goalState and ask it to exit. If the instance is already performing
						// an action, but has completed it, don't call it's ExitGoalState.
						if( CurrentGoalState != null && !CurrentGoalState.IsActionComplete() )
						{
							CurrentGoalState.Exit();
						}
						
						// kill old action
						ActorBrain.StopAllCoroutines();

						// Set current state to the goalState.
						CurrentGoalState = goalState;
						// The action runs as a coroutine on the brain MonoBehaviour, which is why
						// StopAllCoroutines above also ends any previous action.
						goalState.CoroutineController.StartCoroutine( ActorBrain );
					}

                    // Returns true whenever the condition holds, even if the action is already
                    // running, so CheckConditions stops here and later entries cannot take over
                    // while an earlier one still qualifies.
                    return true;
                }

			    return false;
			}

			public virtual void CheckConditions()
			{
				// A finished state is cleared first so its condition can start it again in the
				// loop below.
				if( CurrentGoalState != null && CurrentGoalState.IsActionComplete() == true )
				{
					CurrentGoalState = null;
				}

				int numElements = priorityList.Count;

				// All dirty flags are cleared in one pass, and the list is sorted at most once per
				// call.
				bool needsSorting = false;
				for( int i = 0; i < numElements; i++ )
				{
					GoalState goalState = priorityList[ i ];
					if( goalState.PriorityDirty )
					{
						needsSorting = true;
						goalState.PriorityDirty = false;
					}
				}

				if( needsSorting == true )
				{
					priorityList.Sort();
				}

				// Entries are tried in list order and the first whose condition holds wins; if
				// none holds, the current state keeps running.
				for( int i = 0; i < numElements; i++ )
				{
					GoalState goalState = priorityList[ i ];
					if( CheckGoalStateCondition(goalState) == true )
					{
						break;
					}
				}
			}

			public void AbortCurrentGoalState()
			{
				if( CurrentGoalState != null && CurrentGoalState.IsActionComplete() == false )
				{
					CurrentGoalState.Exit();
				}
			}
		}
	}
}
