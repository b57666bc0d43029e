using Briteto.ContentLibrary;
using UnityEngine;

namespace Briteto
{
	public static class RectTransformExtensions
	{
		/// <summary>
		/// A point of a rect.
		/// </summary>
		public enum Point
		{
			TopLeft
		}

		public static float GetWidth(this RectTransform rectTransform)
		{
			return rectTransform.rect.width;
		}

		public static float GetHeight(this RectTransform rectTransform)
		{
			return rectTransform.rect.height;
		}

		public static void SetWidth(this RectTransform rectTransform, float width)
		{
			rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
		}

		public static void SetHeight(this RectTransform rectTransform, float height)
		{
			rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
		}

		/// <summary>
		/// Sets the anchored x position (Space.Self) or the world x position (Space.World).
		/// </summary>
		public static void SetX(this RectTransform rectTransform, float x, Space space)
		{
			if (space == Space.Self)
			{
				Vector2 position = rectTransform.anchoredPosition;
				position.x = x;
				rectTransform.anchoredPosition = position;
			}
			else
			{
				Vector3 position = rectTransform.position;
				position.x = x;
				rectTransform.position = position;
			}
		}

		/// <summary>
		/// Sets the anchored y position (Space.Self) or the world y position (Space.World).
		/// </summary>
		public static void SetY(this RectTransform rectTransform, float y, Space space)
		{
			if (space == Space.Self)
			{
				Vector2 position = rectTransform.anchoredPosition;
				position.y = y;
				rectTransform.anchoredPosition = position;
			}
			else
			{
				Vector3 position = rectTransform.position;
				position.y = y;
				rectTransform.position = position;
			}
		}

		public static Vector2 GetRelativeAnchoredPosition(this RectTransform parent, RectTransform child)
		{
			return UtilityRectTransform.GetRelativeAnchoredPosition(parent, child);
		}

		/// <summary>
		/// The point of the rect, in the rect's local space.
		/// </summary>
		internal static Vector2 GetPoint(this Rect rect, Point point)
		{
			return new Vector2(rect.xMin, rect.yMax);
		}
	}
}
