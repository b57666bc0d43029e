using Briteto.ContentLibrary;
using UnityEngine;

namespace Briteto.VELNETIX
{
	/// <summary>
	/// Keeps the RectTransform of an EasyLayout group as tall as its active children: marked dirty when a child changes
	/// size, it resizes itself once at the end of the frame.
	/// </summary>
	[RequireComponent(typeof(EasyLayout.EasyLayout))]
	public class EasyLayoutHelper : MonoBehaviour
	{
		private EasyLayout.EasyLayout easyLayout;
		private bool layoutDirty;

		private EasyLayout.EasyLayout Layout
		{
			get
			{
				if (easyLayout == null)
				{
					easyLayout = GetComponent<EasyLayout.EasyLayout>();
				}
				return easyLayout;
			}
		}

		/// <summary>
		/// Height of the content: the margin plus each row's tallest active child and the spacing between rows.
		/// </summary>
		public float Height
		{
			get
			{
				EasyLayout.EasyLayout layout = Layout;
				int columns = layout == null ? 1 : (layout.Stacking == EasyLayout.Stackings.Down ? 1 : layout.MaxColumns);
				float spacing = layout == null ? 0f : layout.Spacing.y;
				float height = layout == null ? 0f : layout.MarginTop;
				float rowHeight = 0f;
				int column = 0;
				int rows = 0;

				foreach (Transform child in transform)
				{
					RectTransform childTransform = child as RectTransform;
					if (childTransform == null || !child.gameObject.activeSelf)
					{
						continue;
					}

					rowHeight = Mathf.Max(rowHeight, childTransform.GetHeight());
					if (++column == columns)
					{
						height += rowHeight;
						rowHeight = 0f;
						column = 0;
						rows++;
					}
				}

				if (column > 0)
				{
					height += rowHeight;
					rows++;
				}

				return height + Mathf.Max(0, rows - 1) * spacing;
			}
		}

		public void SetLayoutDirty()
		{
			layoutDirty = true;
		}

		public void ResizeContent()
		{
			layoutDirty = false;
			RectTransform rectTransform = transform as RectTransform;
			if (rectTransform != null)
			{
				rectTransform.SetHeight(Height);
			}
		}

		public void SetEasyLayoutEnabled(bool enabled)
		{
			if (Layout != null)
			{
				Layout.enabled = enabled;
			}
		}

		private void LateUpdate()
		{
			if (layoutDirty)
			{
				if (Layout != null)
				{
					Layout.UpdateLayout();
				}
				ResizeContent();
			}
		}
	}
}
