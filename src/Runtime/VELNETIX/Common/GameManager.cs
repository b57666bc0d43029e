/*
 * Starts the app. Awake runs a coroutine that creates the base managers, initialises the profile,
 * starts localisation in the saved or default language, then initialises the time and affiliate
 * managers and compliance, and finally loads the first scene. The steps run in that order because
 * later managers depend on earlier ones. It also switches UI layouts, limiting autorotation and
 * forcing a rotation only when the new layout changes which orientations are allowed, and it saves
 * the language each time it changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using Briteto.ContentLibrary;
using Briteto.ContentLibrary.LocalisationModule;
using UnityEngine.Networking;

namespace Briteto.VELNETIX
{
    /// <summary>
    /// Is that vital component for how to:
    /// 1. Initialise the game managers and load the first scene
    /// 2. Set the game language from the last language used or the application's default language
    /// 3. Switch layouts and screen orientation
    /// </summary>
    public class GameManager : BritetoGameManager, ILocalisationLanguageChanged
    {        
        /// <summary>
        /// Container of per-region settings; ApplicationSettings and GetApplicationSettings read
        /// from it, so it must be assigned before the Awake coroutine reaches CheckDefaultLanguage.
        /// </summary>
        [Header("Application Settings")]
        [SerializeField] private ApplicationSettingsContainer applicationSettings;
        
        [NonSerialized]
        public bool goStraightToSignUpScreen = false;
        [NonSerialized]
        public bool goStraightToSubscribeScreen = false;
        //------------------------------------------------------------------------------
        
        public ApplicationSettings ApplicationSettings { get => applicationSettings.Current; }

        /// <summary>
        /// Resolved through the base class lookup and may be null, which GetApplicationSettings
        /// checks.
        /// </summary>
        public static GameManager                       Instance                            => BritetoGameManager.GetInstance<GameManager>();

        /// <summary>
        /// Starts at the enum's default value, so the first layout change compares orientation
        /// support against that value.
        /// </summary>
        public UILayout                                 SelectedLayout                      { get; private set; }



        protected override void Awake()
        {
            base.Awake();

            StartCoroutine( AwakeCoroutine() );
        }

        /// <summary>
        /// Each yield waits for the previous step to finish, so no manager starts before the
        /// managers it depends on.
        /// </summary>
        private IEnumerator AwakeCoroutine()
        {
            //Disables screen from fading if players leave the game to idle
            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            //Before starting anything first set up managers tgni requires
            yield return CreateGameManagers();

            //Once base managers have been activated, then initialise any main game managers
            var profileManager = ProfileManager.Instance;
            profileManager.Initialise();

            var localisationCoroutine = LocalisationManager.Initialise( CheckDefaultLanguage() );
            yield return localisationCoroutine;

            //Once Localisation has been initialised there are some important managers that are depending 
            //on localised string values (e.g. time manager has GetDurationString function) etc.
            LocalisationManager.AddLanguageChangedListener( this );

            TimeManager.Instance.Initialise();
            AffiliateManager.Instance.Initialise();

            // Compliance begins only after the time and affiliate managers are initialised and
            // before the first scene loads.
            BeginCompliance ();

            BeginGame();
        }

        private void BeginGame()
        {
            // Loads the first scene with no loading screen.
            LoadFirstScene(0, BritetoLoadingScreen.Type.None);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        /// <summary>
        /// Always asks for UpdatedSmallPortrait; the Automatic value is overwritten before it is
        /// used.
        /// </summary>
        private void CheckUILayout()
        {
            UILayout layout = UILayout.Automatic;

            layout = UILayout.UpdatedSmallPortrait;

            ChangeUILayout (layout);
        }

        /// <summary>
        /// Measures the screen diagonal in inches and picks LargeLandscape above 6.5. Example: 1080
        /// by 1920 at 440 dpi is about 2.45 by 4.36 inches, a 5 inch diagonal, so SmallPortrait;
        /// 2048 by 1536 at 264 dpi gives about 9.7 inches, so LargeLandscape.
        /// </summary>
        private UILayout DetectAutomaticUILayout()
        {
            float screenWidthInches = Screen.width / Screen.dpi;
            float screenHeightInches = Screen.height / Screen.dpi;
            float screenDiagonalInches = Mathf.Sqrt( Mathf.Pow( screenWidthInches, 2 ) + Mathf.Pow( screenHeightInches, 2 ) );
            return (screenDiagonalInches > 6.5f) ? UILayout.LargeLandscape : UILayout.SmallPortrait;
        }

        /// <summary>
        /// Returns null when there is no instance or no settings container.
        /// </summary>
        public static ApplicationSettings GetApplicationSettings(RegionId regionId)
        {
            if (Instance == null)
                return null;

            if (Instance.applicationSettings == null)
                return null;

            return Instance.applicationSettings.GetApplicationSettings ( regionId );
        }

        /// <summary>
        /// Automatic is resolved to the detected layout here, before the coroutine starts; when a
        /// rotation is forced, the coroutine waits, so the callback then fires after this method
        /// returns. With saveLayout, picking the same layout that detection gives deletes the saved
        /// ScreenUILayout key, and nothing is written here.
        /// </summary>
        public void ChangeUILayout(UILayout newLayout, bool saveLayout = false, Action<bool> LayoutChangedCallback = null)
        {
            //Check for automatic first
            UILayout autoLayout = DetectAutomaticUILayout();
            if (newLayout == UILayout.Automatic)
                newLayout = autoLayout;

            StartCoroutine( ChangeUILayoutRoutine( newLayout, LayoutChangedCallback ) );

            if ( saveLayout && newLayout == autoLayout)
            {
                PlayerPrefs.DeleteKey ( "ScreenUILayout" );
            }
        }

        /// <summary>
        /// A rotation is forced only when the new layout differs from SelectedLayout in its support
        /// for the orientation the device is in. The device's orientation then becomes the target
        /// if the new layout allows it; otherwise the layout's own orientation is used. Example:
        /// held in portrait, moving from a portrait-only layout to a landscape-only one forces the
        /// layout's orientation.
        /// </summary>
        private IEnumerator ChangeUILayoutRoutine(UILayout newLayout, Action<bool> LayoutChangedCallback = null)
        {
            bool orientationChangeNeeded = false;

            if ( newLayout == UILayout.Automatic )
            {
                Debug.LogError ( "Cannot set orientation based of the automatic layout!" );
            }
            else
            {
                bool selectedLayoutSupportsPortrait = SelectedLayout.SupportsPortraitOrientation();
                bool selectedLayoutSupportsLandscape = SelectedLayout.SupportsLandscapeOrientation();
                bool newLayoutSupportsPortrait = newLayout.SupportsPortraitOrientation();
                bool newLayoutSupportsLandscape = newLayout.SupportsLandscapeOrientation();

                DeviceOrientation currentOrientation = Input.deviceOrientation;
                ScreenOrientation setOrientation = newLayout.GetOrientation();
                switch(currentOrientation)
                {
                    case DeviceOrientation.Portrait:
                    case DeviceOrientation.PortraitUpsideDown:
                        {
                            if( newLayoutSupportsPortrait != selectedLayoutSupportsPortrait )
                            {
                                orientationChangeNeeded = true;
                                if( newLayoutSupportsPortrait )
                                    setOrientation = (ScreenOrientation)currentOrientation;
                            }
                            break;
                        }
                    case DeviceOrientation.LandscapeLeft:
                    case DeviceOrientation.LandscapeRight:
                        {
                            if ( newLayoutSupportsLandscape != selectedLayoutSupportsLandscape )
                            {
                                orientationChangeNeeded = true;
                                if( newLayoutSupportsLandscape )
                                    setOrientation = (ScreenOrientation)currentOrientation;
                            }
                            break;
                        }
                    // Face-up, face-down and unknown readings fall back to the screen's aspect,
                    // and the sign of the accelerometer's y axis chooses which of the two matching
                    // orientations to set.
                    default:
                        {
                            if(Screen.width > Screen.height)
                            {
                                orientationChangeNeeded = !( newLayoutSupportsLandscape == selectedLayoutSupportsLandscape );
                                setOrientation = Input.acceleration.y > 0 ? ScreenOrientation.LandscapeLeft : ScreenOrientation.LandscapeRight;
                            }
                            else
                            {
                                orientationChangeNeeded = !(newLayoutSupportsPortrait == selectedLayoutSupportsPortrait);
                                setOrientation = Input.acceleration.y > 0 ? ScreenOrientation.Portrait : ScreenOrientation.PortraitUpsideDown;
                            }
                            break;
                        }
                }

                // Autorotation is limited to the orientations the new layout supports before any
                // forced rotation happens.
                Screen.autorotateToPortrait = newLayoutSupportsPortrait;
                Screen.autorotateToPortraitUpsideDown = newLayoutSupportsPortrait;
                Screen.autorotateToLandscapeLeft = newLayoutSupportsLandscape;
                Screen.autorotateToLandscapeRight = newLayoutSupportsLandscape;

                SelectedLayout = newLayout;

                if (orientationChangeNeeded)
                {
                    Screen.orientation = setOrientation;

                    // The pause lets the forced rotation take effect before orientation is handed
                    // back to autorotation.
                    yield return new WaitForTime(0.3f, true);
                }

                //Set so that Unity decides the orientation for us since we've already changed the layout accordingly
                Screen.orientation = ScreenOrientation.AutoRotation;
            }

            // The callback receives whether a rotation was forced; it is false when the Automatic
            // layout reached this routine.
            if(LayoutChangedCallback != null)
            {
                LayoutChangedCallback(orientationChangeNeeded);
            }
        }

        /// <summary>
        /// A saved code under LanguageUsed1 wins only when FromCode maps it to a known language;
        /// otherwise the application's default language is used.
        /// </summary>
        private LocalisationLanguage CheckDefaultLanguage()
        {
            LocalisationLanguage language = this.ApplicationSettings.DefaultLanguage;
            
            string lastLanguage = PlayerPrefs.GetString ("LanguageUsed1", null);
            if ( string.IsNullOrEmpty (lastLanguage) == false )
            {
                LocalisationLanguage temp = LocalisationLanguageExtentions.FromCode (lastLanguage);
                if(temp != LocalisationLanguage.Unknown)
                {
                    language = temp;
                }
            }
            return language;
        }

        /// <summary>
        /// Saved at once, so the next launch starts in this language through CheckDefaultLanguage.
        /// </summary>
        public void OnLanguageChanged ( string newLanguage )
        {
            PlayerPrefs.SetString ("LanguageUsed1", newLanguage);
            PlayerPrefs.Save ();
        }

        //Helpers
        public void LoadMainScene(bool requiresManualActivation = false, bool loggingIn = false)
        {
            // Always loads the updated portrait scene behind the normal loading screen; neither
            // parameter changes this.
            string scene = GameConstants.SCENE_NAME_UPDATEDPORTRAIT;
            
            BritetoSceneManager.Instance.LoadScene(scene, 0.25f, loadScreenType: BritetoLoadingScreen.Type.Normal);
        }
    }
}
