using System.Collections.Generic;
using UnityEngine;

namespace Briteto.ContentLibrary
{
	/// <summary>
	/// One steering rule: adds its wanted velocity for moving from a transform toward a goal
	/// </summary>
	public abstract class SteeringBehaviour
	{
		public float weight = 1.0f;

		public abstract Vector3 GetSteering( Transform transform, Vector3 goalPosition, float maxSpeed );
	}

	/// <summary>
	/// Heads for the goal at full speed, slowing down inside the arrival radius
	/// </summary>
	public class SteeringBehaviourArrive : SteeringBehaviour
	{
		public float arriveRadius = 2.0f;

		public override Vector3 GetSteering( Transform transform, Vector3 goalPosition, float maxSpeed )
		{
			Vector3 toGoal = goalPosition - transform.position;
			toGoal.y = 0.0f;
			float distance = toGoal.magnitude;
			if( distance < Mathf.Epsilon )
				return Vector3.zero;

			float speed = distance < arriveRadius ? maxSpeed * ( distance / arriveRadius ) : maxSpeed;
			return toGoal / distance * speed;
		}
	}

	/// <summary>
	/// Turns aside from an obstacle ahead on the way to the goal, harder the nearer it is
	/// </summary>
	public class SteeringBehaviourAvoid : SteeringBehaviour
	{
		public float avoidDistance = 1.5f;
		public float avoidRadius = 0.5f;

		public override Vector3 GetSteering( Transform transform, Vector3 goalPosition, float maxSpeed )
		{
			Vector3 toGoal = goalPosition - transform.position;
			toGoal.y = 0.0f;
			RaycastHit hit;
			if( toGoal.sqrMagnitude < Mathf.Epsilon || !Physics.SphereCast( transform.position, avoidRadius, toGoal.normalized, out hit, avoidDistance ) )
				return Vector3.zero;

			Vector3 away = hit.normal;
			away.y = 0.0f;
			return away.normalized * maxSpeed * ( 1.0f - hit.distance / avoidDistance );
		}
	}

	/// <summary>
	/// Blends the weighted steering behaviours into one desired velocity and an acceleration from 0 to 1
	/// </summary>
	public class SteeringController
	{
		private readonly List<SteeringBehaviour> steeringBehaviours = new List<SteeringBehaviour>();

		public void AddSteeringBehaviour( SteeringBehaviour steeringBehaviour )
		{
			steeringBehaviours.Add( steeringBehaviour );
		}

		public void GetSteering( Transform transform, Vector3 goalPosition, float maxSpeed, out Vector3 desiredVelocity, out float acceleration )
		{
			desiredVelocity = Vector3.zero;
			foreach( SteeringBehaviour steeringBehaviour in steeringBehaviours )
				desiredVelocity += steeringBehaviour.GetSteering( transform, goalPosition, maxSpeed ) * steeringBehaviour.weight;

			desiredVelocity = Vector3.ClampMagnitude( desiredVelocity, maxSpeed );
			acceleration = maxSpeed > 0.0f ? desiredVelocity.magnitude / maxSpeed : 0.0f;
		}
	}
}
