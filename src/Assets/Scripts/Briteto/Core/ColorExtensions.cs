/*
 * Extension methods on Color: a weighted brightness computed here, and foreground colour choices
 * passed straight on to UtilityColor with the same arguments.
 */
using Briteto.ContentLibrary;
using UnityEngine;

namespace Briteto {
	public static class ColorExtensions {
		/// <summary>
		/// Perceived brightness of the colour, 0 (black) to 1 (white).
		/// </summary>
		public static float GetBrightness(this Color color) {
			// The weights sum to 1, so white gives 1 and black 0; pure green gives 0.587, pure
			// blue only 0.114.
			return 0.299f * color.r + 0.587f * color.g + 0.114f * color.b;
		}

		public static Color GetForgroundColorByBackgroundBrightness(this Color backgroundColor, float brightnessThreshold = 0.5f) {
			return UtilityColor.GetForgroundColorByBackgroundBrightness(backgroundColor, brightnessThreshold);
		}

		public static Color GetForgroundColorByBackgroundBrightness(this Color backgroundColor, Color brightForegroundColor, Color darkForegroundColor, float brightnessThreshold = 0.5f) {
			return UtilityColor.GetForgroundColorByBackgroundBrightness(backgroundColor, brightForegroundColor, darkForegroundColor, brightnessThreshold);
		}
	}
}
