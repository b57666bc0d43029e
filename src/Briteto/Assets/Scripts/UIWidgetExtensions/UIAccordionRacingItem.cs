/*
 * Accordion item that stores its header's sibling index and position before collapse, plus an
 * event type passing items.
 */
using UIWidgets;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
	public class UIAccordionRacingItem : AccordionItem
	{
		public int ToggleObjectSiblingIndex;
		public Vector2 ToggleObjectPreCollapsePosition;
	}

	[System.Serializable]
	public class UIAccordionRacingEvent : UnityEvent<UIAccordionRacingItem> { }
}
