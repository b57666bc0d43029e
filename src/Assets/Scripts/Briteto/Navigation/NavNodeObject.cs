/*
 * Component that also runs in edit mode and ties a scene object to a NavNetwork and NavNode.
 * SetNavNetwork assigns both, and NavNode exposes only the node.
 */
using NB2021;
using UnityEngine;

namespace Briteto
{
	[ExecuteInEditMode]
	public class NavNodeObject : MonoBehaviour
	{
		[SerializeField] NavNetwork		navNetwork = null;
		[SerializeField] NavNode		navNode = null;

		public NavNode NavNode{
			get { return this.navNode; }
		}

		public void SetNavNetwork( NavNetwork newNavNetwork, NavNode navNode)
		{
			this.navNetwork = newNavNetwork;
			this.navNode = navNode;
		}
	}
}
