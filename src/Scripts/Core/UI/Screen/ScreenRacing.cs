/*
 * Runs the racing screen. It switches between the meetings-by-date and next-races views, tracks
 * which meeting and race are active, and steps through the meetings help text. Start picks the
 * first view from the active profile and sends header toolbar clicks to ToolbarButtonClicked. When
 * a new meeting is chosen, ActivateRace updates the header and jump-time text, selects the meeting
 * and hands MeetingActivated to the meetings list as a callback that fills the horse list.
 * DeactivateRace, the back button and the toolbar Meetings button clear that state. Each
 * registered RaceFlagCheck is checked again against every race that is activated.
 */
using System;
using System.Collections.Generic;
using Briteto.ContentLibrary;
using Briteto.ContentLibrary.UIModule;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
    /// <summary>
    /// A singleton, so other components reach one shared racing screen. It implements IScreen, but
    /// Open and Close have empty bodies.
    /// </summary>
    public class ScreenRacing : Singleton<ScreenRacing>, IScreen
    {


        [Header("Scene Objects")]
        [SerializeField]
        private BritetoTextMeshProAddOn racingHeaderText = null;

        [SerializeField]
        private BritetoTextDateTimeArgument racingHeaderDateArg = null;

        [SerializeField]
        private GameObject raceJumpTimePanel = null;

        [SerializeField]
        private EventJumpsInText raceJumpTimeText = null;

        [SerializeField]
        private BritetoTextMeshProAddOn raceViewModeButtonText = null;

        [SerializeField]
        private GameObject raceViewModeButton = null;

        /// <summary>
        /// Indexed by the RaceViewMode value, so the array order must match the enum:
        /// MeetingsByDate at index 0, Next10Races at index 1.
        /// </summary>
        [SerializeField]
        private RacingView[] viewModes = null;

        [SerializeField]
        public UIMeetingsList meetingsList = null;

        [SerializeField]
        private RectTransform activatedMeetingTransform = null;

        [SerializeField]
        public UIHorseList horseList = null;

        [SerializeField]
        public CanvasGroup meetingGroup = null;

        [SerializeField]
        public UIHorseSummary horseSummary = null;

        [SerializeField]
        private GameObject backButton = null;

        [SerializeField]
        private ScreenHistoricalBetsGraph screenHistoricalBetsGraph = null;

        [Header("Colors")]
        [ObsoleteAttribute]
        public Color Default = Color.white;
        [ObsoleteAttribute]
        public Color Within2h = Color.yellow;
        [ObsoleteAttribute]
        public Color Within1h = new Color(1f, 0.6f, 0f);
        [ObsoleteAttribute]
        public Color Within15m = new Color(1f, 0.34117648f, 0.23137255f);
        [ObsoleteAttribute]
        public Color JustJumped = Color.red;
        [ObsoleteAttribute]
        public Color Jumped = Color.gray;

        [Header("Tutorial")]
        [SerializeField]
        private Image screenBlocker = null;

        [SerializeField]
        private Image[] interactionArrows = null;

        [SerializeField]
        private GameObject tutorialTextBox = null;

        [SerializeField]
        private BritetoTextMeshProAddOn meetingsListTutorialText = null;

        [SerializeField]
        private BritetoTextMeshProAddOn panelCounterText = null;

        [SerializeField] private GameObject welcomePanel = null;

        public HeaderToolBar headerToolbar = null;
        /// <summary>
        /// The toggle and button-label code step through these values by adding or subtracting one
        /// and wrap at First and Count. First is an alias of MeetingsByDate, so Count equals 2.
        /// </summary>
        public enum RaceViewMode
        {
            First,
            MeetingsByDate = First,
            Next10Races,

            Count
        }
        /// <summary>
        /// Count means no view has been shown yet. The first SetVeiwMode call then skips disabling
        /// an old view, because Count fails the array bounds check.
        /// </summary>
        private RaceViewMode currentViewMode = RaceViewMode.Count;
        /// <summary>
        /// Saved when SetVeiwMode is called with enteringRace, and read back once when
        /// usePreviousViewMode is set.
        /// </summary>
        private RaceViewMode previousViewMode = RaceViewMode.Count;

        [SerializeField]
        [Tooltip("The type of Canvas this screen should be childed to on instantiation")]
        protected ScreenManager.CanvasType canvasParent = ScreenManager.CanvasType.Count;
        /// <summary>
        /// Set only when ActivateRace takes a new meeting, and cleared by DeactivateRace. While it
        /// is true, SetVeiwMode leaves the header alone and the Help button picks a horse-list
        /// tutorial.
        /// </summary>
        public bool raceActive = false;
        /// <summary>
        /// The next meetings help page to show, from 0 to 7; a value of 8 makes the next call end
        /// the tutorial.
        /// </summary>
        private int tutorialTextIndex = 0;
        /// <summary>
        /// A one-shot flag. It makes the next SetVeiwMode call go back to previousViewMode instead
        /// of the requested mode, and is cleared at the end of that call.
        /// </summary>
        private bool usePreviousViewMode = false;

        public UIMeetingSummary                 ActivatedMeetingUIElement = null;
        public UIMeetingSummaryRaceButton      ActivatedRaceUIElement    = null;
        public MeetingData                      ActiveMeetingData => (null != ActivatedMeetingUIElement) ? ActivatedMeetingUIElement.MeetingData : null;
        public RaceData                         ActiveRaceData => (null != ActivatedMeetingUIElement) ? ActivatedRaceUIElement.RaceData : null;
        public RaceHorse                        ActiveRaceHorse { get; private set; }

        protected bool isOpen = false;
        public bool IsOpen => isOpen;
        public ScreenManager.CanvasType CanvasParent => canvasParent;
        public MonoBehaviour MonoBehaviour => this;

        /// <summary>
        /// Filled through AddRaceFlagCheckObject. Each entry gets DoCheck with the race data every
        /// time ActivateRace succeeds.
        /// </summary>
        private List<RaceFlagCheck> raceFlagCheckObjects = new List<RaceFlagCheck>();

        protected override void Awake()
        {
            base.Awake();
            // Hides every view canvas up front, so only the view chosen in Start ends up visible.
            if(viewModes != null)
            {
                for(int i = 0; i < viewModes.Length; ++i)
                {
                    viewModes[i].SetCanvasActive(false);
                }
            }
        }

        protected void Start()
        {
            // Resets the horse list before any race is chosen. DeactivateRace later passes false
            // here instead.
            horseList.DeactivateRace(true);
            Profile profile = ProfileManager.Active;
            if(profile != null)
            {
                // The stored default is cast straight to the enum. A stored value of 2 (Count)
                // makes SetVeiwMode do nothing, and any larger value enables no canvas.
                SetVeiwMode((RaceViewMode)profile.DefaultViewMode);
                // The welcome panel appears only on first login. The flag is saved right away, so
                // the panel won't show again.
                if(profile.HasLoggedInBefore == false)
                {
                    welcomePanel.SetActive(true);
                    profile.SetHasLoggedInBefore(true);
                } 
                else
                {
                    welcomePanel.SetActive(false);
                }


            } else
            {
                // With no active profile, the screen falls back to the meetings view.
                SetVeiwMode(RaceViewMode.MeetingsByDate);
            }

            headerToolbar.RegisterButtonEvents(ToolbarButtonClicked);
        }


        protected override void OnEnable()
        {
        }

        protected override void OnDisable()
        {
        }



        /// <summary>
        /// The race button is stored before the branches, so every path replaces it, the error path
        /// included. Reselecting inside the active meeting refreshes the race right away. A
        /// different meeting needs both arguments non-null and gets a full activation.
        /// </summary>
        public void ActivateRace(UIMeetingSummary meetingSummary, UIMeetingSummaryRaceButton race)
        {
            ActivatedRaceUIElement = race;

            // The meetings list is already in place for this meeting, so the horse list is filled
            // directly instead of through the callback.
            if(ActivatedMeetingUIElement == meetingSummary)
            {
                MeetingActivated();

                raceJumpTimeText.SetRace(race.RaceData);

                for(int i = 0; i < raceFlagCheckObjects.Count; i++)
                {
                    raceFlagCheckObjects[i].DoCheck(ActivatedRaceUIElement.RaceData);
                }

            } else if(meetingSummary != null && race != null)
            {
                if(ActivatedMeetingUIElement != null)
                {
                    // Deselects the old meeting before it is replaced, so only one summary stays
                    // selected.
                    ActivatedMeetingUIElement.Select(false, true);
                }
                ActivatedMeetingUIElement = meetingSummary;

                DateTime meetingDate = meetingSummary.MeetingDate.Date;
                // Builds a localisation key from the weekday name in the current culture, for
                // example ui_Saturday_short for a Saturday under an English culture.
                string date = $"ui_{meetingDate:dddd}_short";

                // The {1} slot gets an empty string here. racingHeaderDateArg is given the meeting
                // date a few lines below.
                racingHeaderText.SetText("{0} - " + date + ", {1}", meetingSummary.MeetingData.Track.Name, string.Empty);

                raceJumpTimePanel.SetActive(true);

                raceJumpTimeText.SetRace(race.RaceData);

                racingHeaderDateArg.SetDate(meetingDate);

                meetingSummary.Select(true, true);

                // The height adjustment from the meeting's race list is applied to the horse list
                // before the meetings list moves.
                float adjustment = meetingSummary.GetRaceListHeightAdjustment();
                horseList.AdjustContentHeight(adjustment);

                // MeetingActivated is passed as a callback. On this path the horse list is filled
                // and the back button shown only when the meetings list calls it.
                meetingsList.ActivateMeeting(activatedMeetingTransform, MeetingActivated);

                for(int i = 0; i < raceFlagCheckObjects.Count; i++)
                {
                    raceFlagCheckObjects[i].DoCheck(ActivatedRaceUIElement.RaceData);
                }

                // Only the new-meeting path sets this flag. Reselecting inside the same meeting
                // keeps the current value.
                raceActive = true;
            } else
            {
                Debug.LogError("Unhandled! Trying to activate race that is not selected?");
            }
        }

        /// <summary>
        /// Clears the UI only when both a meeting and a race are stored. raceActive is reset in
        /// every case.
        /// </summary>
        public void DeactivateRace()
        {
            if(ActivatedMeetingUIElement != null && ActivatedRaceUIElement != null)
            {
                raceJumpTimeText.ClearData();

                horseList.DeactivateRace(false);
                meetingsList.DeactivateMeeting(null);

                ActivatedMeetingUIElement = null;
                ActivatedRaceUIElement = null;
            }
            raceActive = false;
        }

        /// <summary>
        /// Shared by both ActivateRace paths, and needs ActivatedRaceUIElement to be set first.
        /// </summary>
        private void MeetingActivated()
        {

            horseList.ActivateRace(ActivatedRaceUIElement.RaceData);
            backButton.SetActive(true);

        }

        public void Open(object data = null)
        {

        }

        public void Close()
        {
        }

        /// <summary>
        /// Showing the toggle button also hides and clears the jump-time panel. Hiding the button
        /// leaves that panel as it is.
        /// </summary>
        public void SetViewModeButtonVisiblility(bool visible)
        {
            raceViewModeButton.SetActive(visible);

            if(visible == true)
            {
                raceJumpTimePanel.SetActive(false);
                raceJumpTimeText.ClearData();
            }
        }

        /// <summary>
        /// With keepCanvas false, the views are rebuilt even if the mode has not changed. With
        /// keepCanvas true, both canvas swaps are skipped and only the stored mode and labels
        /// change. Example: from MeetingsByDate, a call with Next10Races disables view 0 and
        /// enables view 1. It then sets the header key ui_Next10Races_title and the button key
        /// ui_MeetingsByDate_view.
        /// </summary>
        public void SetVeiwMode(RaceViewMode viewMode, bool enteringRace = false, bool keepCanvas = false)
        {
            if(viewMode != RaceViewMode.Count)
            {
                if(viewMode != currentViewMode || enteringRace || !keepCanvas)
                {
                    if (null != viewModes && (int)currentViewMode < viewModes.Length && (int)currentViewMode >= 0 && !keepCanvas)
                    {
                        viewModes[(int)currentViewMode].SetCanvasActive(false);
                        viewModes[(int)currentViewMode].DisableView(false);
                    }

                    if(enteringRace)
                    {
                        // Captured before currentViewMode is overwritten, so it holds the mode
                        // that was showing when the race was entered.
                        previousViewMode = currentViewMode;
                    }

                    if(usePreviousViewMode)
                    {
                        // The requested viewMode is ignored for the canvas swap in this case.
                        currentViewMode = previousViewMode;
                    } else
                    {
                        currentViewMode = viewMode;
                    }

                    if (null != viewModes && (int)currentViewMode < viewModes.Length && (int)currentViewMode >= 0 && !keepCanvas)
                    {
                        viewModes[(int)currentViewMode].SetCanvasActive(true);
                        viewModes[(int)currentViewMode].EnableView(false);
                    }
                }

                // Swap header and Button Labels
                RaceViewMode buttonViewMode = currentViewMode + 1;
                // The button offers the next mode. From Next10Races, adding one gives Count, which
                // wraps back to First.
                if(RaceViewMode.Count == buttonViewMode)
                {
                    buttonViewMode = RaceViewMode.First;
                }


                if (!raceActive)
                {
                    // Uses the viewMode argument, not currentViewMode, so a restore from
                    // previousViewMode titles the header with the requested mode.
                    racingHeaderText.SetText(GetStringCode(viewMode, true), true);
                }

                raceViewModeButtonText.SetText(GetStringCode(buttonViewMode, false), false);

                if (usePreviousViewMode)
                {
                    usePreviousViewMode = false;
                }
            }
        }

        private string GetStringCode(RaceViewMode viewMode, bool isTitleText)
        {
            // Produces keys such as ui_Next10Races_title or ui_MeetingsByDate_view from the enum
            // name.
            return $"ui_{viewMode.ToString()}_{(isTitleText ? "title" : "view")}";
        }

        /// <summary>
        /// DeactivateRace runs first, so raceActive is false by the time SetVeiwMode writes the
        /// header. The flag is set just before SetVeiwMode, so the view goes back to the one saved
        /// on entering the race.
        /// </summary>
        public void ButtonEvent_DeactivateMeeting()
        {
            DeactivateRace();
            ScreenManager.CloseAllScreens();
            usePreviousViewMode = true;
            SetVeiwMode(currentViewMode);
            SetViewModeButtonVisiblility(true);
            backButton.SetActive(false);
        }

        public void ButtonEvent_ShowOddsComparator()
        {
            if(null != ActiveRaceData)
            {
                // This only switches the header toolbar to its three-button state.
                horseList.UpdateHeaderToolbar(HeaderToolBar.ToolbarScreenState.ThreeButtons);
                Debug.Log("Called ButtonEvent_ShowOddsComparator");
            } else
            {
                Debug.LogError("Can't open odds comparison if theres no active race!");
            }
        }

        /// <summary>
        /// Does nothing when playerBets is null. Otherwise the graph is built by a coroutine on
        /// this component, inside the historical bets screen's content transform. The default
        /// trackName is a localisation key.
        /// </summary>
        public void ShowBetGraph(List<PlayerBets> playerBets, int intervalOverride = 0, string trackName = "ui_HistoricalBets_AllTracks")
        {
            GraphManager graphManager = Singleton<GraphManager>.Instance;

            if (null != playerBets)
            {
                StartCoroutine(graphManager.CreateHistoricalBetsGraph(screenHistoricalBetsGraph.contentTransform, playerBets, intervalOverride, trackName));
            }
        }

        public void ButtonEvent_ToggleRaceViewMode(bool forwards)
        {
            // Example: going backwards from MeetingsByDate gives -1, which wraps to Next10Races.
            // Going forwards from Next10Races gives Count, which wraps to MeetingsByDate.
            RaceViewMode viewMode = currentViewMode + (forwards == true ? 1 : -1);
            if(viewMode >= RaceViewMode.Count)
            {
                viewMode = RaceViewMode.MeetingsByDate;
            }
            if(viewMode < RaceViewMode.First)
            {
                viewMode = RaceViewMode.Next10Races;
            }
            // Uses the default arguments, so the old canvas is always swapped out for the new one.
            SetVeiwMode(viewMode);
        }

        public void AddRaceFlagCheckObject(RaceFlagCheck raceFlagCheck)
        {
            // The same object can be added twice and is then checked twice per activation.
            raceFlagCheckObjects.Add(raceFlagCheck);
        }

        public void RemoveRaceFlagCheckObject(RaceFlagCheck raceFlagCheck)
        {
            // List.Remove drops only the first matching entry.
            raceFlagCheckObjects.Remove(raceFlagCheck);
        }




        /// <summary>
        /// Each call shows page tutorialTextIndex, then moves the index forward. Only page 0 also
        /// turns on the screen blocker and the text box. The counter reads 1 / 8 after the first
        /// page and 8 / 8 after page 7. The ninth call ends the tutorial.
        /// </summary>
        public void ShowMeetingsTutorialText()
        {
            switch(tutorialTextIndex)
            {
                case 0:
                    meetingsListTutorialText.SetText("ui_HelpScreen_Meetings_" + tutorialTextIndex.ToString());
                    screenBlocker.enabled = true;
                    tutorialTextBox.SetActive(true);
                    tutorialTextIndex++;
                    panelCounterText.SetText(string.Format("{0} / {1}", tutorialTextIndex, 8));
                    break;
                case 1:
                    meetingsListTutorialText.SetText("ui_HelpScreen_Meetings_" + tutorialTextIndex.ToString());
                    tutorialTextIndex++;
                    panelCounterText.SetText(string.Format("{0} / {1}", tutorialTextIndex, 8));
                    break;
                case 2:
                    meetingsListTutorialText.SetText("ui_HelpScreen_Meetings_" + tutorialTextIndex.ToString());
                    tutorialTextIndex++;
                    panelCounterText.SetText(string.Format("{0} / {1}", tutorialTextIndex, 8));
                    break;
                case 3:
                    meetingsListTutorialText.SetText("ui_HelpScreen_Meetings_" + tutorialTextIndex.ToString());
                    tutorialTextIndex++;
                    panelCounterText.SetText(string.Format("{0} / {1}", tutorialTextIndex, 8));
                    break;
                case 4:
                    meetingsListTutorialText.SetText("ui_HelpScreen_Meetings_" + tutorialTextIndex.ToString());
                    tutorialTextIndex++;
                    panelCounterText.SetText(string.Format("{0} / {1}", tutorialTextIndex, 8));
                    break;
                case 5:
                    meetingsListTutorialText.SetText("ui_HelpScreen_Meetings_" + tutorialTextIndex.ToString());
                    tutorialTextIndex++;
                    panelCounterText.SetText(string.Format("{0} / {1}", tutorialTextIndex, 8));
                    break;
                case 6:
                    meetingsListTutorialText.SetText("ui_HelpScreen_Meetings_" + tutorialTextIndex.ToString());
                    tutorialTextIndex++;
                    panelCounterText.SetText(string.Format("{0} / {1}", tutorialTextIndex, 8));
                    break;
                case 7:
                    meetingsListTutorialText.SetText("ui_HelpScreen_Meetings_" + tutorialTextIndex.ToString());
                    tutorialTextIndex++;
                    panelCounterText.SetText(string.Format("{0} / {1}", tutorialTextIndex, 8));
                    break;
                case 8:
                    EndTutorial();
                    break;
            }
        }

        /// <summary>
        /// Resets the index to 0, so the next Help click starts from the first page. Completion is
        /// stored on the profile when one is active.
        /// </summary>
        public void EndTutorial()
        {
            Profile profile = ProfileManager.Active;

            screenBlocker.enabled = false;
            tutorialTextBox.SetActive(false);
            tutorialTextIndex = 0;

            if (profile != null)
            {
                if (profile.HasDoneMeetingTutorial == false)
                {
                    profile.SetHasDoneMeetingTutorial(true);
                }
            }
        }

        /// <summary>
        /// Event types other than these three are ignored.
        /// </summary>
        public void ToolbarButtonClicked(HeaderToolBar header, HeaderToolBar.EventType eventType)
        {
            switch(eventType)
            {
                case HeaderToolBar.EventType.Meetings:
                    // Unlike ButtonEvent_DeactivateMeeting, this does not set usePreviousViewMode,
                    // so the view mode and back button stay as they are.
                    DeactivateRace();
                    SetViewModeButtonVisiblility(true);
                    ScreenManager.CloseAllScreens();

                    break;
                case HeaderToolBar.EventType.Race:
                    horseList.EnterBetMode();
                    ScreenManager.CloseAllScreens();
                    horseList.UpdateHeaderToolbar(HeaderToolBar.ToolbarScreenState.TwoButtons);

                    break;
                case HeaderToolBar.EventType.Help:
                    // Help is ignored while the graphs or horse information screen is open.
                    // Otherwise the tutorial is picked by whether a race is active and whether the
                    // horse list is in field mode.
                    if(ScreenManager.IsScreenOpen<ScreenGraphs>() == false && ScreenManager.IsScreenOpen<ScreenHorseInformation>() == false)
                    {
                        if (raceActive && horseList.inFieldMode)
                        {
                            horseList.ShowFieldModeTutorialText();
                        } else if (raceActive && horseList.inFieldMode == false)
                        {
                            horseList.ShowGridModeTutorialText();
                        }
                        else
                        {
                            ShowMeetingsTutorialText();
                        }
                    }
                    break;
            }
        }
        public void ButtonEvent_OpenHitoricalBetsGraph()
        {
        }

        /// <summary>
        /// Refreshes only the pooled horse summaries that are active in the hierarchy, then the
        /// active race button. ActivatedRaceUIElement must therefore be set.
        /// </summary>
        public void SetHorsesJustJumped(bool hasJumped)
        {
            UIHorseSummary horseSummary;
            for (int i = 0; i < horseList.horseSummaryPool.Count; i++)
            {
                horseSummary = horseList.horseSummaryPool[i];
                if (horseSummary.gameObject.activeInHierarchy)
                {
                    horseSummary.RefreshStyleAndColors();
                }
            }
            ActivatedRaceUIElement.RefreshColor();
        }
    }
}
