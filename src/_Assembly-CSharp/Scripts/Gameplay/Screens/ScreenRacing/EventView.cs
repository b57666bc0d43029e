/*
 * Drives the race screen that lists the runners of one race. It switches between straight bets,
 * exotic bets, form grid, predictor, analysis spreadsheet, odds comparison and a premium preview
 * through a StateMachine whose enter and exit handlers show and hide panel groups. ActivateRace
 * resets the view, registers odds, results and filter callbacks for the race, and starts
 * LoadFullForm; the EventDataManager reply lands in FullFormLoaded, which binds pooled
 * UIHorseSummaryUpdated rows and re-applies the current sort. Later odds and status callbacks are
 * matched against activeRace and entriesVeiwable before they touch the rows, so replies for a
 * previous race are dropped. The predictor and analysis modes derive per-runner statistics from
 * form history in AnalyseHorse, then rank or score the field from them.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine.UI;
using Briteto.ContentLibrary;
using Briteto.ContentLibrary.UIModule;

using Briteto.Spreadsheet;

namespace Briteto.VELNETIX
{
    // Shows all the horses in the race.
    public class EventView : RacingView
    {
        // Form Grid
        const int MinRaceFormWeeklyPackedWidth = 3000;
        /// <summary>
        /// Number of rows created in Awake. InitialiseHorseSummaries adds rows only when a race has
        /// more runners than the pool holds, and no shown code removes rows, so the pool keeps its
        /// largest size.
        /// </summary>
        const int INITIAL_HORSE_SUMMARY_POOL = 24;

        [Header("Prefabs")]
        [SerializeField]
        UIHorseSummaryUpdated horseSummaryPrefab;

        [Header("State Specific elements")]
        [SerializeField]
        GameObject[] straightBetElements;
        [SerializeField]
        GameObject[] exoticBetElements;
        [SerializeField]
        GameObject[] formGridElements;
        [SerializeField]
        GameObject[] racePredictorElements;
        [SerializeField]
        GameObject[] raceAnalysisElements;

        [Header("Straight Bet elements")]
        [SerializeField]
        GameObject showBetHeader;

        [Header("Exotic Bet elements")]
        [SerializeField]
        GameObject[] exoticHeaders;
        [SerializeField]
        BritetoTextMeshProAddOn exoticBetTypeText;

        [Header("Form Grid Objects")]
        [SerializeField]
        BritetoTextMeshProAddOn formGridViewTypeText;
        [SerializeField]
        BritetoTextMeshProAddOn formGridViewModeText;
        [SerializeField]
        GameObject formGridColorKeyObject;
        [SerializeField]
        public RaceFormViewController formGridColorKey;
        [SerializeField]
        ToggleButtonGraphic formGridFilterButton;

        [Header("Loading Objects")]
        [SerializeField]
        CanvasGroup ContentLayoutCanvasGroup;
        [SerializeField]
        Selectable[] selectablesToDisableWhenLoading;
        [SerializeField]
        UILoadingPanel loadingPanel;
        [SerializeField]
        UITextPanel messagePanel;
        [SerializeField]
        CanvasGroup messagePanelPremium;

        [Header("Scene Objects")]
        [SerializeField]
        RectTransform horseSummaryContentParent;
        [SerializeField]
        ScrollRect scrollRect;
        [SerializeField]
        RectTransform scrollContent;
        [SerializeField]
        ToggleButtonGraphic viewModeTabs;
        [SerializeField]
        ToggleButtonGraphic[] filterToggleButtons;
        [SerializeField]
        Button activeBetButton;
        [SerializeField]
        GameObject finishPositionSortButton;

        [Header("Sorting Objects")]
        [SerializeField]
        BritetoTextMeshProAddOn[] sortTypeText;
        [SerializeField]
        RectTransform[] ascendingSortOrderArrows;

        [Header("Header")]
        [SerializeField]
        EventWeatherUI weatherIcon;
        
        [Header("Header Tabs")]
        [SerializeField]
        LayoutGroup screenTogglesGroup;
        [SerializeField]
        Button summaryTabButton;
        [SerializeField]
        CanvasGroup formTabButton;
        [SerializeField]
        CanvasGroup predictorTabButton;
        [SerializeField]
        CanvasGroup analyseTabButton;
        [SerializeField]
        CanvasGroup exoticsTabButton;
        [SerializeField]
        CanvasGroup premiumTabButton;
        [SerializeField]
        CanvasGroup oddsTabButton;

        [Header("Race Analysis Objects")]
        [SerializeField]
        CanvasGroup predictorCanvasGroup;
        [SerializeField]
        CanvasGroup spreadsheetCanvasGroup;

        [SerializeField]
        Briteto.Spreadsheet.Spreadsheet analysisSpreadsheet;

        [SerializeField]
        Briteto.Spreadsheet.Spreadsheet oddsSpreadsheet;
        /// <summary>
        /// Rows of the odds comparison sheet. They exist only while that state is active; the exit
        /// handler sets them to null, and ShowOddsComparison returns early on null, so late odds
        /// callbacks are ignored.
        /// </summary>
        HorseOddsSpreadsheetData[] oddsData;
        /// <summary>
        /// Race currently watched for the comparison sheet. While it is non-null, OddsManager holds
        /// a ShowOddsComparison subscription, and StopWatchingAllOdds must close that subscription
        /// before a new one is opened.
        /// </summary>
        EventIdentifier oddsComparisonRaceId;

        [SerializeField]
        PredictorWeightings predictorWeightings;

        // Race analysis Variables
        float[] predictorMinimums = new float[3];
        /// <summary>
        /// Per-field minimum and maximum predictor values, indexed by the PredictorField value and
        /// filled by UpdatePredictorField. RefreshFieldWeightings scales each horse's value into
        /// the 0..1 range between them.
        /// </summary>
        float[] predictorMaximums = new float[3];

        [SerializeField]
        GameObject raceAnalysisSortHeader;
        
        /// <summary>
        /// Exotic bet type last chosen. ActivateRace leaves it unchanged, so it carries over
        /// between races; EnterExoticBetMode and StateExoticBets_Enter both read it.
        /// </summary>
        BetType activeExoticBetMode = BetType.Quinella;
        /// <summary>
        /// Passed negated into each HorseOddsSpreadsheetData row that StateOddsComparison_Enter
        /// builds.
        /// </summary>
        bool oddsDisplayWin = true;

        /// <summary>
        /// Analysed rows last given to UpdatePredictorField. While it is null,
        /// RefreshFieldWeightings does nothing.
        /// </summary>
        HorseAnalysisSpreadsheetDataUpdated[] fieldData;

        // Premium Preview
        [Header("Premium Preview Canvases")]
        [SerializeField]
        CanvasGroup premiumCanvasGroup;
        [SerializeField]
        CanvasGroup[] premiumPagesCanvasGroups;
        [SerializeField]
        BritetoTextMeshProAddOn PremiumUnlocksRemainText;
        [SerializeField]
        Button PremiumUnlockButton;
        [SerializeField]
        BritetoTextMeshProAddOn PremiumPriceText;
        [SerializeField]
        Button PremiumLearnMoreButton;
        [SerializeField]
        BritetoTextMeshProAddOn PremiumLearnMoreButtonText;
        [SerializeField]
        BritetoTextMeshProAddOn PremiumSummaryBodyTextNarrow;
        [SerializeField]
        BritetoTextMeshProAddOn PremiumSummaryBodyTextWide;
        [SerializeField]
        CanvasGroup PremiumSummaryNarrowBody;

        StateMachine stateMachine;
        State stateInitialise;
        State stateStraightBets;
        State stateExoticBets;
        State stateFormGrid;
        State statePredictor;
        State stateAnalysis;
        State stateOddsComparison;
        State statePremiumPreview;

        /// <summary>
        /// All row widgets created so far. SortHorseListOrdered replaces this list with a reordered
        /// list of the same rows and sets sibling indices to match, so list order is the on-screen
        /// order.
        /// </summary>
        List<UIHorseSummaryUpdated> horseSummaryPool = new List<UIHorseSummaryUpdated>();
        /// <summary>
        /// Predictor chart parts of the pooled rows. ResetRacePredictor resets them in bulk, and
        /// ClearPredictorData empties the list before ActivateRace rebuilds it.
        /// </summary>
        List<PredictorChartRowUpdated> predictorComponents = new List<PredictorChartRowUpdated>();

        /// <summary>
        /// Per-runner bundle for the analysis and predictor modes. Horse and both spreadsheet
        /// objects are references, so a copy of this struct, such as the one AnalyseHorse receives,
        /// still writes into the shared objects.
        /// </summary>
        protected struct AnalysisHorseData
        {
            public RaceHorse Horse;
            public HorseForm[] Forms;

            public HorseAnalysisSpreadsheetDataUpdated SpreadsheetData;
            public HorseAnalysisSpreadsheetDataUpdated ResultsData;

            /// <summary>
            /// SpreadsheetData is built from the race entry and ResultsData from the race results.
            /// Both are built once per runner each time InitialiseAnalysisData runs.
            /// </summary>
            public AnalysisHorseData(RaceData raceData, RaceHorse horse, HorseForm[] forms, RaceResultData resultData)
            {
                Horse = horse;
                Forms = forms;
                SpreadsheetData = new HorseAnalysisSpreadsheetDataUpdated(raceData, horse);
                ResultsData = new HorseAnalysisSpreadsheetDataUpdated(resultData);
            }
        }
        /// <summary>
        /// Analysis rows rebuilt on entry to the predictor or analysis state.
        /// ApplyRaceAnalysisFilter treats null as an empty field.
        /// </summary>
        AnalysisHorseData[] horses;

        MeetingData activeMeeting;
        RaceData activeRace;
        /// <summary>
        /// False from ActivateRace until InitialiseHorseSummaries has bound the rows. StatusUpdate
        /// and ShowHorseOdds ignore callbacks while it is false.
        /// </summary>
        bool entriesVeiwable;

        RaceFormViewMode currentFormGridDataView;
        RaceFormDataType currentFormGridDataType;

        /// <summary>
        /// Width of the scroll content measured right after the rows are bound. SetFormGridWidth
        /// uses it as the lower bound for the widened packed and weekly views.
        /// </summary>
        float cachedFormGridWidth;

        bool isFormFilterActive;

        /// <summary>
        /// Set by EnterExoticBetMode and cleared by EnterStraightBetMode. RefreshExoticBets
        /// rebuilds the exotic rows only when it is set.
        /// </summary>
        bool wasLastUsedBetModeExotic;

        /// <summary>
        /// Index into premiumPagesCanvasGroups of the page now shown. StatePremiumPreview_Enter
        /// resets it to 0.
        /// </summary>
        int premiumPreviewPage = 0;
        /// <summary>
        /// Last remaining-unlocks reply. ActivateRace queries again only when this is null or its
        /// ExpirationTimeUtc has passed; a successful unlock clears it so the count is fetched
        /// again.
        /// </summary>
        RemainingUnlocksResponse UnlockQueryCache;

        int activeHorseCount;

        public enum SortMode
        {
            HorseNo = 0,
            BarrierNo = 1,
            WinOdds = 2,
            PlaceOdds = 3,
            HorseName = 4,
            JockeyName = 5,
            Weight = 6,
            FinishPosition = 7,
            Count
        }

        /// <summary>
        /// Count is outside every sort case, so SortHorseListOrdered keeps the pooled order for it.
        /// ActivateRace replaces this value with HorseNo before any load finishes.
        /// </summary>
        SortMode sortMode = SortMode.Count;
        /// <summary>
        /// True means the sorted list is reversed. ButtonEvent_ToggleAcsendingSortOrder flips it.
        /// </summary>
        bool sortReversed = true;

        /// <summary>
        /// Initialise variables.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            // GameManager or its settings may be missing. In that case the show-bet header keeps
            // whatever state the scene gave it.
            ApplicationSettings appSettings = null;
            GameManager gmManager = GameManager.Instance;
            if (gmManager != null)
            {
                appSettings = gmManager.ApplicationSettings;
            }

            if (appSettings != null)
            {
                if (showBetHeader != null)
                {
                    // The header is visible exactly when DisableTop2Bet is false. SetActive is
                    // called only when the current state disagrees with that.
                    if (showBetHeader.activeSelf == appSettings.DisableTop2Bet)
                    {
                        showBetHeader.SetActive(!appSettings.DisableTop2Bet);
                    }
                }
            }


            // Straight, exotic and form-grid panels start hidden. The enter handler of whichever
            // state is entered first shows its own group.
            for (int i = 0; i < straightBetElements.Length; ++i)
                straightBetElements[i].SetActive(false);

            for (int i = 0; i < exoticBetElements.Length; ++i)
                exoticBetElements[i].SetActive(false);

            for (int i = 0; i < formGridElements.Length; ++i)
                formGridElements[i].SetActive(false);

            // Rows are built here so that the first race only needs to bind them. Each row
            // registers HorseSummaryClicked as its click handler.
            CreatePooledSummaries(INITIAL_HORSE_SUMMARY_POOL);

            predictorWeightings.gameObject.SetActive(false);
            // Any weighting change re-scores the visible rows from the cached fieldData and
            // min/max arrays, without running the analysis again.
            predictorWeightings.Initialise(c => RefreshFieldWeightings());

            formGridColorKeyObject.gameObject.SetActive(false);

            // Each State takes enter, update and exit handlers plus a debug name. Only the premium
            // preview has a per-frame handler, which it uses to pick the text layout.
            stateInitialise = new State(StateInitialise_Enter, null, StateInitialise_Exit, "Initialise");
            stateStraightBets = new State(StateStraightBets_Enter, null, StateStraightBets_Exit, "Straight Bets");
            stateExoticBets = new State(StateExoticBets_Enter, null, StateExoticBets_Exit, "Exotic Bets");
            stateFormGrid = new State(StateFormGrid_Enter, null, StateFormGrid_Exit, "Form Grid");
            statePredictor = new State(StatePredictor_Enter, null, StatePredictor_Exit, "Predictor");
            stateAnalysis = new State(StateAnalysis_Enter, null, StateAnalysis_Exit, "Analysis Spreadsheet");
            stateOddsComparison = new State(StateOddsComparison_Enter, null, StateOddsComparison_Exit, "Odds Comparison");
            // The odds sheet stays hidden until StateOddsComparison_Enter activates it.
            oddsSpreadsheet.gameObject.SetActive(false);
            statePremiumPreview = new State(StatePremiumPreview_Enter, StatePremiumPreview_Update, StatePremiumPreview_Exit, "Premium");

            stateMachine = new StateMachine();

            // StatusUpdate receives every event status change. It filters them down to activeRace
            // itself.
            EventDataManager.SubscribeToEventStatusUpdate(StatusUpdate);

            // When the subscription purchaser finishes initialising, the premium price label is
            // refreshed.
            Singleton<SubsciptionPurchaser>.Instance?.AddInitialiseCallback(RefreshPremiumPreviewPrice);
        }

        protected override void OnDestroy()
        {
            // Runs while activeRace is still set, because UnregisterRaceCallbacks reads the field
            // for its calls.
            UnregisterRaceCallbacks(activeRace);
            // Closes any odds comparison subscription left open if the view is destroyed while in
            // that state.
            StopWatchingAllOdds();
            EventDataManager.UnsubscribeToEventStatusUpdate(StatusUpdate);

            Singleton<SubsciptionPurchaser>.Instance?.RemoveInitialiseCallback(RefreshPremiumPreviewPrice);

            var sman = ScreenManagerTormeTia.Instance;
            if (sman != null)
            {
                var betScreen = sman.GetScreen<ScreenBetManagement>(GameConstants.ScreenBetManagementNameHash);
                if (betScreen != null)
                {
                    betScreen.SubscribeToDoesEventHaveBetsCallback(SetActiveBetButtonInteractable);
                }
            }

            activeMeeting = null;
            activeRace = null;

            // Clears the meeting and race that ActivateRace pushed into EventDataManager.
            var eDataManager = Singleton<EventDataManager>.Instance;
            if (eDataManager)
            {
                eDataManager.DeactivateAll();
            }

            base.OnDestroy();
        }

        /// <summary>
        /// When enabled, the view's anchors fill the parent, from (0,0) to (1,1). When disabled,
        /// they sit from (0,1) to (1,2), which is one parent height above, so the transition slides
        /// the view in from the top.
        /// </summary>
        protected override Vector2 GetTransitionAnchorPoints(bool enabled, bool min)
        {
            if (enabled)
            {
                return min ? new Vector2(0f, 0f) : new Vector2(1f, 1f);
            }

            return min ? new Vector2(0f, 1f) : new Vector2(1f, 2f);
        }

        public override void DisableView(bool instant = false)
        {
            // Hiding the view also releases the race callbacks and closes the horse details screen
            // opened from a row.
            base.DisableView(instant);

            DeactivateRace();
            ScreenManagerTormeTia.DisableScreen(GameConstants.ScreenHorseDetailsNameHash);
        }

        /// <summary>
        /// One-time setup. It hooks the bet screen callback that enables the active-bet button,
        /// starts the spreadsheet coroutine, and enters straight bets.
        /// </summary>
        public void Initialise()
        {
            // Subscribe to 'Show Bets' buttons visibility.
            var sman = ScreenManagerTormeTia.Instance;
            if (sman != null)
            {
                var betScreen = sman.GetScreen<ScreenBetManagement>(GameConstants.ScreenBetManagementNameHash);
                if (betScreen != null)
                {
                    betScreen.SubscribeToDoesEventHaveBetsCallback(SetActiveBetButtonInteractable);
                }
            }


            // The analysis spreadsheet can only initialise once it is active in the hierarchy, so
            // the coroutine waits for that.
            StartCoroutine(InitialiseSpreadsheet());

            ChangeToState(stateStraightBets);
        }

        /// <summary>
        /// Builds the side tab flags from the race data and the current state. For example, in the
        /// analysis state with entry data, the main flags are MeetingInformation, BetCalculator,
        /// FormFilter and SpreadsheetConfiguration, and the sub-tab flags are FormFilter only.
        /// </summary>
        public void RefreshSideTabFlags()
        {
            var mainFlags = GameConstants.SideTabFlag.MeetingInformation;
            var subTabFlags = GameConstants.SideTabFlag.MeetingInformation;

            if (activeRace != null && activeRace.HasEntryData())
            {
                mainFlags |= GameConstants.SideTabFlag.BetCalculator;
            }

            var currentState = stateMachine.CurrentState;
            if (currentState == stateFormGrid)
            {
                mainFlags |= GameConstants.SideTabFlag.FormFilter | GameConstants.SideTabFlag.FormInformation;
            }
            else if (currentState == statePredictor)
            {
                mainFlags |= GameConstants.SideTabFlag.FormFilter;
            }
            else if (currentState == stateAnalysis)
            {
                mainFlags |= GameConstants.SideTabFlag.FormFilter | GameConstants.SideTabFlag.SpreadsheetConfiguration;
                subTabFlags = GameConstants.SideTabFlag.FormFilter;
            }
            ScreenSideTabs.Instance.SetSideTabFlags(mainFlags, subTabFlags);
        }

        /// <summary>
        /// Every mode switch goes through here so that the side tabs are refreshed. They are
        /// refreshed only when the current state really changes.
        /// </summary>
        void ChangeToState(State newState, bool canTransitionToSelf = true)
        {
            var previousState = stateMachine.CurrentState;
            stateMachine.ChangeState(newState, canTransitionToSelf);
            if (previousState != stateMachine.CurrentState)
            {
                RefreshSideTabFlags();
            }
        }

        /// <summary>
        /// Cache variables per frame.
        /// </summary>
        public void Update()
        {
            // The base view updates first, then the current state's per-frame handler runs.
            base.UpdateScript();
            stateMachine.Update();
        }


        private void CreatePooledSummaries(int count)
        {
            // Zero or a negative count does nothing. InitialiseHorseSummaries relies on this when
            // the pool is already large enough.
            if (count > 0)
            {
                for (int i = 0; i < count; ++i)
                {
                    var horseSummary = UtilityGameObject.InstantiatePrefab(horseSummaryPrefab, horseSummaryContentParent);
                    horseSummary.Initialise(scrollRect, HorseSummaryClicked);
                    horseSummary.gameObject.SetActive(false);
                    horseSummary.SetDefaultState();
                    // Each row's predictor part is also tracked separately so it can be reset
                    // without walking the pool.
                    predictorComponents.Add(horseSummary.PredictorComponent);
                    horseSummaryPool.Add(horseSummary);
                }

                // Every row is given the whole pool list, including rows created earlier, so each
                // one can react to a selection change in another row.
                for (int i = 0; i < horseSummaryPool.Count; ++i)
                {
                    horseSummaryPool[i].AddBoxedSelectionChangedCallback(horseSummaryPool);
                }
            }
        }

        public void ActivateRace(MeetingData meetingData, RaceData raceData)
        {
            // A null argument or the race already shown returns at once, so pressing the same race
            // again keeps the loaded rows and state.
            if (meetingData == null || raceData == null)
                return;
            if (raceData == activeRace)
                return;

            // This both clears fieldData and empties predictorComponents. The loop below then
            // refills the list from the pool.
            ClearPredictorData();

            // The finish-position sort is offered only once results exist and the race was not
            // cancelled.
            if (finishPositionSortButton != null)
                finishPositionSortButton.SetActive(raceData.HasEventGotResults() && !raceData.IsEventCancelled());
            // reset and deactivate horse summaries
            for (int i = 0, n = horseSummaryPool.Count; i < n; ++i)
            {
                var horseSummary = horseSummaryPool[i];

                // Rows lose their old binding here. LoadFullForm keeps them hidden until
                // FullFormLoaded binds the new runners.
                horseSummary.SetDefaultState();
                horseSummary.DeactivateRace();
                this.predictorComponents.Add(horseSummary.PredictorComponent);
            }

            // Must run before activeRace is reassigned, because UnregisterRaceCallbacks acts on
            // the field and not on its argument.
            UnregisterRaceCallbacks(activeRace);

            activeMeeting = meetingData;
            activeRace = raceData;
            
            var eDataManager = Singleton<EventDataManager>.Instance;
            if (eDataManager != null)
            {
                eDataManager.SetActivateMeeting(meetingData);
                eDataManager.SetActivateRace(raceData);
            }

            // Blocks odds and status callbacks from touching rows until the new race's entries are
            // bound.
            entriesVeiwable = false;

            currentFormGridDataView = RaceFormViewMode.Summary;
            currentFormGridDataType = RaceFormDataType.Position;

            // Resets to HorseNo ascending. FullFormLoaded applies the stored mode again once the
            // rows exist.
            SortHorseListOrdered(0, false);

            SetFormFilterActive(false);

            // Hides spreadsheet columns that the race's DataFlags say are unavailable.
            analysisSpreadsheet.RefreshItemExclusion(raceData.DataFlags);

            LoadFullForm(raceData);

            scrollRect.verticalNormalizedPosition = 1.0f; // Sets the scroll view to the top

            ScreenSideTabs.Instance.ActivateRace(meetingData, raceData);
            RefreshSideTabFlags();

            weatherIcon.SetWeatherForEvent(raceData.Id.EventId);

            // Called after activeRace is set, because RegisterRaceCallbacks uses the field.
            RegisterRaceCallbacks(activeRace);

            if (null != viewModeTabs)
            {
                viewModeTabs.SetDefaultButtonActive(false);
            }

            // Starts from full tabs. FullFormLoaded switches to premium tabs if the race turns out
            // to be locked.
            SwitchTabsToFull();

            // Premium preview texts are prepared only for premium meetings viewed without an
            // active subscription.
            if (meetingData.IsPremiumMeeting() && !ProfileManager.Active.UserAccountDetails.IsPremiumSubscriptionActive)
            {
                // Guests get a separate text key. For example, a guest gets
                // "ui_premium_preview_summary_body_guest".
                string premiumBodyText = "ui_premium_preview_summary_body" + (ProfileManager.Active.UserAccountDetails.Guest ? "_guest" : "");
                PremiumSummaryBodyTextWide.SetText(premiumBodyText);
                PremiumSummaryBodyTextNarrow.SetText(premiumBodyText);
                // While the query is pending, the remaining-unlocks text shows a refreshing
                // message, the unlock button is disabled and the price is blank.
                if (UnlockQueryCache == null || DateTime.UtcNow > UnlockQueryCache.ExpirationTimeUtc)
                {
                    PremiumUnlocksRemainText.SetText("ui_premium_preview_refreshing");
                    PremiumUnlockButton.interactable = false;
                    PremiumPriceText.SetText("");
                    DatabaseManager.GetRemainingUnlocks(response =>
                    {
                        // Only a reply with no error and result code 3 fills the cache. Any other
                        // reply leaves the button disabled and the refreshing text in place.
                        if (response.Error == WWWError.None && response.result == 3)
                        {
                            UnlockQueryCache = response.GetJsonData<RemainingUnlocksResponse>();
                            if (UnlockQueryCache != null)
                            {
                                PremiumUnlocksRemainText.SetText("ui_premium_preview_remaining");
                                PremiumUnlocksRemainText.SetFormatArg(0, UnlockQueryCache.UnlocksRemaining);
                                PremiumUnlockButton.interactable = true;
                                // The price comes from the server reply only outside app store
                                // mode, and only when the price, the period and the unit count are
                                // all present.
                                if (!SubsciptionPurchaser.useAppStore && UnlockQueryCache.localizedPrice != null &&
                                    UnlockQueryCache.subscriptionPeriod != null && UnlockQueryCache.subscriptionNumberOfUnits != null)
                                {
                                    PremiumPriceText.SetText("ui_premium_preview_price");
                                    PremiumPriceText.SetFormatArg(0, UnlockQueryCache.localizedPrice);
                                    PremiumPriceText.SetFormatArg(1, SubsciptionPurchaser.FormatSubscriptionDuration(UnlockQueryCache.subscriptionNumberOfUnits, UnlockQueryCache.subscriptionPeriod));
                                }
                            }
                        }
                    });
                }
                // In app store mode the price comes from the subscription purchaser's cached
                // product. If that cache is missing, the purchaser is asked to load the products
                // first.
                if (SubsciptionPurchaser.useAppStore)
                {
                    var subPurchaser = Singleton<SubsciptionPurchaser>.Instance;
                    if (subPurchaser?.IsInitialized() == false)
                    {
                        // attempt to initialise the subscription purchaser if it hasn't been initialised yet, this is where the subscription products will be cached
                        DatabaseManager.GetRegionSubscriptionProducts((response) =>
                        {
                            subPurchaser?.SubscriptionProductsInitializedCallback(response);
                        });
                    }
                    RefreshPremiumPreviewPrice();
                }
            }

            // Sets the active-bet button from whether the bet screen already holds bets for this
            // race.
            ScreenManagerTormeTia.ExecuteScreenFunction<ScreenBetManagement>(GameConstants.ScreenBetManagementNameHash,
                screen => SetActiveBetButtonInteractable(activeRace.Id, screen.DoActiveBetsExistForEvent(activeRace.Id)));

            // Every newly activated race opens in straight bets.
            ChangeToState(stateStraightBets);
        }

        private void RefreshPremiumPreviewPrice()
        {
            var subsciptionPurchaser = Singleton<SubsciptionPurchaser>.Instance;
            // Does nothing until the purchaser is initialised. The Awake callback then calls it
            // again.
            if (subsciptionPurchaser?.IsInitialized() == true)
            {
                var product = subsciptionPurchaser.GetProductSubscription(DatabaseManager.LoginRegionId);
                string formattedSubscriptionDuration = subsciptionPurchaser.GetProductSubscriptionDuration(DatabaseManager.LoginRegionId, product.metadata);
                PremiumPriceText.SetText("ui_premium_preview_price", product.metadata.localizedPriceString, formattedSubscriptionDuration);
            }
        }

        /// <summary>
        /// Full mode shows every analysis tab and hides the premium tab. Each tab is switched
        /// through both its CanvasGroup and its scale.
        /// </summary>
        private void SwitchTabsToFull()
        {
            formTabButton.SetCanvasActive(true);
            formTabButton.GetComponent<RectTransform>().localScale = Vector3.one;
            analyseTabButton.SetCanvasActive(true);
            analyseTabButton.GetComponent<RectTransform>().localScale = Vector3.one;
            exoticsTabButton.SetCanvasActive(true);
            exoticsTabButton.GetComponent<RectTransform>().localScale = Vector3.one;
            premiumTabButton.SetCanvasActive(false);
            premiumTabButton.GetComponent<RectTransform>().localScale = Vector3.zero;
            oddsTabButton.SetCanvasActive(true);
            oddsTabButton.GetComponent<RectTransform>().localScale = Vector3.one;
            predictorTabButton.SetCanvasActive(true);
            predictorTabButton.GetComponent<RectTransform>().localScale = Vector3.one;

            // force layout refresh
            screenTogglesGroup.enabled = false;
            screenTogglesGroup.enabled = true;
        }

        /// <summary>
        /// Locked mode is the mirror of SwitchTabsToFull: only the premium tab stays visible and
        /// scaled.
        /// </summary>
        private void SwitchTabsToPremium()
        {
            formTabButton.SetCanvasActive(false);
            formTabButton.GetComponent<RectTransform>().localScale = Vector3.zero;
            analyseTabButton.SetCanvasActive(false);
            analyseTabButton.GetComponent<RectTransform>().localScale = Vector3.zero;
            exoticsTabButton.SetCanvasActive(false);
            exoticsTabButton.GetComponent<RectTransform>().localScale = Vector3.zero;
            premiumTabButton.SetCanvasActive(true);
            premiumTabButton.GetComponent<RectTransform>().localScale = Vector3.one;
            oddsTabButton.SetCanvasActive(false);
            oddsTabButton.GetComponent<RectTransform>().localScale = Vector3.zero;
            predictorTabButton.SetCanvasActive(false);
            predictorTabButton.GetComponent<RectTransform>().localScale = Vector3.zero;

            // force layout refresh
            screenTogglesGroup.enabled = false;
            screenTogglesGroup.enabled = true;
        }

        public void DeactivateRace()
        {
            // The side tabs are told about the race before the callbacks are removed and
            // activeRace is cleared.
            ScreenSideTabs.Instance.DeactivateRace(activeRace);
            UnregisterRaceCallbacks(activeRace);
            activeRace = null;
        }

        private void RegisterRaceCallbacks(RaceData race)
        {
            // The argument is only checked for null; the calls themselves use activeRace, so
            // callers set activeRace first.
            if (race == null) return;
            activeRace.RegisterOnFilterUpdatedCallback(RaceFilterUpdatedCallback, false);
            RaceResultsManager.WatchRace(activeRace.Id.EventId);
            Singleton<OddsManager>.Instance.WatchRaceForOdds(activeRace.Id, ShowHorseOdds);
        }

        private void UnregisterRaceCallbacks(RaceData race)
        {
            if (race == null) return;
            activeRace.UnregisterOnFilterUpdatedCallback(RaceFilterUpdatedCallback);
            RaceResultsManager.StopWatchingRace(activeRace.Id.EventId);
            Singleton<OddsManager>.Instance.StopWatchingRaceForOdds(activeRace.Id, ShowHorseOdds);
        }

        private void LoadFullForm(RaceData raceData, bool unlockPremiumPreview = false)
        {
            // User input stays disabled until FullFormLoaded, or for the rest of this race if the
            // download fails.
            for (int i = 0; i < selectablesToDisableWhenLoading.Length; ++i)
            {
                selectablesToDisableWhenLoading[i].interactable = false;
            }

            ContentLayoutCanvasGroup.SetCanvasActive(false);

            for (int i = 0; i < horseSummaryPool.Count; ++i)
            {
                horseSummaryPool[i].gameObject.SetActive(false);
            }

            messagePanel.SetVisible(false);
            loadingPanel.SetVisible(true);
            var eDataManager = Singleton<EventDataManager>.Instance;
            // The request can also unlock a premium race when ButtonEvent_PremiumPreviewUnlock
            // passes true.
            eDataManager.RequestFullRaceData(raceData.Id, unlockPremiumPreview, FullFormLoaded, (percent) =>
            {
                // The progress closure captures raceData, so progress for a race the user has
                // already left is not shown.
                if(activeRace == raceData)
                {
                    loadingPanel.UpdateProgress(percent);
                }
            });
        }
        private void FullFormLoaded(string eventId, EventEntryData formData)
        {
            // Replies are matched to the active race by ordinal event id comparison, so replies
            // for earlier races do nothing.
            if (activeRace != null && string.Equals(activeRace.Id.EventId, eventId, System.StringComparison.Ordinal))
            {
                var requestLockedPreview = false;
                // A race without entry data is shown as a locked preview only for a non-subscriber
                // at a premium meeting. Otherwise the error message replaces the list and the
                // selectables stay disabled.
                if (!activeRace.HasEntryData())
                {
                    var profile = ProfileManager.Active;
                    if (profile != null)
                    {
                        requestLockedPreview = !profile.UserAccountDetails.IsPremiumSubscriptionActive && activeMeeting.IsPremiumMeeting();
                    }

                    if (!requestLockedPreview)
                    {
                        messagePanel.SetVisible(true);
                        messagePanel.SetTextMessage("ui_ErrorDownloadingRace");
                        loadingPanel.SetVisible(false);
                        return;
                    }
                }

                // requestLockedPreview can only be true when entry data is missing, so a race with
                // entries always gets full tabs.
                if (requestLockedPreview)
                {
                    SwitchTabsToPremium();
                }
                else
                {
                    SwitchTabsToFull();
                }

                InitialiseHorseSummaries(activeRace);
                Singleton<OddsManager>.Instance.ForceOddsCallbackUpdate(); // odds that came before the runners (or were cached) are shown now

                ContentLayoutCanvasGroup.SetCanvasActive(true);

                ScreenSideTabs.Instance.ActivateRace(activeMeeting, activeRace);
                RefreshSideTabFlags();

                // Input is re-enabled after the rows, odds and side tabs are in place.
                for (int i = 0; i < selectablesToDisableWhenLoading.Length; ++i)
                    selectablesToDisableWhenLoading[i].interactable = true;

                // Applies the sort the user had before the reload, now that the rows are bound.
                SortHorseListOrdered((int)sortMode, sortReversed);
                loadingPanel.SetVisible(false);
            }
        }

        private void InitialiseHorseSummaries(RaceData raceData)
        {
            
            // Grows the pool only when the race needs more rows. For example, a pool of 24 with 30
            // runners creates 6 more rows, while 12 runners pass -12 and nothing is created.
            CreatePooledSummaries(raceData.HorseCount - horseSummaryPool.Count);

            int horseCount = raceData.HorseCount;            
            if (raceData.Horses != null)
            {
                // When the detailed Horses array is shorter than HorseCount, only the runners that
                // actually have data are bound.
                horseCount = Mathf.Min(raceData.HorseCount, raceData.Horses.Length);
            }

            int i;
            activeHorseCount = horseCount;
            for (i = 0; i < activeHorseCount; ++i)
            {
                var horseSummary = horseSummaryPool[i];
                // Rows are bound to full horse records when Horses is present; otherwise they are
                // bound to the lighter HorseSummaries entries.
                if (raceData.Horses != null)
                    horseSummary.ActivateHorse(raceData, raceData.Horses[i], true);
                else
                    horseSummary.ActivateHorse(raceData, raceData.HorseSummaries[i], true);

                horseSummary.gameObject.SetActive(true);
            }

            // Rows beyond the runner count are hidden but keep their last binding.
            for (; i < horseSummaryPool.Count; ++i)
            {
                var horseSummary = horseSummaryPool[i];
                if (horseSummary.gameObject.activeSelf)
                {
                    horseSummary.gameObject.SetActive(false);
                }
            }

            // Set before the forced StatusUpdate, because StatusUpdate ignores the race while this
            // flag is false.
            entriesVeiwable = true;
            StatusUpdate(raceData, raceData.CurrentResults, true);

            // Measured now that the rows are laid out. SetFormGridWidth uses it later as a
            // minimum.
            cachedFormGridWidth = scrollContent.GetWidth();
        }

        private void StatusUpdate(RaceData raceData, RaceResultData raceResult)
        {
            // Event callbacks use this overload, so betting availability is pushed only on an
            // open/closed change.
            StatusUpdate(raceData, raceResult, false);
        }

        private void StatusUpdate(RaceData raceData, RaceResultData raceResult, bool forceUpdate)
        {
            if (activeRace != null && raceData == activeRace && entriesVeiwable)
            {
                // Betting is pushed to the rows only when forced or when the open/closed state
                // changed since the previous status, which avoids resetting the rows on every
                // update.
                if (forceUpdate || activeRace.Status.IsClosed() != activeRace.PreviousStatus.IsClosed())
                {
                    for (int i = 0, n = horseSummaryPool.Count; i < n; ++i)
                    {
                        var horseSummary = horseSummaryPool[i];

                        if (horseSummary.gameObject.activeInHierarchy)
                        {
                            bool bettingEnabled = !activeRace.Status.IsClosed();
                            horseSummary.SetBettingEnabled(bettingEnabled, forceUpdate);
                        }
                    }
                }

                // Finish positions are written only after the race has jumped and results are
                // present.
                if (raceResult != null
                    && activeRace.HasEventJumped(false))
                {
                    if (raceResult.RaceId != activeRace.Id.EventId)
                    {
                        FF7Debug.LogError("RESULTS ID DON'T MATCH");
                    }

                    for (int i = 0, n = horseSummaryPool.Count; i < n; ++i)
                    {
                        var horseSummary = horseSummaryPool[i];
                        // Only visible rows still bound to this race and to a horse get a position
                        // from the result, which is looked up by program number.
                        if (horseSummary.gameObject.activeSelf && horseSummary.ActiveRaceData == raceData && horseSummary.ActiveRaceHorse != null)
                        {
                            horseSummary.SetFinishPosition(raceResult.GetHorsePosition(horseSummary.ActiveRaceHorse.ProgramNumber));
                        }
                    }
                }
            }
        }

        private void SetActiveBetButtonInteractable(EventIdentifier id, bool hasActiveBets)
        {
            // Callbacks for other races are ignored, so the button only reflects bets on the race
            // shown.
            if (activeRace != null && activeRace.Id == id)
            {
                activeBetButton.interactable = hasActiveBets;
            }
        }

        private void ShowHorseOdds(EventOdds raceOdds, int[] preferedOddVendorIds)
        {
            if (activeRace != null && activeRace.Id.EventId == raceOdds.EventId && entriesVeiwable)
            {
                // Scratchings are compared before UpdateEventOdds applies them. A horse whose
                // scratched flag differs from the odds scratch list forces a re-sort, so scratched
                // runners move to the bottom.
                var refreshSort = false;
                if (activeRace.Horses != null)
                {
                    for (int i = 0; i < activeRace.Horses.Length; ++i)
                    {
                        var scratchedFromOdds = false;
                        
                        if (raceOdds.Scratchings != null)
                        {
                            // An odds Minimal package will no always have scraching information
                            scratchedFromOdds = raceOdds.Scratchings.Contains(activeRace.Horses[i].ProgramNumber);
                        }
                        
                        if (activeRace.Horses[i].IsScratched != scratchedFromOdds)
                        {
                            refreshSort = true;
                            break;
                        }
                    }
                }

                // In the analysis state, each runner's odds come from the first preferred vendor,
                // taken at HorseNumber - 1, and only when that vendor has odds for this event.
                if(stateMachine.CurrentState == stateAnalysis && horses != null)
                {
                    var oddsVendor = preferedOddVendorIds[0];
                    if (raceOdds.Odds.ContainsKey(oddsVendor))
                    {
                        for (int i = 0; i < horses.Length; ++i)
                        {
                            var horse = horses[i];
                            int horseIndex = horse.Horse.HorseNumber;
                            if (horseIndex <= raceOdds.Odds[oddsVendor].Length)
                            {
                                horses[i].SpreadsheetData.Data.Odds = raceOdds.Odds[oddsVendor][horseIndex - 1];
                            }
                        }

                        analysisSpreadsheet.RefreshContent();
                    }
                }

                // The race stores the new odds first, and each row then reads its display values
                // from it.
                activeRace.UpdateEventOdds(raceOdds, preferedOddVendorIds);
                for (int i = 0; i < horseSummaryPool.Count; ++i)
                {
                    horseSummaryPool[i].UpdateOddsDisplay();
                }

                // Non-scratched runners are renumbered by barrier order and scratched ones get 0.
                // For example, barriers 1, 2, 3, 4 with barrier 2 scratched become overrides 1, 0,
                // 2, 3.
                int barrierNumber = 0;
                var horsesOrderedByBarrier = horseSummaryPool.Where(x => x.ActiveRaceHorse != null && x.ActiveRaceHorse.BarrierNumber > 0).ToList();
                horsesOrderedByBarrier = horsesOrderedByBarrier.OrderBy(x => x.BarrierNo).ToList();
                if (activeRace.Horses != null)
                {
                    for (int i = 0, n = Mathf.Min(activeRace.Horses.Length, horsesOrderedByBarrier.Count); i < n; ++i)
                    {
                        var horse = horsesOrderedByBarrier[i].ActiveRaceHorse;
                        if (horse != null)
                        {
                            if (horse.IsScratched)
                            {
                                horsesOrderedByBarrier[i].SetBarrierOverride(0);
                            }
                            else
                            {
                                barrierNumber++;
                                horsesOrderedByBarrier[i].SetBarrierOverride(barrierNumber);
                            }
                        }
                    }
                }

                // Odds-based sorts are redone on every odds update, because the sort keys have
                // changed.
                if (refreshSort || IsSortedByOdds(sortMode))
                {
                    SortHorseListOrdered((int)sortMode, sortReversed);
                }
            }
        }

        public void HorseSummaryClicked(UIHorseSummaryUpdated uiHorseSummary, UIHorseSummaryUpdated.EventType eventType)
        {
            // A null row falls back to the first pooled row, so the checks below still have a row
            // to inspect.
            if (uiHorseSummary == null) uiHorseSummary = horseSummaryPool[0];

            var raceHorse = uiHorseSummary.ActiveRaceHorse;

            // A row without a horse means the race entries were never loaded. At a locked premium
            // meeting the click opens the premium preview and highlights its tab.
            if (activeRace == null || raceHorse == null)
            {
                TDebug.LogError("Attempting to interact with race horse without active race data.");
                
                if (activeMeeting.IsPremiumMeeting() && !ProfileManager.Active.UserAccountDetails.IsPremiumSubscriptionActive)
                {
                    ChangeToState(statePremiumPreview);
                    screenTogglesGroup.GetComponent<ToggleButtonGraphic>().SetButtonActive(premiumTabButton.gameObject);
                }
                return;
            }

            // Only ShowEntryDetails opens a screen; the other event types need nothing from this
            // view.
            switch (eventType)
            {
                case UIHorseSummaryUpdated.EventType.Builder:
                case UIHorseSummaryUpdated.EventType.StraightBetPlaced:
                    break;

                case UIHorseSummaryUpdated.EventType.ShowEntryDetails:
                    OpenHorseInformationScreen(uiHorseSummary);
                    break;

                case UIHorseSummaryUpdated.EventType.HorseFormCell:
                    break;
            }
        }

        /// <summary>
        /// True for win and place odds sorts, which ShowHorseOdds re-applies whenever odds change.
        /// </summary>
        bool IsSortedByOdds(SortMode sortMode)
        {
            switch (sortMode)
            {
                case SortMode.WinOdds:
                case SortMode.PlaceOdds:
                    return true;

                default:
                    return false;
            }

        }
        void ResetViewVariables()
        {
            wasLastUsedBetModeExotic = false;
            ChangeExoticBetMode(BetType.Quinella, false);
            SetFormFilterActive(false);
            currentFormGridDataView = RaceFormViewMode.Summary;
            currentFormGridDataType = RaceFormDataType.Position;
        }


        public void SortHorseListOrdered(int sortIndex, bool reverseOrder)
        {
            // Rows with a horse are sorted; unbound rows keep their relative order and are
            // appended after all sorted rows.
            if (activeRace == null) return;

            var newSortMode = (SortMode)sortIndex;
            var sortedHorses = horseSummaryPool.Where(x => x.ActiveRaceHorse != null).ToList();
            var defaultHorses = horseSummaryPool.Where(x => x.ActiveRaceHorse == null).ToList();

            // Each sort breaks ties by TabNo and then ProgramNumber, so equal keys keep a stable,
            // repeatable order. A mode with no case here, such as Count, leaves the pool order as
            // it was.
            switch (newSortMode)
            {
                case SortMode.HorseNo:
                    sortedHorses = sortedHorses.OrderBy(h => h.TabNo).ThenBy(h => h.ProgramNumber).ToList();
                    break;

                case SortMode.WinOdds:
                    sortedHorses = sortedHorses.OrderBy(h => h.OddsSlot1Win).ThenBy(h => h.TabNo).ThenBy(h => h.ProgramNumber).ToList();
                    break;

                case SortMode.PlaceOdds:
                    sortedHorses = sortedHorses.OrderBy(h => h.OddsSlot1Place).ThenBy(h => h.TabNo).ThenBy(h => h.ProgramNumber).ToList();
                    break;

                case SortMode.HorseName:
                    sortedHorses = sortedHorses.OrderBy(h => h.HorseName).ThenBy(h => h.TabNo).ThenBy(h => h.ProgramNumber).ToList();
                    break;

                case SortMode.JockeyName:
                    sortedHorses = sortedHorses.OrderBy(h => h.JockeyName).ThenBy(h => h.TabNo).ThenBy(h => h.ProgramNumber).ToList();
                    break;

                case SortMode.Weight:
                    sortedHorses = sortedHorses.OrderBy(h => h.Weight).ThenBy(h => h.TabNo).ThenBy(h => h.ProgramNumber).ToList();
                    break;

                case SortMode.BarrierNo:
                    sortedHorses = sortedHorses.OrderBy(h => h.BarrierNo).ThenBy(h => h.TabNo).ThenBy(h => h.ProgramNumber).ToList();
                    break;

                case SortMode.FinishPosition:
                    // Runners without a finish position use the runner count as their key and sort
                    // after every placed runner. For example, with 10 runners, an unplaced horse
                    // gets key 10 and lands behind positions 1 to 9.
                    sortedHorses = sortedHorses.OrderBy(h => h.ActiveRaceHorse.FinishPosition > 0 ? h.ActiveRaceHorse.FinishPosition : sortedHorses.Count).ThenBy(h => h.TabNo).ThenBy(h => h.ProgramNumber).ToList();
                    break;
            }

            // Reversing flips the tie-breakers as well, so a descending sort also lists equal
            // runners by falling TabNo.
            if (reverseOrder)
            {
                sortedHorses.Reverse();
            }

            sortReversed = reverseOrder;
            sortMode = newSortMode;
            for (int j = sortTypeText.Length, i = 0; i < j; ++i)
            {
                if (sortTypeText[i] != null)
                {
                    // Sort labels use the key "ui_SortBy_" followed by the mode name, for example
                    // "ui_SortBy_WinOdds".
                    sortTypeText[i].SetText("ui_SortBy_" + sortMode.ToString());
                }
            }

            // Move scratched horses to bottom
            var index = 0;
            // Runs once per sorted row, and a scratched row is moved to the end without advancing
            // the index. For example, [A scratched, B, C scratched] becomes [B, C, A] and then [B,
            // A, C], so scratched rows keep their sorted order at the bottom. A row with no race
            // data counts as not scratched.
            for (int j = sortedHorses.Count, i = 0; i < j; ++i)
            {
                var horse = sortedHorses[index];
                if (horse.ActiveRaceData == null || !horse.ActiveRaceHorse.IsScratched)
                {
                    index++;
                    continue;
                }

                sortedHorses.RemoveAt(index);
                sortedHorses.Add(horse);
            }

            sortedHorses.AddRange(defaultHorses);

            // The reordered list becomes the pool, so later loops and the next sort start from the
            // on-screen order.
            horseSummaryPool = sortedHorses;

            // Sibling index follows list position, which makes the layout group draw rows in
            // sorted order.
            for (int i = 0, count = 0; i < sortedHorses.Count; ++i, ++count)
            {
                sortedHorses[i].transform.SetSiblingIndex(count);
            }
        }

        private void OpenHorseInformationScreen(UIHorseSummaryUpdated selectedHorseSummary)
        {
            // The details screen receives the active race and the clicked horse.
            ScreenManagerTormeTia.EnableScreenWithData(GameConstants.ScreenHorseDetailsNameHash, new ScreenHorseOverview.EnableData(activeRace, selectedHorseSummary.ActiveRaceHorse));
        }

        // Switch UI Mode
        public void EnterExoticBetMode()
        {
            // Switching bet type again while already in exotic mode keeps the state: ChangeToState
            // is told not to re-enter it, but the rows and headers below are still rebuilt.
            wasLastUsedBetModeExotic = true;

            ChangeToState(stateExoticBets, false);

            for (int i = 0, j = horseSummaryPool.Count; i < j; ++i)
            {
                horseSummaryPool[i].EnterExoticBetMode(activeExoticBetMode);
            }

            // GetEntryGroupCount gives how many selection columns the bet type uses, and only that
            // many headers are shown. For example, a count of 3 shows headers 0 to 2 and hides the
            // rest.
            var requiredHeaders = BetTypeExtensions.GetEntryGroupCount(activeExoticBetMode);
            for (int i = 0; i < exoticHeaders.Length; ++i)
            {
                var header = exoticHeaders[i];
                var active = i < requiredHeaders;
                if (header.activeSelf != active)
                {
                    header.SetActive(active);
                }
            }
        }

        public void RefreshExoticBets()
        {
            RefreshExoticBets(activeExoticBetMode);
        }

        public void RefreshExoticBets(BetType betType)
        {
            // Rebuilds only when the exotic state is current, the type is exotic and matches the
            // active mode, and exotic mode was the last bet mode chosen.
            if (stateMachine.CurrentState == stateExoticBets && betType.IsExotic()  && activeExoticBetMode == betType)
            {
                if (wasLastUsedBetModeExotic == true)
                {
                    EnterExoticBetMode();
                }
            }
        }

        public void RefreshStraightBets()
        {
            if (stateMachine.CurrentState == stateStraightBets)
            {
                EnterStraightBetMode();
            }
        }

        public void EnterStraightBetMode()
        {
            wasLastUsedBetModeExotic = false;
            // The state is not re-entered if already current, but every row is still switched back
            // to straight betting.
            ChangeToState(stateStraightBets, false);
            for (int i = 0, j = horseSummaryPool.Count; i < j; ++i)
            {
                var horseSummary = horseSummaryPool[i];
                if (null != horseSummary)
                {
                    horseSummary.EnterStraightBetMode();
                }
            }
        }

        public void SetExoticBetModeQuinella()
        {
            ChangeExoticBetMode(BetType.Quinella);
        }

        public void SetExoticBetModeExacta()
        {
            ChangeExoticBetMode(BetType.Exacta);
        }

        public void SetExoticBetModeTrifecta()
        {
            ChangeExoticBetMode(BetType.Trifecta);
        }

        public void SetExoticBetModeFirstFour()
        {
            ChangeExoticBetMode(BetType.FirstFour);
        }

        /// <summary>
        /// Updates the label text key, for example "bettype_quinella". Setting enterExoticMode to
        /// false changes the stored type without leaving the current state.
        /// </summary>
        private void ChangeExoticBetMode(BetType newBetType, bool enterExoticMode = true)
        {
            activeExoticBetMode = newBetType;
            exoticBetTypeText.SetText(string.Format("bettype_{0}", activeExoticBetMode.ToString().ToLower()));
            if (enterExoticMode)
                EnterExoticBetMode();
        }

        public void EnterFormGridMode()
        {
            // The view and data-type fields are set by the callers before this runs, so the color
            // key, the rows and the labels all read the same settings.
            ChangeToState(stateFormGrid, false);

            formGridColorKey.GenerateRaceFormKeys(currentFormGridDataView, currentFormGridDataType, activeRace);

            for (int i = 0, n = horseSummaryPool.Count; i < n; ++i)
            {
                horseSummaryPool[i].EnterFormGridState(currentFormGridDataView, currentFormGridDataType, isFormFilterActive);
            }

            // Widens the content for packed and weekly views after the rows change layout.
            SetFormGridWidth();

            // Label keys are "ui_" plus the enum name, for example "ui_Position".
            formGridViewTypeText.SetText(string.Format("ui_{0}", currentFormGridDataType));
            formGridViewModeText.SetText(string.Format("ui_{0}", currentFormGridDataView));
        }

        public void SetFormFilterActive(bool active)
        {
            // The toggle buttons are only touched on a real change, so repeated calls do not
            // restart their graphics.
            bool formFilterChanged = isFormFilterActive != active;
            if (formFilterChanged)
            {
                isFormFilterActive = active;
                for (int i=0; i<filterToggleButtons.Length; i++)
                {
                    if (isFormFilterActive)
                    {
                        filterToggleButtons[i].SetButtonActive();
                    }
                    else
                    {
                        filterToggleButtons[i].SetButtonInactive();
                    }
                }
            }

            // Filters are re-applied on any change and also on every activation, even when already
            // active. RaceFilterUpdatedCallback relies on this to refresh after the filter
            // settings themselves change.
            if (formFilterChanged || active)
            {
                ApplyFormGridFilter();
                ApplyRaceAnalysisFilter();
            }
        }

        private void SetFormGridWidth(bool inFormGrid = true)
        {
            if (horseSummaryContentParent != null)
            {
                if (inFormGrid && currentFormGridDataView != RaceFormViewMode.Summary)
                {
                    // Packed and weekly views need horizontal room. For example, a cached width of
                    // 1800 becomes 3000, while 3500 stays 3500.
                    var minWidth = Mathf.Max(cachedFormGridWidth, MinRaceFormWeeklyPackedWidth);
                    scrollContent.SetWidth(minWidth);
                }
                else
                {
                    // The summary view resets any horizontal scroll and fits the content to its
                    // parent width.
                    var anchorPosition = scrollContent.anchoredPosition;
                    anchorPosition.x = 0.0f;
                    scrollContent.anchoredPosition = anchorPosition;
                    scrollContent.SetWidth((scrollContent.parent as RectTransform).GetWidth());
                }
            }
        }

        private void ApplyFormGridFilter()
        {
            // Only runs in the form grid. The other states read the filter through
            // ApplyRaceAnalysisFilter.
            if (stateMachine.CurrentState == stateFormGrid)
            {
                var race = activeRace;
                if (race != null && race.Horses != null)
                {
                    var count = race.Horses.Length;
                    if (0 < count)
                    {
                        for (var i = 0; i < count; ++i)
                        {
                            var horse = race.Horses[i];
                            // Each form is filtered with nowDate set to the previous form's
                            // meeting date; the first form uses today. validateIndex counts the
                            // forms that passed before the current one.
                            var nowDate = DateTime.Today;
                            var formCount = horse.Form == null ? 0 : horse.Form.Length;
                            var validateIndex = 0;
                            for (var h = 0; h < formCount; ++h)
                            {
                                var form = horse.Form[h];
                                var validForm = race.FormFilter.ApplyFilter(race, horse, form, nowDate, validateIndex);

                                if (validForm)
                                {
                                    validateIndex++;
                                }
                                nowDate = form.MeetingDate;
                            }
                        }

                        // Rows redraw their form cells after the filter has been applied to every
                        // runner.
                        for (int i = 0, n = horseSummaryPool.Count; i < n; ++i)
                        {
                            horseSummaryPool[i].EnterFormGridState(currentFormGridDataView, currentFormGridDataType, isFormFilterActive);
                        }
                    }
                }
            }
        }

        private IEnumerator InitialiseSpreadsheet()
        {
            // Waits one frame at a time until the spreadsheet object is active in the hierarchy.
            while(!analysisSpreadsheet.gameObject.activeInHierarchy)
            {
                yield return null;
            }

            analysisSpreadsheet.Initialise<HorseAnalysisSpreadsheetDataUpdated>(SpreadsheetConfigurationType.RaceAnalysis);
        }

        private void EnterRaceAnalysisPredictor()
        {
            if (stateMachine.CurrentState != statePredictor)
            {
                ChangeToState(statePredictor);
            }
        }

        private void EnterRaceAnalysisSpreadsheet()
        {
            if (stateMachine.CurrentState != stateAnalysis)
            {
                ChangeToState(stateAnalysis);
            }
        }

        private void ResetRacePredictor()
        {
            // Sets every tracked predictor bar back to its reset percentage.
            predictorComponents.ForEach(x => x.ResetPercentage());
        }

        public void ClearPredictorData()
        {
            // Called while in the predictor, this also empties fieldData. The list is emptied
            // either way.
            UpdatePredictorField(null);
            predictorComponents.Clear();
        }

        private void InitialiseAnalysisData(RaceHorse[] field)
        {
            var horseCount = field.Length;

            horses = new AnalysisHorseData[field.Length];

            // Clears rows left from an earlier race, but only if the sheet has been initialised.
            if(analysisSpreadsheet.Initialised)
            {
                analysisSpreadsheet.Clear();
            }

            // Race results are fetched once and shared by every runner's ResultsData.
            var resultData = Singleton<RaceResultsManager>.Instance.GetResults(activeRace.Id.EventId);
            for (int i = 0; i < horseCount; ++i)
            {
                var horse = field[i];
                var horseData = new AnalysisHorseData(activeRace, horse, horse.Form, resultData);
                horses[i] = horseData;
            }
        }

        [System.Obsolete]
        public void SetRaceAnalysisFiltered(bool filterData)
        {
            ApplyRaceAnalysisFilter();
        }

        /// <summary>
        /// Runs AnalyseHorse on every runner, ranks the analysed ones by average time, and then
        /// gives the resulting array to both the spreadsheet and the predictor.
        /// </summary>
        private void ApplyRaceAnalysisFilter()
        {
            var filteredHorses = new List<HorseAnalysisSpreadsheetDataUpdated>();

            var horseCount = horses == null ? 0 : horses.Length;
            for (int i = 0; i < horseCount; ++i)
            {
                var horse = horses[i];
                // Runners that cannot be analysed keep position -1; analysed ones start at 0 and
                // are ranked below.
                if(!AnalyseHorse(horse))
                {
                    horse.Horse.AnalysedPosition = -1;
                }
                else
                {
                    horse.Horse.AnalysedPosition = 0;
                }

                filteredHorses.Add(horse.SpreadsheetData);
            }

            horseCount = filteredHorses.Count;
            HorseAnalysisSpreadsheetDataUpdated[] filteredHorsesArray;
            // An empty field gets one placeholder row built from nulls, so the consumers never
            // receive an empty array.
            if (horseCount == 0)
            {
                filteredHorsesArray = new HorseAnalysisSpreadsheetDataUpdated[] { new HorseAnalysisSpreadsheetDataUpdated(null, null) };
            }
            else
            {
                // Sort key: scratched or data-less rows take int.MaxValue; rows without analysis
                // take int.MaxValue minus the row count plus HorseNumber; all other rows take
                // their average time in milliseconds. For example, with 10 rows, unanalysed horse
                // 3 gets MaxValue-7 and lands after every timed horse but before scratched ones.
                filteredHorsesArray = filteredHorses.OrderBy(filteredHorse => filteredHorse.Data == null || filteredHorse.Data.RaceHorse.IsScratched ? int.MaxValue :
                                                                              filteredHorse.Data.AnalysedData == null ? int.MaxValue - horseCount + filteredHorse.Data.RaceHorse.HorseNumber :
                                                                              filteredHorse.Data.AnalysedData.TimeAverage.TotalMilliseconds).ToArray();
                horseCount = filteredHorsesArray.Length;

                TimeSpan? previousTime = null;
                TimeSpan previousPredictorValue = TimeSpan.Zero;
                var previousIndex = 1;

                for (var i = 0; i < horseCount; ++i)
                {
                    var otherHorse = filteredHorsesArray[i].Data;
                    // Unanalysed rows are skipped and keep the -1 set above.
                    if (otherHorse.AnalysedData == null)
                        continue;

                    if (!previousTime.HasValue)
                    {
                        // The first analysed row in sort order, which has the lowest average time,
                        // becomes the reference time for every later row.
                        previousTime = otherHorse.AnalysedData.TimeAverage;
                    }

                    var currentPredictorValue = otherHorse.AnalysedData.CalculateBestAverageTimeDifference(previousTime.Value);

                    // previousPredictorValue is never reassigned, so a row whose difference equals
                    // TimeSpan.Zero keeps the current index, and each other analysed row raises
                    // the index by one before taking it.
                    if (previousPredictorValue == currentPredictorValue)
                    {
                        otherHorse.RaceHorse.AnalysedPosition = previousIndex;
                        continue;
                    }

                    otherHorse.RaceHorse.AnalysedPosition = previousIndex = previousIndex + 1;
                }
            }

            // The sheet only takes the data in the analysis state and the predictor only in the
            // predictor state; both calls check the current state themselves.
            ChangeAnalysedData(filteredHorsesArray);
            UpdatePredictorField(filteredHorsesArray);
        }

        private bool AnalyseHorse(AnalysisHorseData horse)
        {
            // Scratched runners get no analysis, and any earlier result on the shared row is
            // cleared.
            if (horse.Horse.IsScratched)
            {
                horse.SpreadsheetData.Data.AnalysedData = null;
                return false;
            }

            var times = new List<float>();
            var speeds = new List<float>();
            var weights = new List<float>();
            var speedFigures = new List<int>();
            // nowDate is passed to the filter and then moves to each form's meeting date, so each
            // form is judged against the form before it in the array.
            var nowDate = DateTime.Today;
            var index = 0;

            if (horse.Forms != null)
            {
                for (var i = 0; i < horse.Forms.Length; ++i)
                {
                    var form = horse.Forms[i];
                    var validForm = activeRace.FormFilter.ApplyFilter(activeRace, horse.Horse, form, nowDate, index);

                    // Forms rejected by the filter are skipped only while the form filter is on.
                    // With the filter off, every form with a positive duration counts.
                    if (!validForm && isFormFilterActive)
                    {
                        nowDate = horse.Forms[i].MeetingDate;
                        continue;
                    }

                    // A form without a recorded duration gives no time, so it is not counted.
                    if (form.EventDuration.TotalSeconds <= 0.0)
                    {
                        nowDate = horse.Forms[i].MeetingDate;
                        continue;
                    }

                    index++;

                    // Times and speeds are added together, so index i refers to the same form in
                    // both lists. Weights go into their own list and may be shorter.
                    if (0 < form.CalculatedRunSpeed && form.Distance.HasValidDistance())
                    {
                        // A recorded RunTime is preferred; otherwise the calculated run time is
                        // used.
                        times.Add((float)(form.RunTime != null ? form.RunTime.Value.TotalSeconds : form.CalculatedRunTime.TotalSeconds));
                        speeds.Add(form.CalculatedRunSpeed);
                    }

                    var weight = form.Weight.GetWeight(out WeightUnits weightUnits);
                    if (weight != null && 0 < weight && weight > 0)
                    {
                        weights.Add((float)weight);
                    }

                    if (form.SpeedFigure != null)
                    {
                        // Only speed figures strictly between 0 and 999 are kept.
                        if (0 < form.SpeedFigure && 999 > form.SpeedFigure)
                        {
                            speedFigures.Add(form.SpeedFigure.Value);
                        }
                    }

                    nowDate = horse.Forms[i].MeetingDate;
                }
            }

            // No counted form means no analysis. Zero-duration forms and filtered-out forms, while
            // the filter is on, both lead here.
            if (0 >= index)
            {
                horse.SpreadsheetData.Data.AnalysedData = null;
                return false;
            }

            var data = new HorseAnalysisSpreadsheetDataUpdated.AnalysedData();

            var weightTotal = 0.0f;
            var timeTotal = 0.0f;
            var minTime = 0.0f;
            var maxTime = 0.0f;
            var timeWeightRecent = 0.0f;
            var speedTotal = 0.0f;
            var minSpeed = 0.0f;
            var maxSpeed = 0.0f;

            var timesCount = times.Count;
            var weightsCount = weights.Count;

            // index is at least as large as both list lengths, so one pass covers every sample in
            // both lists.
            for (var i = 0; i < index; ++i)
            {
                if (i < weightsCount)
                {
                    // timeWeightRecent holds the first weight in the list, which comes from the
                    // earliest counted form in the array that had a weight.
                    if (i == 0)
                        timeWeightRecent = weights[i];
                    weightTotal += weights[i];
                }

                if (i < timesCount)
                {
                    var time = times[i];
                    timeTotal += time;
                    // A zero minimum or maximum means "not set yet", so the first sample always
                    // seeds both.
                    if (0.0f == minTime || time < minTime)
                        minTime = time;
                    if (0.0f == maxTime || maxTime < time)
                        maxTime = time;

                    var speed = speeds[i];
                    speedTotal += speeds[i];
                    // The comparisons are inverted for speed: minSpeed ends up holding the highest
                    // speed seen and maxSpeed the lowest. Dividing the distance by minSpeed
                    // therefore gives the shortest time, stored as CalculatedRunTimeBest.
                    if (0.0f == minSpeed || speed > minSpeed)
                        minSpeed = speed;
                    if (0.0f == maxSpeed || maxSpeed > speed)
                        maxSpeed = speed;
                }
            }

            // Timing
            if (0 == timesCount)
            {
                // Forms with weights but no usable times still count as not analysed.
                horse.SpreadsheetData.Data.AnalysedData = null;
                return false;
            }

            data.StartsSampledTime = timesCount;
            data.StartsSampledWeight = weightsCount;

            // For example, times of 60, 62 and 64 seconds give an average of 62, a best of 60 and
            // a worst of 64.
            data.TimeAverage = TimeSpan.FromSeconds(timeTotal / timesCount);
            data.TimeBest = TimeSpan.FromSeconds(minTime);
            data.TimeWorst = TimeSpan.FromSeconds(maxTime);

            speedTotal = speedTotal / timesCount;
            data.AverageSpeedms = speedTotal;

            // Today's distance in metres, plus an adjustment taken from this runner's barrier
            // number.
            var distance = activeRace.Distance.GetDistance(DistanceUnits.Metres) + UtilityTormeTia.GetBarrierAdjustmentDistance(horse.Horse.BarrierNumber);
            data.CalculatedRunTimeBest = TimeSpan.FromSeconds(distance / minSpeed);
            data.CalculatedRunTimeWorst = TimeSpan.FromSeconds(distance / maxSpeed);
            data.CalculatedRunTimeAverage = TimeSpan.FromSeconds(distance / speedTotal);

            // Without speed figures, the speed figure fields keep their defaults.
            if (speedFigures.Count != 0)
            {
                data.SpeedFigureBest = speedFigures.Max();
                data.SpeedFigureWorst = speedFigures.Min();
                data.SpeedFigureAverage = speedFigures.Sum() / (float)speedFigures.Count;
            }

            // Weights
            data.WeightAverage = 0 < weightsCount ? (float?)weightTotal / weightsCount : null;
            // Positive values mean the runner carries more today than its average weight, or than
            // the weight stored in timeWeightRecent. With no weights sampled, both values are
            // null.
            data.WeightDiffAverageAndRace = 0 < weightsCount ? (float?)horse.Horse.Weight.Total - data.WeightAverage : null;
            data.WeightDiffRaceAndRecentRace = 0 < weightsCount ? (float?)horse.Horse.Weight.Total - timeWeightRecent : null;

            horse.SpreadsheetData.Data.AnalysedData = data;
            return true;
        }

        private void ChangeAnalysedData(HorseAnalysisSpreadsheetDataUpdated[] horseForms)
        {
            if (stateMachine.CurrentState == stateAnalysis)
            {
                // A null or empty array is swapped for the single placeholder row, so the sheet
                // always has data to show.
                if (horseForms == null || horseForms.Length == 0)
                {
                    analysisSpreadsheet.ChangeData(new HorseAnalysisSpreadsheetDataUpdated[] { new HorseAnalysisSpreadsheetDataUpdated(null, null) });
                }
                else
                {
                    analysisSpreadsheet.ChangeData(horseForms);
                }

                // Redraws the sheet items after their data has been replaced.
                analysisSpreadsheet.UpdateItems();
            }
        }

        private void RaceFilterUpdatedCallback(FilterFormData filter)
        {
            // Any change to the race's filter settings turns the filter on and re-applies it.
            // SetFormFilterActive re-applies even when it was already on.
            SetFormFilterActive(true);
        }

        public void UpdatePredictorField(HorseAnalysisSpreadsheetDataUpdated[] analysedData)
        {
            // Outside the predictor state the data is ignored, so fieldData stays as it was.
            if (stateMachine.CurrentState == statePredictor)
            {
                if (analysedData == null)
                {
                    fieldData = null;
                }
                else
                {
                    int currentHorse = 0;
                    fieldData = analysedData;
                    // Finds the minimum and maximum of each predictor field over non-scratched
                    // runners, skipping null values. A field whose values are all null keeps
                    // float.MaxValue and float.MinValue.
                    for (int fieldType = 0; fieldType < (int)PredictorField.Count; ++fieldType)
                    {
                        float minValue = float.MaxValue;
                        float maxValue = float.MinValue;
                        for (int h = 0; h < fieldData.Length; ++h)
                        {
                            if (!fieldData[h].Data.RaceHorse.IsScratched)
                            {
                                // currentHorse counts non-scratched rows in sorted order, and only
                                // during the HorseNo pass. Later passes receive the final count.
                                if (fieldType == (int)PredictorField.HorseNo)
                                {
                                    currentHorse++;
                                }

                                float value = fieldData[h].Data.GetPredictorFieldValue((PredictorField)fieldType, currentHorse);
                                if (false == ((PredictorField)fieldType).IsNullValue(value))
                                {
                                    if (value < minValue)
                                        minValue = value;
                                    if (value > maxValue)
                                        maxValue = value;
                                }

                                // Written after each runner, so the arrays end with the values
                                // from the last non-scratched runner's pass.
                                predictorMinimums[fieldType] = minValue;
                                predictorMaximums[fieldType] = maxValue;
                            }
                        }
                    }
                }

                RefreshFieldWeightings();
            }
        }

        /// <summary>
        /// Slider-signature overload; the value itself is not needed because each weighting is read
        /// again from predictorWeightings.
        /// </summary>
        private void RefreshFieldWeightings(float sliderValue)
        {
            RefreshFieldWeightings();
        }

        private void RefreshFieldWeightings()
        {
            if (fieldData != null)
            {
                float totalWeight = predictorWeightings.GetTotalWeight();
                for (int h = 0, n = horseSummaryPool.Count; h < n; ++h)
                {
                    var horseSummary = horseSummaryPool[h];
                    if (horseSummary.ActiveRaceHorse != null && !horseSummary.ActiveRaceHorse.IsScratched)
                    {
                        // Each row is matched to its analysed entry by horse reference. Rows
                        // without a match keep their current percentage.
                        var entrySearch = Array.Find(fieldData, x => x.Data.RaceHorse == horseSummary.ActiveRaceHorse);
                        if (entrySearch != null)
                        {
                            float percentage = 0.0f;
                            var entry = entrySearch.Data;
                            // With a total weight of zero, every matched row is set to 0.
                            if (totalWeight > 0 && entry != null)
                            {
                                for (int i = 0; i < (int)PredictorField.Count; ++i)
                                {
                                    PredictorField field = (PredictorField)i;
                                    float weight = predictorWeightings.GetWeight(field);
                                    if (weight > 0)
                                    {
                                        float compareValue = entry.GetPredictorFieldValue(field, entry.RaceHorse.BarrierOverride);
                                        if (!field.IsNullValue(compareValue))
                                        {
                                            float pct = 0;
                                            // Normalises between the field minimum and maximum.
                                            // For example, with a minimum of 10, a maximum of 20
                                            // and a value of 15, the result is 0.5; for a
                                            // lower-is-better field it becomes 1 - 0.5.
                                            if (predictorMaximums[i] != predictorMinimums[i])
                                            {
                                                pct = (compareValue - predictorMinimums[i]) / (predictorMaximums[i] - predictorMinimums[i]);
                                                if (field.IsLowerBetter())
                                                    pct = 1 - pct;
                                            }
                                            else
                                            {
                                                // When every runner has the same value, the field
                                                // gives full credit.
                                                pct = 1;
                                            }

                                            // Each field contributes in proportion to its weight.
                                            // For example, a score of 0.5 with weight 2 out of a
                                            // total of 4 adds 0.25, so a horse scoring 1 in every
                                            // weighted field reaches 1.
                                            pct = (pct * weight) / totalWeight;
                                            percentage += pct;
                                        }
                                    }
                                }
                            }

                            horseSummary.UpdatePredictorPercentage(percentage);
                        }
                    }
                }
            }
        }

        #region State Functions
        void StateInitialise_Enter(StateMachine stateMachine)
        {
        }

        void StateInitialise_Exit(StateMachine stateMachine)
        {
        }

        // Straight Bets
        void StateStraightBets_Enter(StateMachine stateMachine)
        {
            // Shows the straight-bet panel group, calling SetActive only on objects that are not
            // yet active.
            for (int i = 0, j = straightBetElements.Length; i < j; ++i)
            {
                GameObject currentObject = straightBetElements[i];
                if (null != currentObject && false == currentObject.activeSelf)
                {
                    currentObject.SetActive(true);
                }
            }
        }

        void StateStraightBets_Exit(StateMachine stateMachine)
        {
            // Hides the straight-bet panels when another state is entered.
            for (int i = 0, j = straightBetElements.Length; i < j; ++i)
            {
                GameObject currentObject = straightBetElements[i];
                if (null != currentObject && currentObject.activeSelf)
                {
                    currentObject.SetActive(false);
                }
            }
        }

        // Exotic Bets
        void StateExoticBets_Enter(StateMachine stateMachine)
        {
            // Shows the exotic-bet panel group.
            for (int i = 0, j = exoticBetElements.Length; i < j; ++i)
            {
                GameObject currentObject = exoticBetElements[i];
                if (null != currentObject && false == currentObject.activeSelf)
                {
                    currentObject.SetActive(true);
                }
            }

            // Sets the bet type label again, because ChangeExoticBetMode may have changed the type
            // while another state was active.
            exoticBetTypeText.SetText(string.Format("bettype_{0}", activeExoticBetMode.ToString().ToLower()));
        }
        void StateExoticBets_Exit(StateMachine stateMachine)
        {
            // Hides the exotic-bet panels when another state is entered.
            for (int i = 0, j = exoticBetElements.Length; i < j; ++i)
            {
                GameObject currentObject = exoticBetElements[i];
                if (null != currentObject && currentObject.activeSelf)
                {
                    currentObject.SetActive(false);
                }
            }
        }



        // Form Grid
        void StateFormGrid_Enter(StateMachine stateMachine)
        {
            // Shows the form-grid panels and its color key.
            for (int i = 0, j = formGridElements.Length; i < j; ++i)
            {
                GameObject currentObject = formGridElements[i];
                if (null != currentObject && false == currentObject.activeSelf)
                {
                    currentObject.SetActive(true);
                }
            }
            formGridColorKeyObject.gameObject.SetActive(true);
        }

        void StateFormGrid_Exit(StateMachine stateMachine)
        {
            for (int i = 0, j = formGridElements.Length; i < j; ++i)
            {
                GameObject currentObject = formGridElements[i];
                if (null != currentObject && currentObject.activeSelf)
                {
                    currentObject.SetActive(false);
                }
            }

            // Returns the content to the parent's width and resets the horizontal scroll, so other
            // modes do not inherit the wide grid.
            SetFormGridWidth(false);

            formGridColorKeyObject.gameObject.SetActive(false);
        }




        // Predictor
        void StatePredictor_Enter(StateMachine stateMachine)
        {
            // Shows the predictor panels. The rows switch to their analysis layout, and the
            // predictor canvas and weighting sliders are turned on.
            for (int i = 0, j = racePredictorElements.Length; i < j; ++i)
            {
                GameObject currentObject = racePredictorElements[i];
                if (null != currentObject && false == currentObject.activeSelf)
                {
                    currentObject.SetActive(true);
                }
            }

            for (int i = 0, j = horseSummaryPool.Count; i < j; ++i)
            {
                var horseSummary = horseSummaryPool[i];
                if (null != horseSummary)
                {
                    horseSummary.EnterRaceAnalysisState();
                }
            }
            raceAnalysisSortHeader.SetActive(true);
            predictorCanvasGroup.SetCanvasActive(true);
            spreadsheetCanvasGroup.SetCanvasActive(false);
            predictorWeightings.gameObject.SetActive(true);

            // Bars are reset before the analysis is rebuilt, so rows that get no score show the
            // reset value.
            ResetRacePredictor();
            // Rebuilds the analysis from activeRace.Horses, so this state expects the detailed
            // horse records to be loaded.
            InitialiseAnalysisData(activeRace.Horses);
            ApplyRaceAnalysisFilter();
        }
        void StatePredictor_Exit(StateMachine stateMachine)
        {
            for (int i = 0, j = racePredictorElements.Length; i < j; ++i)
            {
                GameObject currentObject = racePredictorElements[i];
                if (null != currentObject && currentObject.activeSelf)
                {
                    currentObject.SetActive(false);
                }
            }

            // Resets the bars again on exit, so stale scores are not shown the next time the
            // predictor opens.
            ResetRacePredictor();
            raceAnalysisSortHeader.SetActive(false);
            spreadsheetCanvasGroup.SetCanvasActive(false);
            predictorCanvasGroup.SetCanvasActive(true);
            predictorWeightings.gameObject.SetActive(false);
        }

        // Analysis Spreadsheet
        void StateAnalysis_Enter(StateMachine stateMachine)
        {
            // The sheet is activated before the data is built, so ChangeAnalysedData has a live
            // sheet to fill.
            analysisSpreadsheet.SetSpreadsheetActive();

            for (int i = 0, j = raceAnalysisElements.Length; i < j; ++i)
            {
                GameObject currentObject = raceAnalysisElements[i];
                if (null != currentObject && false == currentObject.activeSelf)
                {
                    currentObject.SetActive(true);
                }
            }

            for (int i = 0, j = horseSummaryPool.Count; i < j; ++i)
            {
                var horseSummary = horseSummaryPool[i];
                if (null != horseSummary)
                {
                    horseSummary.EnterRaceAnalysisState();
                }
            }
            raceAnalysisSortHeader.SetActive(false);
            predictorCanvasGroup.SetCanvasActive(false);
            spreadsheetCanvasGroup.SetCanvasActive(true);
            predictorWeightings.gameObject.SetActive(false);

            // Same analysis path as the predictor. In this state ApplyRaceAnalysisFilter feeds the
            // spreadsheet instead of the predictor.
            InitialiseAnalysisData(activeRace.Horses);
            ApplyRaceAnalysisFilter();
        }
        void StateAnalysis_Exit(StateMachine stateMachine)
        {
            // Hides the analysis panels and the spreadsheet canvas, and sets the predictor canvas
            // back to active.
            for (int i = 0, j = raceAnalysisElements.Length; i < j; ++i)
            {
                GameObject currentObject = raceAnalysisElements[i];
                if (null != currentObject && currentObject.activeSelf)
                {
                    currentObject.SetActive(false);
                }
            }
            spreadsheetCanvasGroup.SetCanvasActive(false);
            predictorCanvasGroup.SetCanvasActive(true);
            predictorWeightings.gameObject.SetActive(false);
        }

        // Odds Comparison: one column per visible odds vendor
        void StateOddsComparison_Enter(StateMachine stateMachine)
        {
            // The sheet's columns come from the vendors visible at the moment the state is
            // entered.
            oddsSpreadsheet.gameObject.SetActive(true);
            var oddsManager = Singleton<OddsManager>.Instance;
            var vendors = oddsManager.GetVisibleOddVendors();
            var vendorItems = new SpreadsheetItemData[vendors.Count];
            for (int i = 0; i < vendors.Count; ++i)
            {
                // Vendor columns get item ids 100 + i, for example 100, 101 and 102 for three
                // vendors. Each column is labelled with the vendor's name and tagged with the
                // hidden name "OddsVendor".
                vendorItems[i] = new SpreadsheetItemData(new ItemNameAttribute(vendors[i].Name, hiddenName: "OddsVendor"), new FilterDisplayAttribute(), new MinimumSizeAttribute(), new PreferredSizeAttribute(), 100 + i);
                // Cell display and sorting are resolved by reflection to Odds_ShowValue and
                // Odds_SortValue. The column's vendor id is passed as the custom parameter.
                vendorItems[i].SetCustomMethodInfo(typeof(HorseOddsSpreadsheetData).GetMethod("Odds_ShowValue"), typeof(HorseOddsSpreadsheetData).GetMethod("Odds_SortValue"), new HorseOddsSpreadsheetData.CustomOddsParameter(vendors[i].Id));
            }
            // One row per horse in activeRace.Horses, so the detailed horse records must already
            // be loaded.
            oddsData = activeRace.Horses.Select(h => new HorseOddsSpreadsheetData(activeRace, h, !oddsDisplayWin)).ToArray();
            oddsSpreadsheet.Initialise<HorseOddsSpreadsheetData>(SpreadsheetConfigurationType.OddsComparison, vendorItems);
            oddsSpreadsheet.ChangeData(oddsData);
            StartCoroutine(InitialiseOddsVendorHeaders());
            // Any earlier comparison subscription is closed before the new id is stored, so only
            // one subscription stays open at a time.
            StopWatchingAllOdds();
            oddsComparisonRaceId = activeRace.Id;
            oddsManager.WatchRaceForOdds(oddsComparisonRaceId, ShowOddsComparison, true, true);
        }

        void ShowOddsComparison(EventOdds raceOdds, int[] preferedOddVendorIds)
        {
            // Ignored when the sheet is closed or the odds are for another event.
            if (oddsData == null || oddsComparisonRaceId == null || oddsComparisonRaceId.EventId != raceOdds.EventId)
                return;
            for (int i = 0; i < oddsData.Length; ++i)
            {
                int horseIndex = oddsData[i].RaceHorse.HorseNumber;
                oddsData[i].scratched = oddsData[i].RaceHorse.IsScratched;
                foreach (var vendorOdds in raceOdds.BookmakerOdds)
                {
                    // HorseNumber is 1-based, and vendors with fewer odds entries than that number
                    // are skipped for this horse. For example, horse 3 reads index 2.
                    if (0 < horseIndex && horseIndex <= vendorOdds.Value.HorseOdds.Count)
                    {
                        oddsData[i].horseOdds[vendorOdds.Key] = vendorOdds.Value.HorseOdds[horseIndex - 1];
                    }
                }
            }
            oddsSpreadsheet.RefreshContent();
        }

        void StopWatchingAllOdds()
        {
            if (oddsComparisonRaceId != null)
            {
                Singleton<OddsManager>.Instance.StopWatchingRaceForOdds(oddsComparisonRaceId, ShowOddsComparison, true);
                oddsComparisonRaceId = null;
            }
        }

        IEnumerator InitialiseOddsVendorHeaders()
        {
            // the header and the rows build their cells over a few frames: odds are shown again once they are there
            yield return new WaitUntil(() => oddsSpreadsheet.Initialised && oddsSpreadsheet.GetComponentsInChildren<SpreadsheetComponent>().All(c => c.ComponentElements != null));
            // Includes inactive elements. Vendor columns become selectable bookmaker headers,
            // which save the chosen vendor as the profile's default bookie; all other columns drop
            // the vendor role.
            foreach (var element in oddsSpreadsheet.GetComponentsInChildren<SpreadsheetComponentElementOddsComparison>(true))
            {
                if (element.ItemData.CustomParameterData is HorseOddsSpreadsheetData.CustomOddsParameter)
                    element.InitialiseAsOddsVendor(vendor => ProfileManager.Active?.SetDefaultBookieID(vendor));
                else
                    element.RemoveOddsVendor();
            }
            // Pushes the latest odds again, so the cells built late are filled without waiting for
            // the next update.
            Singleton<OddsManager>.Instance.ForceOddsCallbackUpdate();
        }

        void StateOddsComparison_Exit(StateMachine stateMachine)
        {
            // Dropping oddsData makes any late ShowOddsComparison call return at once.
            oddsSpreadsheet.gameObject.SetActive(false);
            oddsData = null;
            StopWatchingAllOdds();
        }

        public void ButtonEvent_SetOddsComparisonMode()
        {
            ChangeToState(stateOddsComparison);
        }

        // Premium Preview
        void StatePremiumPreview_Enter(StateMachine stateMachine)
        {
            // The preview always opens on its first page.
            premiumCanvasGroup.SetCanvasActive(true);
            ActivatePreimiumPreviewPage(0);

            spreadsheetCanvasGroup.SetCanvasActive(false);
            predictorCanvasGroup.SetCanvasActive(false);
        }

        void StatePremiumPreview_Exit(StateMachine stateMachine)
        {
            // Hides the preview, sets the predictor canvas back to active and hides the weighting
            // sliders.
            premiumCanvasGroup.SetCanvasActive(false);
            spreadsheetCanvasGroup.SetCanvasActive(false);
            predictorCanvasGroup.SetCanvasActive(true);
            predictorWeightings.gameObject.SetActive(false);
        }
        void StatePremiumPreview_Update(StateMachine stateMachine)
        {
            // The narrow body is kept only while its text fits its rect height. Once the text
            // overflows, the wide body is shown instead; this is checked every frame because the
            // text layout can change.
            bool narrow = PremiumSummaryBodyTextNarrow.TextComponent.textBounds.size.y > PremiumSummaryBodyTextNarrow.GetComponent<RectTransform>().GetHeight();
            PremiumSummaryNarrowBody.SetCanvasActive(!narrow);
            PremiumSummaryBodyTextWide.GetComponent<CanvasGroup>().SetCanvasActive(narrow);
        }

        /// <summary>
        /// Shows only the selected page. For example, with 3 pages, the next button is enabled on
        /// pages 0 and 1 but not on page 2, and its label reads "learn more" only on page 0.
        /// </summary>
        void ActivatePreimiumPreviewPage(int page)
        {
            premiumPreviewPage = page;
            for (int counter = 0; counter < premiumPagesCanvasGroups.Length; ++counter)
            {
                premiumPagesCanvasGroups[counter].SetCanvasActive(counter == page);
            }
            PremiumLearnMoreButton.interactable = page < premiumPagesCanvasGroups.Length - 1;
            PremiumLearnMoreButtonText.SetText(page > 0 ? "ui_premium_preview_next" : "ui_premium_preview_learn_more");
        }
        #endregion

        #region Button Functions

        public void ButtonEvent_SetStraightBetMode()
        {
            EnterStraightBetMode();
        }

        public void ButtonEvent_SetFormGridMode()
        {
            EnterFormGridMode();
        }

        public void ButtonEvent_SetPredictorMode()
        {
            ChangeToState(statePredictor);
        }

        public void ButtonEvent_SetAnalyseMode()
        {
            ChangeToState(stateAnalysis);
        }

        public void ButtonEvent_SetExoticBetMode()
        {
            EnterExoticBetMode();
        }

        public void ButtonEvent_SetPremiumPreviewMode()
        {
            ChangeToState(statePremiumPreview);
        }

        public void ButtonEvent_PremiumPreviewNext()
        {
            // Does nothing on the last page.
            if (premiumPreviewPage + 1 <= premiumPagesCanvasGroups.Length - 1)
            {
                ActivatePreimiumPreviewPage(premiumPreviewPage + 1);
            }
        }

        public void ButtonEvent_PremiumPreviewUnlock()
        {
            // Guests cannot unlock a race and are sent to the guest-disallowed screen.
            if (ProfileManager.Active.UserAccountDetails.Guest)
            {
                ScreenManagerTormeTia.EnableScreen(GameConstants.ScreenGuestDisallowedNameHash);
            }
            else if (UnlockQueryCache?.UnlocksRemaining <= 0)
            {
                // Reached only when the cache exists and shows no unlocks left. A null cache makes
                // the lifted comparison false, so that case falls through to the unlock attempt.
                ScreenManagerTormeTia.EnableScreenWithData(GameConstants.ScreenSubscriptionManagementNameHash, true);
            }
            else
            {
                // Clearing the cache forces ActivateRace to fetch the remaining count again after
                // this unlock.
                UnlockQueryCache = null;
                if (activeRace != null)
                {
                    // change to straight bets state and highlight that tab since the refresh of the race data will set it back
                    EnterStraightBetMode();
                    screenTogglesGroup.GetComponent<ToggleButtonGraphic>().SetButtonActive(summaryTabButton.gameObject);
                    // Reloads the race with the unlock flag set. FullFormLoaded then picks the
                    // tabs from whether entry data came back.
                    LoadFullForm(activeRace, true);
                }
            }
        }

        public void ButtonEvent_PremiumPreviewSubscribe()
        {
            if (ProfileManager.Active.UserAccountDetails.Guest)
            {
                // A guest's session is ended and the login scene is loaded, with flags set to go
                // straight to sign-up and then to the subscription screen.
                SessionManager.EndSession();
                GameManager.Instance.goStraightToSignUpScreen = true;
                GameManager.Instance.goStraightToSubscribeScreen = true;
                Singleton<BritetoSceneManager>.Instance.LoadScene("SCN_Login");
            }
            else
            {
                ScreenManagerTormeTia.EnableScreenWithData(GameConstants.ScreenSubscriptionManagementNameHash, true);
            }
        }

        public void ButtonEvent_SetFormGridViewToSummary()
        {
            // Each view button stores its view and then re-enters the form grid, which redraws the
            // key, the rows, the width and the labels.
            currentFormGridDataView = RaceFormViewMode.Summary;
            EnterFormGridMode();
        }

        public void ButtonEvent_SetFormGridViewToPacked()
        {
            currentFormGridDataView = RaceFormViewMode.Packed;
            EnterFormGridMode();
        }

        public void ButtonEvent_SetFormGridViewToWeekly()
        {
            currentFormGridDataView = RaceFormViewMode.Weekly;
            EnterFormGridMode();
        }

        public void ButtonEvent_SetFormGridDataType(int formGridDataTypeIndex)
        {
            // The int comes from the button setup and is cast directly to RaceFormDataType.
            currentFormGridDataType = (RaceFormDataType)formGridDataTypeIndex;
            EnterFormGridMode();
        }

        public void ButtonEvent_RefreshTabContent()
        {
        }

        public void ButtonEvent_ChangeSortOrder(int sortingMode)
        {
            // A new sort field always starts in ascending order.
            SortHorseListOrdered(sortingMode, false);
        }

        public void ButtonEvent_ToggleAcsendingSortOrder()
        {
            var arrowCount = ascendingSortOrderArrows.Length;
            for (int i = 0; i < arrowCount; ++i)
            {
                if (ascendingSortOrderArrows[i] != null)
                {
                    // Each arrow is turned by 180 degrees on every toggle, so the arrows flip
                    // direction together with sortReversed.
                    ascendingSortOrderArrows[i].Rotate(new Vector3(0.0f, 0.0f, 180.0f));
                }
            }
            SortHorseListOrdered((int)sortMode, !sortReversed);
        }

        public void ButtonEvent_ToggleFormFilterActive()
        {
            // Turning the filter on re-applies it to the form grid and the analysis; turning it
            // off re-applies both without it.
            SetFormFilterActive(!isFormFilterActive);
        }

        public void ButtonEvent_RefreshActiveFormData()
        {
            // Reloads the full form for the current race using the normal, non-unlocking request.
            if (activeRace != null)
            {
                LoadFullForm(activeRace);
            }
        }

        public void ButtonEvent_ShowPremiumScreen()
        {
            ScreenManagerTormeTia.EnableScreen(GameConstants.ScreenSubscriptionManagementNameHash);
        }

        public void ButtonEvent_ShowActiveBetsForRace()
        {
            if (activeRace != null)
            {
                ScreenManagerTormeTia.ExecuteScreenFunction<ScreenBetManagement>(GameConstants.ScreenBetManagementNameHash , screen =>
                {
                    // Opens the bet screen filtered to this race and closes the active side tab
                    // screen.
                    screen.EnableAndShowBetsForEvent(activeRace.Id);
                    ScreenSideTabs.Instance.DeactivateActiveTabScreen();
                });
            }
        }
        #endregion
    }
}
