/*
 * Drives the email/password and guest login flow. Showing the panel prefills stored credentials
 * from PlayerPrefs and, on the first show of the run, may log in automatically. Login checks the
 * fields, shows a loading panel and sends the request through DatabaseManager. The response
 * handlers either save the remember-me data, load the profile and continue to LoggedIn, or call
 * LoginFailed to re-show this panel with a translated error. The PlayerPrefs keys LoginRemember,
 * email, password, AutoLoginName and AutoLoginNameGoogle carry state between these steps and
 * across launches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Briteto.VELNETIX.WebResults;
using Newtonsoft.Json;

namespace Briteto.VELNETIX
{
    public class PanelLogin : LoginScreenPanel
    {
        [Serializable]
        private struct RegionButton
        {
            public Toggle buttonObject;
            public DistributionRegion region;
        }

        /// <summary>
        /// Static, so auto-login is tried at most once per run of the app, across all instances of
        /// this panel.
        /// </summary>
        static bool FirstLogin = true;

        private string pendingGoogleLinkEmail;
        private string pendingGoogleLinkPassword;

        [Header("Scene Objects")]
        [SerializeField]
        TMP_InputField emailField;

        [SerializeField]
        TMP_InputField passwordField;

        [SerializeField]
        Toggle rememberMeToggle;

        [SerializeField]
        VersionText versionText;

        [Header("RegionSelect")]
        [SerializeField]
        RegionButton[] regionButtons;

        protected override void Awake()
        {
            base.Awake();

            // Only the Australia toggle starts on, and every other region toggle is turned off.
            int count = regionButtons.Length;
            for (int i = 0; i < count; i++)
            {
                if (regionButtons[i].region == DistributionRegion.Australia)
                {
                    regionButtons[i].buttonObject.isOn = true;
                }
                else
                {
                    regionButtons[i].buttonObject.isOn = false;
                }
            }

            InitGoogleSignIn();
        }

        /// <summary>
        /// Empty, so Escape does nothing on this panel instead of hiding it and showing the login
        /// panel.
        /// </summary>
        protected override void BackPressed() { }

        private void PrefillLogin()
        {
            // LoginRemember is 1 after remember-me was turned on, 0 after it was turned off, and
            // -1 when never set. Stored credentials are filled only for 1, while the toggle shows
            // as on for both 1 and -1.
            int RememberEmail = PlayerPrefs.GetInt("LoginRemember", -1);

            // if they don't use the remember check box it defaults to off
            if (RememberEmail == 1)
            {
                emailField.text = PlayerPrefs.GetString("email");
                passwordField.text = PlayerPrefs.GetString("password");
            }

            rememberMeToggle.isOn = RememberEmail != 0;
        }

        /// <summary>
        /// Used to prefill the email and password after you register a new account 
        /// </summary>
        private void PrefillLoginFromRegistration(string prefillEmail, string prefillPassword)
        {
            emailField.text = prefillEmail;
            passwordField.text = prefillPassword;
            // With both auto-login names removed, CheckAutoLogin cannot log in automatically until
            // a later successful login stores a name again.
            PlayerPrefs.DeleteKey("AutoLoginName");
            PlayerPrefs.DeleteKey("AutoLoginNameGoogle");

            int RememberEmail = PlayerPrefs.GetInt("LoginRemember", -1);

            // if they don't use the remember check box it defaults to off
            if (RememberEmail == 1)
            {
                // The new credentials replace the stored ones only when remember-me is on (1).
                PlayerPrefs.SetString("email", prefillEmail);
                PlayerPrefs.SetString("password", prefillPassword);
            }

            rememberMeToggle.isOn = RememberEmail != 0;
        }

        /// <summary>
        /// Prefill runs after the base reset, which would otherwise clear the filled fields, and
        /// CheckAutoLogin then reads the toggle state PrefillLogin just set.
        /// </summary>
        public override void ShowPanel(bool reset = true)
        {
            base.ShowPanel(reset);

            PrefillLogin();

            CheckAutoLogin();
        }

        /// <summary>
        /// Used to show the login panel and optionally skip prefilling the login
        /// </summary>
        public void ShowPanel(bool reset = true, bool prefill = true)
        {
            base.ShowPanel(reset);

            // With prefill false, as LoginFailed passes, neither prefill nor auto-login runs, so a
            // failed attempt leaves the typed input in place.
            if (prefill == true)
            {
                PrefillLogin();

                CheckAutoLogin();
            }
        }

        /// <summary>
        /// Used after registration: fills in the new credentials and skips the auto-login check.
        /// </summary>
        public void ShowPanelPrefillFromRegistration(string prefillEmail, string prefillPassword, bool reset = true)
        {
            base.ShowPanel(reset);

            PrefillLoginFromRegistration(prefillEmail, prefillPassword);
        }

        private void CheckAutoLogin()
        {
            // Auto-login needs the first check of the run, the toggle on and a stored
            // AutoLoginName. The name only appears in the loading message, while the request uses
            // the prefilled fields.
            if (FirstLogin)
            {
                FirstLogin = false;

                if (rememberMeToggle.isOn)
                {
                    string autoLoginName = PlayerPrefs.GetString("AutoLoginName", null);

                    if (!String.IsNullOrEmpty(autoLoginName))
                    {
                        Login(autoLoginName);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing unless every active field is filled, so auto-login only goes ahead when
        /// PrefillLogin filled them. A manual login sends the request at once. An auto-login shows
        /// the stored name and delays LoginRequest by 2 seconds through Invoke, which finds the
        /// method by its name string, so renaming LoginRequest breaks it.
        /// </summary>
        void Login(string loginName = null)
        {
            if (CheckAllInputFieldsSet())
            {
                if (loginName == null)
                {
                    LoginScreen.ShowLoadingPanel("ui_login_attempting");
                    LoginRequest();
                }
                else
                {
                    LoginScreen.ShowLoadingPanel("ui_login_attempting_as", loginName);
                    Invoke("LoginRequest", 2);
                }

                HidePanel();
            }
        }

        /// <summary>
        /// Reads the fields when it runs, which for an auto-login is after the delay.
        /// </summary>
        private void LoginRequest()
        {
            string email = emailField.text;
            string password = passwordField.text;

            DatabaseManager.UserLogin(email, password, LoginResponse);
        }

        #region Google Sign-In

        private void InitGoogleSignIn()
        {
        }

        #endregion

        /// <summary>
        /// Same delayed pattern as auto-login, with LoginRequestGuest invoked by name after 2
        /// seconds and no field check.
        /// </summary>
        private void LoginGuest()
        {
            LoginScreen.ShowLoadingPanel("ui_login_attempting_as", "ui_guest");
            Invoke("LoginRequestGuest", 2f);
            HidePanel();
        }

        private void LoginRequestGuest()
        {
            DatabaseManager.GuestLogin(LoginResponseGuest);
        }

        /// <summary>
        /// On success, clears the Google auto-login name, stores the credentials if remember-me is
        /// on, and loads the profile under the lower-cased email. It then stores "First Last" as
        /// AutoLoginName, or removes it. A non-guest profile whose country is empty or contains '?'
        /// goes to the missing-details panel, which is handed LoggedIn to continue; otherwise
        /// LoggedIn starts at once.
        /// </summary>
        private void LoginResponse(WWWDataResponse response)
        {
            switch (response.Error)
            {
                case WWWError.None:

                    LoginResult loginResult = (LoginResult)response.result;

                    if (loginResult == LoginResult.Successful)
                    {
                        PlayerPrefs.DeleteKey("AutoLoginNameGoogle");
                        string email = emailField.text;

                        if (rememberMeToggle.isOn)
                        {
                            PlayerPrefs.SetString("email", email);
                            PlayerPrefs.SetString("password", passwordField.text);
                        }

                        ProfileManager.Instance.LoadProfile(response.data, email.ToLower());

                        Profile profile = ProfileManager.Active;

                        if (rememberMeToggle.isOn && profile != null)
                        {
                            PlayerPrefs.SetString("AutoLoginName", profile.UserAccountDetails.FirstName + " " + profile.UserAccountDetails.LastName);
                        }
                        else
                        {
                            PlayerPrefs.DeleteKey("AutoLoginName");
                        }

                        if (profile.UserAccountDetails.Guest == false)
                        {
                            if (String.IsNullOrEmpty(profile.UserAccountDetails.Country) || profile.UserAccountDetails.Country.Contains("?"))
                            {
                                LoginScreen.HideLoadingPanel();
                                LoginScreen.ShowMissingDetailsPanel(LoggedIn);
                            }
                            else
                                StartCoroutine(LoggedIn());
                        }
                        else
                            StartCoroutine(LoggedIn());
                    }
                    else if (loginResult == LoginResult.RequiresEmailConfirmation || loginResult == LoginResult.IncorrectDetails || loginResult == LoginResult.AccountDisabled)
                    {
                        // The error key is built from the enum name, so IncorrectDetails gives
                        // ui_LoginError_IncorrectDetails. These failures also clear both stored
                        // auto-login names, so the next launch does not try again.
                        LoginFailed("ui_LoginError_" + loginResult.ToString(), true);
                    }
                    else
                    {
                        LoginFailed("ui_LoginError_Unknown");
                    }
                    break;

                case WWWError.NoResponse:
                case WWWError.DownForMaintenance:
                case WWWError.ClientUnsupported:

                    // Transport errors map to keys the same way, for example NoResponse to
                    // ui_LoginError_NoResponse, but keep the auto-login names.
                    LoginFailed("ui_LoginError_" + response.Error.ToString());
                    break;

                default:

                    TDebug.LogError(response.Error);

                    LoginFailed("ui_LoginError_Unknown");
                    break;
            }
        }

        /// <summary>
        /// Works like LoginResponse, except that a success stores the name under
        /// AutoLoginNameGoogle, clears AutoLoginName and keeps only the email, deleting any stored
        /// password.
        /// </summary>
        private void LoginResponseToken(WWWDataResponse response)
        {
            switch (response.Error)
            {
                case WWWError.None:

                    LoginResult loginResult = (LoginResult)response.result;

                    switch (loginResult)
                    {
                        case LoginResult.Successful:
                            PlayerPrefs.DeleteKey("AutoLoginName");
                            string email = emailField.text;

                            if (rememberMeToggle.isOn)
                            {
                                PlayerPrefs.SetString("email", email);
                                PlayerPrefs.DeleteKey("password");
                            }

                            ProfileManager.Instance.LoadProfile(response.data, email.ToLower());

                            Profile profile = ProfileManager.Active;

                            if (rememberMeToggle.isOn && profile != null)
                            {
                                PlayerPrefs.SetString("AutoLoginNameGoogle", profile.UserAccountDetails.FirstName + " " + profile.UserAccountDetails.LastName);
                            }
                            else
                            {
                                PlayerPrefs.DeleteKey("AutoLoginNameGoogle");
                            }

                            if (profile.UserAccountDetails.Guest == false)
                            {
                                if (String.IsNullOrEmpty(profile.UserAccountDetails.Country) || profile.UserAccountDetails.Country.Contains("?"))
                                {
                                    LoginScreen.HideLoadingPanel();
                                    LoginScreen.ShowMissingDetailsPanel(LoggedIn);
                                }
                                else
                                    StartCoroutine(LoggedIn());
                            }
                            else
                                StartCoroutine(LoggedIn());
                            break;
                        case LoginResult.PasswordRequired:
                            // Only hides the loading panel; this panel is not shown again here.
                            LoginScreen.HideLoadingPanel();
                            break;
                        case LoginResult.RequiresEmailConfirmation:
                        case LoginResult.IncorrectDetails:
                        case LoginResult.AccountDisabled:
                            LoginFailed("ui_LoginError_" + loginResult.ToString(), true);
                            break;
                        default:
                            LoginFailed("ui_LoginError_Unknown");
                            break;
                    }
                    break;

                case WWWError.NoResponse:
                case WWWError.DownForMaintenance:
                case WWWError.ClientUnsupported:

                    LoginFailed("ui_LoginError_" + response.Error.ToString());
                    break;

                default:

                    TDebug.LogError(response.Error);
                    LoginFailed("ui_LoginError_Unknown");
                    break;
            }
        }

        /// <summary>
        /// A guest profile loads under the name Guest and skips remember-me storage and the
        /// missing-details check.
        /// </summary>
        private void LoginResponseGuest(WWWDataResponse response)
        {
            switch (response.Error)
            {
                case WWWError.None:

                    LoginResult result = (LoginResult)response.result;

                    switch (result)
                    {
                        case LoginResult.Successful:
                            ProfileManager.Instance.LoadProfile(response.data, "Guest");
                            StartCoroutine(LoggedIn());
                            break;
                        case LoginResult.RequiresEmailConfirmation:
                        case LoginResult.IncorrectDetails:
                        case LoginResult.AccountDisabled:
                            LoginFailed("ui_LoginError_" + result.ToString(), true);
                            break;
                        default:
                            LoginFailed("ui_LoginError_Unknown");
                            break;
                    }
                    break;

                case WWWError.NoResponse:
                case WWWError.DownForMaintenance:
                case WWWError.ClientUnsupported:

                    LoginFailed("ui_LoginError_" + response.Error.ToString());
                    break;

                default:

                    TDebug.LogError(response.Error);

                    LoginFailed("ui_LoginError_Unknown");
                    break;
            }
        }

        private void LoginFailed(string ErrorTextCode, bool clearAutoLoginKey = false)
        {
            if (clearAutoLoginKey)
            {
                PlayerPrefs.DeleteKey("AutoLoginName");
                PlayerPrefs.DeleteKey("AutoLoginNameGoogle");
            }

            // The named arguments pick the overload with a prefill flag. With both false the
            // entered text stays and no auto-login runs.
            ShowPanel(reset:false, prefill:false);

            // Hidden after re-showing, since HidePanel refreshed the version text when the attempt
            // started.
            versionText?.HideVersionText();

            SetErrorText(ErrorTextCode);

            LoginScreen.HideLoadingPanel();
        }

        public override void HidePanel()
        {
            base.HidePanel();

            versionText?.RefreshVersionText();
        }

        private IEnumerator LoggedIn()
        {
            // Shows the success text for 2 seconds before the session starts.
            LoginScreen.ShowLoadingCompleteText("ui_login_successful", false);

            yield return new WaitForSeconds(2f);

            SessionManager.BeginSession();

            // terms and conditions
            if (PlayerPrefs.GetInt("v3DisclaimerSeen", 0) == 1)
            {
                GameManager.Instance.LoadMainScene(false, true);
            }
            else
            {
                LoginScreen.HideLoadingPanel();

                LoginScreen.ShowDisclaimerPanel();
            }
        }

        /// <summary>
        /// Turning remember-me off deletes the stored email and password and records 0, so
        /// PrefillLogin leaves the toggle off next time. Turning it on records 1 but saves nothing
        /// until a successful login.
        /// </summary>
        public void ToggleRemember_OnClick()
        {
            // activate remember me
            if (rememberMeToggle.isOn == true)
            {
                PlayerPrefs.SetInt("LoginRemember", 1);
            }
            // dectivate remember me
            else
            {
                PlayerPrefs.DeleteKey("email");
                PlayerPrefs.DeleteKey("password");
                PlayerPrefs.SetInt("LoginRemember", 0);
            }
        }

        public void ForgetPassword_OnClick()
        {
            HidePanel();
            // Hands the currently typed email to the forgot-password panel.
            LoginScreen.ShowForgotPasswordPanel(emailField.text);
        }

        public void RegisterAccount_OnClick()
        {
            HidePanel();
            LoginScreen.ShowPreRegisterMessagePanel();
        }

        public void Login_OnClick()
        {
            Login();
        }

        public void ContinueAsGuest_OnClick()
        {
            LoginGuest();
        }
    }
}
