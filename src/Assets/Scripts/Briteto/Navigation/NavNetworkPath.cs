/*
 * Holds a path as a list of ints. Initialise clears it for reuse, and IsValid reports whether any
 * entry exists.
 */
using NB2021;
using UnityEngine;
using System.Collections.Generic;

namespace Briteto
{
	public class NavNetworkPath
	{
		public List< int > pathData;

		public NavNetworkPath()
		{
			this.pathData = new List< int>();
		}
		public NavNetworkPath( int maxPathSize)
		{
			// The capacity only preallocates: the list still starts empty and can grow beyond
			// maxPathSize.
			this.pathData = new List< int>( maxPathSize);
		}
		public void Initialise()
		{
			this.pathData.Clear();
		}
		public bool IsValid()
		{
			return this.pathData.Count > 0;
		}
	}
}
