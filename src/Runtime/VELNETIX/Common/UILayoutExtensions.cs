using UnityEngine;

namespace Briteto.VELNETIX
{
	public static class UILayoutExtensions
	{
		public static bool SupportsPortraitOrientation(this UILayout layout)
		{
			return layout == UILayout.Automatic || layout == UILayout.SmallPortrait || layout == UILayout.UpdatedSmallPortrait;
		}

		public static bool SupportsLandscapeOrientation(this UILayout layout)
		{
			return layout == UILayout.Automatic || layout == UILayout.LargeLandscape || layout == UILayout.UpdatedLargeLandscape;
		}

		public static ScreenOrientation GetOrientation(this UILayout layout)
		{
			if (layout == UILayout.Automatic)
			{
				return ScreenOrientation.AutoRotation;
			}
			return layout.SupportsPortraitOrientation() ? ScreenOrientation.Portrait : ScreenOrientation.LandscapeLeft;
		}

		/// <summary>
		/// How many of the profile's two favourite odd vendors the layout shows: one in portrait, both in landscape
		/// </summary>
		public static int FavouriteOddVendorCount(UILayout layout)
		{
			return (layout != UILayout.Automatic && layout.SupportsPortraitOrientation()) ? 1 : 2;
		}
	}
}
