/*
 * Marker attribute with no data; its effect comes from whatever drawer reads it.
 */
using UnityEngine;

namespace Briteto.ContentLibrary
{
	public class ReadOnlyAttribute : PropertyAttribute
	{
		public ReadOnlyAttribute()
		{
		}
	}
}
