/*
 * Builds Unity Colors from packed ints or hex strings in ARGB, RGBA or RGB byte order, and adjusts
 * alpha. The string overloads trim and parse the text, then pass the int to the matching int
 * overload. That overload shifts each byte out and scales it by 1/255. Helpers at the end pick a
 * foreground color by comparing background brightness with a threshold.
 */
using System.Globalization;
using UnityEngine;

namespace Briteto.ContentLibrary
{
    public static class UtilityColor
    {
        /// <summary>
        /// Number of hex digits in a 24-bit and a 32-bit color.
        /// </summary>
        private const int Bit24Length = 6;
        private const int Bit32Length = 8;
        private const int ByteToInt = 0xFF;
        /// <summary>
        /// Scales a 0–255 byte to the 0–1 range a Color uses.
        /// </summary>
        private const float Color32ToColor = 1f / 255f;
        private const NumberStyles HexNumberStyle = NumberStyles.HexNumber | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite;

        public static Color FromARGBColor(int argb)
        {
            // Example: 0x80FF0000 gives a≈0.502, r=1, g=0, b=0. The 0xFF mask discards the sign
            // bits that the shift copies from a negative int.
            float a = ((argb >> 24) & ByteToInt) * Color32ToColor;
            float r = ((argb >> 16) & ByteToInt) * Color32ToColor;
            float g = ((argb >> 8) & ByteToInt) * Color32ToColor;
            float b = (argb & ByteToInt) * Color32ToColor;
            return new Color(r, g, b, a);
        }

        public static Color FromARGBColor(string hex)
        {
            if (hex.Length > Bit32Length)
            {
                // Keeps only the last eight characters, so a prefix is dropped: "0xFF336699"
                // becomes "FF336699". Shorter text is parsed as it is, so "#FF0000" reaches
                // int.Parse with its '#' and throws a FormatException.
                hex = hex.Substring(hex.Length - Bit32Length, Bit32Length);
            }
            // Eight hex digits whose top digit is 8 or higher parse to a negative int, which the
            // int overload still splits correctly.
            return FromARGBColor(int.Parse(hex, HexNumberStyle));
        }

        public static Color FromRGBAColor(int rgba)
        {
            // The same byte extraction as ARGB, but the alpha comes from the lowest byte.
            float r = ((rgba >> 24) & ByteToInt) * Color32ToColor;
            float g = ((rgba >> 16) & ByteToInt) * Color32ToColor;
            float b = ((rgba >> 8) & ByteToInt) * Color32ToColor;
            float a = (rgba & ByteToInt) * Color32ToColor;
            return new Color(r, g, b, a);
        }

        public static Color FromRGBAColor(string hex)
        {
            if (hex.Length > Bit32Length)
            {
                hex = hex.Substring(hex.Length - Bit32Length, Bit32Length);
            }
            return FromRGBAColor(int.Parse(hex, HexNumberStyle));
        }

        public static Color FromRGBColor(int rgb, float alpha)
        {
            float r = ((rgb >> 16) & ByteToInt) * Color32ToColor;
            float g = ((rgb >> 8) & ByteToInt) * Color32ToColor;
            float b = (rgb & ByteToInt) * Color32ToColor;
            return new Color(r, g, b, alpha);
        }

        public static Color FromRGBColor(string hex, float alpha = 1f)
        {
            if (hex.Length > Bit24Length)
            {
                // Example: "#336699" is seven characters, so it is cut to "336699".
                hex = hex.Substring(hex.Length - Bit24Length, Bit24Length);
            }
            return FromRGBColor(int.Parse(hex, HexNumberStyle), alpha);
        }

        /// <summary>
        /// The Color built here is converted implicitly to the Color32 return type, which quantizes
        /// each channel to a byte. An alpha of 128 gives about 0.502.
        /// </summary>
        public static Color32 FromRGBColor(int rgb, int alpha)
        {
            float r = ((rgb >> 16) & ByteToInt) * Color32ToColor;
            float g = ((rgb >> 8) & ByteToInt) * Color32ToColor;
            float b = (rgb & ByteToInt) * Color32ToColor;
            float a = alpha * Color32ToColor;
            return new Color(r, g, b, a);
        }

        public static Color FromRGBColor(string hex, int alpha)
        {
            if (hex.Length > Bit24Length)
            {
                hex = hex.Substring(hex.Length - Bit24Length, Bit24Length);
            }
            // Casts the Color32 result back to Color, so the channels keep their byte rounding.
            return (Color)FromRGBColor(int.Parse(hex, HexNumberStyle), alpha);
        }

        public static Color SetAlpha(Color color, float a)
        {
            color.a = a;
            return color;
        }

        public static Color SetAlpha(Color color, int a)
        {
            // Treats the int as a 0–255 alpha.
            color.a = a * Color32ToColor;
            return color;
        }

        public static Color MultiplyAlpha(Color color, float alphaMultiplier)
        {
            // Clamping keeps the alpha in 0–1 when the multiplier is above 1 or negative.
            color.a = Mathf.Clamp01(color.a * alphaMultiplier);
            return color;
        }

        private const float defaultBrightnessThreshold = 0.5f;
        public static Color GetForgroundColorByBackgroundBrightness(Color backgroundColor, float brightnessThreshold = defaultBrightnessThreshold)
        {
            return GetForgroundColorByBackgroundBrightness(backgroundColor, Color.white, Color.black, brightnessThreshold);
        }

        public static Color GetForgroundColorByBackgroundBrightness(Color backgroundColor, Color brightForegroundColor, Color darkForegroundColor, float brightnessThreshold = defaultBrightnessThreshold)
        {
            // A background darker than the threshold gets the bright foreground, which is white by
            // default; any other background gets the dark foreground.
            if (backgroundColor.GetBrightness() < brightnessThreshold)
            {
                return brightForegroundColor;
            }
            else
            {
                return darkForegroundColor;
            }
        }
    }
}
