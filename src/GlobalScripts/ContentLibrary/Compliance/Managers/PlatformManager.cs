/*
 * Wraps a WindowsPlatformManager as a singleton: Awake creates and initialises it, UpdateScript
 * ticks it each update, and OnDestroy deinitialises it. Static helpers send sign-in, user-name,
 * presence and system-menu requests through the singleton instance, and return fixed fallback
 * values when it is missing. Scene loads reported by BritetoSceneManager are looked up in
 * scenePresenceData to pick a presence string. Pause and resume UnityEvents set a flag that
 * IsApplicationPaused reads, and the test methods raise these same events to exercise the
 * handlers.
 */
using Rewired;
using System.Collections.Generic;
using Briteto.ContentLibrary.InputModule;
using UnityEngine;
using UnityEngine.Events;


namespace Briteto.ContentLibrary.Compliance
{
    /// <summary>
    /// One entry of the scene-to-presence table; a scene matches only by exact, case-sensitive
    /// string equality on sceneName.
    /// </summary>
    [System.Serializable]
    public class ScenePresenceData
    {
        public string sceneName;
        public string presenceID;
    }

    public class PlatformManager : Singleton<PlatformManager>
    {
        public static string SignedOutUserName = "None";
        public static int playerActionedIndex = 0;

        [Header("Data")]
        [SerializeField]
        private string titleName = "BritetoGame";


        public string GetTitleName()
        {
            return titleName;
        }

        public WindowsPlatformManager GetPlatformUtility()
        {
            return platformUtilities;
        }

        [Header("Presence")]
        [Tooltip("The string used for the main menu - this is set when a user logs in")]
		[SerializeField]
		public string MainMenuPresenceString = "MainMenu";
        /// <summary>
        /// Order matters: the first entry whose sceneName matches wins.
        /// </summary>
        [Tooltip("Every time a scene loads, it sends a presence update")]
        [SerializeField]
        private List<ScenePresenceData> scenePresenceData = new List<ScenePresenceData>();

        [Tooltip("XboxOne - Downloaded from XDP, rename to .txt from .xml - Events Manifesto File")]
        public TextAsset xboxoneManifestFile;

        [Header("Events")]
        public StringEvent OnNewPrimaryUserEvent;
        public StringEvent OnPrimaryUserSignedInEvent;
        public StringEvent OnPrimaryUserSignedOutEvent;
        public UnityEvent OnUserSignedInEvent;
        public UnityEvent OnUserSignedOutEvent;
        public UnityEvent OnPrimaryUserSigningOutEvent;

        [Tooltip("When the appplication enters a pause")]
        public UnityEvent OnApplicationPausedEvent;
        [Tooltip("When the appplication resumes from a pause")]
        public UnityEvent OnApplicationResumeEvent;

        /// <summary>
        /// Null until Awake runs; every forwarding method depends on Awake having created it.
        /// </summary>
        WindowsPlatformManager platformUtilities;

        #region DEBUG

        [Header("Debug")]
        [SerializeField]
        public ManagerLogger myLogger = null;

        /// <summary>
        /// Starts false and changes only through the pause and resume handlers hooked up in Awake.
        /// </summary>
        bool isApplicationPaused;
        #endregion

        /// <summary>
        /// Both UnityEvents must be assigned in the inspector, since handlers are added to them
        /// here.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();


            platformUtilities = new WindowsPlatformManager();
            platformUtilities.Initialise();


            OnApplicationResumeEvent.AddEvent(OnApplicationResume);
            OnApplicationPausedEvent.AddEvent(OnApplicationPaused);
            BritetoBehaviourManager.AddUpdate(this, 1000);

            // The scene hook is added only if BritetoSceneManager already exists when this Awake
            // runs; if it does not, scene loads never set presence.
            if (Singleton<BritetoSceneManager>.Instance)
            {
                Singleton<BritetoSceneManager>.Instance.OnLoadedScene.AddEvent<string>(SceneManager_OnLoadedScene);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            platformUtilities.Deinitialise();
        }

        #region Events

        /// <summary>
        /// Linear scan that skips null entries and stops at the first match. For example, entries
        /// ("Menu","A") and ("Menu","B") set "A" when loading "Menu". If no entry matches, the
        /// presence is left as it was.
        /// </summary>
        protected void SceneManager_OnLoadedScene(string sceneName)
        {
            Log("[PlatformManager] Loaded Scene: " + sceneName);

            for (int a = 0; a < scenePresenceData.Count; a++)
            {
                if (scenePresenceData[a] != null && scenePresenceData[a].sceneName == sceneName)
                {
                    SetPresence(scenePresenceData[a].presenceID);
                    break;
                }
            }
        }

        #endregion

        protected virtual void OnApplicationResume()
        {
            Log("Application is resuming: " + Time.realtimeSinceStartup);
            isApplicationPaused = false;
        }

        protected virtual void OnApplicationPaused()
        {
            Log("Application is pausing: " + Time.realtimeSinceStartup);
            isApplicationPaused = true;
        }

        /// <summary>
        /// Returns false when no instance exists; the Unity bool conversion also treats a destroyed
        /// instance as missing.
        /// </summary>
        public static bool IsApplicationPaused()
        {
            return Singleton<PlatformManager>.Instance && Singleton<PlatformManager>.Instance.isApplicationPaused;
        }

        /// <summary>
        /// Instance variant that reads the flag without looking up the singleton.
        /// </summary>
        public bool IsApplicationPausedNS()
        {
            return isApplicationPaused;
        }

        public override void UpdateScript()
        {
            platformUtilities.UpdateScript();
        }

        /// <summary>
        /// Always reports not paused, whatever the value of isApplicationPaused.
        /// </summary>
        public override bool IsPaused()
        {
            return false;
        }

        #region DEBUG

        public void ClearLog()
        {
            myLogger.Clear();
        }

        /// <summary>
        /// With no instance, the line goes to Debug.LogError with an "E:" prefix instead of the
        /// manager's logger.
        /// </summary>
        public static void Log(string line)
        {
            if (Singleton<PlatformManager>.Instance != null)
            {
                Singleton<PlatformManager>.Instance.myLogger.Log(line);
            }
            else
            {
                Debug.LogError("E:" + line);
            }
        }
        #endregion

        public void BootToSystemMenuInternal()
        {
            platformUtilities.BootToSystemMenu();
        }

        /// <summary>
        /// Does nothing when no instance exists.
        /// </summary>
        public static void BootToSystemMenu()
        {
            if (Singleton<PlatformManager>.Instance != null)
            {
                Singleton<PlatformManager>.Instance.BootToSystemMenuInternal();
            }
        }



        public static void CancelSignIn()
        {
            if (Singleton<PlatformManager>.Instance)
            {
                Singleton<PlatformManager>.Instance.GetPlatformUtility().CancelSignIn();
            }
        }

        /// <summary>
        /// Returns false both with no instance and with no platform utility, but logs a warning
        /// only in the first case.
        /// </summary>
        public static bool DoesRequireUserSignin()
        {
            PlatformManager pm = Singleton<PlatformManager>.Instance;
            if (pm)
            {
                if (pm.platformUtilities == null)
                {
                    return false;
                }

                return pm.platformUtilities.RequireUserSignIn;
            }
            else
            {
                Debug.LogWarning("No Platform Manager Created. In [DoesRequireUserSignin]");
            }

            return false;
        }
        /// <summary>
        /// Both missing cases default to true, so callers treat a missing platform layer as already
        /// signed in.
        /// </summary>
        public static bool IsUserSignedIn()
        {
            PlatformManager pm = Singleton<PlatformManager>.Instance;
            if (pm)
            {
                if (pm.platformUtilities == null)
                {
                    return true;
                }
                
                return pm.platformUtilities.IsUserSignedIn();
            }
            else
            {
                Debug.LogWarning("No Platform Manager Created. In [IsUserSignedIn]");
            }

            return true;
        }

        /// <summary>
        /// With no instance, this returns true and logs a warning.
        /// </summary>
        public static bool CanUserSignIn()
        {
            if (Singleton<PlatformManager>.Instance)
            {
                return Singleton<PlatformManager>.Instance.platformUtilities.CanUserSignIn();
            }
            else
            {
                Debug.LogWarning("No Platform Manager Created. In [CanUserSignIn]");
            }
            return true;
        }

        /// <summary>
        /// On the failure path, OnSignIn is not passed on or called; only a log line is written.
        /// </summary>
        public static void RequestUserSignIn(UserSignInDelegate OnSignIn = null)
        {
            if (Singleton<PlatformManager>.Instance != null && Singleton<PlatformManager>.Instance.platformUtilities != null)
            {
                Log("Requesting Signin!~");
                Singleton<PlatformManager>.Instance.platformUtilities.RequestSignIn(OnSignIn);
            }
            else
            {
                Log("Failure to RequestUserSignIn");
            }
        }

        /// <summary>
        /// Returns an empty string when no instance exists.
        /// </summary>
        public static string GetUserName()
        {
            if (Singleton<PlatformManager>.Instance != null)
            {
                return Singleton<PlatformManager>.Instance.platformUtilities.GetUserName();
            }

            return "";
        }

        public bool testUserName = false;

        /// <summary>
        /// Routes through the instance so it can log before calling the platform utility; it does
        /// nothing without an instance.
        /// </summary>
        public static void SetPresence(string presenceString)
        {
            if (Singleton<PlatformManager>.Instance)
            {
                Singleton<PlatformManager>.Instance.SetPresenceNS(presenceString);
            }
        }

        public void SetPresenceNS(string presenceString)
        {
            Log("Setting presence to: " + presenceString);
            platformUtilities.SetPresence(presenceString);
        }

        #region TESTING
        public void TestUserSignedOut()
        {
            Log("Testing User Signed Out");
        }

        public void TestUserSignedIn()
        {
            Log("Testing User Signed In");
        }

        public void TestControllerDisconnected()
        {
            // Needs a BritetoInputManager instance; it raises the disconnect event for the primary
            // player index as if a real disconnect had happened.
            Singleton<BritetoInputManager>.Instance.OnControllerDisconnectedEvent.Invoke(Singleton<BritetoInputManager>.Instance.PrimaryPlayerIndex);
        }

        public void TestControllerConnected()
        {
            Singleton<BritetoInputManager>.Instance.OnControllerConnectedEvent.Invoke(Singleton<BritetoInputManager>.Instance.PrimaryPlayerIndex);
        }

        public void TestSetPresence()
        {
            // Calls the utility directly, so unlike SetPresenceNS it writes no log line.
            platformUtilities.SetPresence("TestPresence");
        }

        public void TestApplicationPause()
        {
            // Raising the event runs OnApplicationPaused through the Awake hookup, which sets
            // isApplicationPaused just as a real pause would.
            OnApplicationPausedEvent.Invoke();
        }

        public void TestApplicationResume()
        {
            OnApplicationResumeEvent.Invoke();
        }

        #endregion
    }
}
