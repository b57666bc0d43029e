using Briteto.ContentLibrary;
#if UNITY_6000_0_OR_NEWER
using UnityObject = UnityEngine.Object;
#endif
using UnityEngine;
using UnityEngine.Networking;

namespace Briteto.VELNETIX
{
    public class SessionManager : Singleton<SessionManager>
    {
        public static void BeginSession()
        {
            SessionManager instance = SessionManager.Instance;
            if ( ( instance != null ) && ( !instance.sessionExists ) )
            {
                instance.SetLoggedIn( true );
            }
        }

        public static void EndSession( string sessionEndReason = "" )
        {
            SessionManager instance = SessionManager.Instance;
            if ( ( instance != null ) && ( instance.sessionExists ) )
            {
                instance.SetLoggedIn( false, sessionEndReason );
            }
        }

        public static bool IsLoggedIn()
        {
            SessionManager instance = SessionManager.Instance;
            return ( instance != null ) && ( instance.sessionExists );
        }

        public string SessionEndReason { get; private set; }

        public void SubscribeToSessionStateChange( System.Action<bool, string> callback, bool callImmediately = false )
        {
            if ( callback != null )
            {
                OnSessionStateChange += callback;

                if ( callImmediately )
                {
                    callback( sessionExists, SessionEndReason );
                }
            }
        }

        public void UnsubscribeToSessionStateChange( System.Action<bool, string> callback )
        {
            if ( callback != null )
            {
                OnSessionStateChange -= callback;
            }
        }

        private void SetLoggedIn( bool loggedIn, string sessionEndReason = "" )
        {
            if ( sessionExists != loggedIn )
            {
                sessionExists = loggedIn;

                if ( loggedIn )
                {
                    SessionEndReason = string.Empty;

                    Singleton<OddsManager>.Instance.RequestAllOddVendors();

                    // Fantasy Booki
                    AffiliateFantasyBooki fantasyBookiAffiliate = AffiliateManager.GetAffiliate<AffiliateFantasyBooki>();
                    if ( fantasyBookiAffiliate != null )
                    {
                        Profile profile = ProfileManager.Active;
                        fantasyBookiAffiliate.SetUserData( profile.UserAccountDetails.FirstName + " " + profile.UserAccountDetails.LastName, profile.FantasyBooki );
                    }
                        
                    Singleton<AffiliateManager>.Instance.SetPrimaryAffiliate( fantasyBookiAffiliate );
                }
                else
                {
                    SessionEndReason = sessionEndReason;
                    FF7Debug.Log( "Session ending, reason is: " + SessionEndReason );
                    
                    // Log out from affiliate
                    AffiliateManager affliateManager = Singleton<AffiliateManager>.Instance;
                    if ( affliateManager != null )
                    {
                        affliateManager.LogoutAllAffiliates();
                        affliateManager.CloseAllAffiliateScreens();
                    }

                    // Clear Web Cookies
                    UnityWebRequest.ClearCookieCache();
                    
                    // Clear event data
                    EventDataManager eventDataManager = Singleton<EventDataManager>.Instance;
                    if ( eventDataManager != null )
                    {
                        eventDataManager.ClearDownloadCache();
                    }
                }

                if ( OnSessionStateChange != null )
                {
                    OnSessionStateChange.Invoke( sessionExists, SessionEndReason );
                }
            }
        }

        private bool sessionExists = false;
        private System.Action<bool, string> OnSessionStateChange;
    }
}
