/*
 * Extension methods that set a UI element's colour and alpha separately; each edits a copied Color
 * and assigns it back.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto
{
    public static class GraphicExtensions
    {
        public static void SetAlpha(this Graphic graphic, float alpha)
        {
            // Color is a struct returned by value, so a copy is edited and written back.
            Color color = graphic.color;
            color.a = alpha;
            graphic.color = color;
        }

        public static void SetColor(this Image image, Color color, float alpha)
        {
            // The alpha argument overrides the one in color, so (red, 0.5) gives half-transparent
            // red.
            color.a = alpha;
            image.color = color;
        }

        /// <summary>
        /// Sets the text's colour, keeping its alpha.
        /// </summary>
        public static void SetColorOnly(this TMP_Text text, Color color)
        {
            color.a = text.color.a;
            text.color = color;
        }
    }
}
