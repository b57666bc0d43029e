/*
 * Keeps one persistent manager that instantiates UI screen prefabs onto canvases, registers them
 * in a dictionary keyed by a hash of their name, and calls ScreenUpdate each frame on every
 * enabled, loaded screen while the fade state is Up. A full-screen image drives fades: FadeDown
 * and FadeUp run transitions on a separate TransitionController component and track progress in
 * CurrentFadeState. While an animated fade-down runs, a "None" UI input controller is pushed onto
 * the input manager, and FadeUp pops it again. Loading and saving screens are shown and hidden
 * through coroutines started on this manager; hiding a loading screen waits until it may hide,
 * fades down, hides it, then fades back up. Screens load at once through CreateScreen or across
 * frames through CreateScreenAsync, which calls back once the screen reports it is loaded. Static
 * helpers enable or disable screens by hash through the singleton instance and record the last
 * enabled one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using RewiredInput = Rewired.Integration.UnityUI.RewiredStandaloneInputModule;

using TMPro;
using Briteto.ContentLibrary;
using Briteto.ContentLibrary.InputModule;
using Briteto.ContentLibrary.ScreensModule;
using Briteto.ContentLibrary.UIModule;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Serialization;

namespace Briteto {

    /// <summary>
    ///  Screen Manager is for loading/managing screens.
    /// </summary>
    public class BritetoScreenManager : Singleton<BritetoScreenManager> {
        /// <summary>
        /// Fade durations in seconds, read by FadeUp and FadeDown: any value at or below NoFade
        /// skips the animation, exactly InstantFade jumps straight to the end state, and any other
        /// value animates for that many seconds.
        /// </summary>
        public const float DefaultFadeTime = 0.25f;
        public const float InstantFade = 0.0f;
        public const float NoFade = -1.0f;

        //--------------------------- Properties -------------

        [SerializeField]
        [FormerlySerializedAs("ScreenCanvas")]
        private Canvas screenCanvas;
        /// <summary>
        /// Parent under which ReplaceLoadingScreen and AddLoadingScreen place a loading screen when
        /// no loading screen exists yet; this transform is used when it is unassigned. FadeCanvas
        /// also exposes it.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("LoadingScreenCanvas")]
        private Canvas loadingScreenCanvas;
        /// <summary>
        /// Full-screen image whose color is animated by every fade. FadeUp, FadeDown and FadeColors
        /// set its color directly, so they need it assigned; Awake adds the TransitionController
        /// only when it is set.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("FadeSprite")]
        private Image fadeSprite;
        [SerializeField]
        [FormerlySerializedAs("ScreenCamera")]
        private Camera screenCamera;
        [SerializeField]
        [FormerlySerializedAs("EventSystem")]
        protected EventSystem eventSystem;

        /// <summary>
        /// Glyph definitions are initialised in Awake and finalised in OnDestroy, and the static
        /// ReplaceControllerGlyphAction reads them through the singleton.
        /// </summary>
        [SerializeField]
        protected GlyphActionDefinitions glyphActionDefinitions;

        /// <summary>
        /// Component added in Awake to host the FadeUp and FadeDown transition coroutines. Because
        /// they run there, StopAllCoroutines on it cancels only a running fade, and StopFading on
        /// this manager leaves those fades running.
        /// </summary>
        private MonoBehaviour fadeTransitionController;
        private int isBusyRef;
        public BritetoLoadingScreen LoadingScreen;
        public BritetoSavingScreen SavingScreen;

        /// <summary>
        /// When true, Awake starts with the fade image opaque, enabled and in state Down, so
        /// screens do not update until the first FadeUp. When false, the image starts clear and
        /// disabled in state Up.
        /// </summary>
        [SerializeField]
        private bool startFaded = true;

        /// <summary>
        /// FadingDown and FadingUp are set while a transition runs, and Down and Up once it
        /// completes or is applied at once. IsFading is true in every state except Up.
        /// </summary>
        public enum FadeState {
            FadingDown,
            FadingUp,
            Down,
            Up
        }

        [Header("Movies")]
        [SerializeField]
        protected GameObject movieScreenPrefab;
        /// <summary>
        /// Created in Awake from movieScreenPrefab through LoadScreen, so it is registered in
        /// screens like any other screen. It stays null when no prefab is assigned.
        /// </summary>
        protected ScreenMovieImplementation movieScreen;
        [Header("Legals")]
        [SerializeField]
        protected GameObject legalScreenPrefab;
        /// <summary>
        /// Created in Awake before any other screen can be shown. It is null when legalScreenPrefab
        /// is unassigned, because LoadScreen returns null for a null prefab.
        /// </summary>
        protected BritetoScreen legalScreen;

        /// <summary>
        /// Not serialized, so its starting value comes from Awake, which sets it only when
        /// fadeSprite is assigned.
        /// </summary>
        [System.NonSerialized, HideInInspector]
        public FadeState CurrentFadeState;
        [System.NonSerialized, HideInInspector]
        public bool PointerDown = false;
        [System.NonSerialized, HideInInspector]
        public bool PointerPressed = false;

        [SerializeField]
        public GameObject debugFPSCounterPrefab;
        /// <summary>
        /// Instance of the FPS counter prefab made in Awake. It stays null when there is no prefab
        /// or no Canvas was found, and then all three FPS methods do nothing.
        /// </summary>
        private GameObject debugFPSCounterGO;

        //------------------------------------------------------ 

        //----------------------- Data --------------------------

        private Dictionary<int, BritetoScreen> screens = null;
        private Coroutine pointerPressedCoroutine;
        private AudioListener audioListener;
        /// <summary>
        /// Makes sure one push is matched by one pop. FadeDown pushes only while this is false, and
        /// PopFadeUIController pops only while it is true, so several animated FadeDown calls
        /// before a FadeUp leave exactly one controller on the input stack.
        /// </summary>
        private bool hasPushedFadeUiController;
        private BritetoCanvasManager canvasManager;
        /// <summary>
        /// Set by EnableScreen, EnableScreenWithData and SetScreenEnabled(true), and read by
        /// DisableCurrentScreen. Disabling or unloading a screen does not clear it.
        /// </summary>
        private int currentScreenHash;
        /// <summary>
        /// Guard used only by FadeColors so that only one such fade runs at a time. It is separate
        /// from CurrentFadeState, which FadeColors never changes.
        /// </summary>
        private bool isFading;
        /// <summary>
        /// When FadeColors finds this true after a frame, it clears both flags and ends with the
        /// fade image left at whatever color it had reached.
        /// </summary>
        private bool isForceStopFading;

        //------------------------------------------------------

        /// <summary>
        /// Gets the Movie Screen.
        /// </summary>
        public ScreenMovieImplementation MovieScreen {
            get { return movieScreen; }
        }
        /// <summary>
        /// Gets the Legal Screen.
        /// </summary>
        public BritetoScreen LegalScreen {
            get { return legalScreen; }
        }

        public Canvas FadeCanvas {
            // Returns the loading screen canvas, not the main screen canvas.
            get { return loadingScreenCanvas; }
        }

        public Camera ScreenCamera {
            // The AudioListener that SetAudioListenerEnabled toggles is read from this camera
            // once, in Awake.
            get { return screenCamera; }
        }
        //---------------------- Functions ---------------------- 

        /// <summary>
        /// List of all loaded screens currently
        /// </summary>
        public Dictionary<int, BritetoScreen> Screens {
            // Returns the live registry rather than a copy, so callers that add or remove entries
            // change what the manager updates and looks up. Keys are the ToHash(true) value of
            // each screen's hash name. It is null until Awake has run on the kept instance.
            get { return screens; }
        }

        /// <summary>
        /// The hash value of the current screen.
        /// </summary>
        public int CurrentScreenHash {
            // Hash of the screen most recently enabled through this manager. It is 0 until one has
            // been enabled.
            get { return currentScreenHash; }
        }

        protected override void Awake() {
            base.Awake();

            // Only the instance the Singleton base keeps as Instance goes on; any other copy
            // returns here without creating the dictionary or any screens.
            if (Singleton<BritetoScreenManager>.Instance != this) {
                return;
            }

            // Dont destroy this (root) gameObject on scene load.
            DontDestroy();

            // Grab AudioListener component from the ScreenCamera
            if (screenCamera != null) {
                // Stays null when the camera has no AudioListener, and then
                // SetAudioListenerEnabled does nothing.
                audioListener = screenCamera.GetComponent<AudioListener>();
            }

            // The dictionary and canvasManager must exist before the legal and movie screens are
            // loaded at the end of Awake, because LoadScreen and CreateScreen read both.
            screens = new Dictionary<int, BritetoScreen>();
            // Fetched once. When it is null, LoadScreen skips the per-screen canvas lookup, and
            // screens go under the main screen canvas unless a canvas is passed in.
            canvasManager = Singleton<BritetoCanvasManager>.Instance;

            if (fadeSprite != null) {
                Color tempColor = fadeSprite.color;
                // Only added when the fade image exists. FadeUp and FadeDown use this component to
                // run their animations.
                fadeTransitionController = gameObject.AddComponent<TransitionController>();
                if (startFaded) {
                    CurrentFadeState = FadeState.Down;
                    tempColor.a = 1.0f;
                } else {
                    CurrentFadeState = FadeState.Up;
                    tempColor = Color.clear;
                }
                fadeSprite.color = tempColor;
                fadeSprite.enabled = startFaded;
            }

            if (glyphActionDefinitions != null) {
                glyphActionDefinitions.Initialise();
            }

            if (debugFPSCounterPrefab) {
                // GetComponentInChildren also checks this object itself, so the counter goes under
                // the first Canvas found on this object or any of its children.
                Canvas canvas = GetComponentInChildren<Canvas>();
                if (canvas) {
                    debugFPSCounterGO = Briteto.ContentLibrary.UtilityGameObject.Instantiate(debugFPSCounterPrefab, canvas.transform);
                }
            }

            // Instantiate Legal Screen immediately, as the screens have to be made before first screen is shown.
            if (null == legalScreen) {
                legalScreen = LoadScreen<BritetoScreen>(legalScreenPrefab);
            }

            // Instantiate Movie Screen.
            if (null == movieScreen) {
                movieScreen = LoadScreen<ScreenMovieImplementation>(movieScreenPrefab);
            }
        }

        /// <summary>
        /// Updates screens.
        /// </summary>
        public virtual void Update() {
            // Block input if fading
            if (IsFading()) {
                // Skips every screen update in all states other than Up, including a settled Down
                // after a finished fade-down. Screens stay paused until FadeUp completes or is
                // applied at once.
                return;
            }

            // Update screens
            foreach (KeyValuePair<int, BritetoScreen> item in screens) {
                // Unity's bool conversion is false for destroyed objects, so a screen destroyed
                // without UnloadScreen stays in the dictionary but is skipped here. ScreenUpdate
                // must not load or unload screens, because changing the dictionary during this
                // foreach throws.
                BritetoScreen screen = item.Value;
                if (screen && screen.Enabled && screen.IsLoaded) {
                    screen.ScreenUpdate();
                }
            }
        }

        /// <summary>
        /// Glyph definitions are finalised before the singleton base tears down.
        /// </summary>
        protected override void OnDestroy() {            
            if (glyphActionDefinitions != null) {
                glyphActionDefinitions.Finalise();
            }

            base.OnDestroy();
        }

        public Canvas GetScreenCanvas() {
            return screenCanvas;
        }

        /// <summary>
        /// Needs a GraphicRaycaster on the screen canvas. Returns true only when the Rewired input
        /// module is found and its mouse and system-player flags are set. False means only the
        /// raycaster was changed.
        /// </summary>
        public bool SetMouseInputEnabled(bool enable) {
            screenCanvas.GetComponent<GraphicRaycaster>().enabled = enable;
            if (eventSystem != null) {
                RewiredInput rewiredModule = eventSystem.GetComponent<RewiredInput>();
                if (rewiredModule != null) {
                    rewiredModule.UseRewiredSystemPlayer = enable;
                    rewiredModule.allowMouseInput = enable;
                    rewiredModule.allowMouseInputIfTouchSupported = enable;
                    return true;
                }
            }
            return false;
        }

        public void ToggleFPSCounter() {
            if (debugFPSCounterGO != null) {
                // activeSelf flips only the counter's own flag, so it stays hidden while a parent
                // is inactive.
                debugFPSCounterGO.SetActive(!debugFPSCounterGO.activeSelf);
            }
        }

        public void ShowFPSCounter() {
            if (debugFPSCounterGO != null) {
                debugFPSCounterGO.SetActive(true);
            }
        }
        
        public void HideFPSCounter() {
            if (debugFPSCounterGO != null) {
                debugFPSCounterGO.SetActive(false);
            }
        }
        
        [Obsolete("[JD] Shouldn't need to call BritetoScreenManager.SetAudioListenerEnabled!")]
        public void SetAudioListenerEnabled(bool enabled) {
            // Does nothing when Awake found no AudioListener on the screen camera.
            if (audioListener != null) {
                audioListener.enabled = enabled;
            }
        }

        private void UpdateSortOrder(Transform parentTranform) {
            // Picks only the registered screens that are direct children of the given parent.
            // Other children of that parent are not sorted.
            BritetoScreen[] framesGroup = screens.Values
                .Where(value => value.transform.parent == parentTranform)
                .ToArray();

            // update the sortIndex for the framesGroup
            Array.Sort(framesGroup);

            // Array.Sort uses the screens' own comparison. Setting sibling indices 0..n-1 in
            // sorted order puts the screens first under the parent, with later ones drawn over
            // earlier ones, and pushes other children after them. For example, screens sorted A,
            // B, C end up at indices 0, 1 and 2, so C is drawn on top.
            for (int i = 0; i < framesGroup.Length; i++) {
                framesGroup[i].transform.SetSiblingIndex(i);
            }
        }

        public void UnloadScreen(BritetoScreen screen) {
            if (screen == null) {
                return;
            }

            // Deactivates the screen first so it stops updating and drawing right away, because
            // Destroy only takes effect at the end of the frame.
            screen.gameObject.SetActive(false);

            // Removes the screen by the NameHash set when it was created, so GetScreen no longer
            // finds it even before the object is destroyed.
            screens.Remove(screen.NameHash);

            UnityEngine.Object.Destroy(screen.gameObject);
        }

        public void UnloadScreen<T>(ref T screen) where T:BritetoScreen {
            if (screen == null) {
                return;
            }

            screen.gameObject.SetActive(false);

            screens.Remove(screen.NameHash);

            UnityEngine.Object.Destroy(screen.gameObject);
            // Also clears the caller's variable so it does not keep a reference to the destroyed
            // screen.
            screen = null;
        }
        public void IncrementBusyRef() {
            isBusyRef++;
        }

        public void DecrementBusyRef() {
            isBusyRef--;
        }

        public bool IsBusy() {
            return false;
        }
        public bool IsFading() {
            // True in Down as well as while a transition runs, so screens stay paused after a
            // completed fade-down until FadeUp finishes.
            return !(CurrentFadeState == FadeState.Up);
        }

        public bool IsFadeTransitioning() {
            // True only while an animation is running. Unlike IsFading, it is false once the fade
            // has settled at Down.
            return (CurrentFadeState == FadeState.FadingDown || CurrentFadeState == FadeState.FadingUp);
        }

        public Coroutine FadeUp(float fadeTime = DefaultFadeTime) {
            // NoFade (-1.0f) - Do nothing
            if (fadeTime <= NoFade) {
                // NoFade leaves the image and the state as they are and only releases the input
                // block pushed by FadeDown.
                PopFadeUIController();
                return null;
            }

            // If already up and not trying to fade down then we are already faded up!
            // just remove block
            if (this.CurrentFadeState == FadeState.Up) {
                // A fade-down still in progress does not return here. It falls through to the
                // animation below, whose StopAllCoroutines cancels the fade-down before its
                // completion callback runs.
                PopFadeUIController();
                return null;
            }

            // Instant (0.0f) - Update the figments directly.
            if (fadeTime == InstantFade) {
                // The instant path applies the same end state as the animated path's completion
                // callback, without waiting a frame.
                this.CurrentFadeState = FadeState.Up;
                fadeSprite.color = Color.clear;
                fadeSprite.enabled = false;
                PopFadeUIController();
                return null;
            }

            //---- Transition

            fadeSprite.enabled = true;
            // Note that we are still in the process of fading WE CAN ONLY FADE UP!
            this.CurrentFadeState = FadeState.FadingUp;

            // Stop current transition if there is one
            fadeTransitionController.StopAllCoroutines();

            // Animates from the image's current color to clear, so a partly finished fade-down
            // reverses from the alpha it had reached. The returned Coroutine can be yielded to
            // wait for the end.
            return TransitionManager.StartTransitionUnscaled(fadeTransitionController,
                color => fadeSprite.color = (Color)color,
                new object[] { fadeSprite.color, Color.clear },
                fadeTime,
                TransitionManager.TransitionSmooth,
                1,
                0.0f,
                () => {
                    // State becomes Up only here, so screen updates resume once the image is fully
                    // clear. The image is then disabled so it stops drawing over the screens.
                    this.CurrentFadeState = FadeState.Up;
                    fadeSprite.enabled = false;
                    PopFadeUIController();
                }
            );
        }

        public Coroutine FadeDown(float fadeTime = DefaultFadeTime, Action callbackDone = null) {
            // Black is the default fade color.
            return FadeDown(Color.black, fadeTime, callbackDone);
        }

        public Coroutine FadeDown(Color fadeColor, float fadeTime = DefaultFadeTime, Action callbackDone = null) {
            // NoFade (-1.0f) - Do nothing
            if (fadeTime <= NoFade) {
                // NoFade marks the state Up without touching the image or the input stack, so
                // screens keep updating and callbackDone is not called.
                this.CurrentFadeState = FadeState.Up;
                return null;
            }

            // If already faded down and not trying to fade up then we are already faded down!
            // just add block
            if (this.CurrentFadeState == FadeState.Down) {
                // An already settled Down returns without calling callbackDone. Only an animated
                // fade ever calls it.
                return null;
            }

            fadeSprite.enabled = true;

            // Instant (0.0f) - Update the elements immediately.
            if (fadeTime == InstantFade) {
                // The instant path leaves the image opaque in the given color, but it neither
                // pushes the input controller nor calls callbackDone.
                this.CurrentFadeState = FadeState.Down;
                fadeSprite.color = fadeColor;
                return null;
            }

            // The UI input block is pushed only for animated fades and only once per fade-down;
            // the matching pop happens in FadeUp.
            if (BritetoInputManager.Instance != null && !hasPushedFadeUiController) {
                BritetoInputManager.Instance.PushUiInputController(PlayerInputControllerType.None, true);
                hasPushedFadeUiController = true;
            }

            //---- Transition
            Color fadedColor = fadeColor;
            // The animation starts from the target color at zero alpha, not from the current
            // color. Fading to black therefore goes from (0,0,0,0) to (0,0,0,1), and a FadeDown
            // started during a FadeUp first jumps to transparent.
            fadedColor.a = 0.0f;
            // Note that we are still in the process of fading, do not skip updating the elements
            this.CurrentFadeState = FadeState.FadingDown;

            // Stop current transition if there is one
            fadeTransitionController.StopAllCoroutines();

            // The state is already FadingDown, so IsFading is true and screen updates stop from
            // the first frame of the animation.
            return TransitionManager.StartTransitionUnscaled(fadeTransitionController,
                color => fadeSprite.color = (Color)color,
                new object[] { fadedColor, fadeColor },
                fadeTime,
                TransitionManager.TransitionSmooth,
                1,
                0.0f,
                () => {
                    // State becomes Down only when the animation completes, and callbackDone runs
                    // after that change.
                    this.CurrentFadeState = FadeState.Down;
                    if (callbackDone != null) {
                        callbackDone();
                    }
                }
            );
        }

        [Obsolete("Please create another prefab based on BritetoScreenManager and change the loading screen in the new prefab.")]
        public void ReplaceLoadingScreen(BritetoLoadingScreen newLoadingScreen) {
            BritetoLoadingScreen oldLoadingScreen = LoadingScreen;
            // The loading screen canvas is the fallback parent, then this transform. An existing
            // loading screen's own parent takes priority over both.
            Transform parentTransform = this.loadingScreenCanvas == null ? transform : this.loadingScreenCanvas.transform;
            if (LoadingScreen != null) {
                // default to loading screens parent transform
                parentTransform = LoadingScreen.transform.parent;
            }

            // When IsPrefabInstance reports true, a new instance is created under the chosen
            // parent. Otherwise the passed object itself is taken and re-parented below.
            if (newLoadingScreen.gameObject.IsPrefabInstance()) {
                LoadingScreen = UtilityGameObject.InstantiatePrefab<BritetoLoadingScreen>(newLoadingScreen, parentTransform);
            } else {
                LoadingScreen = newLoadingScreen;
            }

            if (LoadingScreen != null) {
                LoadingScreen.transform.SetParent(parentTransform, false);
            }

            // The old loading screen is destroyed only after the new one is in place, so
            // LoadingScreen never points at a destroyed object.
            if (oldLoadingScreen != null) {
                Destroy(oldLoadingScreen.gameObject);
            }

            // SetAsLastSibling moves the fade image last under its own parent, so it draws over a
            // loading screen that shares that parent.
            if (fadeSprite != null) {
                fadeSprite.transform.SetAsLastSibling();
            }
        }

        /// <summary>
        /// Places a loading screen like ReplaceLoadingScreen does, but it keeps the existing
        /// LoadingScreen and adopts the new one only when none is set. It returns the placed
        /// object, which may be a fresh copy, so the caller can keep it.
        /// </summary>
        protected BritetoLoadingScreen AddLoadingScreen(BritetoLoadingScreen newLoadingScreen) {
            Transform parentTransform = this.loadingScreenCanvas == null ? transform : this.loadingScreenCanvas.transform;
            if (LoadingScreen != null) {
                // default to loading screens parent transform
                parentTransform = LoadingScreen.transform.parent;
            }

            if (newLoadingScreen.gameObject.IsPrefabInstance()) {
                newLoadingScreen = UtilityGameObject.InstantiatePrefab<BritetoLoadingScreen>(newLoadingScreen, parentTransform);
            } else {
                newLoadingScreen.transform.SetParent(parentTransform, false);
            }

            if (LoadingScreen == null) {
                LoadingScreen = newLoadingScreen;
            }

            if (fadeSprite != null) {
                fadeSprite.transform.SetAsLastSibling();
            }

            return newLoadingScreen;
        }

        public Coroutine ShowLoadScreen(BritetoLoadingScreen.Type type) {
            // Runs on this manager, so StopFading, which calls StopAllCoroutines here, also
            // cancels it.
            return StartCoroutine(ShowLoadScreenCoroutine(type, DefaultFadeTime));
        }
        public Coroutine ShowLoadScreen(BritetoLoadingScreen.Type type, float fadeDuration) {
            return StartCoroutine(ShowLoadScreenCoroutine(type, fadeDuration));
        }

        //U: Shows a loading screen.
        //Shows the LoadingScreen and disables the screen canvas.
        protected virtual IEnumerator ShowLoadScreenCoroutine(BritetoLoadingScreen.Type type, float fadeDuration) {
            // Type.None does nothing and finishes at once.
            if (type != BritetoLoadingScreen.Type.None) {
                Debug.LogFormat("Loading Screen: {0}", type);
                // The main screen canvas is disabled only after the loading screen's Show has
                // finished, so the screens behind stay drawn until the loading screen covers them.
                yield return LoadingScreen.Show(type, fadeDuration);

                // Disable gui here on show
                SetIsScreenCanvasEnabled(false);
            }
        }

        public Coroutine HideLoadScreen(BritetoLoadingScreen.Type type) {
            return StartCoroutine(HideLoadScreenCoroutine(type, DefaultFadeTime));
        }
        public Coroutine HideLoadScreen(BritetoLoadingScreen.Type type, float fadeDuration) {
            return StartCoroutine(HideLoadScreenCoroutine(type, fadeDuration));
        }

        //U: Hides a loading screen.
        //Waits for the screen to be able to hide, then hides the LoadingScreen.
        protected virtual IEnumerator HideLoadScreenCoroutine(BritetoLoadingScreen.Type type, float fadeDuration) {
            if (type != BritetoLoadingScreen.Type.None) {
                // Tells the loading screen that loading is done, then polls once per frame until
                // CanHide reports true.
                LoadingScreen.LoadComplete();
                while (!LoadingScreen.CanHide) {
                    yield return null;
                }

                // Enable gui here before we mess with it
                SetIsScreenCanvasEnabled(true);

                // The screen canvas is re-enabled first, then faded under black, so the swap from
                // loading screen to game screens happens behind the fade. When FadeDown returns
                // null (instant, NoFade or already Down), yielding it just waits one frame.
                yield return FadeDown(fadeDuration);
                
                // Hide the loading screen
                yield return LoadingScreen.Hide(BritetoLoadingScreen.Type.None, DefaultFadeTime);

                // Transition back to our game scene
                yield return FadeUp(fadeDuration);
            }
        }

        public BritetoLoadingScreen GetLoadingScreen() {
            return LoadingScreen;
        }

        public Coroutine ShowSavingScreen() {
            return StartCoroutine(ShowSavingScreenCoroutine(DefaultFadeTime));
        }

        public Coroutine ShowSavingScreen(float fadeDuration) {
            return StartCoroutine(ShowSavingScreenCoroutine(fadeDuration));
        }

        protected virtual IEnumerator ShowSavingScreenCoroutine(float fadeDuration) {
            // With no SavingScreen assigned, the coroutine ends at once.
            if (SavingScreen != null) {
                yield return SavingScreen.Show(fadeDuration);
            }
        }

        public Coroutine HideSavingScreen() {
            return StartCoroutine(HideSavingScreenCoroutine(DefaultFadeTime));
        }

        public Coroutine HideSavingScreen(float fadeDuration) {
            return StartCoroutine(HideSavingScreenCoroutine(fadeDuration));
        }

        protected virtual IEnumerator HideSavingScreenCoroutine(float fadeDuration) {
            if (SavingScreen != null) {
                yield return SavingScreen.Hide(DefaultFadeTime);
            }
        }

        public BritetoSavingScreen GetSavingScreen() {
            return SavingScreen;
        }

        /// <summary>
        /// Disabling the Canvas component stops drawing for all its children, but their GameObjects
        /// stay active, so Update still calls ScreenUpdate on them.
        /// </summary>
        protected void SetIsScreenCanvasEnabled(bool isEnabled) {
            if (screenCanvas != null) {
                screenCanvas.enabled = isEnabled;
            }
        }

        /// <summary>
        /// Loads the screen, or if it's already loaded, returns the one already created.
        /// </summary>
        /// <typeparam name="T">The Type, that the screenPrefab instantiates.</typeparam>
        /// <param name="screenPrefab">Prefab of what to instantiate.</param>
        /// <returns>The instance of the loaded screen.</returns>
        public T LoadScreen<T>(GameObject screenPrefab) where T : BritetoScreen {
            // Passes no hash name, so the prefab's name becomes the key, and passes no canvas, so
            // the canvas manager's lookup decides the parent.
            return LoadScreen<T>(screenPrefab, null, null);
        }
        /// <summary>
        /// Loads the screen, or if it's already loaded, returns the one already created.
        /// </summary>
        /// <typeparam name="T">The Type, that the screenPrefab instantiates.</typeparam>
        /// <param name="screenPrefab">Prefab of what to instantiate.</param>
        /// <param name="customCanvas">The screen's Canvas, a new canvas will be created if null.</param>
        /// <returns>The instance of the loaded screen.</returns>
        public T LoadScreen<T>(GameObject screenPrefab, Canvas customCanvas) where T : BritetoScreen {
            return LoadScreen<T>(screenPrefab, null, customCanvas);
        }
        /// <summary>
        /// Loads the screen, or if it's already loaded, returns the one already created.
        /// </summary>
        /// <typeparam name="T">The Type, that the screenPrefab instantiates.</typeparam>
        /// <param name="screenPrefab">Prefab of what to instantiate.</param>
        /// <param name="hashName">The string used to hash for the hash name dictionary (name of the screen probably).</param>
        /// <param name="customCanvas">The screen's Canvas, a new canvas will be created if null.</param>
        /// <returns>The instance of the loaded screen.</returns>
        public T LoadScreen<T>(GameObject screenPrefab, string hashName, Canvas customCanvas = null) where T : BritetoScreen {
            if (screenPrefab) {
                // With no hash name, the prefab's name becomes the key. For example, loading a
                // prefab named "Pause" twice returns the first instance, and so does any other
                // prefab also named "Pause".
                if (string.IsNullOrEmpty(hashName)) {
                    hashName = screenPrefab.gameObject.name;
                }

                Transform parentTransformOverride = null;
                // A canvas is looked up only when none was passed in: the prefab's BritetoScreen
                // names a ParentCanvasHash, and the canvas manager maps it to a canvas and an
                // optional parent transform.
                if (customCanvas == null && canvasManager != null) {
                    BritetoScreen tempScreen = screenPrefab.GetComponentSafely<BritetoScreen>();
                    if (tempScreen != null) {
                        BritetoCanvas britetoCanvas = canvasManager.GetCanvas(tempScreen.ParentCanvasHash);
                        if (britetoCanvas != null) {
                            customCanvas = britetoCanvas.Canvas;
                            parentTransformOverride = britetoCanvas.ParentTransformOverride;
                        }
                    }
                }

                int hashNumber = hashName.ToHash(true);
                // An already registered screen is returned rather than recreated. When a canvas
                // was resolved, the screen is re-parented and its layout is reset from the prefab
                // on every such call.
                if (screens.ContainsKey(hashNumber)) {
                    if (customCanvas != null) {
                        RectTransform currentTransform = screens[hashNumber].transform as RectTransform;
                        RectTransform originalTransform = screenPrefab.transform as RectTransform;
                        TDebug.LogWarning(string.Format("Attaching existing screen '{0}' to custom canvas '{1}'", screenPrefab.name, customCanvas.gameObject.name));
                        AttachScreenToCanvas(currentTransform, originalTransform, customCanvas, parentTransformOverride);
                    }
                    // The cast gives null when the registered screen is not a T.
                    return screens[hashNumber] as T;
                } else {
                    // CreateScreen receives the resolved canvas and parent override. It falls back
                    // to the main screen canvas when both are null.
                    return CreateScreen<T>(screenPrefab.name, hashNumber, screenPrefab, customCanvas, parentTransformOverride);
                }
            }

            // A null prefab returns null without logging.
            return null;
        }

        /// <summary>
        /// Loads the screen, or if it's already loaded, returns the one already created.
        /// </summary>
        /// <typeparam name="T">The Type, that the screenPrefab instantiates.</typeparam>
        /// <param name="screenPrefab">Prefab of what to instantiate.</param>
        /// <returns>The instance of the loaded screen.</returns>
        public T LoadScreen<T>(T screenPrefab) where T : BritetoScreen {
            return LoadScreen<T>(screenPrefab, null, null);
        }
        /// <summary>
        /// Loads the screen, or if it's already loaded, returns the one already created.
        /// </summary>
        /// <typeparam name="T">The Type, that the screenPrefab instantiates.</typeparam>
        /// <param name="screenPrefab">Prefab of what to instantiate.</param>
        /// <param name="customCanvas">The screen's Canvas, a new canvas will be created if null.</param>
        /// <returns>The instance of the loaded screen.</returns>
        public T LoadScreen<T>(T screenPrefab, Canvas customCanvas) where T : BritetoScreen {
            return LoadScreen<T>(screenPrefab, null, customCanvas);
        }
        /// <summary>
        /// Loads the screen, or if it's already loaded, returns the one already created.
        /// </summary>
        /// <typeparam name="T">The Type, that the screenPrefab instantiates.</typeparam>
        /// <param name="screenPrefab">Prefab of what to instantiate.</param>
        /// <param name="hashName">The string used to hash for the hash name dictionary (name of the screen probably).</param>
        /// <param name="customCanvas">The screen's Canvas, a new canvas will be created if null.</param>
        /// <returns>The instance of the loaded screen.</returns>
        public T LoadScreen<T>(T screenPrefab, string hashName, Canvas customCanvas = null) where T : BritetoScreen {
            if (screenPrefab) {
                if (string.IsNullOrEmpty(hashName)) {
                    hashName = screenPrefab.gameObject.name;
                }

                Transform parentTransformOverride = null;
                // Same steps as the GameObject overload, except ParentCanvasHash is read straight
                // from the typed prefab.
                if (customCanvas == null && canvasManager != null) {
                    BritetoCanvas britetoCanvas = canvasManager.GetCanvas(screenPrefab.ParentCanvasHash);
                    if (britetoCanvas != null) {
                        customCanvas = britetoCanvas.Canvas;
                        parentTransformOverride = britetoCanvas.ParentTransformOverride;
                    }
                }

                int hashNumber = hashName.ToHash(true);
                if (screens.ContainsKey(hashNumber)) {
                    if (customCanvas != null) {
                        RectTransform currentTransform = screens[hashNumber].transform as RectTransform;
                        RectTransform originalTransform = screenPrefab.transform as RectTransform;
                        TDebug.LogWarning(string.Format("Attaching existing screen '{0}' to custom canvas '{1}'", screenPrefab.name, customCanvas.gameObject.name));
                        AttachScreenToCanvas(currentTransform, originalTransform, customCanvas, parentTransformOverride);
                    }
                    return screens[hashNumber] as T;
                } else {
                    return CreateScreen<T>(screenPrefab.name, hashNumber, screenPrefab.gameObject, customCanvas, parentTransformOverride);
                }
            }

            return null;
        }

        public Coroutine LoadScreenAsync<T>(GameObject screenPrefab, Action<T> callback) where T : BritetoScreen {
            return LoadScreenAsync<T>(screenPrefab, callback, null, null);
        }

        public Coroutine LoadScreenAsync<T>(GameObject screenPrefab, Action<T> callback, Canvas customCanvas) where T : BritetoScreen {
            return LoadScreenAsync<T>(screenPrefab, callback, null, customCanvas);
        }

        public Coroutine LoadScreenAsync<T>(GameObject screenPrefab, Action<T> callback, string hashName, Canvas customCanvas = null) where T : BritetoScreen {
            // Unlike LoadScreen, there is no registry check here; CreateScreenAsync checks the
            // registry and also does its own canvas lookup.
            if (screenPrefab) {
                if (string.IsNullOrEmpty(hashName)) {
                    hashName = screenPrefab.gameObject.name;
                }

                int hashNumber = hashName.ToHash(true);
                return StartCoroutine(CreateScreenAsync<T>(screenPrefab.name, hashNumber, screenPrefab, customCanvas, callback));
            } else if (callback != null) {
                // A null prefab calls back with null straight away and starts no coroutine, so the
                // method returns null.
                callback(null);
            }

            return null;
        }

        public Coroutine LoadScreenAsync<T>(T screenPrefab, Action<T> callback) where T : BritetoScreen {
            return LoadScreenAsync<T>(screenPrefab, callback, null, null);
        }

        public Coroutine LoadScreenAsync<T>(T screenPrefab, Action<T> callback, Canvas customCanvas) where T : BritetoScreen {
            return LoadScreenAsync<T>(screenPrefab, callback, null, customCanvas);
        }

        public Coroutine LoadScreenAsync<T>(T screenPrefab, Action<T> callback, string hashName, Canvas customCanvas = null) where T : BritetoScreen {
            // Same flow as the GameObject overload, using the typed prefab's GameObject.
            if (screenPrefab) {
                if (string.IsNullOrEmpty(hashName)) {
                    hashName = screenPrefab.gameObject.name;
                }

                int hashNumber = hashName.ToHash(true);
                return StartCoroutine(CreateScreenAsync<T>(screenPrefab.name, hashNumber, screenPrefab.gameObject, customCanvas, callback));
            } else if (callback != null) {
                callback(null);
            }

            return null;
        }

        /// <summary>
        /// Gets a screen given the hash name of it.
        /// </summary>
        /// <param name="screenNameHash">Screen name hash.</param>
        /// <returns></returns>
        public BritetoScreen GetScreen(int screenNameHash) {
            BritetoScreen screen = null;
            // Returns null when no screen is registered under the hash.
            screens.TryGetValue(screenNameHash, out screen);
            return screen;
        }

        /// <summary>
        /// Gets a screen given the name of it.
        /// </summary>
        /// <param name="screenName">Screen name.</param>
        /// <returns></returns>
        public BritetoScreen GetScreen(string screenName) {
            BritetoScreen screen = null;
            // The name is hashed the same way as in LoadScreen, so it must match the hash name
            // used at load time, which is the prefab name by default.
            screens.TryGetValue(screenName.ToHash(true), out screen);
            return screen;
        }

        /// <summary>
        /// Gets a screen given the screen type and the hash name of it.
        /// </summary>
        /// <param name="screenNameHash">Screen name hash.</param>
        /// <typeparam name="T">Screen type.</typeparam>
        /// <returns></returns>
        public T GetScreen<T>(int screenNameHash) where T : BritetoScreen {
            BritetoScreen screen = null;
            screens.TryGetValue(screenNameHash, out screen);
            // Also null when the registered screen is not a T.
            return screen as T;
        }

        /// <summary>
        /// Gets a screen given the screen type and the name of it.
        /// </summary>
        /// <param name="screenName">Screen name.</param>
        /// <typeparam name="T">Screen type.</typeparam>
        public T GetScreen<T>(string screenName) where T : BritetoScreen {
            BritetoScreen screen = null;
            screens.TryGetValue(screenName.ToHash(true), out screen);
            return screen as T;
        }

        public static void EnableScreen(int screenNameHash, bool instant = false) {
            if (Singleton<BritetoScreenManager>.Instance != null) {
                var screen = Singleton<BritetoScreenManager>.Instance.GetScreen(screenNameHash);
                if (screen != null) {
                    // The current hash is recorded only when the screen is found. The previously
                    // current screen is not disabled.
                    Singleton<BritetoScreenManager>.Instance.currentScreenHash = screenNameHash;

                    screen.Enable(instant);
                }
            }
        }

        public static void EnableScreenWithData(int screenNameHash, System.Object data) {
            if (Singleton<BritetoScreenManager>.Instance != null) {
                var screen = Singleton<BritetoScreenManager>.Instance.GetScreen(screenNameHash);
                if (screen != null) {
                    // Same as EnableScreen, but the data is handed to the screen's EnableWithData.
                    Singleton<BritetoScreenManager>.Instance.currentScreenHash = screenNameHash;

                    screen.EnableWithData(data);
                }
            }
        }

        public static void DisableScreen(int screenNameHash) {
            if (Singleton<BritetoScreenManager>.Instance != null) {
                var screen = Singleton<BritetoScreenManager>.Instance.GetScreen(screenNameHash);
                if (screen != null) {
                    // Leaves currentScreenHash unchanged, even when this is the current screen.
                    screen.Disable();
                }
            }
        }

        public void SetScreenEnabled(string screenName, bool isEnabled) {
            BritetoScreen screen = GetScreen(screenName);
            if (screen != null) {
                if (isEnabled) {
                    // Enabling records this screen as current; disabling leaves the recorded hash
                    // as it is.
                    currentScreenHash = screen.NameHash;
                    screen.Enable();
                } else {
                    screen.Disable();
                }
            }
        }

        public static void DisableCurrentScreen() {
            if (Singleton<BritetoScreenManager>.Instance != null) {
                BritetoScreenManager mgr = Singleton<BritetoScreenManager>.Instance;
                // Uses the last enabled hash. If that screen was unloaded since, the lookup finds
                // nothing and nothing happens.
                var screen = mgr.GetScreen(mgr.currentScreenHash);
                if (screen != null) {
                    screen.Disable();
                }
            }
        }

        protected void AttachScreenToCanvas(RectTransform screenTransform, RectTransform originalTransform, Canvas canvas, Transform overrideCanvasTransform = null) {
            // If the screen doesn't have a canvas assigned by the time we load, assign main canvas
            if (canvas == null) {
                // With no canvas given, the main screen canvas is used, and with neither, the
                // transform is not touched. Both transforms must be RectTransforms, since the
                // layout values below are copied between them.
                canvas = screenCanvas;
            }

            if (canvas != null) {
                // Change transform to match the canvas's one
                screenTransform.SetParent(overrideCanvasTransform != null ? overrideCanvasTransform : canvas.transform);
                // After re-parenting, the prefab's anchors, offsets, scale and rotation are copied
                // so the screen sits under its new parent as the prefab was laid out. CreateScreen
                // copies fewer of these values.
                screenTransform.anchoredPosition3D = originalTransform.anchoredPosition3D;
                screenTransform.anchorMin = originalTransform.anchorMin;
                screenTransform.anchorMax = originalTransform.anchorMax;
                screenTransform.offsetMin = originalTransform.offsetMin;
                screenTransform.offsetMax = originalTransform.offsetMax;
                screenTransform.localScale = originalTransform.localScale;
                screenTransform.localRotation = originalTransform.localRotation;
            }
        }

        private T CreateScreen<T>(string screenName, int screenNameHash, GameObject screenPrefab, Canvas customCanvas, Transform parentOverride = null) where T : BritetoScreen {
            // An existing entry is returned instead of creating a second instance.
            if (screens.ContainsKey(screenNameHash)) {
                Debug.LogWarningFormat(screenPrefab, "{0} (hash {1}) has already been created", screenNameHash, screenNameHash);
                return screens[screenNameHash] as T;
            }

            if (screenPrefab) {
                // Instantiate the screen
                GameObject screenObject = Instantiate<GameObject>(screenPrefab);
                screenObject.name = screenName;

                RectTransform originalTransform = screenPrefab.transform as RectTransform;
                RectTransform currentTransform = screenObject.transform as RectTransform;

                // A null canvas falls back to the main screen canvas, and a parent override, when
                // given, wins over the canvas itself.
                if (customCanvas == null) {
                    customCanvas = screenCanvas;
                }

                Transform canvasTransform = parentOverride != null ? parentOverride : customCanvas.transform;
                
                // Change transform to match the canvas's one
                currentTransform.SetParent(canvasTransform);
                // Only position, offsets and scale are copied from the prefab here; anchors and
                // rotation stay as they were after instantiation.
                currentTransform.anchoredPosition3D = originalTransform.anchoredPosition3D;
                currentTransform.offsetMin = originalTransform.offsetMin;
                currentTransform.offsetMax = originalTransform.offsetMax;
                currentTransform.localScale = originalTransform.localScale;


                // Setup screen class
                T screen = screenObject.GetComponent<T>();
                if (screen) {
                    // The screen is registered before UpdateSortOrder so it is included in the
                    // sort, and before ScreenAwake so a lookup made during setup finds it.
                    screen.NameHash = screenNameHash;
                    screens[screenNameHash] = screen;

                    UpdateSortOrder(canvasTransform);

                    // Setup the screen
                    screen.ScreenAwake();
                } else {
                    // An object without a T component is destroyed, and null is returned because
                    // screen is null.
                    Debug.LogError(screenObject.name +
                        " has no BritetoScreen, Removing key: " + screenNameHash);

                    screens.Remove(screenNameHash);

                    UnityEngine.Object.Destroy(screenObject);
                }

                return screen;
            }

            // Reached only for a null prefab, which the public loaders already filter out.
            Debug.LogErrorFormat("Prefab for screen with name '{0}' (hash {1}) does not exist!", screenName, screenNameHash);
            return null;
        }

        private IEnumerator CreateScreenAsync<T>(string screenName, int screenNameHash, GameObject screenPrefab, Canvas customCanvas, Action<T> callback) where T : BritetoScreen {
            // The same canvas lookup as LoadScreen, done here because the async loaders skip it.
            Transform parentOverride = null;
            if (customCanvas == null && canvasManager != null) {
                BritetoScreen tempScreen = screenPrefab.GetComponentSafely<BritetoScreen>();
                if (tempScreen != null) {
                    BritetoCanvas britetoCanvas = canvasManager.GetCanvas(tempScreen.ParentCanvasHash);
                    if (britetoCanvas != null) {
                        customCanvas = britetoCanvas.Canvas;
                        parentOverride = britetoCanvas.ParentTransformOverride;
                    }
                }
            }
            
            T screen;
            // An existing entry is reused and re-attached to a resolved canvas, then still waits
            // for IsLoaded below before calling back.
            if (screens.ContainsKey(screenNameHash) && null != screenPrefab) {
                if (screenName != null) {
                    Debug.LogWarning(string.Format("{0}: (hash {1}) has already been created", screenName, screenNameHash));
                } else {
                    TDebug.LogError("ScreenName is null!");
                }
                screen = screens[screenNameHash] as T;
                if (customCanvas != null) {
                    RectTransform currentTransform = screen.transform as RectTransform;
                    RectTransform originalTransform = screenPrefab.transform as RectTransform;
                    if (screenPrefab.name != null && customCanvas.gameObject.name != null)
                    {
                        TDebug.LogWarning(string.Format("Attaching existing screen '{0}' to custom canvas '{1}'", screenPrefab.name, customCanvas.gameObject.name));
                    }
                    else
                    {
                        TDebug.LogError("Something is very wrong!");
                    }
                    AttachScreenToCanvas(currentTransform, originalTransform, customCanvas, parentOverride);
                }
            } else if (screenPrefab) {
                // Instantiate the screen
                GameObject screenObject = Instantiate<GameObject>(screenPrefab);
                // The instance is attached to its canvas right away but registered only after the
                // next frame. Until then the hash is not in screens, so another load of the same
                // name in that frame creates a second instance.
                screenObject.name = screenName;

                RectTransform originalTransform = screenPrefab.transform as RectTransform;
                RectTransform currentTransform = screenObject.transform as RectTransform;

                AttachScreenToCanvas(currentTransform, originalTransform, customCanvas, parentOverride);

                yield return null;

                // Setup screen class
                screen = screenObject.GetComponent<T>();
                // Registration, sorting and ScreenAwake follow the same order as in CreateScreen,
                // except the sort uses the screen's actual parent.
                if (screen) {
                    screen.NameHash = screenNameHash;
                    screens[screenNameHash] = screen;

                    UpdateSortOrder(screen.transform.parent);

                    // Setup the screen
                    screen.ScreenAwake();

                } else {
                    Debug.LogError(string.Format("{0} has no BritetoScreen, Removing key: {1}", screenObject.name, screenNameHash));

                    screens.Remove(screenNameHash);

                    Destroy(screenObject);
                }
            } else {
                Debug.LogErrorFormat("Prefab for screen with name '{0}' (hash {1}) does not exist!", screenName, screenNameHash);
                screen = null;
            }

            // Waits at least one frame, then keeps waiting until the screen reports IsLoaded. A
            // failed creation skips the wait and calls back with null.
            if (screen != null) {
                do {
                    yield return null;
                } while (screen.IsLoaded == false);
            }

            if (callback != null) {
                callback(screen);
            }
        }

        private void PopFadeUIController() {
            // Pops only a controller that FadeDown pushed, so calling this with nothing pushed
            // does nothing.
            if (BritetoInputManager.Instance != null && hasPushedFadeUiController) {
                BritetoInputManager.Instance.PopUiInputController(PlayerInputControllerType.None, true);
                hasPushedFadeUiController = false;
            }
        }

        /// <summary>
        /// Static so text code can call it without holding the manager. It returns false with a
        /// null sprite asset when there is no manager or no glyph definitions. Otherwise it looks
        /// up the platform controller type for playerIndex and lets the definitions rewrite the
        /// builder.
        /// </summary>
        public static bool ReplaceControllerGlyphAction(out TMP_SpriteAsset spriteAsset, StringBuilder stringBuilder, string glyphActionId, Color? spriteColor = null, int playerIndex = -1) {
            bool success = false;
            GlyphActionDefinitions glyphActionDefinitions = Singleton<BritetoScreenManager>.Instance ? Singleton<BritetoScreenManager>.Instance.glyphActionDefinitions : null;
            spriteAsset = null;
            if (glyphActionDefinitions != null) {
                PlatformInputControllerType inputControllerType = BritetoInputManager.GetPlatformControllerType(playerIndex);
                success = glyphActionDefinitions.ParseGlyphAction(out spriteAsset, stringBuilder, glyphActionId, inputControllerType, spriteColor: spriteColor);
            }

            return success;
        }

        //--------------------------------------------

        public IEnumerator FadeBlackToClear(float fadeTime = 1.0f) {
            // These return iterators that callers must run with StartCoroutine. Only runs started
            // on this manager are stopped by StopFading.
            yield return FadeColors(Color.black, Color.clear, fadeTime);
        }
        public IEnumerator FadeClearToBlack(float fadeTime = 1.0f) {
            yield return FadeColors(Color.clear, Color.black, fadeTime);
        }
        public IEnumerator FadeColors(Color beginColor, Color endColor, float fadeTime = 1.0f) {
            // A second call while one is running only logs a warning and finishes without fading.
            if (!isFading) {
                isFading = true;
                // Time.time is scaled game time, so this fade stalls while Time.timeScale is 0. It
                // never changes CurrentFadeState, so screen updates are not paused by it.
                float timeStarted = Time.time;
                fadeSprite.enabled = true;
                fadeSprite.color = beginColor;
                float lerpVal = 0.0f;

                // A zero or negative duration jumps straight to the end color.
                if (fadeTime <= 0.0f) {
                    fadeSprite.color = endColor;
                    if (endColor == Color.clear) {
                        fadeSprite.enabled = false;
                    }
                } else {
                    while ((Time.time - timeStarted) <= fadeTime) {
                        fadeSprite.enabled = true;   // Just in case?
                        // With fadeTime 1.0 and 0.25 seconds elapsed, lerpVal is 0.25 and the
                        // color is a quarter of the way from begin to end. The loop ends once
                        // elapsed time passes fadeTime.
                        lerpVal = (Time.time - timeStarted) / fadeTime;
                        fadeSprite.color = Color.Lerp(beginColor, endColor, lerpVal);
                        yield return new WaitForEndOfFrame();
                        // A force-stop is checked once per frame, after the end-of-frame wait, and
                        // leaves the image at the color it had reached.
                        if (isForceStopFading) {
                            isForceStopFading = false;
                            isFading = false;
                            yield break;
                        }
                    }

                    // Lerping isnt extremely accurate, and if theres any timing mix-ups it could end
                    // slightly short if a transition but be good to force to make sure we are properly fading.
                    fadeSprite.color = endColor;
                    // The end color is set exactly, since the last loop step can stop short of 1.
                    // A fully clear end disables the image so it no longer draws.
                    if (endColor == Color.clear) {
                        fadeSprite.enabled = false;
                    }
                }

                // Waits one more frame before accepting a new FadeColors call.
                yield return new WaitForEndOfFrame();
                isFading = false;
            } else {
                Debug.LogWarning("Trying to dual fade in ScreenManager.");
            }
        }

        public void StopFading() {
            isFading = false;
            // Stops every coroutine started on this manager, including loading and saving screen
            // sequences, but not FadeUp or FadeDown, which run on the transition controller. The
            // fade image keeps whatever color it had reached.
            StopAllCoroutines();
        }
    }
}
