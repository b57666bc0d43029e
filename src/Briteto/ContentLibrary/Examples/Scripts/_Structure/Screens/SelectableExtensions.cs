using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Briteto
{
    public static class SelectableExtensions
    {
        /// <summary>
        /// Whether the selectable is the current EventSystem's selection.
        /// </summary>
        public static bool IsHighlighted(this Selectable selectable)
        {
            return EventSystem.current != null && EventSystem.current.currentSelectedGameObject == selectable.gameObject;
        }

        /// <summary>
        /// Makes the selectable the current EventSystem's selection.
        /// </summary>
        public static void Highlight(this Selectable selectable)
        {
            selectable.Select();
        }
    }
}
