/*
 * Opens accordion items, with or without animation, and reports each opening through OnToggleItem.
 * If an earlier open animation is still running for the item, it is stopped and the content is
 * snapped to its stored full width or height. This means a second open never starts from a
 * half-grown size.
 */
using System.Collections;
using System.Collections.Generic;
using UIWidgets;
using UnityEngine;

namespace Briteto.VELNETIX
{
    public class Accordion : AccordionTemplate<AccordionItem>

    {
        protected override void Open(AccordionItem item, bool animate)

        {
            // fix by skipping animation
            if (item.CurrentCorutine != null)
            {
                StopCoroutine(item.CurrentCorutine);
                item.CurrentCorutine = null;
                if (IsHorizontal())
                {
                    item.ContentObjectRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, item.ContentObjectWidth);
                    item.ContentLayoutElement.preferredWidth = item.ContentObjectWidth;
                }
                else
                {
                    item.ContentObjectRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, item.ContentObjectHeight);
                    item.ContentLayoutElement.preferredHeight = item.ContentObjectHeight;
                }
            }

            item.ContentObject.SetActive(true);

            item.Open = true;
            if (animate)
            {
                // The coroutine handle is kept on the item so a later Open call can stop it. In
                // the animated path, OnToggleItem fires only after the animation ends, from
                // OpenCorutine.
                item.CurrentCorutine = StartCoroutine(OpenCorutine(item));
            }
            else
            {
                OnToggleItem.Invoke(item);
            }
        }

        protected override IEnumerator OpenCorutine(AccordionItem item)

        {
            // The layout update waits for the open animation to finish, so the layout is
            // recalculated with the content at its final size.
            yield return StartCoroutine(Animations.Open(item.ContentObjectRect, AnimationDuration, IsHorizontal()));

            // call UpdateLayout
            UpdateLayout();

            OnToggleItem.Invoke(item);

            
        }
    }
}
