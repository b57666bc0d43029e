/*
 * Keeps a LayoutElement's minimum width and height equal to the preferred size of the TextMeshPro
 * text on the same object, so surrounding layout groups cannot squeeze the text below the size it
 * needs. Awake caches both components and registers with BritetoBehaviourManager, which then calls
 * UpdateScript to copy the preferred sizes on every pass.
 */
using Briteto.ContentLibrary;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    [RequireComponent(typeof(LayoutElement))]
    public class TextLayoutPreferredAsMinimum : BritetoBehaviour
    {
        /// <summary>
        /// Each axis can be turned off separately; a disabled axis keeps whatever minimum is
        /// already set on the LayoutElement.
        /// </summary>
        [SerializeField]
        private bool usePreferedWidth = true;
        [SerializeField]
        private bool usePreferedHeight = true;

        private TextMeshProUGUI sizingComponent;
        private LayoutElement layoutElement;

        protected override void Awake()
        {
            base.Awake();
            layoutElement = GetComponent<LayoutElement>();
            sizingComponent = GetComponent<TextMeshProUGUI>();

            BritetoBehaviourManager.AddUpdate(this, 1000);
        }

        /// <summary>
        /// Polled rather than event-driven, so text changes are picked up on the next update pass
        /// after they happen.
        /// </summary>
        public override void UpdateScript()
        {
            if (sizingComponent != null)
            {
                if (usePreferedWidth)
                {
                    float newWidth = sizingComponent.preferredWidth;
                    // The comparison is exact, so even a tiny change in preferred width is copied
                    // across.
                    if (layoutElement.minWidth != newWidth)
                    {
                        layoutElement.minWidth = newWidth;
                    }
                }
                if (usePreferedHeight)
                {
                    float newHeight = sizingComponent.preferredHeight;
                    if (layoutElement.minHeight != newHeight)
                    {
                        layoutElement.minHeight = newHeight;
                    }
                }
            }
        }
    }
}
