/*
 * Eases the scroll rect toward the nearest button whenever CheckScroll is set and no drag is in
 * progress. The drag handlers raise and clear a flag that pauses the snapping, and LateUpdate
 * counts only the active children as snap points.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
	/// <summary>
	/// While CheckScroll is set, eases a horizontal race button scroll rect onto the nearest button whenever it is not dragged.
	/// </summary>
	public class RaceButtonScrollSnap : MonoBehaviour, IBeginDragHandler, IEndDragHandler
	{
		[SerializeField] private ScrollRect scrollRect = null;
		[SerializeField] private float snapSpeed = 4f;

		private bool dragging;

		public bool CheckScroll { get; set; }

		public void OnBeginDrag(PointerEventData eventData)
		{
			dragging = true;
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			dragging = false;
		}

		private void LateUpdate()
		{
			if (!CheckScroll || dragging || scrollRect == null || scrollRect.content == null)
			{
				return;
			}

			int buttonCount = 0;
			foreach (Transform child in scrollRect.content)
			{
				if (child.gameObject.activeSelf)
				{
					buttonCount++;
				}
			}

			if (buttonCount > 1)
			{
				// Each active button sits one step apart across the 0 to 1 range. For example,
				// with 5 buttons the step is 0.25, so a position of 0.6 rounds to 0.5 and is moved
				// there at snapSpeed units per second.
				float step = 1f / (buttonCount - 1);
				float current = scrollRect.horizontalNormalizedPosition;
				float target = Mathf.Round(current / step) * step;
				scrollRect.horizontalNormalizedPosition = Mathf.MoveTowards(current, target, snapSpeed * Time.deltaTime);
			}
		}
	}
}
