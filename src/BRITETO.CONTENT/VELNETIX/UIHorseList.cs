/*
 * Shows the entrants of one selected race as a pooled list of horse summary rows, and switches
 * that list between straight-bet, exotic-bet and form-grid presentations through a small state
 * machine. ActivateRace resets the view state and requests full race data. Once FormRetrieved
 * fires for the still-active race, rows are filled from the pool and watchers for odds, results
 * and status are started; these feed ShowHorseOdds and StatusUpdate. Sorting reorders the leading
 * active rows of horseSummaryPool and their sibling order, with scratched horses pushed last.
 * DeactivateRace and OnDestroy unregister the watchers, and the same component drives header
 * toolbar buttons and a paged tutorial overlay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Briteto.ContentLibrary;

namespace Briteto.VELNETIX
{
    [Obsolete]
    public class UIHorseList : BritetoBehaviour
    {
        /// <summary>
        /// Number of rows instantiated in Awake before any race is known. InitialiseHorseSummaries
        /// adds more when a race has a larger field, so this is a starting size, not a limit.
        /// </summary>
        private const int INITIAL_HORSE_SUMMARY_POOL = 24;

        [Header("Prefabs")]
        [SerializeField]
        private UIHorseSummary horseSummaryPrefab;

        /// <summary>
        /// Row instances parented under the entry list layout. Indices below activeHorses hold rows
        /// for the current race and the rest are hidden spares. SortHorseListOrdered replaces this
        /// list with a reordered copy, so a given row's index changes after every sort.
        /// </summary>
        public List<UIHorseSummary> horseSummaryPool { get; private set; }

        [Header("Selection Groups")]
        [SerializeField]
        private SelectionGroup[] buttonSelectionGroupsToReset;

        [Header("State Specific elements")]
        [SerializeField]
        private GameObject[] straightBetElements;

        [SerializeField]
        private GameObject[] exoticBetElements;

        [SerializeField]
        private GameObject[] formGridElements;

        [Header("FormGrid Elements")]
        [SerializeField]
        Briteto.ContentLibrary.UIModule.BritetoTextMeshProAddOn formGridViewText;
        [SerializeField]
        Briteto.ContentLibrary.UIModule.BritetoTextMeshProAddOn formGridTypeText;
        [SerializeField]
        Briteto.ContentLibrary.UIModule.BritetoTextMeshProAddOn formGridAnalysedOnlyText;

        [Header("Event data display elements")]
        [SerializeField]
        private CanvasGroup canvasGroup;

        [SerializeField]
        private UIRaceSummary raceSummary;

        [SerializeField]
        private RectTransform eventHeightContentRect;

        [SerializeField]
        private RectTransform eventWidthContentRect;

        [SerializeField]
        private CanvasGroup entryListCanvasGroup;

        [SerializeField]
        private ScrollRect entryListScrollRect;

        [SerializeField]
        private EasyLayoutHelper entryListParentLayout;

        [SerializeField]
        private UILoadingPanel loadingPanel;

        [SerializeField]
        private UITextPanel messagePanel;

        /// <summary>
        /// Disabled while race data is loading. FormRetrieved turns them back on only when the race
        /// actually has entry data.
        /// </summary>
        [SerializeField]
        private Selectable[] selectablesToDisableWhenLoading = new Selectable[0];

        [SerializeField]
        Briteto.ContentLibrary.UIModule.BritetoTextMeshProAddOn sortTypeText;
        [SerializeField]
        Briteto.ContentLibrary.UIModule.BritetoTextMeshProAddOn sortOrderText;

        [Header("Tutorial")]
        [SerializeField]
        Image screenBlocker;
        [SerializeField]
        Button screenBlockerButton;
        [SerializeField]
        Button tutorialTextBox;
        [SerializeField]
        Briteto.ContentLibrary.UIModule.BritetoTextMeshProAddOn meetingsListTutorialText;
        [SerializeField]
        Briteto.ContentLibrary.UIModule.BritetoTextMeshProAddOn panelCounterText;

        private readonly Vector2 MODEOPTIONS_VISIBLE_MIN = Vector2.zero;

        private readonly Vector2 MODEOPTIONS_VISIBLE_MAX = Vector2.one;

        private readonly Vector2 MODEOPTIONS_HIDDEN_MIN = new Vector2(0, 1);

        private readonly Vector2 MODEOPTIONS_HIDDEN_MAX = new Vector2(1, 2);

        /// <summary>
        /// Built in Awake with three states whose enter and exit callbacks show and hide the
        /// matching element groups. There is no current state until EnterBetMode or
        /// EnterFormGridMode first runs.
        /// </summary>
        private StateMachine stateMachine;
        private State stateStraightBets;
        private State stateExoticBets;
        private State stateFormGrid;

        private BetType activeExoticBetMode = BetType.Quinella;
        private RaceData activeRaceData;
        private RaceHorse activeHorseData;

        /// <summary>
        /// Starts at Count, which is not a real mode. The first SwitchFieldMode call computes Count
        /// + 1 = 3, which is at or above Count (2), so it wraps to Odds. The second call moves to
        /// Form.
        /// </summary>
        private FieldMode fieldMode = FieldMode.Count;
        /// <summary>
        /// Captured in Awake. The form grid state widens the content to contentExtendedWidth and
        /// its exit restores this value, both only outside the small portrait layout.
        /// </summary>
        private float contentNormalWidth;
        private float contentExtendedWidth;
        private float contentNormalHeight;
        /// <summary>
        /// True shows win odds and false shows place odds. The DisplayedOdds sort key follows this
        /// flag, so flipping it forces a re-sort in that mode.
        /// </summary>
        private bool oddsDisplayWin = true;
        private ScreenRacing parentRacingScreen;
        /// <summary>
        /// Lets EnterBetMode return to the last bet mode used. ResetViewVariables and
        /// EnterStraightBetMode set it back to false.
        /// </summary>
        private bool wasLastUsedBetModeExotic;

        /// <summary>
        /// Current form grid settings. Every EnterFormGridMode call pushes them to the rows, so the
        /// setters below change one of these values and then re-enter form grid mode.
        /// </summary>
        private bool currentFormGridAnalysedOnly;
        private UIFormGridHorse.FormGridDataView currentFormGridDataView = UIFormGridHorse.FormGridDataView.Summary;
        public UIFormGridHorse.FormGridDataType currentFormGridDataType = UIFormGridHorse.FormGridDataType.Position;
        /// <summary>
        /// Page counter shared by the field-mode and grid-mode tutorials. Each click advances it by
        /// one, and EndTutorial puts it back to 0.
        /// </summary>
        private int tutorialTextIndex = 0;

        [Header("Scene Objects")]
        [SerializeField] Briteto.ContentLibrary.NestedScrollRect scrollView;
        [SerializeField] RaceFormViewController FormGridKey;
        [SerializeField] RectTransform formGridContent;
        [SerializeField] Briteto.ContentLibrary.UIModule.BritetoTextMeshProAddOn oddsDisplayedText;
        [SerializeField] Scrollbar scrollBarHorizontal;
        [SerializeField] Scrollbar scrollBarVertical;
        /// <summary>
        /// Per-horse flags indexed by HorseArrayIndex, recreated for each race with Horses.Length
        /// entries. On the large landscape layout a flag is set once that horse's graph has been
        /// opened, so the graph is only built once per horse per race.
        /// </summary>
        public bool[] boolArray;
        public bool inFieldMode = false;
        /// <summary>
        /// Last result passed to StatusUpdate. It is cleared when a new race's rows are
        /// initialised.
        /// </summary>
        public RaceResultData raceResultsData;
        int numberOfHorses;
        /// <summary>
        /// Content width of the form grid, recorded in Start on the small portrait layout.
        /// SwitchFieldMode shrinks the grid back to this width when returning to Odds mode.
        /// </summary>
        float GridWidth;
        /// <summary>
        /// Becomes true after the first switch into Form mode. Until then, returning to Odds mode
        /// on small portrait skips the scroll and width restoration.
        /// </summary>
        bool SwappedOnce;
        /// <summary>
        /// True from the end of InitialiseHorseSummaries until the race is deactivated or replaced.
        /// It decides whether the odds, results and status watchers need stopping.
        /// </summary>
        bool watchingRace = false;
        public bool GraphCreated;

        /// <summary>
        /// Count is the number of real modes (two) and is used as the wrap point. Default and First
        /// are aliases of Odds.
        /// </summary>
        private enum FieldMode
        {
            Odds,
            Form,

            Count,
            Default = Odds,
            First = Odds,
        }

        /// <summary>
        /// Count (ten) marks the end of the real modes and is the wrap point for cycling. Default
        /// and First are aliases of HorseNo.
        /// </summary>
        public enum SortMode
        {
            HorseNo,
            DisplayedOdds,
            WinSlot1,
            PlaceSlot1,
            WinSlot2,
            PlaceSlot2,
            JockeyName,
            HorseName,
            Weight,
            BarrierNo,

            Count,
            Default = HorseNo,
            First = HorseNo,
        }

        SortMode sortMode = SortMode.Default;
        bool sortReversed = false;
        /// <summary>
        /// Number of leading pool rows that show the current race. It is 0 from ActivateRace until
        /// data arrives, so the odds, sort and form-grid loops over active rows do nothing in that
        /// window.
        /// </summary>
        private int activeHorses;

        /// <summary>
        /// Runs before Start, so the pool already exists when Start's RefreshOddsDisplay iterates
        /// it. All state-specific groups are hidden first, so the first state entered shows only
        /// its own elements.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            for (int i = 0; i < straightBetElements.Length; ++i)
            {
                straightBetElements[i].SetActive(false);
            }

            for (int i = 0; i < exoticBetElements.Length; ++i)
            {
                exoticBetElements[i].SetActive(false);
            }

            for (int i = 0; i < formGridElements.Length; ++i)
            {
                formGridElements[i].SetActive(false);
            }

            CreatePooledSummaries(INITIAL_HORSE_SUMMARY_POOL);

            OddsManager oddsMan = OddsManager.Instance;
            // Vendor changes re-sort the list when the current sort depends on odds.
            oddsMan.RegisterVendorChangedCallback(DefaultVendorChangedCallback, false);

            contentNormalWidth = eventWidthContentRect.GetWidth();
            // The extended width is the normal width plus a fixed 386 units; for example, a normal
            // width of 900 gives 1286.
            contentExtendedWidth = contentNormalWidth + 386;

            contentNormalHeight = eventHeightContentRect.GetHeight();

            // Each state takes an enter callback, no update callback and an exit callback. The
            // callbacks receive the machine but do not use it.
            stateStraightBets = new State(StateStraightBets_Enter, null, StateStraightBets_Exit);
            stateExoticBets = new State(StateExoticBets_Enter, null, StateExoticBets_Exit);
            stateFormGrid = new State(StateFormGrid_Enter, null, StateFormGrid_Exit);

            stateMachine = new StateMachine();
        }

        /// <summary>
        /// Applies the initial win/place label to all pooled rows. On the small portrait layout it
        /// also disables horizontal scrolling and records the grid width used later by
        /// SwitchFieldMode.
        /// </summary>
        public void Start()
        {
            RefreshOddsDisplay();
            ScreenManager screenManager = ScreenManager.Instance;
            if (screenManager != null && screenManager.UILayout == UILayout.SmallPortrait)
            {
                scrollView.horizontal = false;
                GridWidth = formGridContent.GetWidth();
                scrollBarVertical.numberOfSteps = 0;
            }
            // UpdateHeaderToolbar does nothing while this is null, so toolbar changes requested
            // before Start have no visible effect.
            parentRacingScreen = ScreenManager.GetScreen<ScreenRacing>();
        }

        /// <summary>
        /// Stops the odds watch for the current race, checking only that a race is active. The
        /// results watch and status subscription are not touched here.
        /// </summary>
        protected override void OnDestroy()
        {
            OddsManager oddsMan = OddsManager.Instance;
            if (activeRaceData != null && oddsMan != null)
            {
                oddsMan.StopWatchingRaceForOdds(activeRaceData.Id, ShowHorseOdds);
            }

            activeRaceData = null;

            base.OnDestroy();
        }

        /// <summary>
        /// A count of zero or less creates nothing. For example, a 30-runner race with 24 pooled
        /// rows calls this with 6. Each row is wired to HorseSummaryClicked and starts hidden.
        /// </summary>
        private void CreatePooledSummaries(int count)
        {
            if (horseSummaryPool == null)
            {
                horseSummaryPool = new List<UIHorseSummary>();
            }
            for (int i = 0; i < count; ++i)
            {
                var summary = UtilityGameObject.InstantiatePrefab(horseSummaryPrefab, entryListParentLayout.transform);
                summary.Initialise(HorseSummaryClicked);
                summary.gameObject.SetActive(false);

                horseSummaryPool.Add(summary);
            }
        }

        /// <summary>
        /// Returns early when the same RaceData instance is activated again (reference equality),
        /// so the current view and scroll position are kept. Otherwise the view settings are reset
        /// and activeHorses is zeroed before the new request is made.
        /// </summary>
        public void ActivateRace(RaceData raceData)
        {
            if (raceData == activeRaceData)
            {
                return;
            }

            ResetViewVariables();
            activeHorses = 0;

            // Watchers exist only once a previous race finished loading, which is what
            // watchingRace tracks. A race whose data never arrived has nothing to stop.
            if (activeRaceData != null && watchingRace)
            {
                OddsManager.Instance.StopWatchingRaceForOdds(activeRaceData.Id, ShowHorseOdds);
                RaceResultsManager.StopWatchingRace(activeRaceData.Id.EventId);
                watchingRace = false;
            }

            canvasGroup.SetCanvasActive(true);

            raceSummary.Initialise(raceData, RaceSummaryClicked);
            SetEventData(raceData);

            // Stops any fling and snaps the entry list back to its origin, so a new race does not
            // open at the old race's scroll position.
            entryListScrollRect.StopMovement();
            entryListScrollRect.content.anchoredPosition = Vector2.zero;

            //Sets The Right Column Contents Of The Toolbar To Initial View;
            var player = ProfileManager.Active;

            UpdateHeaderToolbar(HeaderToolBar.ToolbarScreenState.TwoButtons);

            if (player != null && !player.HasDoneFieldModeTutorial)
            {
                ShowFieldModeTutorialText();
            }

            // ResetViewVariables has just cleared wasLastUsedBetModeExotic, so this always lands
            // in the straight-bet state.
            EnterBetMode();
        }

        /// <summary>
        /// activeRaceData is set before the request goes out, so FormRetrieved and the progress
        /// callback can tell whether their race is still the active one.
        /// </summary>
        private void SetEventData(RaceData raceData)
        {
            activeRaceData = raceData;

            for (int i = 0; i < selectablesToDisableWhenLoading.Length; i++)
            {
                selectablesToDisableWhenLoading[i].interactable = false;
            }
            entryListCanvasGroup.SetCanvasActive(false);
            messagePanel.SetVisible(false);
            loadingPanel.SetVisible(true);
            
            // The progress lambda captures this raceData and only moves the bar while it is still
            // active. Progress from an older request therefore cannot drive the panel for a newer
            // race.
            EventDataManager.Instance.RequestFullRaceData(
                raceData.Id, 
                false, 
                FormRetrieved, 
                (float percent) => { if(activeRaceData == raceData) loadingPanel.UpdateProgress(percent); });
        }

        /// <summary>
        /// Responses are matched by event id against the active race. A reply for a race that was
        /// replaced or deactivated (activeRaceData null) is dropped. Entries are read from
        /// activeRaceData, not from the formData argument.
        /// </summary>
        private void FormRetrieved(string eventId, EventEntryData formData)
        {
            if (activeRaceData != null && string.Equals(activeRaceData.Id.EventId, eventId))
            {
                if (activeRaceData.HasEntryData())
                {
                    InitialiseHorseSummaries(activeRaceData);
                    entryListCanvasGroup.SetCanvasActive(true);
                    for (int i = 0; i < selectablesToDisableWhenLoading.Length; i++)
                    {
                        selectablesToDisableWhenLoading[i].interactable = true;
                    }
                }
                else
                {
                    // No entries: the message panel is shown, while the list stays hidden and the
                    // selectables stay disabled.
                    messagePanel.SetVisible(true);
                }

                loadingPanel.SetVisible(false);
            }
        }

        /// <summary>
        /// Only the top edge moves. The offsetMax y value is the distance of the top edge from its
        /// anchor, and x is kept unchanged.
        /// </summary>
        public void AdjustContentHeight(float heightAdjustment)
        {
            eventHeightContentRect.offsetMax = new Vector2(eventHeightContentRect.offsetMax.x, heightAdjustment);
        }

        /// <summary>
        /// Returns the bet-mode memory, the form grid settings and every listed selection group to
        /// their defaults, so the toggle buttons match the reset values.
        /// </summary>
        private void ResetViewVariables()
        {
            wasLastUsedBetModeExotic = false;

            ChangeExoticBetMode(BetType.Quinella, false);

            currentFormGridAnalysedOnly = false;
            currentFormGridDataView = UIFormGridHorse.FormGridDataView.Summary;
            currentFormGridDataType = UIFormGridHorse.FormGridDataType.Position;

            for (int i = 0; i < buttonSelectionGroupsToReset.Length; i++)
            {
                buttonSelectionGroupsToReset[i].ResetToDefault();
            }
        }

        /// <summary>
        /// Alternates between form grid and whichever bet mode was last used.
        /// </summary>
        public void ToggleBetFormGridMode()
        {
            if (stateMachine.CurrentState == stateFormGrid)
            {
                EnterBetMode();
            }
            else
            {
                EnterFormGridMode();
            }
        }

        public void EnterBetMode()
        {
            if (wasLastUsedBetModeExotic)
            {
                EnterExoticBetMode();
            }
            else
            {
                EnterStraightBetMode();
            }
        }

        public void EnterExoticBetMode()
        {
        }

        public void EnterStraightBetMode()
        {
            wasLastUsedBetModeExotic = false;
            stateMachine.ChangeState(stateStraightBets);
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

        private void ChangeExoticBetMode(BetType newBetType, bool enterExoticMode = true)
        {
        }

        /// <summary>
        /// The state change runs first so that the form grid enter callback shows its elements and
        /// widens the content. Then every pooled row, including hidden spares, receives the current
        /// view, data type and filter, so spares are ready if a later race needs them.
        /// </summary>
        public void EnterFormGridMode()
        {
            stateMachine.ChangeState(stateFormGrid);

            for (int i = 0; i < horseSummaryPool.Count; i++)
            {
                horseSummaryPool[i].EnterFormGridState(currentFormGridDataView, currentFormGridDataType, currentFormGridAnalysedOnly);
            }
        }

        public void SetFormGridViewToSummary()
        {
            currentFormGridDataView = UIFormGridHorse.FormGridDataView.Summary;
            // On small portrait the Summary view calls FormGridInactive, while the Packed, Weekly
            // and data-type setters call FormGridActive.
            if(ScreenManager.Instance.UILayout == UILayout.SmallPortrait)
            {
                FormGridInactive();
            }
            EnterFormGridMode();
        }

        public void SetFormGridViewToPacked()
        {
            currentFormGridDataView = UIFormGridHorse.FormGridDataView.Packed;
            if (ScreenManager.Instance.UILayout == UILayout.SmallPortrait)
            {
                FormGridActive();
            }
            EnterFormGridMode();
        }

        public void SetFormGridViewToWeekly()
        {
            currentFormGridDataView = UIFormGridHorse.FormGridDataView.Weekly;
            if (ScreenManager.Instance.UILayout == UILayout.SmallPortrait)
            {
                FormGridActive();
            }
            EnterFormGridMode();
        }

        public void ToggleFormGridAnalysedOnly()
        {
            SetFormGridAnalysedOnly(!currentFormGridAnalysedOnly);
        }

        public void SetFormGridAnalysedOnly(bool analysedOnly)
        {
            currentFormGridAnalysedOnly = analysedOnly;
            // Passes a localisation key to the text add-on: the filtered label when true, the
            // all-races label when false.
            formGridAnalysedOnlyText.SetText(currentFormGridAnalysedOnly ? "ui_FilteredRaces" : "ui_AllRaces");
            EnterFormGridMode();
        }

        public void SetFormGridDataType(int formGridDataTypeIndex)
        {
            // Casts the index without a range check. The values follow the order used by
            // SortHorseFormGridModeType: 0 is Position through 5 is Margin.
            currentFormGridDataType = (UIFormGridHorse.FormGridDataType)formGridDataTypeIndex;

            if (ScreenManager.Instance.UILayout == UILayout.SmallPortrait)
            {
                FormGridActive();
            }
            EnterFormGridMode();
        }

        /// <summary>
        /// Setting inFieldMode to true makes EndTutorial record the field-mode tutorial as done
        /// while a bet state is active.
        /// </summary>
        private void StateStraightBets_Enter(StateMachine stateMachine)
        {
            inFieldMode = true;
            for (int i = 0; i < straightBetElements.Length; ++i)
            {
                straightBetElements[i].SetActive(true);
            }

            // Every pooled row, active or spare, switches to straight-bet presentation.
            for (int i = 0; i < horseSummaryPool.Count; i++)
            {
                horseSummaryPool[i].EnterStraightBetMode();
            }
        }

        private void StateStraightBets_Exit(StateMachine stateMachine)
        {
            for (int i = 0; i < straightBetElements.Length; ++i)
            {
                straightBetElements[i].SetActive(false);
            }
        }

        private void StateExoticBets_Enter(StateMachine stateMachine)
        {
            inFieldMode = true;
            for (int i = 0; i < exoticBetElements.Length; ++i)
            {
                exoticBetElements[i].SetActive(true);
            }
        }

        private void StateExoticBets_Exit(StateMachine stateMachine)
        {
        }

        /// <summary>
        /// inFieldMode goes false, so a tutorial finished here records the grid-mode flag. Graph
        /// and horse-info screens are closed before the grid is shown.
        /// </summary>
        private void StateFormGrid_Enter(StateMachine stateMachine)
        {
            inFieldMode = false;
            ScreenManager.CloseScreen<ScreenGraphs>();
            ScreenManager.CloseScreen<ScreenHorseInformation>();

            for (int i = 0; i < formGridElements.Length; ++i)
            {
                formGridElements[i].SetActive(true);
            }

            UILayout uiLayout = ScreenManager.Instance.UILayout;
            if (uiLayout != UILayout.SmallPortrait)
            {
                eventWidthContentRect.SetWidth(contentExtendedWidth);
            }
        }

        /// <summary>
        /// Restores the normal width outside small portrait. On small portrait it turns off
        /// horizontal scrolling and raycasts on the viewport image.
        /// </summary>
        private void StateFormGrid_Exit(StateMachine stateMachine)
        {
            for (int i = 0; i < formGridElements.Length; ++i)
            {
                formGridElements[i].SetActive(false);
            }
            UILayout uiLayout = ScreenManager.Instance.UILayout;
            if (uiLayout != UILayout.SmallPortrait)
            {
                eventWidthContentRect.SetWidth(contentNormalWidth);
            }
            
            if (uiLayout == UILayout.SmallPortrait)
            {
                scrollView.horizontal = false;
                scrollView.viewport.GetComponent<Image>().raycastTarget = false;
            }
        }

        /// <summary>
        /// Example: HorseCount 10, Horses.Length 9 and a pool of 24. The pool grows by 10 - 24 =
        /// -14, which creates nothing. Nine rows are filled, rows 9 to 23 are hidden, and
        /// activeHorses becomes 9. The pool always ends at least HorseCount long, so activeHorses
        /// never exceeds its size.
        /// </summary>
        private void InitialiseHorseSummaries(RaceData raceData)
        {
            raceResultsData = null;
            boolArray = new bool[raceData.Horses.Length];
            CreatePooledSummaries(raceData.HorseCount - horseSummaryPool.Count);
            numberOfHorses = raceData.HorseCount;
            // Taking the minimum keeps the fill loop inside the Horses array when HorseCount
            // claims more runners than the array holds.
            int numHorseSummary = Mathf.Min(raceData.HorseCount, raceData.Horses.Length);

            int t = 0;
            activeHorses = numHorseSummary;
            for (; t < numHorseSummary; ++t)
            {
                UIHorseSummary horseSummary = horseSummaryPool[t];
                horseSummary.SetEntryData(raceData, raceData.Horses[t], oddsDisplayWin);
                horseSummary.gameObject.SetActive(true);
            }

            // Continues from where the fill loop stopped and hides every remaining spare,
            // including rows left showing by a previous, larger race.
            for (; t < horseSummaryPool.Count; ++t)
            {
                horseSummaryPool[t].gameObject.SetActive(false);
            }

            // The layout is marked dirty and resized before Height is read, so the scrollbar gets
            // the new content height minus 5.
            entryListParentLayout.SetLayoutDirty();
            entryListParentLayout.ResizeContent();

            var height = entryListParentLayout.Height;
            (entryListScrollRect.verticalScrollbar.transform as RectTransform).SetHeight(height -5f);
            // Results, odds and status watches start only after the rows exist. StatusUpdate is
            // then called once with the initial result, so finish positions appear without waiting
            // for the first status change.
            RaceResultData raceResult = RaceResultsManager.WatchRace(activeRaceData.Id.EventId);

            OddsManager oddsMan = OddsManager.Instance;
            oddsMan.WatchRaceForOdds(activeRaceData.Id, ShowHorseOdds, true);

            EventDataManager.SubscribeToEventStatusUpdate(StatusUpdate);
            StatusUpdate(raceData, raceResult);

            watchingRace = true;
        }

        /// <summary>
        /// Calls for any race other than the active one are ignored. Finish positions are only
        /// written after the event has jumped and a result exists, and only to rows active in the
        /// hierarchy. Each row's position is looked up by its horse's program number.
        /// </summary>
        private void StatusUpdate(RaceData raceData, RaceResultData raceResult)
        {
            if (activeRaceData != null && activeRaceData == raceData)
            {
                raceResultsData = raceResult;
                bool closedState = activeRaceData.Status.IsClosed();
                bool wasClosedState = activeRaceData.PreviousStatus.IsClosed();
                

                if (activeRaceData.HasEventJumped())
                {
                    for (int i = 0; i < horseSummaryPool.Count; i++)
                    {
                        UIHorseSummary horseSummary = ScreenRacing.Instance.horseList.horseSummaryPool[i];
                        if (horseSummary.gameObject.activeInHierarchy && raceResult != null)
                        {
                            horseSummary.SetFinishPosition(raceResult.GetHorsePosition(horseSummary.ActiveRaceHorse.ProgramNumber));
                        }
                    }
                }

                raceResultsData = raceResult;
            }
        }

        /// <summary>
        /// The three watchers are removed only if they were started. Clearing activeRaceData
        /// afterwards makes any late FormRetrieved, StatusUpdate or ShowHorseOdds call drop out at
        /// its race check.
        /// </summary>
        public void DeactivateRace(bool instant = false)
        {
            if (activeRaceData != null && watchingRace)
            {
                OddsManager.Instance.StopWatchingRaceForOdds(activeRaceData.Id, ShowHorseOdds);
                RaceResultsManager.StopWatchingRace(activeRaceData.Id.EventId);
                EventDataManager.UnsubscribeToEventStatusUpdate(StatusUpdate);
            }

            activeRaceData = null;
            watchingRace = false;

            canvasGroup.SetCanvasActive(false);

            UpdateHeaderToolbar(HeaderToolBar.ToolbarScreenState.OneButton);
        }


        /// <summary>
        /// Information returns to bet mode, FormGrid closes the graph and horse-info screens, and
        /// FormGridUpdate re-applies the grid settings to the active rows only.
        /// </summary>
        public void RaceSummaryClicked(UIRaceSummary uiRaceSummary, UIRaceSummary.EventType eventType)
        {
            switch (eventType)
            {
                case UIRaceSummary.EventType.Information:
                    EnterBetMode();
                    break;
                case UIRaceSummary.EventType.FormGrid:
                    {
                        ScreenManager.CloseScreen<ScreenGraphs>();
                        ScreenManager.CloseScreen<ScreenHorseInformation>();
                        break;
                    }
                case UIRaceSummary.EventType.FormGridUpdate:
                    UpdateHorseFormGridDisplay();
                    break;
            }
            
        }

        public void OpenFormFilterScreen()
        {
        }

        public void OpenRaceAnalyserScreen()
        {
            UpdateHeaderToolbar(HeaderToolBar.ToolbarScreenState.ThreeButtons);
        }

        /// <summary>
        /// Acts only in the form grid state. Each horse's form is walked in array order. Each
        /// filter call gets the previous entry's meeting date (today for the first) and the count
        /// of entries accepted so far. Afterwards, analysed-only is set to false, which re-enters
        /// form grid mode and refreshes the rows.
        /// </summary>
        private void ApplyFormFilter()
        {
            if (stateMachine.CurrentState == stateFormGrid)
            {
                RaceData raceData = activeRaceData;
                if (raceData != null && raceData.Horses != null) {
                    int horseCount = raceData.Horses.Length;
                    if (0 < horseCount)
                    {
                        RaceHorse raceHorse;
                        for (int horseIndex = 0; horseIndex < horseCount; ++horseIndex)
                        {
                            raceHorse = raceData.Horses[horseIndex];
                            DateTime nextFormDate = DateTime.Today;
                            int formCount = raceHorse.Form == null ? 0 : raceHorse.Form.Length;
                            int validStartsCount = 0;
                            HorseForm form;
                            for (int formIndex = 0; formIndex < formCount; ++formIndex)
                            {
                                form = raceHorse.Form[formIndex];
                                if (raceData.FormFilter.ApplyFilter(raceData, raceHorse, form, nextFormDate, validStartsCount))
                                    ++validStartsCount;
                                nextFormDate = form.MeetingDate;
                            }
                        }
                    }
                }
                SetFormGridAnalysedOnly(false);
            }
        }

        /// <summary>
        /// A null summary falls back to the first pooled row, which after a sort is whichever row
        /// sorted first. Clicks without both an active race and a horse are logged and ignored.
        /// </summary>
        public void HorseSummaryClicked(UIHorseSummary uiHorseSummary, UIHorseSummary.EventType eventType)
        {
            if (uiHorseSummary == null)
            {
                uiHorseSummary = horseSummaryPool[0];
            }

            activeHorseData = uiHorseSummary.ActiveRaceHorse;

            if (activeRaceData == null || activeHorseData == null)
            {
                TDebug.LogError("Attempting to interact with race horse without active race data.");
                return;
            }
            switch (eventType)
            {
                case UIHorseSummary.EventType.HorseForm:
                    {
                        UpdateHeaderToolbar(HeaderToolBar.ToolbarScreenState.ThreeButtons);
                        break;
                    }
                case UIHorseSummary.EventType.StraightBetPlaced:
                    {
                        ScreenManager.CloseScreen<ScreenGraphs>();
                        ScreenManager.CloseScreen<ScreenHorseInformation>();
                        EnterBetMode();
                        break;
                    }
                case UIHorseSummary.EventType.Graph:
                    {
                        ScreenManager.CloseScreen<ScreenHorseInformation>();
                        EnterBetMode();
                        UILayout uiLayout = ScreenManager.Instance.UILayout;
                        // On large landscape a graph is opened only the first time each horse is
                        // clicked in this race, tracked in boolArray. On small portrait it is
                        // refreshed on every click. GraphCreated is set in both cases.
                        if (uiLayout == UILayout.LargeLandscape && boolArray[activeHorseData.HorseArrayIndex] == false)
                        {
                            ScreenManager.RefreshScreen<ScreenGraphs>(new ScreenGraphs.OpenData(activeHorseData, activeRaceData));
                            boolArray[activeHorseData.HorseArrayIndex] = true;
                            ShowHorseGraph(activeHorseData);
                        }
                        else if ( uiLayout == UILayout.SmallPortrait)
                        {
                            ScreenManager.RefreshScreen<ScreenGraphs>(new ScreenGraphs.OpenData(activeHorseData, activeRaceData));
                            ShowHorseGraph(activeHorseData);
                        }

                        GraphCreated = true;
                        UpdateHeaderToolbar(HeaderToolBar.ToolbarScreenState.ThreeButtons);

                        break;
                    }

                    
                case UIHorseSummary.EventType.Builder:
                    ScreenManager.CloseScreen<ScreenGraphs>();
                    ScreenManager.CloseScreen<ScreenHorseInformation>();

                    UpdateHeaderToolbar(HeaderToolBar.ToolbarScreenState.ThreeButtons);

                    EnterBetMode();

                    
                    break;

                // On large landscape the view also returns to bet mode before the horse-info
                // screen is refreshed. On other layouts only the screen is refreshed.
                case UIHorseSummary.EventType.ShowEntryDetails:
                    {
                        ScreenManager.CloseScreen<ScreenGraphs>();

                        UpdateHeaderToolbar(HeaderToolBar.ToolbarScreenState.ThreeButtons);

                        UILayout uiLayout = ScreenManager.Instance.UILayout;
                        if (uiLayout == UILayout.LargeLandscape)
                        {
                            EnterBetMode();
                        }

                        ScreenManager.RefreshScreen<ScreenHorseInformation>(new ScreenHorseInformation.OpenData(activeHorseData, activeRaceData));
                        break;
                    }
                case UIHorseSummary.EventType.HorseFormCell:
                    {
                        ScreenManager.CloseScreen<ScreenGraphs>();
                        break;
                    }
            }
        }

        /// <summary>
        /// Updates the win/place label if present and pushes the mode to every pooled row. It
        /// re-sorts only when sorting by displayed odds, because that key depends on
        /// oddsDisplayWin.
        /// </summary>
        private void RefreshOddsDisplay()
        {
            if (oddsDisplayedText != null)
            {
                oddsDisplayedText.SetText(oddsDisplayWin ? "ui_Win" : "ui_Place");
            }

            for (int i = 0; i < horseSummaryPool.Count; i++)
            {
                horseSummaryPool[i].SetSingleOddsDisplayedMode(oddsDisplayWin);
            }

            if (sortMode == SortMode.DisplayedOdds)
            {
                SortHorseListOrdered((int)sortMode, sortReversed);
            }
        }

        private void DefaultVendorChangedCallback(params OddVendor[] vendors)
        {
            if (IsSortedByOdds(sortMode))
            {
                SortHorseListOrdered((int)sortMode, sortReversed);
            }
        }

        /// <summary>
        /// Builds the graph title the same way as the comparison target: "ProgramNumber - Name", or
        /// just the name when there is no program number. For example, program "3" gives "3 - "
        /// followed by the name. If any pooled graph already carries that title, no new graph is
        /// started; otherwise a coroutine builds one under the graphs screen content.
        /// </summary>
        public void ShowHorseGraph(RaceHorse raceHorse)
        {
            GraphManager graphMan = GraphManager.Instance;

            for (int i = 0; i < graphMan.LineGraphPool.Count; i++)
            {
                string uiTitle;
                if (string.IsNullOrEmpty(raceHorse.ProgramNumber))
                {
                    uiTitle = raceHorse.Name;
                }
                else
                {
                    uiTitle = raceHorse.ProgramNumber + " - " + raceHorse.Name;
                }

                if (graphMan.LineGraphPool[i].GetComponentInChildren<WMG_Axis_Graph>().graphTitleString == uiTitle)
                {
                    return;
                }
            }

            StartCoroutine(graphMan.CreateHorseFormGraph(ScreenManager.GetScreen<ScreenGraphs>().Content.transform, raceHorse));
        }

        public void ShowHorseFormGrid(bool show = true)
        {
            
        }

        /// <summary>
        /// Limited to active rows, unlike EnterFormGridMode, which also updates the hidden spares.
        /// </summary>
        private void UpdateHorseFormGridDisplay()
        {
            for (int i = 0; i < activeHorses; ++i)
            {
                horseSummaryPool[i].EnterFormGridState(currentFormGridDataView, currentFormGridDataType, currentFormGridAnalysedOnly);
            }
        }
        /// <summary>
        /// Odds for any other event are ignored. The first preferred vendor id selects win odds and
        /// the second selects place odds. Each vendor's array is indexed by HorseNumber - 1. For
        /// example, horse 5 reads index 4, provided both activeHorses and 5 are within that array's
        /// length; otherwise that odds value stays null.
        /// </summary>
        private void ShowHorseOdds(EventOdds raceOdds, int[] preferedOddVendorIds)
        {
            RaceData raceData = activeRaceData;
            if(raceData == null || raceData.Id.EventId != raceOdds.EventId)
            {
                return;
            }

            int win = preferedOddVendorIds[0];
            int place = preferedOddVendorIds[1];

            bool sortingOdds = false;

            for (int i = 0; i < activeHorses; ++i)
            {
                if (horseSummaryPool[i].ActiveRaceHorse != null)
                {
                    int tabNum = horseSummaryPool[i].ActiveRaceHorse.HorseNumber;

                    EntryOdds winOdds = null;
                    if (raceOdds.Odds.ContainsKey(win) && activeHorses <= raceOdds.Odds[win].Length && tabNum <= raceOdds.Odds[win].Length)
                    {
                        winOdds = raceOdds.Odds[win][tabNum - 1];
                    }

                    EntryOdds placeOdds = null;
                    if (raceOdds.Odds.ContainsKey(place) && activeHorses <= raceOdds.Odds[place].Length && tabNum <= raceOdds.Odds[place].Length)
                    {
                        placeOdds = raceOdds.Odds[place][tabNum - 1];
                    }

                    // A horse counts as scratched when its program number is in the scratchings
                    // list. A change from the row's current scratched state forces a re-sort so
                    // the row moves to or from the end.
                    bool scratched = raceOdds.Scratchings != null && raceOdds.Scratchings.Contains(horseSummaryPool[i].ActiveRaceHorse.ProgramNumber);
                    if(horseSummaryPool[i].ActiveRaceHorse.IsScratched != scratched)
                    {
                        sortingOdds = true;
                    }

                    horseSummaryPool[i].UpdateOdds(winOdds, placeOdds, scratched);
                }
            }

            if(sortingOdds || IsSortedByOdds(sortMode))
            {
                SortHorseListOrdered(sortMode, sortReversed);
            }
        }

        /// <summary>
        /// True for the displayed-odds mode and the four vendor-slot modes, the same group that
        /// IncrementHorseSortingIndex skips over.
        /// </summary>
        private bool IsSortedByOdds(SortMode sortMode)
        {
            switch(sortMode)
            {
                case SortMode.DisplayedOdds:
                case SortMode.WinSlot1:
                case SortMode.PlaceSlot1:
                case SortMode.WinSlot2:
                case SortMode.PlaceSlot2:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Cycles fieldMode Odds then Form, wrapping at Count. Both directions close the graph and
        /// horse-info screens. On small portrait the form key is shown only in Form mode (index 1).
        /// </summary>
        public void SwitchFieldMode()
        {
            var profile = ProfileManager.Active;
            int index = ((int)fieldMode) + 1;
            if (index >= (int)FieldMode.Count)
            {
                index = (int)FieldMode.Default;
            }
            fieldMode = (FieldMode)index;

            ScreenManager.CloseScreen<ScreenGraphs>();
            ScreenManager.CloseScreen<ScreenHorseInformation>();

            // Sets Form Key To Top Right
            if (ScreenManager.Instance.UILayout == UILayout.SmallPortrait)
            {
                FormGridKey.gameObject.SetActive(index == 1);
            }

            // Puts The Right Column Type To The Grid Type In The Toolbar
            if (index == (int)FieldMode.Form)
            {
                UpdateHeaderToolbar(HeaderToolBar.ToolbarScreenState.ThreeButtons);
                SwappedOnce = true;
                
                // Listeners are cleared before one is added, so each click on the text box or
                // blocker advances exactly one tutorial, never both or twice.
                tutorialTextBox.onClick.RemoveAllListeners();
                screenBlockerButton.onClick.RemoveAllListeners();
                tutorialTextBox.onClick.AddListener(ShowGridModeTutorialText);
                screenBlockerButton.onClick.AddListener(ShowGridModeTutorialText);
                if (profile != null && !profile.HasDoneGridModeTutorial)
                {
                    ShowGridModeTutorialText();
                }
            }
            // Puts The Right Column Type As Odds Toggle And Brings Up The Odds Mode Side.
            else if (index == (int)FieldMode.Default)
            {
                inFieldMode = true;
                // Returning to Odds mode resets the grid labels to Position and Summary. The
                // stored grid settings themselves are not changed here.
                formGridTypeText.SetText("ui_Position");
                formGridViewText.SetText("ui_Summary");
                if (ScreenManager.Instance.UILayout == UILayout.SmallPortrait)
                {
                    if (SwappedOnce) // Logic for back and forth toggle on mobile;
                    {
                        FormGridInactive();
                        // A horizontal scrollbar value of exactly 1 is moved to 0.9; any other
                        // value is left as it is.
                        if (scrollBarHorizontal.value == 1)
                        {
                            scrollBarHorizontal.value = 0.9f;
                        }
                        if (formGridContent.GetWidth() > GridWidth)
                        {
                            formGridContent.SetWidth(GridWidth); // Resets Content Width So All Collumns Show;
                        }
                        tutorialTextBox.onClick.RemoveAllListeners();
                        screenBlockerButton.onClick.RemoveAllListeners();
                        tutorialTextBox.onClick.AddListener(ShowFieldModeTutorialText);
                        screenBlockerButton.onClick.AddListener(ShowFieldModeTutorialText);
                        if (profile != null && !profile.HasDoneFieldModeTutorial)
                        {
                            ShowFieldModeTutorialText();
                        }
                    }
                }
                // Runs on every layout after the small portrait block. The tutorial buttons
                // therefore always end up pointing at the field-mode tutorial in Odds mode, even
                // on the first switch, before SwappedOnce is set.
                UpdateHeaderToolbar(HeaderToolBar.ToolbarScreenState.TwoButtons);

                tutorialTextBox.onClick.RemoveAllListeners();
                screenBlockerButton.onClick.RemoveAllListeners();
                tutorialTextBox.onClick.AddListener(ShowFieldModeTutorialText);
                screenBlockerButton.onClick.AddListener(ShowFieldModeTutorialText);
            }
        }

        /// <summary>
        /// Acts only when eventData is the active race instance. swapToExoticMode switches active
        /// rows into the exotic presentation for betType; false only refreshes their selections.
        /// </summary>
        public void RefreshExoticBetDisplay(RaceData eventData, BetType betType, bool swapToExoticMode = true)
        {        
            if (activeRaceData == eventData)
            {
                for (int i = 0; i < activeHorses; ++i)
                {
                    if (swapToExoticMode)
                    {
                        horseSummaryPool[i].EnterExoticBetMode(betType);
                    }
                    else
                    {
                        horseSummaryPool[i].RefreshExoticBetSelection(betType);
                    }
                }
            }
        }

        public void ToggleOddsDisplay()
        {
            oddsDisplayWin = !oddsDisplayWin;

            RefreshOddsDisplay();
        }

        /// <summary>
        /// Steps the mode forwards or backwards, wrapping at both ends and skipping the four slot
        /// modes. Forwards from DisplayedOdds (1) goes 2, 3, 4, 5 (all skipped) and lands on
        /// JockeyName (6). Backwards from HorseNo (0) gives -1, which wraps to BarrierNo (9). The
        /// current direction is kept.
        /// </summary>
        public void IncrementHorseSortingIndex(bool forwards)
        {
            int m = (int)sortMode;
            bool validSortingIndex = true;

            do
            {
                validSortingIndex = true;
                m = forwards ? m + 1 : m - 1;

                if (m >= (int)SortMode.Count)
                {
                    m = (int)SortMode.First;
                }

                if(m < (int)SortMode.First)
                {
                    m = (int)SortMode.Count - 1;
                }

                if (m == (int)SortMode.WinSlot1 || m == (int)SortMode.PlaceSlot1 || m == (int)SortMode.WinSlot2 || m == (int)SortMode.PlaceSlot2)
                {
                    validSortingIndex = false;
                }

            } while (!validSortingIndex);

            SortHorseListOrdered(m, sortReversed);
        }

        /// <summary>
        /// Maps a view index to its setter. An index matching no case leaves the view unchanged but
        /// still rewrites the label from the current view, for example "ui_Packed".
        /// </summary>
        public void SortHorseFormGridMode(int m)
        {
            switch (m)
            {
                case ((int)UIFormGridHorse.FormGridDataView.Summary):
                    SetFormGridViewToSummary();
                    break;
                case ((int)UIFormGridHorse.FormGridDataView.Packed):
                    SetFormGridViewToPacked();
                    break;
                case ((int)UIFormGridHorse.FormGridDataView.Weekly):
                    SetFormGridViewToWeekly();
                    break;
            }
            if (formGridViewText != null)
            {
                formGridViewText.SetText("ui_" + (currentFormGridDataView).ToString());
            }
            
        }
        /// <summary>
        /// Each listed index calls SetFormGridDataType with that same number, so the result equals
        /// passing the index straight through. Values outside 0 to 5 change nothing but the label
        /// refresh.
        /// </summary>
        public void SortHorseFormGridModeType(int m)
        {
            switch (m)
            {
                case ((int)UIFormGridHorse.FormGridDataType.Position):
                    SetFormGridDataType(0);
                    break;
                case ((int)UIFormGridHorse.FormGridDataType.Distance):
                    SetFormGridDataType(1);
                    break;
                case ((int)UIFormGridHorse.FormGridDataType.Weight):
                    SetFormGridDataType(2);
                    break;
                case ((int)UIFormGridHorse.FormGridDataType.Condition):
                    SetFormGridDataType(3);
                    break;
                case ((int)UIFormGridHorse.FormGridDataType.Region):
                    SetFormGridDataType(4);
                    break;
                case ((int)UIFormGridHorse.FormGridDataType.Margin):
                    SetFormGridDataType(5);
                    break;
            }
            if (formGridTypeText != null)
            {
                formGridTypeText.SetText("ui_" + (currentFormGridDataType).ToString());
            }
        }

        public void ToggleSortOrder()
        {
            SortHorseListOrdered((int)sortMode, !sortReversed);
        }

        /// <summary>
        /// Choosing the current mode again flips the direction. Choosing a different mode keeps the
        /// existing direction; for example, Weight descending followed by HorseName gives HorseName
        /// descending.
        /// </summary>
        public void SortHorseList(int newSortMode)
        {
            bool reverseOrder = (int)sortMode == newSortMode ? !sortReversed : sortReversed;
            SortHorseListOrdered(newSortMode, reverseOrder);
        }

        public void SortHorseListOrdered(SortMode m, bool reverseOrder)
        {
            SortHorseListOrdered((int)m, reverseOrder);
        }

        /// <summary>
        /// Only the leading active rows are sorted; spares are cut off and appended afterwards.
        /// Every key is broken by TabNo and then ProgramNumber. Reversing flips the whole sorted
        /// list, tie-breakers included. The mode and direction are stored even when the order is
        /// unchanged, and the labels are refreshed from them.
        /// </summary>
        public void SortHorseListOrdered(int m, bool reverseOrder)
        {
            if (activeRaceData == null)
                return;

            SortMode sortingMode = (SortMode)m;

            List<UIHorseSummary> activeSourceList = horseSummaryPool.GetRange(0, activeHorses);
            List<UIHorseSummary> inactiveSourceList = horseSummaryPool.GetRange(activeHorses, horseSummaryPool.Count - activeHorses);
            // A mode with no case here, such as Count passed as an int, leaves the active rows in
            // their current order.
            switch (sortingMode)
            {
                case SortMode.HorseNo:
                    {
                        activeSourceList = activeSourceList.OrderBy(h => h.TabNo).ThenBy(h => h.ProgramNumber).ToList();
                        break;
                    }
                case SortMode.DisplayedOdds:
                    {
                        activeSourceList = activeSourceList.OrderBy(h => oddsDisplayWin ? h.OddsSlot1Win : h.OddsSlot1Place).ThenBy(h => h.TabNo).ThenBy(h => h.ProgramNumber).ToList();
                        break;
                    }
                case SortMode.WinSlot1:
                    {
                        activeSourceList = activeSourceList.OrderBy(h => h.OddsSlot1Win).ThenBy(h => h.TabNo).ThenBy(h => h.ProgramNumber).ToList();
                        break;
                    }
                case SortMode.PlaceSlot1:
                    {
                        activeSourceList = activeSourceList.OrderBy(h => h.OddsSlot1Place).ThenBy(h => h.TabNo).ThenBy(h => h.ProgramNumber).ToList();
                        break;
                    }
                case SortMode.WinSlot2:
                    {
                        activeSourceList = activeSourceList.OrderBy(h => h.OddsSlot2Win).ThenBy(h => h.TabNo).ThenBy(h => h.ProgramNumber).ToList();
                        break;
                    }
                case SortMode.PlaceSlot2:
                    {
                        activeSourceList = activeSourceList.OrderBy(h => h.OddsSlot2Place).ThenBy(h => h.TabNo).ThenBy(h => h.ProgramNumber).ToList();
                        break;
                    }
                case SortMode.HorseName:
                    {
                        activeSourceList = activeSourceList.OrderBy(h => h.HorseName).ThenBy(h => h.TabNo).ThenBy(h => h.ProgramNumber).ToList();
                        break;
                    }
                case SortMode.JockeyName:
                    {
                        activeSourceList = activeSourceList.OrderBy(h => h.JockeyName).ThenBy(h => h.TabNo).ThenBy(h => h.ProgramNumber).ToList();
                        break;
                    }
                case SortMode.Weight:
                    {
                        activeSourceList = activeSourceList.OrderBy(h => h.Weight).ThenBy(h => h.TabNo).ThenBy(h => h.ProgramNumber).ToList();
                        break;
                    }
                case SortMode.BarrierNo:
                    {
                        activeSourceList = activeSourceList.OrderBy(h => h.BarrierNo).ThenBy(h => h.TabNo).ThenBy(h => h.ProgramNumber).ToList();
                        break;
                    }
            }

            if (reverseOrder)
            {
                activeSourceList.Reverse();
            }

            sortReversed = reverseOrder;
            sortMode = sortingMode;

            if (sortTypeText != null)
            {
                sortTypeText.SetText("ui_SortBy_" + sortMode.ToString());
            }

            if (sortOrderText != null)
            {
                sortOrderText.SetText(reverseOrder ? "ui_SortBy_Desc" : "ui_SortBy_Asc");
            }

            // i advances only past rows that are not scratched, and the loop runs activeHorses
            // times, so each row is examined once. Example: A, B (scratched), C. A gives i = 1; B
            // is moved to the end, giving A, C, B with i still 1; C gives i = 2. Scratched rows
            // keep their relative order and end up last, whichever direction was chosen.
            if (sortMode != SortMode.Count)
            {
                int i = 0;
                for (int n = 0; n < activeHorses; ++n)
                {
                    UIHorseSummary h = activeSourceList[i];

                    if (h.ActiveRaceHorse.IsScratched)
                    {
                        activeSourceList.RemoveAt(i);
                        activeSourceList.Add(h);
                        h.transform.SetSiblingIndex(activeHorses - 1);
                    }
                    else
                    {
                        ++i;
                    }
                }
            }

            // Active rows come first, then spares, and this becomes the new pool. Indices below
            // activeHorses still mean the current race's rows.
            activeSourceList.AddRange(inactiveSourceList);
            horseSummaryPool = activeSourceList;

            // Sibling indices are rewritten to match the list order, so the on-screen order
            // follows horseSummaryPool exactly.
            int t = 0;
            int count = 0;
            for (int n = activeSourceList.Count; t < n; ++t)
            {
                activeSourceList[t].transform.SetSiblingIndex(count++);
            }

            entryListParentLayout.SetLayoutDirty();
        }

        public void ButtonBetSlipClicked()
        {
            ScreenManager.CloseScreen<ScreenGraphs>();

            ScreenManager.CloseScreen<ScreenGraphs>();
        }

        public void ReturnToMeetingView()
        {
            StartCoroutine(ReturnToMeetingViewCoroutine());
        }

        /// <summary>
        /// Waits 0.1 seconds of scaled game time, then asks the parent racing screen set in Start
        /// to deactivate the meeting.
        /// </summary>
        private IEnumerator ReturnToMeetingViewCoroutine()
        {
            yield return new WaitForSeconds(0.1f);
            parentRacingScreen.ButtonEvent_DeactivateMeeting();
        }

        /// <summary>
        /// Only rows that are active and enabled change selection. The race's flagged-horse
        /// notification is sent once after the loop.
        /// </summary>
        public void ToggleAllSelections(bool selected)
        {
            for (int i = 0; i < horseSummaryPool.Count; i++)
            {
                if(horseSummaryPool[i].isActiveAndEnabled) horseSummaryPool[i].SetHorseSelected(selected);
            }
            activeRaceData.FlaggedHorsesChanged();
            
            
        }

        /// <summary>
        /// Logs and waits one second per step while the value is above zero. Starting at 10 gives
        /// ten logs, 10 down to 1; starting at 2.5 logs 2.5, 1.5 and 0.5.
        /// </summary>
        public IEnumerator StartCountdown(float countdownValue = 10)
        {
            float currentCountdownValue = countdownValue;
            while (currentCountdownValue > 0)
            {
                UnityEngine.Debug.Log("Countdown: " + currentCountdownValue);
                yield return new WaitForSeconds(1.0f);
                currentCountdownValue--;
            }
        }

        /// <summary>
        /// Returns to bet mode and shows the race button only when a racing screen is passed in.
        /// </summary>
        public void ButtonShowRaceDetails(ScreenRacing screenRacing)
        {
            if (screenRacing != null)
            {
                EnterBetMode();
                UpdateHeaderToolbar(HeaderToolBar.ToolbarScreenState.ThreeButtons);
            }
            
        }

        /// <summary>
        /// Shows the race button only when the given screen has an active race; otherwise an error
        /// is logged and the toolbar is left as is.
        /// </summary>
        public void ButtonEvent_ShowOddsComparator(ScreenRacing screenRacing)
        {
            if (screenRacing.ActiveRaceData != null)
            {
                
                UpdateHeaderToolbar(HeaderToolBar.ToolbarScreenState.ThreeButtons);
            }
            else
            {
                UnityEngine.Debug.LogError("Can't open odds comparison if theres no active race!");
            }
            
        }

        public void ShowBetCalculator_OnClick()
        {
            ScreenManager.CloseScreen<ScreenGraphs>();
            ScreenManager.CloseScreen<ScreenHorseInformation>();
        }

        private void FormGridActive()
        {
        }

        private void FormGridInactive()
        {
        }

        private void UpdateColors()
        {
            if(raceResultsData != null)
            {
                StatusUpdate(activeRaceData, raceResultsData);
            }
        }

        /// <summary>
        /// OneButton hides both buttons, and TwoButtons shows the meetings button while hiding the
        /// race button. ThreeButtons shows the race button and leaves the meetings button as it
        /// already was.
        /// </summary>
        public void UpdateHeaderToolbar(HeaderToolBar.ToolbarScreenState currentScreen)
        {
            var player = ProfileManager.Active;

            if (parentRacingScreen != null)
            {
                switch (currentScreen)
                {
                    case HeaderToolBar.ToolbarScreenState.OneButton:
                        parentRacingScreen.headerToolbar.meetingsButton.gameObject.SetActive(false);
                        parentRacingScreen.headerToolbar.raceButton.gameObject.SetActive(false);
                        break;
                    case HeaderToolBar.ToolbarScreenState.TwoButtons:
                        parentRacingScreen.headerToolbar.meetingsButton.gameObject.SetActive(true);
                        parentRacingScreen.headerToolbar.raceButton.gameObject.SetActive(false);
                        break;
                    case HeaderToolBar.ToolbarScreenState.ThreeButtons:
                        parentRacingScreen.headerToolbar.raceButton.gameObject.SetActive(true);
                        break;
                }
            }
        }

        /// <summary>
        /// Pages 0 to 7 each show the matching localisation key and then increment the page. Only
        /// page 0 opens the box and the blocker. The counter reads the new index over 8, so page 0
        /// shows "1 / 8". The ninth click, at index 8, ends the tutorial.
        /// </summary>
        public void ShowFieldModeTutorialText()
        {
            if (tutorialTextIndex == 0)
            {
                meetingsListTutorialText.SetText("ui_HelpScreen_FieldMode_" + tutorialTextIndex);
                tutorialTextBox.gameObject.SetActive(true);
                screenBlocker.enabled = true;
                tutorialTextIndex++;
                panelCounterText.SetText(string.Format("{0} / {1}", tutorialTextIndex, 8));
            }
            else if (tutorialTextIndex == 1)
            {
                meetingsListTutorialText.SetText("ui_HelpScreen_FieldMode_" + tutorialTextIndex);
                tutorialTextIndex++;
                panelCounterText.SetText(string.Format("{0} / {1}", tutorialTextIndex, 8));
            }
            else if (tutorialTextIndex == 2)
            {
                meetingsListTutorialText.SetText("ui_HelpScreen_FieldMode_" + tutorialTextIndex);
                tutorialTextIndex++;
                panelCounterText.SetText(string.Format("{0} / {1}", tutorialTextIndex, 8));
            }
            else if (tutorialTextIndex == 3)
            {
                meetingsListTutorialText.SetText("ui_HelpScreen_FieldMode_" + tutorialTextIndex);
                tutorialTextIndex++;
                panelCounterText.SetText(string.Format("{0} / {1}", tutorialTextIndex, 8));
            }
            else if (tutorialTextIndex == 4)
            {
                meetingsListTutorialText.SetText("ui_HelpScreen_FieldMode_" + tutorialTextIndex);
                tutorialTextIndex++;
                panelCounterText.SetText(string.Format("{0} / {1}", tutorialTextIndex, 8));
            }
            else if (tutorialTextIndex == 5)
            {
                meetingsListTutorialText.SetText("ui_HelpScreen_FieldMode_" + tutorialTextIndex);
                tutorialTextIndex++;
                panelCounterText.SetText(string.Format("{0} / {1}", tutorialTextIndex, 8));
            }
            else if (tutorialTextIndex == 6)
            {
                meetingsListTutorialText.SetText("ui_HelpScreen_FieldMode_" + tutorialTextIndex);
                tutorialTextIndex++;
                panelCounterText.SetText(string.Format("{0} / {1}", tutorialTextIndex, 8));
            }
            else if (tutorialTextIndex == 7)
            {
                meetingsListTutorialText.SetText("ui_HelpScreen_FieldMode_" + tutorialTextIndex);
                tutorialTextIndex++;
                panelCounterText.SetText(string.Format("{0} / {1}", tutorialTextIndex, 8));
            }
            else if (tutorialTextIndex == 8)
            {
                EndTutorial();
            }
        }

        /// <summary>
        /// Same pattern as the field tutorial, with four pages and a counter over 4; index 4 ends
        /// it. The page counter is shared, so an index above 4 left over from field-mode pages
        /// matches no branch here and the click changes nothing.
        /// </summary>
        public void ShowGridModeTutorialText()
        {
            if (tutorialTextIndex == 0)
            {
                meetingsListTutorialText.SetText("ui_HelpScreen_GridMode_" + tutorialTextIndex);
                tutorialTextBox.gameObject.SetActive(true);
                screenBlocker.enabled = true;
                tutorialTextIndex++;
                panelCounterText.SetText(string.Format("{0} / {1}", tutorialTextIndex, 4));
            }
            else if (tutorialTextIndex == 1)
            {
                meetingsListTutorialText.SetText("ui_HelpScreen_GridMode_" + tutorialTextIndex);
                tutorialTextIndex++;
                panelCounterText.SetText(string.Format("{0} / {1}", tutorialTextIndex, 4));
            }
            else if (tutorialTextIndex == 2)
            {
                meetingsListTutorialText.SetText("ui_HelpScreen_GridMode_" + tutorialTextIndex);
                tutorialTextIndex++;
                panelCounterText.SetText(string.Format("{0} / {1}", tutorialTextIndex, 4));
            }
            else if (tutorialTextIndex == 3)
            {
                meetingsListTutorialText.SetText("ui_HelpScreen_GridMode_" + tutorialTextIndex);
                tutorialTextIndex++;
                panelCounterText.SetText(string.Format("{0} / {1}", tutorialTextIndex, 4));
            }
            else if (tutorialTextIndex == 4)
            {
                EndTutorial();
            }
        }

        /// <summary>
        /// Both branches hide the overlay and reset the shared page counter. inFieldMode at the
        /// moment of ending decides which profile flag is recorded: the field-mode flag in bet
        /// states and Odds mode, the grid-mode flag after the form grid state set it false.
        /// </summary>
        public void EndTutorial()
        {
            var player = ProfileManager.Active;
            if (inFieldMode)
            {
                screenBlocker.enabled = false;
                tutorialTextBox.gameObject.SetActive(false);
                tutorialTextIndex = 0;

                if (player != null && !player.HasDoneFieldModeTutorial)
                {
                    player.SetHasDoneFieldModeTutorial(true);
                }
            }
            else
            {
                screenBlocker.enabled = false;
                tutorialTextBox.gameObject.SetActive(false);
                tutorialTextIndex = 0;

                if (player != null && !player.HasDoneGridModeTutorial)
                {
                    player.SetHasDoneGridModeTutorial(true);
                }
            }
        }
    }
}
