using UnityEngine;

namespace Briteto
{
	public static class Vector3Extensions
	{
		/// <summary>
		/// The vector flattened onto the XZ plane (y = 0) and normalised.
		/// </summary>
		public static Vector3 NormalizedXZ(this Vector3 vector)
		{
			return new Vector3(vector.x, 0f, vector.z).normalized;
		}

		/// <summary>
		/// Squared length of the vector on the XZ plane.
		/// </summary>
		public static float MagnitudeSqrXZ(this Vector3 vector)
		{
			return vector.x * vector.x + vector.z * vector.z;
		}
	}
}
