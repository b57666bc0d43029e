/*
 * Runs a button's action as an asynchronous call with a completion callback. BeginAsyncAction
 * clears the message, switches the label to actioningText and stops the CanvasGroup from taking
 * raycasts. It then invokes OnClick with EndAsyncAction as the callback. When a listener calls
 * that callback, the button returns to idle and, if enabled for that outcome, shows the returned
 * text in the success or fail colour.
 */
using Briteto.ContentLibrary.UIModule;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto.VELNETIX

{
    public class AsyncButtonAction : BritetoBehaviour

    {
        [SerializeField]
        private CanvasGroup canvas;

        [Header("Text")]
        [SerializeField]
        private BritetoTextMeshProAddOn buttonText;
        [SerializeField]
        private string defaultText;
        [SerializeField]
        private string actioningText;

        [Header("Success/Fail Text")]
        [SerializeField]
        private BritetoTextMeshProAddOn messageText;
        [SerializeField]
        private bool showSuccessMessage;
        [SerializeField]
        private Color successColor = Color.green;
        [SerializeField]
        private bool showFailMessage;
        [SerializeField]
        private Color failColor = Color.red;

        [SerializeField]
        private AsyncFunctionCompleteEvent OnClick;

        #region Unity Functions

        protected override void Awake()
        {
            base.Awake();
            // Starts idle, so the label shows defaultText and the button accepts input.
            SetState(true);
        }

        #endregion



        private void SetState(bool idle)
        {
            if(buttonText != null)
            {
                buttonText.SetText(idle ? defaultText : actioningText, false);
            }

            if(canvas)
            {
                canvas.blocksRaycasts = idle;
            }
        }

        public void BeginAsyncAction()
        {
            ClearMessageText();
            SetState(false);
            // The button stays busy until a listener calls EndAsyncAction. A listener that never
            // calls back leaves it unclickable.
            OnClick.Invoke(EndAsyncAction);
        }

        private void EndAsyncAction(bool success, string text, params string[] args)
        {
            SetState(true);

            if(success && showSuccessMessage)
            {
                SetSuccessMessage(text, args);
            }

            if(!success && showFailMessage)
            {
                SetFailMessage(text, args);
            }
        }

        public void SetSuccessMessage(string text, params string[] args)
        {
            if(messageText != null)
            {
                messageText.SetText(text, args);
                messageText.TextComponent.color = successColor;
            }
        }

        public void SetFailMessage(string text, params string[] args)
        {
            if(messageText != null)
            {
                messageText.SetText(text, args);
                messageText.TextComponent.color = failColor;
            }
        }

        public void ClearMessageText()
        {
            // Clears the message by writing null text through SetSuccessMessage, so the text
            // colour is left at successColor.
            SetSuccessMessage(null);
        }

    }
}
