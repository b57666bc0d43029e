using System;
using System.Collections.Generic;
using Briteto;
using UnityEngine;

namespace NB2021
{
	/// <summary>
	/// A node of a NavNetwork: its position and the links leading from it to other nodes.
	/// </summary>
	[Serializable]
	public class NavNode
	{
		[SerializeField] public Vector3 position;
		[SerializeField] public List< NavLink> links = new List< NavLink>();
	}

	/// <summary>
	/// The navigation graph: nodes joined by links, searched for the shortest path between two nodes.
	/// </summary>
	public class NavNetwork : MonoBehaviour
	{
		[SerializeField] List< NavNode> nodes = new List< NavNode>();

		public List< NavNode> Nodes{
			get { return this.nodes; }
		}

		public int AddNode( Vector3 position)
		{
			this.nodes.Add( new NavNode { position = position });
			return this.nodes.Count - 1;
		}

		// Joins two nodes both ways
		public void LinkNodes( int nodeIndexA, int nodeIndexB)
		{
			NavNode a = this.nodes[ nodeIndexA];
			NavNode b = this.nodes[ nodeIndexB];
			a.links.Add( new NavLink( nodeIndexB, a.position, b.position));
			b.links.Add( new NavLink( nodeIndexA, b.position, a.position));
		}

		// Fills the path with the node indices from start to end along the shortest links (Dijkstra); false if end cannot be reached
		public bool FindPath( int startNodeIndex, int endNodeIndex, NavNetworkPath path)
		{
			path.Initialise();
			int nodeCount = this.nodes.Count;
			if( startNodeIndex < 0 || startNodeIndex >= nodeCount || endNodeIndex < 0 || endNodeIndex >= nodeCount)
				return false;

			float[] distance = new float[ nodeCount];
			int[] previous = new int[ nodeCount];
			bool[] done = new bool[ nodeCount];
			for( int i = 0; i < nodeCount; i++)
			{
				distance[ i] = float.MaxValue;
				previous[ i] = -1;
			}
			distance[ startNodeIndex] = 0.0f;

			while( true)
			{
				int current = -1;
				for( int i = 0; i < nodeCount; i++)
				{
					if( !done[ i] && distance[ i] < float.MaxValue && ( current == -1 || distance[ i] < distance[ current]))
						current = i;
				}
				if( current == -1)
					return false;
				if( current == endNodeIndex)
					break;

				done[ current] = true;
				foreach( NavLink link in this.nodes[ current].links)
				{
					float newDistance = distance[ current] + link.length;
					if( newDistance < distance[ link.nodeIndex])
					{
						distance[ link.nodeIndex] = newDistance;
						previous[ link.nodeIndex] = current;
					}
				}
			}

			for( int node = endNodeIndex; node != -1; node = previous[ node])
				path.pathData.Insert( 0, node);
			return true;
		}
	}
}
