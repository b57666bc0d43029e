/*
 * Shows a help text once the element has been pressed for holdDuration seconds, and hides it on
 * release or when the pointer leaves. A press starts a timer coroutine. Release, exit or a new
 * press stops that timer and hides the help group. The text is read only when the timer ends, so
 * SetHelpTextString can be called any time before then.
 */
using System.Collections;
using Briteto.ContentLibrary.UIModule;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Briteto.VELNETIX
{
    /// <summary>
    /// Shows a help text (e.g. a name too long for its row) while the element is touched and held.
    /// </summary>
    public class TouchAndHold : BritetoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
    {
        [SerializeField]
        private float holdDuration = 0.5f;
        [SerializeField]
        private CanvasGroup helpCanvasGroup = null;
        [SerializeField]
        private BritetoTextMeshProAddOn helpText = null;

        private string helpTextString = string.Empty;
        private Coroutine holdCoroutine;

        public void SetHelpTextString(string text)
        {
            helpTextString = text;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Stops any timer still running first, so two coroutines never run at once with only
            // one of them stoppable.
            HideHelp();
            holdCoroutine = StartCoroutine(ShowHelpAfterHold());
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            HideHelp();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            HideHelp();
        }

        private IEnumerator ShowHelpAfterHold()
        {
            yield return new WaitForSeconds(holdDuration);

            // Cleared before showing, so a later HideHelp does not try to stop a coroutine that
            // has finished.
            holdCoroutine = null;
            helpText.ShouldLocalise = false;
            helpText.SetText(helpTextString, true);
            helpCanvasGroup.SetCanvasActive(true);
        }

        private void HideHelp()
        {
            if (holdCoroutine != null)
            {
                StopCoroutine(holdCoroutine);
                holdCoroutine = null;
            }
            // Runs even when no timer was running, so a release after the help appeared still
            // hides it.
            helpCanvasGroup.SetCanvasActive(false);
        }
    }
}
