/*
 * Collects an email for password recovery. The send button asks DatabaseManager for a reset and
 * moves to the reset-password panel. Other buttons open that panel without sending a reset, or
 * return to login. ShowPanel can prefill the email.
 */
using TMPro;
using UnityEngine;

namespace Briteto.VELNETIX
{
    public class PanelForgotPassword : LoginScreenPanel
    {
        [Header("Scene Objects")]
        [SerializeField]
        TMP_InputField emailField;

        public void ShowPanel(string email = null)
        {
            base.ShowPanel();

            // A null or empty email keeps whatever text the field already holds.
            if (!string.IsNullOrEmpty(email))
            {
                emailField.text = email;
            }
        }

        private void SendForgottenPassword()
        {
            if (CheckAllInputFieldsSet())
            {
                string email = emailField.text;

                DatabaseManager.ForgotPassword(email);
                LoginScreen.ShowResetPasswordPanel(email, true);
                HidePanel();
            }
        }

        public void ForgotPassword_OnClick()
        {
            SendForgottenPassword();
        }

        public void EnterResetCode_OnClick()
        {
            HidePanel();
            LoginScreen.ShowResetPasswordPanel(emailField.text, false);
        }

        public void BackToLogin_OnClick()
        {
            HidePanel();
            LoginScreen.ShowLoginPanel();
        }
    }
}
