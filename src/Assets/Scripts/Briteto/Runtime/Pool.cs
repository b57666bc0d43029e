/*
 * Keeps reusable items on a stack: Put runs the optional put callback and then pushes, while Get
 * pops the most recently put item and runs the get callback on it.
 */
using System.Collections.Generic;
using System;

namespace Briteto
{
   
	
	public class Pool<T>
	{
		
	    public Stack<T> Items { get; set; }

	    public Action<T> GetCallback { get; set; }
	    public Action<T> PutCallback { get; set; }
	    
	    public Pool(Action<T> getCallback = null, Action<T> putCallback = null)
	    {
		    GetCallback = getCallback;
		    PutCallback = putCallback;
		    Items = new Stack<T>();
	    }
	    
		public Pool(IEnumerable<T> items, Action<T> getCallback = null, Action<T> putCallback = null)
		{
			GetCallback = getCallback;
			PutCallback = putCallback;
			// The last item enumerated ends up on top, so Get returns it first.
			Items = new Stack<T>(items);
		}

		public Pool(int capacity, Action<T> getCallback = null, Action<T> putCallback = null)
	    {
			GetCallback = getCallback;
			PutCallback = putCallback;
			Items = new Stack<T>(capacity);
		}
		
		public void Put(T item)
	    {
		    PutCallback?.Invoke(item);
		    Items.Push(item);
	    }

	    public T Get()
	    {
		    if (Items.Count <= 0)
		    {
			    // When the pool is empty, callers get null for reference types (zero for value
			    // types), and no callback runs.
			    return default(T);
		    }

			T item = Items.Pop();
		    GetCallback?.Invoke(item);
		    return item;
	    }

	}

}
