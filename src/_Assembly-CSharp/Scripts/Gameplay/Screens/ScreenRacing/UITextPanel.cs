/*
 * Shows one message. SetVisible shows or hides its canvas group, and SetTextMessage sets the text
 * whether or not it is visible.
 */
using Briteto.ContentLibrary.UIModule;
using UnityEngine;

namespace Briteto.VELNETIX
{
    /// <summary>
    /// Panel showing one (localised) message, e.g. a download error.
    /// </summary>
    public class UITextPanel : BritetoBehaviour
    {
        [SerializeField]
        private CanvasGroup canvasGroup = null;

        [SerializeField]
        private BritetoTextMeshProAddOn messageText = null;

        public void SetVisible(bool visible)
        {
            canvasGroup.SetCanvasActive(visible);
        }

        public void SetTextMessage(string message)
        {
            messageText.SetText(message, true);
        }
    }
}
