using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace Briteto.ContentLibrary.CameraModule
{
	/// <summary>
	/// Base class that takes care of managing the camera transform target. All controllers should extend from this class.
	/// </summary>
	public abstract class BritetoCameraController : BritetoBehaviour
	{
		#region Members

		/// <summary>
		/// The camera controlled by this class.
		/// </summary>
		protected Transform cameraTransform;

		[SerializeField]
		[Tooltip("The transform of our camera target")]
		protected BritetoActor targetActor;

		[SerializeField]
		protected float cameraFOV = 60;

		protected BritetoCameraDolly dolly;

		public bool isDebugCam = false;


		public abstract void UpdateController();

		public float TransitionTime { get; set; }
		public string AssignedCameraTag { get; set; }
		#endregion

		#region Unity Methods

		protected override void Awake()
		{
			base.Awake();
			// Reads this object's own transform, so the base GetOrientation reports the controller
			// object's pose and subclasses move this object, not the camera.
			cameraTransform = GetComponent<Transform>();
		}

		#endregion

		#region Camera Interface

		public int GetAssignedPlayerIndex()
		{
			if(targetActor != null)
			{
				return targetActor.GetPlayerIndex();
			}
			// -1 means no target actor. SwapTargetActor compares this value with player indices,
			// so untargeted controllers match an actor whose index is -1.
			return -1;
		}

		/// <summary>
		/// Sets the target actor for the controller. We could have a controller that is independent of a target actor, hence virtual.
		/// </summary>
		public virtual void SetTargetActor(BritetoActor inActor)
		{
			targetActor = inActor;
		}

		/// <summary>
		/// Returns the target actor assigned to this camera controller.
		/// </summary>
		/// <returns></returns>
		public virtual BritetoActor GetTargetActor()
		{
			return targetActor;
		}

		/// <summary>
		/// Returns the transform of the body of the target actor, or null.
		/// </summary>
		/// <returns></returns>
		public virtual Transform GetTargetActorBodyTransform()
		{
			// Unity's bool conversion also treats a destroyed actor as absent.
			if (targetActor)
			{
				return targetActor.ActorBody.transform;
			}
			return null;
		}

		/// <summary>
		/// Get fully calculated rotation and position of the camera.
		/// </summary>
		public virtual void GetOrientation(out Quaternion rotation, out Vector3 position)
		{
			rotation = cameraTransform.rotation;
			position = cameraTransform.position;
		}

		public virtual void GetOrientationModifier(out Quaternion rotationModifier, out Vector3 positionModifier)
		{
			// Identity and zero leave the base pose unchanged when the manager applies `position
			// +=` and `rotation *=`.
			rotationModifier = Quaternion.identity;
			positionModifier = Vector3.zero;
		}

		public virtual float GetFOV()
		{
			return cameraFOV;
		}

		public virtual void ResetPosition()
		{

		}

		public virtual void SetDolly(BritetoCameraDolly britetoCameraDolly, bool doTransition = true)
		{
			dolly = britetoCameraDolly;
		}

		public virtual void SetPositionAndRotation(Vector3 position, Quaternion rotation)
		{
			// This does nothing until Awake has cached the transform.
			if (cameraTransform)
			{
				cameraTransform.position = position;
				cameraTransform.rotation = rotation;
			}
		}
		#endregion

		#region Helpers

		protected float SmoothRatio(float value)
		{
			// Smoothstep 3v²−2v³ maps 0 to 0, 0.5 to 0.5 and 1 to 1, with zero slope at both ends.
			// For example, 0.25 gives 0.15625.
			return (3 * (value * value) - 2 * (value * value * value));
		}

		#endregion
	}
}
