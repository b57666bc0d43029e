/*
 * Registers a new account from an email and a password. Register validates the fields, sends the
 * request with a callback, then swaps this panel for the login screen's loading panel. The
 * callback maps the server's answer. On success it shows a confirmation for two seconds and opens
 * the login panel filled with the same email and password. Anything else reopens this panel with a
 * localised error.
 */
using System.Collections;
using Briteto.ContentLibrary;
using TMPro;
using UnityEngine;
using static Briteto.VELNETIX.WebResults;

namespace Briteto.VELNETIX
{
    public class PanelRegister : LoginScreenPanel
    {
        [Header("Scene Objects")]
        [SerializeField]
        TMP_InputField emailField;

        [SerializeField]
        TMP_InputField passwordField;

        private void Register()
        {
            if (!CheckAllInputFieldsSet())
                return;

            // Only the email is trimmed. The password is sent exactly as typed.
            string email = emailField.text.Trim();
            string password = passwordField.text;

            if (!CheckEmailAndPassword(emailField, passwordField))
                return;

            // Name, country and state are asked for after the first log in (missing details)
            DatabaseManager.RegisterNewUser(email, password, string.Empty, string.Empty, string.Empty, string.Empty,
                response => RegisterResponse(response, email, password));

            // The request has already been sent, and this panel stays hidden until the response
            // reopens it or moves on.
            LoginScreen.ShowLoadingPanel("ui_register_attempting");
            HidePanel();
        }

        private void RegisterResponse(WWWDataResponse response, string email, string password)
        {
            switch (response.Error)
            {
                case WWWError.None:

                    // When the transport succeeds, the numeric result is read as a
                    // RegisterNewUserResult.
                    RegisterNewUserResult result = (RegisterNewUserResult)response.result;

                    switch (result)
                    {
                        case RegisterNewUserResult.Successful:
                            StartCoroutine(Registered(email, password));
                            break;
                        case RegisterNewUserResult.EmailInUse:
                        case RegisterNewUserResult.Failed:
                        case RegisterNewUserResult.RegistrationDisabled:
                            // The key is built from the enum name, so EmailInUse gives
                            // ui_RegisterError_EmailInUse.
                            RegisterFailed("ui_RegisterError_" + result.ToString());
                            break;
                        default:
                            // A result value outside the handled ones still gets a message.
                            RegisterFailed("ui_RegisterError_Unknown");
                            break;
                    }
                    break;

                case WWWError.NoResponse:
                case WWWError.DownForMaintenance:
                case WWWError.ClientUnsupported:

                    // Known transport errors get their own key the same way, so NoResponse gives
                    // ui_RegisterError_NoResponse.
                    RegisterFailed("ui_RegisterError_" + response.Error.ToString());
                    break;

                default:

                    // Unexpected errors are logged before the user sees the generic message.
                    TDebug.LogError(response.Error);

                    RegisterFailed("ui_RegisterError_Unknown");
                    break;
            }
        }

        private void RegisterFailed(string ErrorTextCode)
        {
            // Reopens the panel with the error shown on it, so the user can correct the input.
            ShowPanel(false);

            SetErrorText(ErrorTextCode);

            LoginScreen.HideLoadingPanel();
        }

        private IEnumerator Registered(string email, string password)
        {
            LoginScreen.ShowLoadingCompleteText("ui_register_successful", false);

            // WaitForSeconds counts in scaled time.
            yield return new WaitForSeconds(2f);

            LoginScreen.HideLoadingPanel();
            // The user can log in straight away with the details just registered.
            LoginScreen.ShowLoginPanelPrefillFromRegistration(email, password);
        }

        public void Register_OnClick()
        {
            Register();
        }

        public void ReturnToLogin_OnClick()
        {
            HidePanel();
            LoginScreen.ShowLoginPanel();
        }
    }
}
