/*
 * Serializable link toward a node: it stores the target node index, the unit direction and the
 * distance between two positions.
 */
using System;
using NB2021;
using UnityEngine;

namespace Briteto
{
	[Serializable]
	public class NavLink
	{
		[SerializeField] public int nodeIndex;
		[SerializeField] public Vector3 dir;
		[SerializeField] public float length;

		public NavLink ()
		{
		}
		public NavLink (int nodeIndex, Vector3 posFrom, Vector3 posTo)
		{
			Reset (nodeIndex, posFrom, posTo);
		}
		public void Reset (int nodeIndex, Vector3 posFrom, Vector3 posTo)
		{
			this.nodeIndex = nodeIndex;
			// Length is read before normalising. For example, (0,0,0) to (3,4,0) gives length 5
			// and dir (0.6,0.8,0).
			this.dir = posTo - posFrom;
			this.length = this.dir.magnitude;
			this.dir.Normalize();
		}

	}
}	
