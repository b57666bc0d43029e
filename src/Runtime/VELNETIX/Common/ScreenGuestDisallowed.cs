using Newtonsoft.Json;
using Briteto.ContentLibrary;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Purchasing;

namespace Briteto.VELNETIX
{
    /// <summary>
    /// <para>
    /// Unknown instance of guest being disallowed functionality, but created an alert screen that has a message telling the player that this action can't be performed.
    /// </para>
    /// </summary>
    public class ScreenGuestDisallowed : ALVATIAScreen
    {
        public void ButtonEvent_Back()
        {
            Disable();
        }

        public void ButtonEvent_ReturnToLogin()
        {
            Disable();

            // The session ends and the sign-up flag is set before the login scene starts loading.
            SessionManager.EndSession();

            GameManager.Instance.goStraightToSignUpScreen = true;

            BritetoSceneManager.Instance.LoadScene("SCN_Login");

        }
    }
}
