/*
 * Holds a single value, Other, which GetItem returns to subclasses.
 */
using Briteto;
using UnityEngine;

namespace Briteto.ContentLibrary.UIModule
{
	public abstract class MobileSpecificItem<T>
	{
		public T Other;

        protected T GetItem() { return Other; }
	}
}
