/*
 * Lower overlay screen holding the main view-mode toggle, the bets and more toggles, a pending bet
 * count badge, update alerts and a quit button. Other code calls the Showing, Opened, Closed and
 * Refresh methods to keep these graphics in step with the rest of the UI. The ButtonEvent
 * callbacks go the other way, asking the current gameplay scene to switch views or the screen
 * manager to open screens. A static Instance is set in Load by the first overlay to load.
 */
using UnityEngine;
using Rewired;


namespace Briteto.VELNETIX
{
	public class ScreenOverlay : BritetoScreen
	{
        /// <summary>
        /// Set only by the first instance to reach Load; later instances leave it as it is, and
        /// nothing here clears it.
        /// </summary>
        public static ScreenOverlay Instance;

        /// <summary>
        /// Button positions in the toggle groups; the meetings and bet history ones are used with
        /// mainLowerScreenButtonToggle.
        /// </summary>
        private const int MEETINGS_VIEW_MODE_TOGGLE_INDEX = 0;
        private const int BET_HISTORY_TOGGLE_INDEX = 1;
        private const int BETS_TOGGLE_INDEX = 2;
        private const int MORE_TOGGLE_INDEX = 3;

        [SerializeField] private ToggleButtonGraphic mainLowerScreenButtonToggle = null;
        [SerializeField] private ToggleButtonGraphic betsToggleGroup = null;
        [SerializeField] private ToggleButtonGraphic moreToggleGroup = null;
        [SerializeField] private DropDownUpdated moreDropDown = null;
        [SerializeField] private CanvasGroup betAlertCanvasGroup = null;
        [SerializeField] private Briteto.ContentLibrary.UIModule.BritetoTextMeshProAddOn betAlertText = null;
        [SerializeField] private GameObject quitButton = null;
        /// <summary>
        /// ShowUpdateAlert shows every group in this array; nothing in this class hides them again.
        /// </summary>
        [SerializeField] private CanvasGroup[] updateAlertCanvasGroups = null;

        [Header("More Buttons"), SerializeField] private GameObject premiumSubscriptionButton = null;

        private bool showQuitButton { get { return true; } }

        /// <summary>
        /// Last count passed to RefreshPendingBetSlipCount.
        /// </summary>
        private int pendingBetCount = 0;



        protected override void ScreenStart()
        {
            base.ScreenStart();
            var dbm = DatabaseManager.Instance;
            // Each link is null-checked, so a missing database manager or server info skips the
            // alert instead of failing.
            if (dbm != null && dbm.ServerInfo != null && dbm.ServerInfo.DoesClientUpdateExist())
                ShowUpdateAlert();
            if (quitButton != null)
                quitButton.SetActive(showQuitButton);
        }

        protected override void Load()
        {
            base.Load();
            if (null == Instance)
                Instance = this;

            // Closing the more drop-down sets its toggle button inactive, so the toggle graphic
            // matches the closed list.
            moreDropDown.OnCloseCallback += () => { moreToggleGroup.SetButtonInactive(0); };

            bool hasPremiumSub = GameManager.Instance.ApplicationSettings.HasPremiumSubscription;
            premiumSubscriptionButton.SetActive(false);
        }


        /// <summary>
        /// Marks the meetings button active in the main toggle; ButtonEvent_SetViewModeToMeetings
        /// is the path that asks the scene to switch.
        /// </summary>
        public void HorseRacingShowing()
        {
            mainLowerScreenButtonToggle.SetButtonActive(MEETINGS_VIEW_MODE_TOGGLE_INDEX);
        }

        public void BetHistoryShowing()
        {
            mainLowerScreenButtonToggle.SetButtonActive(BET_HISTORY_TOGGLE_INDEX);
        }


        public void BetScreenOpened()
        {
            betsToggleGroup.SetButtonActive(0);
        }


        public void BetScreenClosed()
        {
            betsToggleGroup.SetButtonInactive(0);
        }


        /// <summary>
        /// A count of zero or less hides the badge, and one or more shows it, e.g. 3 shows the
        /// badge reading "3"; the text is updated even while hidden.
        /// </summary>
        public void RefreshPendingBetSlipCount(int pendingBetSlipCount)
		{
			pendingBetCount = pendingBetSlipCount;
            if (null != betAlertCanvasGroup)
                betAlertCanvasGroup.SetCanvasActive(pendingBetCount >= 1);

            if (null != betAlertText)
                betAlertText.SetText(string.Format("{0}", pendingBetCount));
        }


        public void ShowUpdateAlert()
        {
            for (int i = 0; i < updateAlertCanvasGroups.Length; i++)
                updateAlertCanvasGroups[i].SetCanvasActive(true);
        }


        //========== Callback Methods ==========//


        public void ButtonEvent_SetViewModeToMeetings()
        {
            // Does nothing if the current scene is not a SceneGameplay.
            if (Briteto.ContentLibrary.BritetoSceneManager.Instance.GetCurrentScene() is SceneGameplay scene)
                scene.ShowHorseRacing(true);
        }


        public void ButtonEvent_SetViewModeToBetHistory()
        {
            if (Briteto.ContentLibrary.BritetoSceneManager.Instance.GetCurrentScene() is SceneGameplay scene)
                scene.ShowBetHistory();
        }
        
        /// <summary>
        /// Works as a toggle: closes the bet management screen if it is enabled, otherwise opens
        /// it. Does nothing when the screen manager or the screen cannot be found.
        /// </summary>
        public void ButtonEvent_ToggleBetsScreenOpen()
        {
            ScreenBetManagement screen = null;
            ScreenManagerTormeTia screenManager = ScreenManagerTormeTia.Instance;
            if (screenManager != null)
                screen = screenManager.GetScreen<ScreenBetManagement>(GameConstants.ScreenBetManagementNameHash);

            if (screen != null)
            {
                //Toggle screen back if open.
                if (screen.Enabled)
                    screen.Disable();
                else
                {
                    screen.Enable();
                    // Opening the bet screen also closes whichever side-tab screen is active.
                    ScreenSideTabs.Instance.DeactivateActiveTabScreen();
                }
            }
        }


        /// <summary>
        /// Opens a screen by its name hash through the screen manager's static helper; the
        /// callbacks below do the same for other screens.
        /// </summary>
        public void ButtonEvent_OpenScreenSettings()
        {
            ScreenManagerTormeTia.EnableScreen(GameConstants.ScreenSettingsNameHash);
        }

        
        public void ButtonEvent_OpenAbout()
        {
            ScreenManagerTormeTia.EnableScreen(GameConstants.ScreenAboutNameHash);
        }


        public void ButtonEvent_OpenInGameRegionSelector()
        {
            ScreenManagerTormeTia.EnableScreen(GameConstants.ScreenInGameRegionSelectorNameHash);
        }


        public void ButtonEvent_OpenSubscriptionManager()
        {
            ScreenManagerTormeTia.EnableScreen(GameConstants.ScreenSubscriptionManagementNameHash);
        }


        public void ButtonEvent_OpenScreenPremiumManagement()
        {
            ScreenManagerTormeTia.EnableScreen(GameConstants.ScreenSubscriptionManagementNameHash);
        }


        public void ButtonEvent_QuitApplication()
        {
            // Unity ignores Application.Quit when running in the editor.
            Application.Quit();
        }
    }
}
