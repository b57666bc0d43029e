/*
 * Provides the shared behaviour for login-screen panels: showing and hiding through a CanvasGroup,
 * clearing inputs and errors, checking input fields and flashing the fields that fail. Initialise
 * must run first, because it stores the parent ScreenLogin that BackPressed uses and hooks each
 * input field's submit event to OnTextFieldSubmit. Showing a panel registers it with
 * BritetoBehaviourManager and HidePanel removes it, while UpdateScript turns Escape into
 * BackPressed. Subclasses override ShowPanel, HidePanel, BackPressed and the checks, and report
 * problems through SetErrorText and the ShowInputError overloads.
 */
using System;
using System.Collections.Generic;
using TMPro;
using Briteto.ContentLibrary;
using Briteto.ContentLibrary.UIModule;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Briteto.VELNETIX
{
    public class LoginScreenPanel : BritetoBehaviour
    {
        protected ScreenLogin LoginScreen { get; private set; }

        [SerializeField]
        private CanvasGroup canvasGroup;
        protected CanvasGroup CanvasGroup => canvasGroup;

        [SerializeField]
        private BritetoTextMeshProAddOn errorText;

        private static readonly Color ErrorTextColor = Color.red;
        /// <summary>
        /// Colour an empty field's placeholder settles at after an error flash, black with reduced
        /// alpha, while typed text settles at opaque black.
        /// </summary>
        protected static readonly Color DefaultPlaceholderTextColor = new Color(0, 0, 0, 0.3137255f);
        protected static readonly Color DefaultInputTextColor = new Color(0, 0, 0, 1);

        [SerializeField]
        private TMP_InputField[] inputFields;

        [SerializeField]
        private Selectable defaultSelectable;

        [SerializeField]
        private Button defaultButton;

        /// <summary>
        /// Sets the starting visibility, then subscribes every input field's submit event so that
        /// pressing Enter moves focus down or clicks the default button.
        /// </summary>
        public void Initialise(ScreenLogin parentLoginScreen, bool startHidden = true)
        {
            this.LoginScreen = parentLoginScreen;

            if (startHidden)
                HidePanel();
            else
                ShowPanel();

            foreach (var c in inputFields)
            {
                c.onSubmit.AddListener(OnTextFieldSubmit);
            }
        }

        public virtual void ShowPanel(bool reset = true)
        {
            canvasGroup.SetCanvasActive(true);

            //if there was an attempt to select the UI element while it was inactive it fails and that breaks the selection chain
            //This is a routine to find the next active selectable element
            if (defaultSelectable)
            {
                Selectable _selectable = defaultSelectable;
                Selectable next = _selectable;
                HashSet<Selectable> visited = new HashSet<Selectable>();

                // Walks downward while the current selectable is inactive. The visited set ends
                // the walk on a navigation cycle, and a missing neighbour or a wrap back to the
                // default also ends it. Whatever is reached gets selected, so an inactive default
                // with an active down neighbour selects that neighbour.
                while (!_selectable.gameObject.activeInHierarchy && visited.Add(_selectable))
                {
                    next = _selectable.FindSelectableOnDown();

                    if (next == null || next == defaultSelectable)
                    {
                        break;
                    }

                    _selectable = next;
                }

                _selectable.Select();
            }

            // With reset false, typed values and the current error stay, which PanelLogin relies
            // on when it re-shows itself after a failed login.
            if(reset)
            {
                ResetInputsAndErrors();
            }

            // Paired with RemoveUpdate in HidePanel, so the registration lasts only while the
            // panel is shown.
            BritetoBehaviourManager.AddUpdate(this, 1000);
        }

        public virtual void HidePanel()
        {
            canvasGroup.SetCanvasActive(false);
            BritetoBehaviourManager.RemoveUpdate(this);
        }

        public override void UpdateScript()
        {
            base.UpdateScript();

            // Escape or the mouse button at index 3 counts as going back.
            if (Input.GetKeyDown(KeyCode.Escape) || Input.GetMouseButtonDown(3))
                BackPressed();
        }


        /// <summary>
        /// Default back action returns to the login panel and needs LoginScreen set by Initialise.
        /// </summary>
        protected virtual void BackPressed()
        {
            HidePanel();
            LoginScreen.ShowLoginPanel();
        }

        protected virtual void ResetInputsAndErrors()
        {
            // Null-checked here, while SetErrorText and SetMessageText require errorText to be
            // assigned.
            if (errorText != null)
                errorText.SetText(string.Empty, false);

            foreach (TMP_InputField i in inputFields)
                if (i.text != null)
                    i.text = string.Empty;
        }

        /// <summary>
        /// Sets the error text on the panel
        /// </summary>
        /// <param name="error">The request to be translated by the Text Manager</param>
        protected void SetErrorText(string error, params string[] args)
        {
            errorText.SetText(error, args);
        }

        protected void SetMessageText(string message)
        {
            errorText.SetText(message, false);
        }

        /// <summary>
        /// Flags every active field whose text is empty or only whitespace, but puts the caret only
        /// into the first one. Fields with activeSelf false are skipped, and a null text is logged
        /// without failing the check. For fields A blank, B filled and C holding spaces, A and C
        /// both flash, A gets focus and the result is false.
        /// </summary>
        protected virtual bool CheckAllInputFieldsSet()
        {
            bool allInputsFilled = true;

            foreach (TMP_InputField i in inputFields)
                if (i.gameObject.activeSelf)
                {
                    if (i.text == null)
                    {
                        FF7Debug.LogError("Input Field array value missing!");
                    }
                    else
                    if (string.IsNullOrEmpty(i.text.Trim()))//Check if there is any characters other than whitespace
                    {
                        ShowInputError(i, true);

                        if (allInputsFilled)
                            i.ActivateInputField();

                        allInputsFilled = false;
                    }
                }

            return allInputsFilled;
        }

        /// <summary>
        /// A new account's email and password checks: shows the error at the field that fails
        /// </summary>
        protected bool CheckEmailAndPassword(TMP_InputField emailField, TMP_InputField passwordField)
        {
            // Stops at the first failure, so only one message shows. The email is trimmed before
            // the check, the password is checked exactly as typed, and the minimum length is
            // passed as an argument to the translated message.
            if (!UtilityEmail.IsValidEmail(emailField.text.Trim()))
            {
                SetErrorText("ui_input_error_invalidEmail");
                ShowInputError(emailField);
                return false;
            }

            if (!UtilityPassword.IsValidPassword(passwordField.text))
            {
                SetErrorText("ui_input_error_shortPassword", UtilityPassword.MinLength.ToString());
                ShowInputError(passwordField);
                return false;
            }

            return true;
        }

        protected void ShowInputError(TMP_InputField inputField)
        {
            ShowInputError(inputField, false);
        }

        protected void ShowInputError(Graphic graphic, bool emptyString)
        {
            Color finalColor = emptyString ? DefaultPlaceholderTextColor : DefaultInputTextColor;
            ShowInputError(graphic, finalColor, emptyString);
        }

        /// <summary>
        /// An empty field flashes its placeholder and settles at the placeholder colour, while a
        /// filled field flashes its typed text and settles at the input colour.
        /// </summary>
        public void ShowInputError(TMP_InputField inputField, bool emptyString)
        {
            Graphic graphic = emptyString ? inputField.placeholder : inputField.textComponent;
            Color finalColor = emptyString ? DefaultPlaceholderTextColor : DefaultInputTextColor;
            ShowInputError(graphic, finalColor, emptyString);
        }

        /// <summary>
        /// Transitions the visual to indicate an error on an input 
        /// </summary>
        /// <param name="graphic">The input field or text to change the colour of</param>
        protected void ShowInputError(Graphic graphic, Color finalColor, bool emptyString)
        {
            if (graphic != null)
            {
                graphic.StopAllCoroutines();

                // The transition feeds a time from 0 to 1, and the colour runs from red to
                // finalColor. For empty fields the scale is 1 + (time - 1) * -0.2, which gives 1.2
                // at time 0 and 1.0 at time 1. The completion callback snaps the colour and scale
                // to their final values.
                TransitionManager.StartTransition(graphic, delegate (object x)
                {
                    float time = (float)x;
                    graphic.color = Color.Lerp(ErrorTextColor, finalColor, time);
                    if (emptyString)
                    {
                        Vector3 localScale = Vector3.one + Vector3.one * (time - 1f) * -0.2f;
                        graphic.transform.localScale = localScale;
                    }
                }, new object[] { 0f, 1f }, 0.2f, TransitionManager.TransitionSquared, 1, 0f,
                    delegate
                    {
                        graphic.color = finalColor;
                        graphic.transform.localScale = Vector3.one;
                    });
            }
        }

        /// <summary>
        /// Moves focus to the selectable below the submitted field when that is another input field
        /// or a dropdown. Otherwise, as on the last field, it clicks the default button. A
        /// cancelled edit does nothing.
        /// </summary>
        private void OnTextFieldSubmit(string msg)
        {
            GameObject selectedGameObject = EventSystem.current.currentSelectedGameObject;
            TMP_InputField selectedInputField = selectedGameObject.GetComponentSafely<TMP_InputField>();
            Selectable currentSelectable = selectedGameObject.GetComponentSafely<Selectable>();

            //exit if one of the needed objects is null or the input field was cancled.
            if (!selectedGameObject || !selectedInputField || !currentSelectable || selectedInputField.wasCanceled)
                return;

            currentSelectable= currentSelectable.FindSelectableOnDown();

            if (currentSelectable)
            {
                if (currentSelectable.GetComponent<TMP_InputField>() || currentSelectable.GetComponent<TMP_Dropdown>())
                {
                    currentSelectable.Select();
                    return;
                }
            }

            if (defaultButton) 
            {
                defaultButton.onClick.Invoke();
            }
        }
    }
}
