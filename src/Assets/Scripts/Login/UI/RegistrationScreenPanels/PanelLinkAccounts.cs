/*
 * Asks for the password of an existing account so the two can be linked. ShowPanel stores a
 * callback that receives the entered email and password, or two nulls when the user picks another
 * account. ShowPanel must therefore run before either button that invokes the callback.
 */
using System;
using TMPro;
using UnityEngine;

namespace Briteto.VELNETIX
{
    public class PanelLinkAccounts : LoginScreenPanel
    {
        [Header("Scene Objects")]
        [SerializeField]
        TMP_InputField emailField;

        [SerializeField]
        TMP_InputField passwordField;

        Action<string, string> linkAccountAction;

        public void ShowPanel(string email, Action<string, string> LinkAccountAction)
        {
            this.ShowPanel();

            emailField.text = email;
            linkAccountAction = LinkAccountAction;

            SetErrorText("ui_LoginError_PasswordRequired");
        }

        public void ChangeAccount_OnClick()
        {
            HidePanel();

            linkAccountAction.Invoke(null, null);
        }

        public void ForgetPassword_OnClick()
        {
            HidePanel();
            LoginScreen.ShowForgotPasswordPanel(emailField.text);
        }

        public void Back_OnClick()
        {
           HidePanel();
           LoginScreen.ShowLoginPanel();
        }

        public void LinkAccounts_OnClick()
        {
            // Nothing happens until every required input is filled; only then is the callback
            // given the field values.
            if (!CheckAllInputFieldsSet())
                return;

            HidePanel();

            linkAccountAction.Invoke(emailField.text, passwordField.text);
        }
    }
}
