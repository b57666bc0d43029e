/*
 * Adds steering to the brain. A SteeringController built on Awake with arrive and avoid behaviours
 * turns a target position into a desired velocity, and UpdateSteering writes that into the
 * character input controller's left axis as if it were stick input. GetTargetPosition supplies the
 * target, and the distance helpers measure from the parent actor's body to it or to a given point.
 */
using UnityEngine;
using UnityEngine.Events;
using Briteto.ContentLibrary.InputModule;

namespace Briteto.ContentLibrary
{
	[RequireComponent( typeof( BritetoInputControllerCharacter ) )]
    public class BritetoActorBrainCharacter : BritetoActorBrain
    {
		public SteeringController SteeringController { get; protected set; }

		public Transform SteeringGoal;
		public GameObject Target;

		public virtual Vector3 GetTargetPosition()
		{
			Vector3 result = Vector3.zero;

			// Target wins over SteeringGoal; with neither set the actor's own body position is
			// returned, which makes the distance zero.
			if( Target == null )
			{
				if( SteeringGoal != null )
				{
					result = SteeringGoal.position;
				}
				else
				{
					result = GetParentActor<BritetoActor>( true ).ActorBody.transform.position;
				}
			}
			else
			{
				result = Target.transform.position;
			}

			return result;
		}

        public BritetoInputControllerCharacter BritetoInputControllerCharacter => GetInputController<BritetoInputControllerCharacter>();
		protected override void Awake()
		{
			base.Awake();

			InitialiseSteering();
		}

		protected virtual void InitialiseSteering()
		{
			SteeringController = new SteeringController();
			SteeringController.AddSteeringBehaviour( new SteeringBehaviourArrive() );
			SteeringController.AddSteeringBehaviour( new SteeringBehaviourAvoid() );
		}

		protected virtual void UpdateSteering()
		{
			Vector3 desiredVelocity;
			float acceleration;
			Vector3 steeringGoalPosition = GetTargetPosition();

			Transform myTransform = GetParentActor<BritetoActor>( true ).ActorBody.transform;

			SteeringController.GetSteering( myTransform, steeringGoalPosition, 3.0f, out desiredVelocity, out acceleration );

			// Only the XZ direction of the desired velocity is kept and then rescaled by
			// acceleration: desired (3, 0, 4) with acceleration 0.5 gives (0.3, 0.4). A zero
			// vector normalises to zero, which leaves the axis idle.
			Vector2 axisLeft;
			axisLeft.x = desiredVelocity.x;
			axisLeft.y = desiredVelocity.z;
			axisLeft.Normalize();
			axisLeft *= acceleration;

			BritetoInputControllerCharacter.AxisLeft = axisLeft;

			Vector3 moveTowardsTargetBasic = steeringGoalPosition - myTransform.position;
			moveTowardsTargetBasic = moveTowardsTargetBasic.NormalizedXZ();

			// Red is the steered velocity, green the direct XZ direction to the goal, and yellow
			// the straight line to it.
			Debug.DrawRay( myTransform.position, desiredVelocity, Color.red );
			Debug.DrawRay( myTransform.position, moveTowardsTargetBasic, Color.green );
			Debug.DrawLine( myTransform.position, steeringGoalPosition, Color.yellow );
		}

		protected float DistanceToTarget() 
		{
			Vector3 playerPosition = GetParentActor<BritetoActor>( true ).ActorBody.transform.position;
			return ( GetTargetPosition() - playerPosition ).magnitude; 
		}
		
		protected float DistanceToTarget2D() 
		{ 
			Vector3 playerPosition = GetParentActor<BritetoActor>( true ).ActorBody.transform.position;
			Vector3 vecBetweenEnemyAndPlayer = GetTargetPosition() - playerPosition;
			// The vertical offset is dropped so height differences do not count.
			vecBetweenEnemyAndPlayer.y = 0;
			return vecBetweenEnemyAndPlayer.magnitude; 
		}

		protected float DistanceToTargetSq( Vector3 targetPosition ) 
		{ 
			Vector3 playerPosition = GetParentActor<BritetoActor>( true ).ActorBody.transform.position;
			return (targetPosition - playerPosition).sqrMagnitude; 
		}

		protected float DistanceToTargetSq2D( Vector3 targetPosition ) 
		{ 
			Vector3 playerPosition = GetParentActor<BritetoActor>( true ).ActorBody.transform.position;
			return (targetPosition - playerPosition).MagnitudeSqrXZ();
		}
    }
}
