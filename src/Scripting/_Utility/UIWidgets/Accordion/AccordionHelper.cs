/*
 * Extension method that re-measures the content of every accordion item. It skips items without a
 * content object and fills in and caches any missing RectTransform or LayoutElement on the item.
 */
using UIWidgets;
using UnityEngine;
using UnityEngine.UI;

public static class AccordionHelper
{
	public static void RefreshItemContentSizes<T>(this AccordionTemplate<T> accordion) where T : AccordionItem
	{
		accordion.Items.ForEach(
			item =>
			{
				if (!item.ContentObject)
				{
					return;
				}

				if (null == item.ContentObjectRect)
				{
					item.ContentObjectRect = item.ContentObject.transform as RectTransform;
				}

				if (null == item.ContentLayoutElement)
				{
					item.ContentLayoutElement = item.ContentObject.GetComponent<LayoutElement>() ?? item.ContentObject.AddComponent<LayoutElement>();
				}

				item.ContentObjectHeight = item.ContentObjectRect.rect.height;
				// A zero measured height falls back to the LayoutElement's preferred height; width
				// below uses the same fallback.
				if (item.ContentObjectHeight == 0)
				{
					item.ContentObjectHeight = item.ContentLayoutElement.preferredHeight;
				}

				item.ContentObjectWidth = item.ContentObjectRect.rect.width;
				if (item.ContentObjectWidth == 0)
				{
					item.ContentObjectWidth = item.ContentLayoutElement.preferredWidth;
				}
			});
	}
}
