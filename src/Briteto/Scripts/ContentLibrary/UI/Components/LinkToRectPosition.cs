/*
 * Makes a RectTransform follow another rect's anchored position, offset by where it started. Awake
 * records the starting anchored position and registers the component with BritetoBehaviourManager
 * at 1001. Each UpdateScript call then adds the linked rect's position to that start on the
 * enabled axes. It writes only when the linked position has changed since the last write.
 */
using UnityEngine;

namespace Briteto.ContentLibrary
{
    public class LinkToRectPosition : BritetoBehaviour
    {
        [SerializeField] private RectTransform linkedContent;
        [SerializeField] private bool copyXPosition = true;
        [SerializeField] private bool copyYPosition = true;

        private Vector2 originalLocalPos;
        private Vector2 cachedLinkedPos = Vector2.zero;

        protected override void Awake()
        {
            base.Awake();

            originalLocalPos = (myTransform as RectTransform).anchoredPosition;

            BritetoBehaviourManager.AddUpdate(this, 1001);
        }

        public override void UpdateScript()
        {
            // A missing link counts as (0,0), so clearing the link returns the rect to its
            // recorded start on the next change.
            Vector2 linkedPos = linkedContent != null
                ? linkedContent.anchoredPosition
                : Vector2.zero;

            // The cache starts at zero, so a link sitting at (0,0) causes no write; the rect is
            // already at its start in that case.
            if (cachedLinkedPos != linkedPos)
            {
                // Example: start (10,0) and link (50,20) give (60,20) when both axes are copied.
                if (copyXPosition && copyYPosition)
                {
                    (myTransform as RectTransform).anchoredPosition = linkedPos + originalLocalPos;
                }
                else
                {
                    if (copyXPosition)
                    {
                        (myTransform as RectTransform).SetX(linkedPos.x + originalLocalPos.x, Space.Self);
                    }

                    if (copyYPosition)
                    {
                        (myTransform as RectTransform).SetY(linkedPos.y + originalLocalPos.y, Space.Self);
                    }
                }

                cachedLinkedPos = linkedPos;
            }
        }

        /// <summary>
        /// The new link takes effect on the next UpdateScript, and only if its position differs
        /// from the cached one.
        /// </summary>
        public void SetLinkedRect(RectTransform newLink)
        {
            linkedContent = newLink;
        }
    }
}
