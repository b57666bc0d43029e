using UnityEngine;

namespace Briteto.ContentLibrary
{
	/// <summary>
	/// A place an actor has safely stood, to be teleported back to
	/// </summary>
	[System.Serializable]
	public struct BreadCrumbInfo
	{
		public Vector3 position;
		public Quaternion rotation;
	}
}
