/*
 * A ScrollRect that handles each drag, scroll and potential-drag event itself and then forwards
 * the same PointerEventData to an optional parent ScrollRect. This lets one gesture move both the
 * nested view and the outer view. The parent comes from the inspector field or from
 * SetParentScrollRect.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Briteto.ContentLibrary
{
	public class NestedScrollRect : ScrollRect
    {
        [SerializeField] private ScrollRect parentScrollrect = null;

        public override void OnBeginDrag(PointerEventData eventData)
        {
            // This view handles the event before the parent does, and both receive the same event
            // data object.
            base.OnBeginDrag(eventData);
            if (parentScrollrect != null)
            {
                parentScrollrect.OnBeginDrag(eventData);
            }
        }

        public override void OnDrag(PointerEventData eventData)
        {
            base.OnDrag(eventData);
            if (parentScrollrect != null)
            {
                parentScrollrect.OnDrag(eventData);
            }
        }

        public override void OnEndDrag(PointerEventData eventData)
        {
            base.OnEndDrag(eventData);
            if (parentScrollrect != null)
            {
                parentScrollrect.OnEndDrag(eventData);
            }
        }

        public override void OnInitializePotentialDrag(PointerEventData eventData)
        {
            base.OnInitializePotentialDrag(eventData);
            if (parentScrollrect != null)
            {
                parentScrollrect.OnInitializePotentialDrag(eventData);
            }
        }

        public override void OnScroll(PointerEventData eventData)
        {
            base.OnScroll(eventData);
            if (parentScrollrect != null)
            {
                parentScrollrect.OnScroll(eventData);
            }
        }

        /// <summary>
        /// A null argument is ignored, so this method cannot clear an existing parent link.
        /// </summary>
        public void SetParentScrollRect(ScrollRect scrollRect)
        {
            if (scrollRect != null)
            {
                parentScrollrect = scrollRect;
            }
        }
    }
}
