using System;
using System.Collections.Generic;

namespace Briteto
{
	/// <summary>
	/// A list kept sorted by its items' comparison, lowest first.
	/// </summary>
	public class PriorityList<T> where T : IComparable<T>
	{
		private readonly List<T> items = new List<T>();

		public int Count
		{
			get { return items.Count; }
		}

		public T this[ int index ]
		{
			get { return items[ index ]; }
		}

		public int Add( T item )
		{
			int index = items.FindLastIndex( x => x.CompareTo( item ) <= 0 ) + 1;
			items.Insert( index, item );
			return index;
		}

		public bool Remove( T item )
		{
			return items.Remove( item );
		}

		public bool Contains( T item )
		{
			return items.Contains( item );
		}

		public void Sort()
		{
			// Stable, so that items of equal priority keep the order they were added in.
			T[] sorted = items.ToArray();
			items.Clear();
			for( int i = 0; i < sorted.Length; i++ )
			{
				Add( sorted[ i ] );
			}
		}
	}
}
