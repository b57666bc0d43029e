using UnityEngine;
using UnityEngine.UI;

namespace Briteto
{
	public static class ScrollRectExtensions
	{
		/// <summary>
		/// Moves the content along the scroll rect's scrolling axes so that the target's point lies on the viewport's point.
		/// </summary>
		public static void ScrollToObject(this ScrollRect scrollRect, RectTransform target,
			RectTransformExtensions.Point targetPoint = RectTransformExtensions.Point.TopLeft,
			RectTransformExtensions.Point viewportPoint = RectTransformExtensions.Point.TopLeft)
		{
			RectTransform content = scrollRect.content;
			RectTransform viewport = scrollRect.viewport != null ? scrollRect.viewport : scrollRect.transform as RectTransform;

			Vector2 targetPosition = content.InverseTransformPoint(target.TransformPoint(target.rect.GetPoint(targetPoint)));
			Vector2 viewportPosition = content.InverseTransformPoint(viewport.TransformPoint(viewport.rect.GetPoint(viewportPoint)));

			Vector2 offset = viewportPosition - targetPosition;
			if (!scrollRect.horizontal)
			{
				offset.x = 0f;
			}
			if (!scrollRect.vertical)
			{
				offset.y = 0f;
			}
			content.anchoredPosition += offset;
		}
	}
}
