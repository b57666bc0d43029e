using UnityEngine;

namespace Briteto.ContentLibrary.CameraModule
{
	/// <summary>
	/// Class use to shake the camera
	/// </summary>
	public class ShakeData
	{
		public float lifeTime;
		public Vector3 force = Vector3.zero;
		public float speedMultiplier = 1f;
	}
}
