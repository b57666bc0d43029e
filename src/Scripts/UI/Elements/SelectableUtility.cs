/*
 * Reads and clears the UI selection of the current EventSystem; each method copes with a missing
 * EventSystem by returning null or doing nothing.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Briteto
{
	/// <summary>
	/// The selection of the current EventSystem.
	/// </summary>
	public static class SelectableUtility
	{
		public static Selectable GetSelected()
		{
			EventSystem eventSystem = EventSystem.current;
			if (eventSystem == null || eventSystem.currentSelectedGameObject == null)
			{
				return null;
			}
			// A selected object without a Selectable component also gives null, so
			// IsAnythingHighlighted is then false.
			return eventSystem.currentSelectedGameObject.GetComponent<Selectable>();
		}

		public static bool IsAnythingHighlighted()
		{
			return GetSelected() != null;
		}

		public static void Deselect()
		{
			if (EventSystem.current != null)
			{
				EventSystem.current.SetSelectedGameObject(null);
			}
		}
	}
}
