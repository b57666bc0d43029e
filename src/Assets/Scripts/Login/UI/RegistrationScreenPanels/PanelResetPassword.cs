/*
 * Sets a new password from an email, a reset code and the new password. The entry method takes the
 * email to prefill and whether a code was just mailed. Submitting validates the fields, sends the
 * request and swaps this panel for the loading panel. The callback then either shows success for
 * two seconds and returns to the login panel, or reopens this panel with a localised error.
 */
using System.Collections;
using Briteto.ContentLibrary;
using TMPro;
using UnityEngine;

namespace Briteto.VELNETIX
{
    public class PanelResetPassword : LoginScreenPanel
    {
        [Header("Scene Objects")]
        [SerializeField]
        TMP_InputField emailField;

        [SerializeField]
        TMP_InputField resetCodeField;

        [SerializeField]
        TMP_InputField passwordField;

        /// <summary>
        /// Shows the panel, with the email the code was sent to and, if it was just sent, a message saying so
        /// </summary>
        public void ShowPanel(string email, bool sentEmail)
        {
            base.ShowPanel();

            // With no email given, whatever the field already holds stays.
            if (!string.IsNullOrEmpty(email))
            {
                emailField.text = email;
            }

            if (sentEmail)
            {
                // The notice reuses the error text line.
                SetErrorText("ui_ResetPassword_EmailSent");
            }
        }

        private void ResetPassword()
        {
            if (!CheckAllInputFieldsSet())
                return;

            string email = emailField.text.Trim();
            string password = passwordField.text;

            if (!CheckEmailAndPassword(emailField, passwordField))
                return;

            // The email and the code are trimmed, while the password is sent exactly as typed.
            DatabaseManager.ResetPassword(email, resetCodeField.text.Trim(), password, ResetPasswordResponse);

            LoginScreen.ShowLoadingPanel("ui_ResetPassword_attempting");
            HidePanel();
        }

        private void ResetPasswordResponse(WWWDataResponse response)
        {
            switch (response.Error)
            {
                case WWWError.None:

                    // Any result other than success counts as a failure.
                    if (response.result == (int)WebResults.Basic.Successful)
                    {
                        StartCoroutine(PasswordReset());
                    }
                    else if (!string.IsNullOrEmpty(response.LocalisedErrorToken))
                    {
                        // A token sent by the server is shown as it comes, and without one the
                        // generic message is used.
                        ResetPasswordFailed(response.LocalisedErrorToken);
                    }
                    else
                    {
                        ResetPasswordFailed("ui_ResetPasswordError_Unknown");
                    }
                    break;

                case WWWError.NoResponse:
                case WWWError.DownForMaintenance:
                case WWWError.ClientUnsupported:

                    // For example, DownForMaintenance gives
                    // ui_ResetPasswordError_DownForMaintenance.
                    ResetPasswordFailed("ui_ResetPasswordError_" + response.Error.ToString());
                    break;

                default:

                    // Unexpected errors are logged before the user sees the generic message.
                    TDebug.LogError(response.Error);

                    ResetPasswordFailed("ui_ResetPasswordError_Unknown");
                    break;
            }
        }

        private void ResetPasswordFailed(string ErrorTextCode)
        {
            // Reopens this panel with the error shown on it, so the user can try again.
            base.ShowPanel(false);

            SetErrorText(ErrorTextCode);

            LoginScreen.HideLoadingPanel();
        }

        private IEnumerator PasswordReset()
        {
            LoginScreen.ShowLoadingCompleteText("ui_ResetPassword_Successful", false);

            // The success text stays up for two seconds of scaled time.
            yield return new WaitForSeconds(2f);

            LoginScreen.HideLoadingPanel();
            // Unlike after registration, the login panel opens without prefilled details.
            LoginScreen.ShowLoginPanel();
        }

        public void ResetPassword_OnClick()
        {
            ResetPassword();
        }

        public void BackToLogin_OnClick()
        {
            HidePanel();
            LoginScreen.ShowLoginPanel();
        }
    }
}
