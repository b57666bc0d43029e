using UnityEngine;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
	/// <summary>
	/// Keeps a RectTransform inside a scroll rect's content where it is in the viewport while the content scrolls
	/// horizontally (e.g. a row's header staying in view beside its scrolling form grid).
	/// </summary>
	public class ScrollRectFreezeTransform : MonoBehaviour
	{
		private ScrollRect scrollRect;
		private RectTransform rectTransform;
		private float frozenX;

		public void SetScrollRect(ScrollRect scrollRect)
		{
			this.scrollRect = scrollRect;
			rectTransform = transform as RectTransform;
			frozenX = rectTransform != null ? rectTransform.anchoredPosition.x : 0f;
		}

		private void LateUpdate()
		{
			if (rectTransform != null && scrollRect != null && scrollRect.content != null)
			{
				Vector2 position = rectTransform.anchoredPosition;
				position.x = frozenX - scrollRect.content.anchoredPosition.x;
				rectTransform.anchoredPosition = position;
			}
		}
	}
}
