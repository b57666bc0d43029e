using UnityEngine;

namespace Briteto.ContentLibrary.CameraModule
{
	/// <summary>
	/// A unique id for a scene object, as a hash of its guid string
	/// </summary>
	public class BritetoGUID : MonoBehaviour
	{
		[SerializeField]
		private string guid;

		public int HashCode
		{
			get
			{
				if (string.IsNullOrEmpty(guid))
					guid = System.Guid.NewGuid().ToString();
				return guid.ToHash();
			}
		}
	}
}
