/*
 * Reuses instances of a prefab component. Get pops the most recently returned item, or
 * instantiates a new one under initParent when the stack is empty, then runs GetCallback. Put runs
 * PutCallback before pushing the item back. Put does not check for duplicates, so an item put
 * twice can be handed out twice.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace Briteto.ContentLibrary
{
	public class PrefabPool<T> where T : UnityEngine.Component
	{
		public Stack<T> Items { get; set; }
		public Action<T> GetCallback { get; set; }
		public Action<T> PutCallback { get; set; }

		private T prefabInstance;
		private UnityEngine.Transform initParent;

		public PrefabPool(T prefabInstance, UnityEngine.Transform initParent, Action<T> getCallback = null, Action<T> putCallback = null)
		{
			this.prefabInstance = prefabInstance;
			this.initParent = initParent;
			this.GetCallback = getCallback;
			this.PutCallback = putCallback;
			this.Items = new Stack<T>();
		}

		public void Put(T item)
		{
			if(this.PutCallback != null)
			{
				this.PutCallback.Invoke(item);
			}

			this.Items.Push(item);
		}

		public T Get()
		{
			T item = null;

			if(this.Items.Count > 0)
			{
				item = this.Items.Pop();
			}
			else
			{
				// Reached only when the stack is empty, so the pool keeps growing while items are
				// checked out.
				item = UtilityGameObject.InstantiatePrefab<T>(this.prefabInstance, this.initParent);
			}
			
			if(this.GetCallback != null)
			{
				this.GetCallback.Invoke(item);
			}

			return item;
		}
	}
}
