/*
 * Abstract, persistent game manager that builds the core managers on Awake and then creates the
 * configured manager prefabs over several frames. It hooks compliance, controller, platform and
 * save events, and brings the player back to the title screen when the primary user signs out.
 * Awake creates a hidden "Managers" parent holding the behaviour and asset managers. A subclass
 * then calls CreateGameManagers to fill managerObjects, which OnDestroy destroys. BeginCompliance
 * subscribes the sign-out, pause and resume handlers. LegalScreenTransition runs the startup path:
 * legal screen, scene index 1, movies, then the title screen.
 */
using System;
using System.Collections;
using Briteto.ContentLibrary.AssetManagement;
using Briteto.ContentLibrary.CameraModule;
using Briteto.ContentLibrary.Compliance;
using Briteto.ContentLibrary.InputModule;
using Briteto.ContentLibrary.SaveGameModule;
using Briteto.ContentLibrary.ScreensModule;
using UnityEngine;
using UnityEngine.Events;

namespace Briteto.ContentLibrary
{
    /// <summary>
    /// Subclasses drive startup by calling the protected helpers; the static player-count helpers
    /// read GameModePlayers through Instance, so they need a live subclass instance.
    /// </summary>
    public abstract class BritetoGameManager : Singleton<BritetoGameManager>
    {
        
        /// <summary>
        /// Defaults to the single-player range and is the value GetMaxPlayersInGameMode and
        /// GetMinPlayersInGameMode return.
        /// </summary>
        [Header("Player Data")]
        [SerializeField]
        protected GameModeData.MinMaxPlayers gameModePlayers = GameModeData.SinglePlayer;
        public GameModeData.MinMaxPlayers GameModePlayers => gameModePlayers;

        /// <summary>
        /// These names are looked up in BritetoScreenManager at run time; when no screen with a
        /// given name is registered, the routines that need it log an error instead of showing it.
        /// </summary>
        protected string signedOutStringName = "BritetoUserSignedOutScreen";
        protected string controllerDisconnectScreenName = "BritetoControllerDisconnectedScreen";
        protected string outOfMemoryScreenName = "BritetoOutOfMemoryScreen";
        protected string saveGameCorruptedScreenName = "BritetoSaveGameCorruptedScreen";
        protected string screenTitleName = "ScreenTitle";
        protected string movieScreenName = "BritetoMovieScreen";
        protected string legalScreenName = "BritetoLegalScreen";
        /// <summary>
        /// Filled in prefab order by CreateManagersCoroutine or the obsolete loaders, and destroyed
        /// in OnDestroy; a slot stays null when its prefab was missing or its usage value matched
        /// no case.
        /// </summary>
        protected GameObject[] managerObjects;

        [Header("Compliance")]
        [SerializeField] protected ScreenGroup complianceScreens;
        /// <summary>
        /// Guards the pause and resume handlers so a repeated pause event is ignored until a resume
        /// arrives, and the other way round.
        /// </summary>
        protected bool isApplicationPaused = false;

        [Header("Switch Options")]
        [SerializeField]
        protected bool isDisableControllerDisconnectionScreen = false;

        /// <summary>
        /// Use this setting to increase the volume from our typical volume setting
        /// of -10db to 0db on the Switch.
        /// Set to false by default as sounds will be louder in handheld mode
        /// </summary>
        public bool turnUpSwitchVolume;

        /// <summary>
        /// Created during Awake by CreateGlobalManagers; every later manager is parented under it,
        /// so the creation and load methods must run after Awake.
        /// </summary>
        private GameObject managerParentObject;

        [Header("Game Prefabs")]
        [SerializeField]
        private BritetoManagerPrefab[] britetoManagerPrefabs;

        protected override void Awake()
        {
            base.Awake();
            // Core managers are built here, before any subclass code can call CreateGameManagers,
            // which needs managerParentObject.
            CreateGlobalManagers();
            // Keeps this object, and with it the Managers child and everything parented under it,
            // alive across scene loads.
            DontDestroyOnLoad(this);
        }

        protected override void OnDestroy()
        {
            // The null-conditional gives an int? that only matches the pattern when managerObjects
            // exists, so a manager destroyed before CreateGameManagers ran skips the loop.
            if (managerObjects?.Length is int count)
                for (int i = 0; i < count; i++)
                    Destroy(managerObjects[i]);
           
            // Dropping the reference stops anything later from reaching destroyed objects through
            // this array.
            managerObjects = null;
            base.OnDestroy();
        }

        protected void LoadFirstScene(float fadeTime = 0.25f, BritetoLoadingScreen.Type loadingScreenType = BritetoLoadingScreen.Type.Normal)
        {
            int INIT_SCENE = 1;     // <--- WARNING: This can change.. needs to be more dynamic than it is right now
            // Fade time and loading screen type pass straight through; LegalScreenTransition calls
            // this with -1 and Type.None.
            Singleton<BritetoSceneManager>.Instance.LoadScene(INIT_SCENE, fadeTime, null, loadingScreenType);
        }

        private void CreateGlobalManagers()
        {
            // The parent is made a child of this manager, so DontDestroyOnLoad on this object also
            // carries the managers across scenes.
            managerParentObject = new GameObject("Managers") { hideFlags = HideFlags.DontSave };
            managerParentObject.transform.SetParent(transform);

            Transform parent = managerParentObject.transform;

            #region Core Managers
            
            // ***
            // *** Update Manager - we HAVE to always create this first here ***
            // ***

            var britetoUpdateManager = new GameObject();
            hideFlags = HideFlags.DontSave;
            britetoUpdateManager.transform.SetParent(parent);
            britetoUpdateManager.AddComponent<BritetoBehaviourManager>();
            britetoUpdateManager.name = typeof(BritetoBehaviourManager).Name;

            // ***
            // *** Asset Manager ***
            // ***
            var britetoAssetManager = new GameObject();
            hideFlags = HideFlags.DontSave;
            britetoAssetManager.transform.SetParent(parent);
            var assetMan = britetoAssetManager.AddComponent<BritetoAssetManager>();
            britetoAssetManager.name = typeof(BritetoAssetManager).Name;
            // Initialise runs in the same frame the component is added, so the asset manager is
            // ready before a subclass starts creating game managers.
            assetMan.Initialise();

            #endregion Core Managers
        }

        /// <summary>
        /// Returning the Coroutine lets a caller yield on it and resume only once every prefab has
        /// been instantiated.
        /// </summary>
        protected Coroutine CreateGameManagers()
        {
            return StartCoroutine(CreateManagersCoroutine());
        }

        private IEnumerator CreateManagersCoroutine()
        {
            int managerCount = britetoManagerPrefabs.Length;

            // worldPositionStays false keeps the parent's local transform values rather than
            // keeping its world position.
            managerParentObject.transform.SetParent(transform, false);
            // The array is allocated before the loop, so if this object is destroyed mid-way
            // OnDestroy still destroys the managers created so far.
            managerObjects = new GameObject[managerCount];

            for (int i = 0; i < managerCount; i++)
            {
                BritetoManagerPrefab gamePrefab = britetoManagerPrefabs[i];
                GameObject go = CreateManager(gamePrefab, managerParentObject);
                managerObjects[i] = go;
                // One frame per prefab: with four prefabs the returned Coroutine finishes about
                // four frames after it starts.
                yield return null;
            }
        }

        private GameObject CreateManager(BritetoManagerPrefab managerPrefab, GameObject managerParent)
        {
            GameObject prefab = managerPrefab.prefab;
            GameObject go = null;

            // Always and Debug both instantiate under the parent; any other usage value leaves go
            // null, and that null is stored in managerObjects.
            switch (managerPrefab.managerUsage)
            {
                case BritetoManagerUsage.Always:
                    go = Instantiate(prefab, managerParent.transform);
                    // Copying the prefab's name drops the "(Clone)" suffix Unity gives instances,
                    // so the manager object carries the prefab's exact name.
                    go.name = prefab.name;
                    break;
                case BritetoManagerUsage.Debug:
                    go = Instantiate(prefab, managerParent.transform);
                    go.name = prefab.name;
                    break;
            }

            return go;
        }

        /// <summary>
        /// Synchronous loader: a null array leaves managerObjects unchanged, and a null entry logs
        /// its index and leaves that slot null.
        /// </summary>
        [Obsolete("Use CreateGameManagers instead")]
        protected void LoadManagers(GameObject[] prefabs)
        {
            Transform managerParent = managerParentObject.transform;
            managerParent.parent = transform;
            if (prefabs != null)
            {
                int managerCount = prefabs.Length;
                managerObjects = new GameObject[managerCount];

                for (int i = 0; i < managerCount; i++)
                {
                    GameObject prefab = prefabs[i];
                    if (prefab)
                    {
                        GameObject go = Instantiate(prefab);
                        go.transform.parent = managerParent;
                        go.name = prefab.name;
                        managerObjects[i] = go;
                    }
                    else Debug.LogError(string.Format("Failed to load manager at index {0}", i));
                }
            }
        }

        [Obsolete("Use CreateGameManagers instead")]
        protected Coroutine LoadManagersAsync(GameObject[] prefabs)
        {
            return StartCoroutine(LoadManagersAsyncInternal(prefabs));
        }

        /// <summary>
        /// A loaded prefab costs two frames and a missing one costs one, so three prefabs with one
        /// missing take five frames.
        /// </summary>
        IEnumerator LoadManagersAsyncInternal(GameObject[] prefabs)
        {
            if (prefabs == null)
            {
                yield break;
            }

            Transform managerParent = managerParentObject.transform;
            managerParent.parent = transform;

            int managerCount = prefabs.Length;
            managerObjects = new GameObject[managerCount];

            for (int i = 0; i < managerCount; i++)
            {
                GameObject prefab = prefabs[i];
                if (prefab)
                {
                    GameObject go = Instantiate(prefab);
                    go.transform.parent = managerParent;
                    go.name = prefab.name;
                    managerObjects[i] = go;
                    yield return null;
                }
                else Debug.LogError(string.Format("Failed to load manager at index {0}", i));

                yield return null;
            }
        }
        /// <summary>
        /// With the error flag set, any call to this overload fails to compile; the body loads each
        /// name with Resources.Load.
        /// </summary>
        [Obsolete("LoadManagers using array of strings no longer supported. Change to the array of prefabs instead", true)]
        protected void LoadManagers(string[] managerNames)
        {
            Transform managerParent = managerParentObject.transform;
            managerParent.parent = transform;

            int managerCount = managerNames.Length;
            managerObjects = new GameObject[managerCount];

            for (int i = 0; i < managerCount; i++)
            {
                GameObject prefab = Resources.Load<GameObject>(managerNames[i]);
                if (prefab)
                {
                    GameObject go = GameObject.Instantiate(prefab);
                    go.transform.parent = managerParent;
                    go.name = prefab.name;
                    managerObjects[i] = go;
                }
                else Debug.LogError(string.Format("Failed to load: {0}", managerNames[i]));
            }
        }

        [Obsolete("LoadManagers using array of strings no longer supported. Change to the array of prefabs instead", true)]
        protected Coroutine LoadManagersAsync(string[] managerNames)
        {
            return StartCoroutine(LoadManagersAsyncInternal(managerNames));
        }

        IEnumerator LoadManagersAsyncInternal(string[] managerNames)
        {
            Transform managerParent = managerParentObject.transform;
            managerParent.parent = transform;

            int managerCount = managerNames.Length;
            managerObjects = new GameObject[managerCount];

            for (int i = 0; i < managerCount; i++)
            {
                GameObject prefab = Resources.Load<GameObject>(managerNames[i]);
                if (prefab)
                {
                    GameObject go = GameObject.Instantiate(prefab);
                    go.transform.parent = managerParent;
                    go.name = prefab.name;
                    managerObjects[i] = go;
                    yield return null;
                }
                else Debug.LogError(string.Format("Failed to load: {0}", managerNames[i]));

                yield return null;
            }
        }

        /// <summary>
        /// Adds every non-null controller prefab to the camera manager in one frame; null entries
        /// are skipped without a log.
        /// </summary>
        protected void LoadCameraControllers(BritetoCameraController[] prefabs)
        {
            if (prefabs == null)
            {
                return;
            }

            BritetoCameraManager cameraManager = Singleton<BritetoCameraManager>.Instance;
            int count = prefabs.Length;
            for (int i = 0; i < count; i++)
            {
                if (prefabs[i] != null)
                {
                    cameraManager.AddCameraControllerPrefab(prefabs[i].gameObject);
                }
            }
        }

        /// <summary>
        /// With a null array no coroutine starts and null is returned.
        /// </summary>
        protected Coroutine LoadCameraControllersAsync(BritetoCameraController[] prefabs)
        {
            if (prefabs == null)
            {
                return null;
            }

            return StartCoroutine(LoadCameraControllersAsyncInternal(prefabs));
        }

        /// <summary>
        /// Waits one frame after each controller added; null entries cost no frame.
        /// </summary>
        IEnumerator LoadCameraControllersAsyncInternal(BritetoCameraController[] prefabs)
        {
            BritetoCameraManager cameraManager = Singleton<BritetoCameraManager>.Instance;
            int count = prefabs.Length;

            for (int i = 0; i < count; i++)
            {
                if (prefabs[i] != null)
                {
                    cameraManager.AddCameraControllerPrefab(prefabs[i].gameObject);
                    yield return null;
                }
            }
        }

        protected Coroutine LoadCameraControllersAsync(string[] resourcePaths)
        {
            return StartCoroutine(LoadCameraControllersAsyncInternal(resourcePaths));
        }

        /// <summary>
        /// Each path is loaded asynchronously and the coroutine waits for that request before
        /// moving on to the next path.
        /// </summary>
        IEnumerator LoadCameraControllersAsyncInternal(string[] resourcePaths)
        {
            BritetoCameraManager cameraManager = Singleton<BritetoCameraManager>.Instance;
            int count = resourcePaths.Length;

            for (int i = 0; i < count; i++)
            {
                var cameraPrefabRequest = Resources.LoadAsync<GameObject>(resourcePaths[i]);
                yield return cameraPrefabRequest;

                // The pattern fails both when the load found nothing and when the asset is not a
                // GameObject, so such paths are skipped without a log.
                if (cameraPrefabRequest.asset is GameObject obj && obj != null)
                {
                    cameraManager.AddCameraControllerPrefab(obj);
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Subscribed in BeginCompliance when the save manager exposes the event; it only logs the
        /// error.
        /// </summary>
        private void SaveGameManager_OnMemoryFullEvent(int memoryNeeded)
        {
            // Don't do nothing
            TDebug.LogError("Memory full event. If this is occurring in gameplay then this is a problem... [RM]");
        }
        
        /// <summary>
        /// This function must be overriden to return the Canvas that is used to hold all compliance stuff.
        /// NOTE this is only used in cases where the controller is disconnected while a game is in progress
        /// aka not on a menu. This will only be on the Nintendo Switch Platform.
        /// </summary>
        /// <returns>The Canvas for the BritetoComplianceScreen</returns>
        protected virtual Canvas GetComplianceCanvas()
        {
            // The base returns null, and BeginCompliance passes this value straight to
            // LoadScreens.
            return null;
        }

        /// <summary>
        /// Begins the SDK compliance features, including checking for controller disconnect
        /// when in gameplay on the Nintendo Switch platform
        /// </summary>
        protected virtual void BeginCompliance()
        {
            // Compliance screens load only when a ScreenGroup is assigned.
            if (complianceScreens != null)
            {
                complianceScreens.LoadScreens(null, GetComplianceCanvas());
            }

            // Controller events are hooked only when an input manager exists and the Switch option
            // has not disabled the disconnection screen.
            if (Singleton<BritetoInputManager>.Instance && !isDisableControllerDisconnectionScreen)
            {
                Singleton<BritetoInputManager>.Instance.OnPrimaryControllerConnectedEvent.AddEvent(GameInputManager_OnPrimaryControllerConnected);
                Singleton<BritetoInputManager>.Instance.OnPrimaryControllerDisconnectedEvent.AddEvent(GameInputManager_OnPrimaryControllerDisconnect);
            }

            // Sign-out, pause and resume handling depend entirely on these subscriptions; without
            // a PlatformManager none of them run.
            if (Singleton<PlatformManager>.Instance)
            {
                Singleton<PlatformManager>.Instance.OnPrimaryUserSignedOutEvent.AddEvent(PlatformManager_OnUserSignedOut);
                Singleton<PlatformManager>.Instance.OnApplicationPausedEvent.AddEvent(PlatformManager_OnApplicationPaused);
                Singleton<PlatformManager>.Instance.OnApplicationResumeEvent.AddEvent(PlatformManager_OnApplicationResume);
            }

            // The event itself is checked for null before AddEvent is called on it.
            if (Singleton<BritetoSaveGameManager>.Instance && Singleton<BritetoSaveGameManager>.Instance.OnMemoryFullEvent != null)
            {
                Singleton<BritetoSaveGameManager>.Instance.OnMemoryFullEvent.AddEvent(SaveGameManager_OnMemoryFullEvent);
            }
        }

        protected void GameInputManager_OnPrimaryControllerConnected(int playerIndex)
        {
        }

        protected void GameInputManager_OnPrimaryControllerDisconnect(int playerIndex)
        {
        }

        IEnumerator WaitForControllerConnection()
        {
            yield return null;
        }

        protected virtual void PlatformManager_OnUserSignedOut(string userName)
        {
            // Stopping an earlier run first means only one sign-out routine is active, and the
            // newest user name wins.
            if(signoutRoutine != null)
            {
                StopCoroutine(signoutRoutine);
            }

            signoutRoutine = StartCoroutine(PlatformManager_OnUserSignedOut_Routine(userName));
        }

        private Coroutine disconnectionRoutine;
        private Coroutine signoutRoutine;
        /// <summary>
        /// The condition below holds when the title screen is missing or not enabled; if the title
        /// screen is already up, the routine only logs and ends.
        /// </summary>
        protected IEnumerator PlatformManager_OnUserSignedOut_Routine(string userName)
        {
            BritetoScreen activeScreen = Singleton<BritetoScreenManager>.Instance.GetScreen(screenTitleName);
            BritetoScreen signOutScreen = Singleton<BritetoScreenManager>.Instance.GetScreen(signedOutStringName);
            if (activeScreen == null ||(activeScreen!=null && !activeScreen.Enabled))
            {
                Debug.Log("Starting PlatformManager_OnUserSignedOut_Routine: " + userName);
                if (signOutScreen)
                {
                    // wait for any load screen to complete
                    yield return WaitForLoadingScreen();

                    // Captured before the subclass hook runs so both later checks look at the same
                    // loading screen.
                    var loadScreen = Singleton<BritetoScreenManager>.Instance.GetLoadingScreen();

                    // Overridable hook that runs before any fading; the base version just waits a
                    // frame.
                    yield return StartCoroutine(OnExitSceneGameplayToTitleScreen());
                    
                    // Sanity check for loadscreen if signout happens during edge case
                    yield return WaitForApplicationResume();
                    // After the game resumes, a loading screen still showing is waited out and
                    // then faded down without waiting; otherwise the fade down is awaited.
                    if (loadScreen && loadScreen.IsShowing)
                    {
                        yield return WaitForLoadingScreen();
                        // Means it has finished cross-fading so we set it immediately
                        Singleton<BritetoScreenManager>.Instance.FadeDown(0.01f);
                    }
                    else
                    {
                        yield return Singleton<BritetoScreenManager>.Instance.FadeDown(0.01f);
                    }

                    yield return WaitForApplicationResume();
                    // Second check after another resume wait: if a loading screen is still
                    // showing, fade up, wait for it to finish, then fade down again.
                    if (loadScreen && loadScreen.IsShowing)
                    {
                        Singleton<BritetoScreenManager>.Instance.FadeUp(0.01f);
                        yield return WaitForLoadingScreen();
                        yield return Singleton<BritetoScreenManager>.Instance.FadeDown(0.01f);
                    }

                    // With a scene structure present the title screen is reached inside the
                    // current scene; otherwise scene index 1 is reloaded.
                    if (SceneStructureBase.Instance)
                    {
                        yield return StartCoroutine(SceneStructToTitleScreen());
                    }
                    else
                    {
                        yield return StartCoroutine(SceneGameplayToTitleScreen());
                    }
                    
                    // Pause stack and input map are reset only after the title screen is reached,
                    // so gameplay pauses do not carry into the menus.
                    BritetoBehaviourManager.ResetPauseStack();
                    BritetoInputManager.ChangeMapPrimary(CLInputMaps.UI);
                }
                else
                {
                    Debug.LogError("No Screen named [" + signedOutStringName + "]");
                }
            }
            else
            {
                Debug.Log("Failed to start PlatformManager_OnUserSignedOut_Routine: " + userName);
            }
            
            // Clears the handle on normal completion; when a newer sign-out stops this routine the
            // line is skipped, but the field is overwritten by the new start anyway.
            signoutRoutine = null;
            yield break;
        }

        /// <summary>
        /// Recorded when the application pauses and logged and reset on resume.
        /// </summary>
        private bool wasPhysicsEnabledInApplicationPause = false;
        private void PlatformManager_OnApplicationPaused()
        {
            Debug.Log(string.Format("PlatformManager_OnApplicationPaused isApplicationPaused = {0}", isApplicationPaused));
            if (!isApplicationPaused)
            {
                isApplicationPaused = true;

                wasPhysicsEnabledInApplicationPause = BritetoBehaviourManager.GetPhysicsEnabled();
                Debug.Log(string.Format("PlatformManager_OnApplicationPaused wasPhysicsEnabledInApplicationPause = {0}", wasPhysicsEnabledInApplicationPause));

                // Pausing under the ApplicationSuspended reason lets the resume handler lift that
                // same reason.
                BritetoBehaviourManager.SetPaused(true, PauseReason.ApplicationSuspended);
            }
        }

        private void PlatformManager_OnApplicationResume()
        {
            Debug.LogError(string.Format("PlatformManager_OnApplicationResume isApplicationPaused = {0}", isApplicationPaused));
            if (isApplicationPaused)
            {
                isApplicationPaused = false;

                Debug.LogError(string.Format("PlatformManager_OnApplicationResume wasPhysicsEnabledInApplicationPause = {0}", wasPhysicsEnabledInApplicationPause));
                wasPhysicsEnabledInApplicationPause = false;

                BritetoBehaviourManager.SetPaused(false, PauseReason.ApplicationSuspended);            
            }
        }

        /// <summary>
        /// Used to wait for an application to resume before moving on with further coroutines
        /// </summary>
        protected IEnumerator WaitForApplicationResume()
        {
            // Polls the platform's paused flag once per frame, so callers continue on the first
            // frame after resume.
            while (PlatformManager.IsApplicationPaused())
            {
                yield return null;
            }
        }

        protected virtual void LoadAllProfiles()
        {
        }

        /// <summary>
        /// Needs SceneStructureBase.Instance, which LegalScreenTransition waits for before calling
        /// this.
        /// </summary>
        protected void BeginPlayingMovies()
        {
            ScreenProgressor movieScreen = Singleton<BritetoScreenManager>.Instance.GetScreen<ScreenProgressor>(movieScreenName);
            if (movieScreen)
            {
                // When the movie screen starts disabling, the title screen begins; without a movie
                // screen the fallback fades up over 1.5 seconds and starts the title screen at
                // once.
                movieScreen.OnDisableBeginEvent.AddEvent(SceneStructureBase.Instance.BeginTitleScreen);
                movieScreen.Enable(false);
            }
            else
            {
                Debug.LogError("Cannot find Movie Screen [" + movieScreenName + "] in GameManager.");
                Singleton<BritetoScreenManager>.Instance.FadeUp(1.5f);
                SceneStructureBase.Instance.BeginTitleScreen();
            }
        }

        protected virtual void CloseAllScreens()
        {
            CloseAllPopups();
        }

        /// <summary>
        /// Only the controller-disconnected, out-of-memory and save-corrupted screens are closed
        /// here.
        /// </summary>
        protected virtual void CloseAllPopups()
        {
            Singleton<BritetoScreenManager>.Instance.SetScreenEnabled(controllerDisconnectScreenName, false);
            Singleton<BritetoScreenManager>.Instance.SetScreenEnabled(outOfMemoryScreenName, false);
            Singleton<BritetoScreenManager>.Instance.SetScreenEnabled(saveGameCorruptedScreenName, false);
        }

        /// <summary>
        /// Legal screen, one frame, an instant fade up, then 0.1 seconds before scene 1 loads with
        /// no fade or loading screen. Once the scene structure exists the legal screen stays 1.5
        /// seconds and fades down over 1 second, so it shows about 2.6 seconds plus load time.
        /// </summary>
        protected IEnumerator LegalScreenTransition()
        {
            BritetoScreen legalScreen = Singleton<BritetoScreenManager>.Instance.GetScreen(legalScreenName);

            if (legalScreen)
            {
                legalScreen.Enable(false);
                yield return null;
                // A zero fade time makes the fade up take effect at once, after the legal screen
                // has had a frame to enable.
                Singleton<BritetoScreenManager>.Instance.FadeUp(0.0f);
            }
            else
            {
                Debug.LogError("Cannot find [" + legalScreenName + "] inside GameManager.");
            }

            yield return new WaitForSeconds(0.1f);

            LoadFirstScene(-1f, BritetoLoadingScreen.Type.None);

            // Polls each frame until the loaded scene has set up its scene structure, which
            // BeginPlayingMovies needs.
            while (SceneStructureBase.Instance == null)
            {
                yield return null;
            }

            if (legalScreen)
            {
                yield return new WaitForSeconds(1.5f);
                yield return Singleton<BritetoScreenManager>.Instance.FadeDown(1.0f);
                legalScreen.Disable(false);
            }

            BeginPlayingMovies();
        }

        /// <summary>
        /// In-scene path after sign-out: with the title screen already enabled it only fades up;
        /// otherwise popups close, the title screen is enabled and awaited, and the signed-out
        /// screen is shown on top of it.
        /// </summary>
        private IEnumerator SceneStructToTitleScreen()
        {
            BritetoScreen titleScreen = Singleton<BritetoScreenManager>.Instance.GetScreen(screenTitleName);
            BritetoScreen userSignedOutScreen = Singleton<BritetoScreenManager>.Instance.GetScreen(signedOutStringName);

            if (userSignedOutScreen == null)
            {
                Debug.LogError("[" + signedOutStringName + "] Not found in GameManager");
            }
            else if (titleScreen)
            {
                if (titleScreen.Enabled)
                    // trying to keep it subtle.  bold would be to use FadeUpAndAwait
                    yield return Singleton<BritetoScreenManager>.Instance.FadeUp(0.5f);
                else
                {
                    PlatformManager.Log("Disabling all screens in scene struct.");
                    // Calls the virtual method, so subclasses that override CloseAllScreens can
                    // close more than the three popups.
                    CloseAllScreens();
                    
                    // wait a frame to let all above hiding of screens execute first
                    yield return null;

                    // trying to keep it subtle.  bold would be to use FadeUpAndAwait
                    // put it here to stop the player seeing screens used for tidying up
                    Singleton<BritetoScreenManager>.Instance.FadeUp(0.5f);

                    // The title screen is enabled only after the popups have closed and the fade
                    // up has started.
                    titleScreen.Enable(false);

                    yield return StartCoroutine(WaitForTitleScreen());

                    // The signed-out screen is enabled last, once the title screen has its default
                    // selection, so it appears over the title screen.
                    userSignedOutScreen.Enable(false);
                }
                
            }
            else
            {
                Debug.LogError("[" + screenTitleName + "] Not found in GameManager");
            }
        }

        /// <summary>
        /// Scene-reload path after sign-out: popups close, LoadType is set so the reloaded scene
        /// starts at the title screen, and scene index 1 loads with a normal loading screen.
        /// </summary>
        private IEnumerator SceneGameplayToTitleScreen()
        {
            BritetoScreen userSignedOutScreen = Singleton<BritetoScreenManager>.Instance.GetScreen(signedOutStringName);

            CloseAllPopups();

            // wait a frame to let all above hiding of screens execute first
            yield return null;

            // Set before the load so the reloaded scene can read it while it starts.
            SceneStructureBase.LoadType = SceneStructureLoadType.TitleScreen;

            yield return Singleton<BritetoSceneManager>.Instance.LoadScene(1, 0.25f, null, BritetoLoadingScreen.Type.Normal);

            // trying to keep it subtle.  bold would be to use FadeUpAndAwait
            Singleton<BritetoScreenManager>.Instance.FadeUp(0.5f);

            yield return StartCoroutine(WaitForTitleScreen());

            // The signed-out screen is fetched before the reload and enabled only after the title
            // screen is ready.
            userSignedOutScreen.Enable(false);
        }

        protected virtual IEnumerator OnExitSceneGameplayToTitleScreen()
        {
            yield return null;
        }

        /// <summary>
        /// Checks once per frame, at end of frame, until the loading screen stops showing; with no
        /// loading screen it logs an error and returns at once.
        /// </summary>
        protected IEnumerator WaitForLoadingScreen()
        {
            BritetoLoadingScreen loadScreen = Singleton<BritetoScreenManager>.Instance.GetLoadingScreen();
            if (loadScreen)
            {
                if(loadScreen.IsShowing)
                {
                    while (loadScreen.IsShowing)
                    {
                        yield return new WaitForEndOfFrame();
                    }
                }
            }
            else Debug.LogError("[GetLoadingScreen] Failed in GameManager");
            yield break;
        }

        /// <summary>
        /// Waits until the title screen's default selectable is highlighted and selected, and gives
        /// up after 30 seconds of Time.time.
        /// </summary>
        protected IEnumerator WaitForTitleScreen()
        {
            BritetoScreenMenu titleScreen = Singleton<BritetoScreenManager>.Instance.GetScreen(screenTitleName) as BritetoScreenMenu;
            float safetyFirst = Time.time;
            float safetyCheck = 30;

            if (titleScreen != null)
            {
                // this part will wait until TitleScreen is the active screen or some time out
                while (Time.time - safetyFirst <= safetyCheck)
                {
                    // Soft nullcheck null check
                    if (titleScreen == null)
                    {
                        // The screen is fetched again if the reference became null, since a scene
                        // load can destroy the one found before the loop.
                        titleScreen = Singleton<BritetoScreenManager>.Instance.GetScreen(screenTitleName) as BritetoScreenMenu;
                    }

                    if (titleScreen && SelectableUtility.IsAnythingHighlighted() && SelectableUtility.GetSelected() == titleScreen.GetDefaultSelectable())
                    {
                        break;
                    }

                    yield return new WaitForEndOfFrame();
                }

                // Only the timeout makes this true; a break from the loop happens within the 30
                // seconds, so it logs nothing.
                if (Time.time - safetyFirst > safetyCheck)
                {
                    Debug.LogError("Problem loading title screen! Fix me in [GameManager]!!!");
                }
            }
            else
            {
                Debug.LogError("[" + screenTitleName + "] Not found in GameManager");
            }
            yield break;
        }

        /// <summary>
        /// Returns the maximum players in this gamemode
        /// </summary>
        /// <returns>The max players</returns>
        public static int GetMaxPlayersInGameMode()
        {
            // Unity's bool conversion also fails for a destroyed instance; without an instance the
            // method logs and returns 1.
            if (BritetoGameManager.Instance)
            {
                return BritetoGameManager.Instance.GameModePlayers.maxPlayers;
            }

            TDebug.LogError("BritetoGameManager instance is null during GetMaxPlayersInGameMode call");
            return 1;
        }

        /// <summary>
        /// Returns the mininum players in this gamemode
        /// </summary>
        /// <returns>The min players</returns>
        public static int GetMinPlayersInGameMode()
        {
            // Without a live instance the method logs and returns 0.
            if (BritetoGameManager.Instance)
            {
                return BritetoGameManager.Instance.GameModePlayers.minPlayers;
            }

            TDebug.LogError("BritetoGameManager instance is null during GetMinPlayersInGameMode call");
            return 0;
        }
    }
}
