using System;
using UnityEngine;

namespace Briteto.ContentLibrary.CameraModule
{
	// Base class for a BritetoCameraDolly
	public abstract class BritetoCameraDolly : BritetoBehaviour
	{
		protected BritetoCameraController cachedCameraController;

		/// <summary>
		/// -1 means the GUID is not resolved yet. GetObjectGUID retries the lookup while the value
		/// is still -1.
		/// </summary>
		private int cachedGUID = -1;

		/// <summary>
		/// Gets Object GUID 
		/// </summary>
		protected override void Awake()
		{
			BritetoGUID guidComponent = (BritetoGUID)gameObject.GetComponent(typeof(BritetoGUID));

			if (guidComponent != null)
			{
				cachedGUID = guidComponent.HashCode;
            }
		}

		/// <summary>
		/// Returns a boolean based on whether or not this dolly sets the position of the camera
		/// </summary>
		public abstract bool SetsPosition();

		/// <summary>
		/// Returns a boolean based on whether or not this dolly sets the rotation of the camera
		/// </summary>
		public abstract bool SetsRotation();

		/// <summary>
		/// Method to reset the dolly
		/// </summary>
		public virtual void ResetDolly()
		{

		}
		
		protected override void OnEnable()
		{
			// A dolly registers only if the manager exists when it is enabled. Each enable calls
			// RegisterDolly again.
			if( BritetoCameraManager.Instance != null )
			{
				BritetoCameraManager.Instance.RegisterDolly( this );
			}
		}
		
		/// <summary>
		/// Cache the camera controller
		/// </summary>
		public void setCameraController( BritetoCameraController cameraController )
		{
			cachedCameraController = cameraController;
		}
		
		/// <summary>
		/// Get the position of the dolly based on the current position of the player (used for moving cameras)
		/// </summary>
		public virtual Vector3 GetPosition< T >( T targetBody, Vector3 currentCameraPosition ) where T : BritetoActorBody
		{
			return Vector3.zero;
		}

		/// <summary>
		/// Get the rotation of the dolly based on the current position of the player (used for tracking objects)
		/// </summary>
		public virtual Quaternion GetRotation<T>( T targetBody ) where T : BritetoActorBody
		{
			return Quaternion.identity;
		}

		/// <summary>
		/// Gets the objects unique guid
		/// </summary>
		public int GetObjectGUID()
		{
			// Covers a dolly whose GUID component was added or set up after Awake ran.
			if (cachedGUID == -1)
			{
				BritetoGUID guidComponent = (BritetoGUID)gameObject.GetComponent(typeof(BritetoGUID));

				if (guidComponent != null)
				{
					cachedGUID = guidComponent.HashCode;
				}
			}

			return cachedGUID;
		}
	}

	/// <summary>
	/// Class to store data about a camera that will be blended
	/// </summary>
	public class CameraData
	{
		public Camera camera;
		public Transform cameraTransform;
		public BritetoCameraController assignedController;

		public BritetoCameraController previousController;
		/// <summary>
		/// A blend runs only while blendDuration &gt; 0 and blendElapsed &lt; blendDuration.
		/// </summary>
		public float blendDuration;
		public float blendElapsed;
		
		public float fieldOfView = 60f;
		/// <summary>
		/// The start values hold the previous controller's pose and FOV at the moment of
		/// activation.
		/// </summary>
		public Quaternion startRotation = Quaternion.identity;
		public Vector3 startPosition = Vector3.zero;
		public float startFieldOfView = 60f;
	}
}
