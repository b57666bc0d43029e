/*
 * Shows the disclaimer screen. Accepting stores a seen flag in PlayerPrefs and loads the main
 * scene. Rejecting, or pressing back, ends the session and reloads the login scene.
 */
using Briteto.ContentLibrary;
using UnityEngine;

namespace Briteto.VELNETIX
{
    public class PanelDisclaimer : LoginScreenPanel
    {
        void AcceptDisclaimer()
        {
            HidePanel();
            // The flag is written only on accept, so a rejection leaves it unset.
            PlayerPrefs.SetInt("v3DisclaimerSeen", 1);
           
            GameManager.Instance.LoadMainScene(false, false);
        }

        void RejectDisclaimer()
        {
            HidePanel();
            SessionManager.EndSession("ui_TOS_rejected");
            Singleton<BritetoSceneManager>.Instance.LoadScene("SCN_Login", 0.25f, null, BritetoLoadingScreen.Type.Normal);
        }

        protected override void BackPressed()
        {
            RejectDisclaimer();
        }

        public void Accept_OnClick()
        {
            AcceptDisclaimer();
        }

        public void Reject_OnClick()
        {
            RejectDisclaimer();
        }
    }
}
