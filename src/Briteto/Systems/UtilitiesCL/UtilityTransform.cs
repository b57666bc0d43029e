/*
 * Sums the negated anchored positions from a child RectTransform up to a given ancestor.
 */
using UnityEngine;

namespace Briteto.ContentLibrary
{
    public static class UtilityRectTransform
    {
        public static Vector2 GetRelativeAnchoredPosition ( RectTransform parent, RectTransform child )
        {
            Vector2 position = Vector2.zero;
            // The parent must be the child itself, giving zero, or one of its ancestors. A child
            // at (10,5) directly under the parent gives (-10,-5).
            while ( child != parent )
            {
                position -= child.anchoredPosition;
                child = child.parent as RectTransform;
            }
            return position;
        }

    }
}
