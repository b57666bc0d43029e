/*
 * A slide-in popup that sends the active profile to the billing signup page in the browser and
 * then closes. The page address carries the account's identifier as the reference and its
 * URL-escaped email.
 */
using System.Collections;
using Briteto.ContentLibrary.UIModule;
using UnityEngine;

namespace Briteto.VELNETIX
{
    public class ScreenPremiumSubscriptionPopup : UISlideBlockDraggable, IScreen
    {
        [SerializeField] private bool showOnFreeAccout = true;
        [SerializeField] private float autoCloseTime;
        [SerializeField] private BritetoTextMeshProAddOn statusText;

        public MonoBehaviour MonoBehaviour => this;

        // Start is called before the first frame update
        protected override void Start()
        {
            Profile active = ProfileManager.Active;
        }

        private IEnumerator DelayedClose(float time)
        {
            yield return new WaitForSeconds(time);

            if (IsOpen) Close();
        }

        /// <summary>
        /// Slot {0} takes the account's FcgId and {1} the escaped email.
        /// </summary>
        private readonly string signupUrl = "https://billing.example/subscribe/SIGNUP_PAGE_ID/?reference={0}&email={1}";
        public void UpdateAccount()
        {
            Profile active = ProfileManager.Active;
            if (active != null)
            {
                ZallafenUserAccount details = active.UserAccountDetails;
                // The email is escaped so that characters such as @ or + survive as a query value.
                Application.OpenURL(string.Format(signupUrl, details.FcgId, WWW.EscapeURL(details.Email)));
            }

            // Runs even with no active profile, so the popup always closes on this call.
            Close();
        }
    }
}
