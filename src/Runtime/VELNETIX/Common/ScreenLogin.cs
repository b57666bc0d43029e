/*
 * Runs a login screen as a hub for its sub-panels. Awake hides the connecting overlay and the
 * resend-confirmation panel, initialises the other sub-panels with this screen as their owner,
 * unloads any active profile and ticks the language toggle that matches the current language. When
 * enabling finishes, it opens either the register panel or the login panel, depending on a
 * one-shot GameManager flag. The public Show methods forward to the matching panel, so panels can
 * switch to one another through this screen. A shared connecting overlay is shown while work runs,
 * switched to a completed state, and hidden again.
 */
using Briteto.ContentLibrary;
using Briteto.ContentLibrary.LocalisationModule;
using UnityEngine;
using Briteto.ContentLibrary.UIModule;
using System;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Briteto.VELNETIX
{
    public class ScreenLogin : BritetoScreen
    {

        /// <summary>
        /// Pairs a toggle with the language it stands for; being serializable lets the array be
        /// filled in the inspector, and Awake matches entries against the current language.
        /// </summary>
        [Serializable]
        private struct LanguageButton
        {
            public UnityEngine.UI.Toggle buttonObject;
            public LocalisationLanguage language;
        }
        #region Preinitialised Variables
        [Header("Preinitialised Variables")]
        [SerializeField] private Color successfulTextMessageColor = Color.green;
        /// <summary>
        /// Default colour for the two-argument ShowErrorMessage overload.
        /// </summary>
        [SerializeField] private Color failedTextMessageColor     = Color.red;
        [SerializeField] private Color registerErrorTextColor     = Color.red;
        [SerializeField] private Color registorDefaultTextColor   = Color.white;
        #endregion
        
        #region Run-Time

        [Header("Login Fields")]
        #region Connecting Elements
        [Header("Connecting Elements")]
        [SerializeField] private BritetoTextMeshProAddOn ConnectingText = null;

        #endregion
        #endregion

        #region Internal Functions


        #region Message Handling
        /// <summary>
        /// Error text with the default failure colour; forwards to the three-argument overload.
        /// </summary>
        private void ShowErrorMessage(BritetoTextMeshProAddOn textElement, string errorMessage)
        {
            ShowErrorMessage(textElement, errorMessage, failedTextMessageColor);
        }

        private void ShowErrorMessage(BritetoTextMeshProAddOn textElement, string errorMessage, Color textColor)
        {
            // A null text element is ignored; otherwise it is activated before its text and colour
            // are set, so a hidden message becomes visible.
            if (textElement != null)
            {
                textElement.gameObject.SetActive(true);
                textElement.SetText(errorMessage);
                textElement.TextComponent.color = textColor;
            }
        }
        #endregion

        #endregion

        #region Screen life cycle handlers

		protected override void Awake() {
            base.Awake();

            // The connecting overlay starts hidden and appears only through ShowLoadingPanel.
            CanvasGroupExtensions.SetCanvasActive(ConnectingPanel, false);

            // Initialise all sub-panels
            LoginPanel.Initialise(this, true);
            PreRegisterPanel.Initialise(this, true);
            RegisterPanel.Initialise(this, true);
            DisclaimerPanel.Initialise(this, true);
            ForgotPasswordPanel.Initialise(this, true);
            ResetPasswordPanel.Initialise(this, true);
            MissingDetailsPanel.Initialise(this, true);
            LinkAccountsPanel.Initialise(this, true);

            // This panel is only hidden here; unlike the other panels it is not initialised with
            // this screen.
            CanvasGroupExtensions.SetCanvasActive(ResendConfirmationEmailPanel, false);

            // Clear dataman credentials (also clears saved credentials)
            ProfileManager DM = ProfileManager.Instance;
            if (DM != null)
            {
                // Reaching the login screen always starts with no active profile when a
                // ProfileManager exists.
                DM.UnloadActiveProfile();
            }

            // Display the correct language toggle state 
            LocalisationLanguage language = LocalisationLanguage.System;
            // Without a LocalisationManager the language stays System, so only a toggle mapped to
            // System would be ticked.
            LocalisationManager lcm = Singleton<LocalisationManager>.Instance;
            if (lcm != null)
            {
                language = lcm.CurrentLanguage;
            }

            // Every entry whose language matches is switched on and the others are left as they
            // are; if none match, no toggle changes.
            for (int i = 0; i < languageButtons.Length; i++)
            {
                if (languageButtons[i].language == language)
                {
                    languageButtons[i].buttonObject.isOn = true;
                }
            }
        }

		/// <summary>
		/// ChangeLanguage is called when a language has been toggled from a group of language toggle buttons.
		/// </summary>
		/// <param name="language">Language the screen should be changed to.</param>
        private void ChangeLanguage(LocalisationLanguage language)
        {

            // Does nothing when no LocalisationManager exists; otherwise the language is passed as
            // its code from ToCode.
            LocalisationManager LM = Singleton<LocalisationManager>.Instance;
            if (LM != null)
            {
                LM.ChangeLanguage(language.ToCode());
            }
        }

        public override void OnEnableComplete()
        {
            base.OnEnableComplete();

            // The flag is cleared before the register panel opens, so the next enable falls back
            // to the login panel.
            if(GameManager.Instance.goStraightToSignUpScreen)
            {
                GameManager.Instance.goStraightToSignUpScreen = false;
                ShowRegisterAccountPanel();
            }
            else
            {
                LoginPanel.ShowPanel(true);
            }
        }

        #endregion

        #region Panel Control 
        #region Public Panel Control 
        public void ShowLoginPanel()
        {
            LoginPanel.ShowPanel(true);
        }

        /// <summary>
        /// Opens the login panel with the email and password just used for registration already
        /// filled in.
        /// </summary>
        public void ShowLoginPanelPrefillFromRegistration(string prefillEmail , string prefillPassword)
        {
            LoginPanel.ShowPanelPrefillFromRegistration(prefillEmail , prefillPassword,  true);
        }
		
        public void ShowDisclaimerPanel()
        {
            DisclaimerPanel.ShowPanel(true);
        }

		/// <summary>
		/// With no email given, null is passed on to the panel.
		/// </summary>
		public void ShowForgotPasswordPanel(string email = null)
		{
			ForgotPasswordPanel.ShowPanel(email);
		}

        public void ShowPreRegisterMessagePanel()
 
        {
            PreRegisterPanel.ShowPanel(true);
        }
		
        public void ShowRegisterAccountPanel()
        {
            RegisterPanel.ShowPanel(true);
        }

        public void ShowResetPasswordPanel(string autofillEmail, bool sentEmail)
        {
            ResetPasswordPanel.ShowPanel(autofillEmail, sentEmail);
        }

        /// <summary>
        /// Shows the loading panel with blank loadingIcon.
        /// </summary>
        /// <param name="text">Text to be displayed while loading.</param>
        /// <param name="args">Addition args used when assigning a value to a binding string on the text.</param>
        public void ShowLoadingPanel(string text, params string[] args)
        {
            // The args fill binding strings in the text, as the summary describes.
            ConnectingText.SetText(text, args);
            CanvasGroupExtensions.SetCanvasActive(ConnectingPanel, true);

            // Ensure 'loading complete' button is not visible
            loadingCompleteButton.SetActive(false);
            // Hiding the button and enabling the icon resets the overlay if it was left in its
            // completed state by ShowLoadingCompleteText.
            loadingIcon.enabled = true;
        }

        /// <summary>
        /// Updates the loading panel text and loadingIcon to show new complete fields.
        /// </summary>
        /// <param name="text">Text to be shown when loading is complete. A default will be used if empty.</param>
        /// <param name="ShowContinueButton">Shows a "loading complete" button for app to continue</param>
        public void ShowLoadingCompleteText(string text, bool ShowContinueButton = false)
        {
            ConnectingText.SetText(text);

            // Pulses the text's x and y scale from 1 up to 1.5 and back to 1 over 0.5, using
            // TransitionSquareRoot; z stays at 1.
            TransitionManager.StartTransition((scale) => ConnectingText.transform.localScale = new Vector3((float)scale, (float)scale, 1), new object[] { 1f, 1.5f, 1f }, 0.5f, TransitionManager.TransitionSquareRoot);

            // Show the 'loading complete' button
            if(ShowContinueButton)
            {
                // The icon is hidden only when the continue button replaces it; without the button
                // the icon stays visible next to the completed text.
                loadingCompleteButton.SetActive(true);
                loadingIcon.enabled = false;
            }
        }

        public void ShowMissingDetailsPanel(Func<IEnumerator> ContinueCoroutine)
        {
            // The panel receives a factory for the coroutine to run once the missing details are
            // supplied.
            MissingDetailsPanel.ShowPanel(ContinueCoroutine);
        }

        public void ShowLinkAccountsPanel(string email, Action<string, string> LinkAccountAction)
        {
            // The panel receives the email and the callback that performs the account link with
            // two strings.
            LinkAccountsPanel.ShowPanel(email, LinkAccountAction);
        }

        /// <summary>
        /// Disables the loading panel.
        /// </summary>
        public void HideLoadingPanel()
        {
            // Only the canvas is hidden; the button and icon keep their state until the next
            // ShowLoadingPanel resets them.
            CanvasGroupExtensions.SetCanvasActive(ConnectingPanel, false);
        }
        #endregion
        #endregion

        #region Panel Sub-Classes

        [Header("Canvas Groups")]
        [SerializeField] private PanelLogin                 LoginPanel          = null;
        [SerializeField] private PanelPreRegister           PreRegisterPanel    = null;
        [SerializeField] private PanelRegister              RegisterPanel       = null;
        [SerializeField] private CanvasGroup                ConnectingPanel     = null;
        [SerializeField] private Image                      loadingIcon         = null;
        [SerializeField] private GameObject                 loadingCompleteButton   = null;
        [SerializeField] private PanelDisclaimer            DisclaimerPanel     = null;
        [SerializeField] private PanelForgotPassword        ForgotPasswordPanel = null;
        [SerializeField] private PanelResetPassword         ResetPasswordPanel  = null;
        [SerializeField] private CanvasGroup                ResendConfirmationEmailPanel = null;
        [SerializeField] private PanelMissingDetails        MissingDetailsPanel = null;
        [SerializeField] private PanelLinkAccounts          LinkAccountsPanel   = null;

        #endregion

        #region Language Select

        [Header("LanguageSelect")]
        [SerializeField] private LanguageButton[] languageButtons = null;

        private LocalisationLanguage newLanguage;
        private int currentSelectedFlagIndex = 0;
        #endregion

    }
}
