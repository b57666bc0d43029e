/*
 * Builds and maintains a scrolling list of race meetings: a header separator, eleven pooled
 * upcoming-race rows, then meeting summaries grouped under one separator per meeting date. Awake
 * creates the header and the pool and subscribes to new-meeting and event-status notifications.
 * Start asks EventDataManager for the current meetings. Each downloaded meeting then flows through
 * NewMeetingDownloaded, which creates or updates its summary, files it in sortedMeetingList,
 * attaches it to a dated separator and refreshes the upcoming rows. The order of
 * sortedMeetingList, offset past the pooled rows, sets each row's sibling index, and OnDestroy
 * removes both subscriptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Briteto.ContentLibrary;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
    public class MeetingsView : RacingView
    {
        #region Declarations

        /// <summary>
        /// Delay in seconds (one hour) that AllMeetingsDownloaded waits before its scheduled call
        /// to RequestNewMeetings.
        /// </summary>
        private const float SCEONDS_BETWEEN_MEETING_CHECK = 3600f;
        /// <summary>
        /// Number of upcoming races requested from EventDataManager; the pool holds one extra row
        /// for the most recently jumped race, so rows run from 0 to 10.
        /// </summary>
        private const int MAXIMUM_UPCOMING_EVENT_COUNT = 10;

        private           Vector2 originalMeetingPosition = Vector2.zero;
        
        [Header("Prefabs")]
        [SerializeField] private UIMeetingSummaryUpdated meetingSummaryPrefab = null;
        [SerializeField] private UIUpcomingSummaryUpdated upcomingSummaryPrefab = null;
        [SerializeField] private UIMeetingSeparatorUpdated meetingSeparatorPrefab = null;

        [Header("Scene Objects")]
        [SerializeField] private EasyLayoutHelper layout = null;
        [SerializeField] private RectTransform contentRect = null;
        [SerializeField] private ScrollRect scrollRect = null;
        [SerializeField] public CanvasGroup noSubscriptionPanel = null;

        /// <summary>
        /// Filled by EventDataManager.PopulateUpcomingRacesArray and passed by ref, so the manager
        /// may also replace it; element i is shown in pooled row i + 1.
        /// </summary>
        RaceData[] upcomingEvents = new RaceData[MAXIMUM_UPCOMING_EVENT_COUNT];

        /// <summary>
        /// Keys order every row that follows the pooled upcoming rows; values are either separators
        /// or meeting summaries, so a row's index here plus the pool offset gives its sibling
        /// index.
        /// </summary>
        private SortedList<MeetingDataSortingInfo, UnityEngine.Object> sortedMeetingList = new SortedList<MeetingDataSortingInfo, UnityEngine.Object>(new MeetingDataSortingComparer());

        /// <summary>
        /// One separator per meeting date, plus the header created in Awake; separators are looked
        /// up by SortDate.
        /// </summary>
        private List<UIMeetingSeparatorUpdated> meetingSeparators = new List<UIMeetingSeparatorUpdated>();
        
        private List<UIUpcomingSummaryUpdated> upcomingSummaryList = new List<UIUpcomingSummaryUpdated>();

        private List<UIMeetingSummaryUpdated> meetingSummaries = new List<UIMeetingSummaryUpdated>();

        /// <summary>
        /// While this is set, NewMeetingDownloaded postpones reinitialising that summary and
        /// AllMeetingsDownloaded skips its automatic scroll.
        /// </summary>
        private UIMeetingSummaryUpdated selectedMeeting = null;

        private RaceData lastJumpedEvent = null;
        
        /// <summary>
        /// Ensures the instant scroll to today happens only after the first completed download.
        /// </summary>
        private bool initialMeetingsDownloaded;
        private int downloadedUpcomingMeetings;
        
        /// <summary>
        /// Handle to the running scroll tween, so that a new scroll can stop it first.
        /// </summary>
        private Coroutine meetingTransitionRoutine = null;
        private Coroutine panelTransition = null;

        /// <summary>
        /// Every row is instantiated under the layout's transform, and scrolling moves this
        /// transform's anchored position.
        /// </summary>
        private RectTransform meetingsParentTransform
        {
            get { return layout.transform as RectTransform; }
        }
        #endregion

        #region Base Methods
        protected override void Awake()
        {
            base.Awake();

            // The header separator is created before the pooled rows, so those rows follow it
            // among the children.
            UIMeetingSeparatorUpdated allUpcomingSeparator = UtilityGameObject.InstantiatePrefab(meetingSeparatorPrefab, meetingsParentTransform);
            // Repeated after every instantiation so that the no-subscription panel stays the last
            // child and draws over the rows.
            noSubscriptionPanel.transform.SetAsLastSibling();
            MeetingDataSortingInfo sortingInfo = allUpcomingSeparator.InitialiseAndCreateSortingInfo(DateTime.MinValue, this, "ui_next10Races_title", false, true);
            meetingSeparators.Add(allUpcomingSeparator);
            sortedMeetingList.Add(sortingInfo, allUpcomingSeparator);
            
            // Creates the eleven upcoming rows and adds the meeting and status subscriptions that
            // OnDestroy removes.
            CreatePooledUpcomingSummaries();
        }

        private void Start()
        {
            // The request is skipped when no EventDataManager instance exists.
            EventDataManager instance = EventDataManager.Instance;

            if(instance != null)
                instance.RequestCurrentMeetings();
        }

        protected override void OnDestroy()
        {
            EventDataManager.UnsubscribeToNewMeetingAvaliable(NewMeetingDownloaded);
            EventDataManager.UnsubscribeToEventStatusUpdate(EventStatusUpdated);
            
            base.OnDestroy();
        }
        #endregion

        #region Screen Transitions
        /// <summary>
        /// Completion callback for off-screen slides; it only clears the handle, so
        /// StopPanelTransition won't try to stop a transition that has already finished.
        /// </summary>
        private void DisableCanvasGroup()
        {
            panelTransition = null;
        }

        private void StopPanelTransition()
        {
            if(panelTransition != null)
                TransitionManager.StopTransition(panelTransition);

            panelTransition = null;
        }

        /// <summary>
        /// Slides the content horizontally by animating its anchors from their current values, so
        /// an interrupted slide carries on from where it stopped. Off screen, the anchors become
        /// (-1,0)-(0,1), one full width to the left; on screen, they return to (0,0)-(1,1). Both
        /// branches append a handler that clears panelTransition after the caller's callback runs.
        /// </summary>
        public void TransitionContent(bool transitionOffScreen, float duration = 0f, Action finishedCallback = null)
        {
            // Stops any slide in progress before the start anchors are read.
            StopPanelTransition();
            Vector2 startMinAnchor = contentRect.anchorMin;
            Vector2 startMaxAnchor = contentRect.anchorMax;

            Vector2 desiredMinAnchor = Vector2.zero;
            Vector2 desiredMaxAnchor = Vector2.zero;

            Action localFinishedCallback = finishedCallback;

            if(transitionOffScreen)
            {
                desiredMinAnchor = new Vector2(-1, 0f);
                desiredMaxAnchor = new Vector2(0, 1f);
                localFinishedCallback += DisableCanvasGroup;
            }
            else
            {
                desiredMinAnchor = new Vector2(0, 0);
                desiredMaxAnchor = new Vector2(1, 1f);
                localFinishedCallback += () => panelTransition = null;
            }

            // Drives a value from 0 to 1 over the given duration with square-root easing and
            // applies it to both anchor corners.
            panelTransition = TransitionManager.StartTransition((lerpValue) =>
            {
                contentRect.anchorMin = Vector2.Lerp(startMinAnchor, desiredMinAnchor, (float)lerpValue);
                contentRect.anchorMax = Vector2.Lerp(startMaxAnchor, desiredMaxAnchor, (float)lerpValue);
            }, 0f, 1f, duration, TransitionManager.TransitionSquareRoot, onTransitionEnd: localFinishedCallback);
        }

        /// <summary>
        /// Matches on MeetingDate.Date, so date must carry no time part; for example, a date at
        /// 14:30 never matches.
        /// </summary>
        public void ToggleExpandedMeetings(DateTime date, bool expand)
        {
            for(int i = meetingSummaries.Count, j = 0; j < i; j++)
            {
                UIMeetingSummaryUpdated meetingSummary = meetingSummaries[j];

                if(meetingSummary.MeetingData.MeetingDate.Date == date)
                {
                    meetingSummary.ExpandSummary(expand);
                    layout.SetLayoutDirty();
                }
            }
        }

        /// <summary>
        /// Selects the race in the first meeting whose Id contains it, setting selectedMeeting
        /// directly instead of toggling it as SelectMeeting does. Nothing happens when no loaded
        /// meeting matches.
        /// </summary>
        public void SelectedUpcomingRace(RaceData upcomingRaceData)
        {
            for(int i = 0; i < meetingSummaries.Count; i++)
            {
                if(upcomingRaceData.Id.IsOfMeeting(meetingSummaries[i].MeetingData.Id))
                {
                    selectedMeeting = meetingSummaries[i];
                    UIMeetingSummaryRaceButtonUpdated raceButton = selectedMeeting.GetRaceButton(upcomingRaceData.Id.EventNumber);
                    selectedMeeting.SelectRace(raceButton);
                    break;
                }
            }
        }
        
        /// <summary>
        /// Returns the first summary whose meeting contains eventId, or null when none does.
        /// </summary>
        public UIMeetingSummaryUpdated FindMeetingSummary(EventIdentifier eventId)
        {
            UIMeetingSummaryUpdated result = null;
            
            for(int i = 0; i < meetingSummaries.Count; i++)
            {
                if(eventId.IsOfMeeting(meetingSummaries[i].MeetingData.Id))
                {
                    result = meetingSummaries[i];
                    break;
                }
            }
            return result;
        }

        #endregion

        #region MEETINGS

        /// <summary>
        /// Separators are matched by exact equality of SortDate.
        /// </summary>
        private UIMeetingSeparatorUpdated FindSeparatorForMeeting(MeetingDataSortingInfo meetingSortInfo)
        {
            return meetingSeparators.Find(x => x.SortDate == meetingSortInfo.SortDate);
        }

        /// <summary>
        /// Returns the separator for the meeting's date, creating it if needed, and adds one
        /// meeting reference to it. A new separator starts expanded only when its date is today and
        /// both the application settings and the active profile report an active premium
        /// subscription.
        /// </summary>
        private UIMeetingSeparatorUpdated CheckMeetingSeparatorsForMeeting(MeetingDataSortingInfo meetingSortInfo, bool hasNextRace)
        {
            UIMeetingSeparatorUpdated separator = FindSeparatorForMeeting(meetingSortInfo);
            
            if(separator == null)
            {
                bool expanded = meetingSortInfo.SortDate.Date == DateTime.Now.Date &&
                                GameManager.Instance.ApplicationSettings.HasPremiumSubscription &&
                                ProfileManager.Active?.UserAccountDetails?.IsPremiumSubscriptionActive == true;
                
                separator = UtilityGameObject.InstantiatePrefab(meetingSeparatorPrefab, meetingsParentTransform);
                noSubscriptionPanel.transform.SetAsLastSibling();
                MeetingDataSortingInfo newSortingInfo = separator.InitialiseAndCreateSortingInfo(meetingSortInfo.SortDate, this, string.Empty, expanded);
                meetingSeparators.Add(separator);
                sortedMeetingList.Add(newSortingInfo, separator);
                
                // A new separator's sibling index is its sorted index plus 11, which skips the
                // pooled rows; for example, sorted index 3 gives 3 + 10 + 1 = 14.
                int index = sortedMeetingList.IndexOfValue(separator);
                separator.transform.SetSiblingIndex(index + MAXIMUM_UPCOMING_EVENT_COUNT + 1);
                
                layout.SetLayoutDirty();
            }
            
            separator.AddMeetingRef(hasNextRace);
            return separator;
        }

        /// <summary>
        /// Reference-counted: the separator is removed from both lists, detached, deactivated and
        /// destroyed only when its last meeting leaves.
        /// </summary>
        private void RemoveMeetingFromSeparator(UIMeetingSeparatorUpdated separator)
        {
            separator.RemMeetingRef();

            if(separator.MeetingCount == 0)
            {
                meetingSeparators.Remove(separator);
                sortedMeetingList.Remove(separator.SortingInfo);
                separator.transform.SetParent(null);
                separator.gameObject.SetActive(false);
                Destroy(separator);
                layout.SetLayoutDirty();
            }
        }

        /// <summary>
        /// Re-fetches stale meeting data from DatabaseManager and sends it through the same path as
        /// a downloaded meeting.
        /// </summary>
        public void UpdateMeetingDataForSummary(UIMeetingSummary meetingSummary)
        {
            if(meetingSummary.MeetingData.HasUpdate)
            {
                MeetingData data = DatabaseManager.Instance.GetMeetingData(meetingSummary.MeetingData.Id.MeetingId);
                NewMeetingDownloaded(data);
            }
        }
        
        /// <summary>
        /// Creates or updates the summary for one meeting. A new meeting is instantiated and
        /// sorted. Changed data for a known meeting is re-sorted only if its date changed, and it
        /// is skipped entirely while that meeting is selected. The same data object triggers only
        /// the upcoming refresh, and null input is ignored.
        /// </summary>
        private void NewMeetingDownloaded(MeetingData meetingData)
        {
            // Set only for newly created summaries, from the return value of Initialise; a
            // re-sorted meeting reports false to its separator.
            bool meetingHasNextRace = false;

            if(meetingData != null)
            {
                // Meetings are matched by Id, so a fresh data object for a known meeting updates
                // its existing summary.
                UIMeetingSummaryUpdated currentMeetingSummary = meetingSummaries.Find(x => x.MeetingData.Id == meetingData.Id);
                MeetingDataSortingInfo newSortingInfo = null;
                bool sorted = false;

                if(currentMeetingSummary == null)
                {
                    currentMeetingSummary = UtilityGameObject.InstantiatePrefab(meetingSummaryPrefab, meetingsParentTransform);
                    noSubscriptionPanel.transform.SetAsLastSibling();
                    meetingHasNextRace = currentMeetingSummary.Initialise(meetingData, this, layout, scrollRect);
                    meetingSummaries.Add(currentMeetingSummary);
                    newSortingInfo = meetingData.CreateMeetingDataSortingInfo();
                    sortedMeetingList.Add(newSortingInfo, currentMeetingSummary);
                    sorted = true;
                }
                else if(currentMeetingSummary.MeetingData != meetingData)
                {
                    FF7Debug.Log($"Meeting {meetingData.Id.MeetingId} has new data.");
                    
                    if(selectedMeeting == currentMeetingSummary)
                    {
                        FF7Debug.Log($"...Meeting currently activated. Don't reinitialise yet");
                    }
                    else
                    {
                        // A date change moves the meeting: its old sorted entry and its reference
                        // on the old date's separator are dropped, then it is re-added under a new
                        // sorting key.
                        if(meetingData.MeetingDate != currentMeetingSummary.MeetingData.MeetingDate)
                        {
                            // The old key must be read before RemoveAt, because it is what locates
                            // the old separator.
                            int index = sortedMeetingList.IndexOfValue(currentMeetingSummary);
                            UIMeetingSeparatorUpdated separator = FindSeparatorForMeeting(sortedMeetingList.Keys[index]);
                            
                            sortedMeetingList.RemoveAt(index);
                            RemoveMeetingFromSeparator(separator);

                            newSortingInfo = meetingData.CreateMeetingDataSortingInfo();
                            sortedMeetingList.Add(newSortingInfo, currentMeetingSummary);
                            sorted = true;
                        }

                        currentMeetingSummary.Initialise(meetingData, this, layout, scrollRect, true);
                    }
                }

                if(sorted)
                {
                    // Order the meeting in the list //
                    int index = sortedMeetingList.IndexOfValue(currentMeetingSummary);
                    // Offsets the sorted index by the number of pooled upcoming rows; for example,
                    // index 2 with 11 rows gives sibling index 13.
                    currentMeetingSummary.transform.SetSiblingIndex(index + upcomingSummaryList.Count);

                    // Separate the meetings by date //
                    UIMeetingSeparatorUpdated separator = CheckMeetingSeparatorsForMeeting(newSortingInfo, meetingHasNextRace);
                    
                    // New or moved summaries take their expanded state from their date separator.
                    currentMeetingSummary.ExpandSummary(separator.Selected, true);
                    
                    layout.SetLayoutDirty();
                }

                // Runs for every non-null meeting, since new data can change which races are
                // upcoming.
                RefreshUpcomingRacesDisplay();
            }
        }
        
        /// <summary>
        /// Schedules RequestNewMeetings by name after the check interval. On the first completion,
        /// if the user hasn't selected a meeting, it jumps to today's meetings without animation.
        /// </summary>
        private void AllMeetingsDownloaded()
        {
            Invoke("RequestNewMeetings", SCEONDS_BETWEEN_MEETING_CHECK);
            
            if(!initialMeetingsDownloaded && selectedMeeting == null)
            {
                initialMeetingsDownloaded = true;
                ScrollToMeetingsToday(true);
            }
        }
        
        private void ScrollToMeetingsToday(bool instant = false)
        {
            // Does nothing when no separator exists for today.
            UIMeetingSeparatorUpdated today = meetingSeparators.Find(x => x.SortDate == DateTime.Today.Date);

            if(null != today)
            {
                if(meetingTransitionRoutine != null)
                {
                    TransitionManager.StopTransition(meetingTransitionRoutine);
                    meetingTransitionRoutine = null;
                }

                // Negates the separator's y offset within the parent; for example, a separator at
                // y = -1200 moves the parent to y = 1200.
                float yPosition = ((RectTransform)today.transform).anchoredPosition.y;

                Vector2 targetPosition = new Vector2(0f, -yPosition);

                if(instant)
                {
                    meetingsParentTransform.anchoredPosition = targetPosition;
                    return;
                }

                Vector2 startPosition = meetingsParentTransform.anchoredPosition;

                // Otherwise tweens over 0.5 s with smooth easing and clears the handle when the
                // tween ends.
                meetingTransitionRoutine = TransitionManager.StartTransition((position) =>
                {
                    meetingsParentTransform.anchoredPosition = (Vector2)position;
                }, startPosition, targetPosition, 0.5f, TransitionManager.TransitionSmooth, onTransitionEnd: () => meetingTransitionRoutine = null);
            }

        }
        
        /// <summary>
        /// Toggles the selection: choosing the already-selected summary again clears it.
        /// </summary>
        public void SelectMeeting(UIMeetingSummaryUpdated meetingSummary, bool instant = false)
        {
            if(selectedMeeting != meetingSummary)
            {
                selectedMeeting = meetingSummary;
                TDebug.Log("Selected Meeting", meetingSummary);
            }
            else
            {
                selectedMeeting = null;
            }
        }

        /// <summary>
        /// Returns a summary to its list state: it is expanded or collapsed to match its date
        /// separator, its race content is moved under targetParent at zero offset, and its active
        /// race button is cleared. Nothing happens when meetingSummary is null.
        /// </summary>
        public void DeactivateMeeting(Action meetingDeactivatedCallback = null, UIMeetingSummaryUpdated meetingSummary = null, Transform targetParent = null)
        {
            if(meetingSummary != null)
            {
                for(int i = meetingSeparators.Count, j = 0; j < i; j++)
                {
                    UIMeetingSeparatorUpdated meetingSeparator = meetingSeparators[j];

                    // Compares the separator's SortDate with the full MeetingDate, not with its
                    // Date part.
                    if(meetingSeparator != null && meetingSeparator.SortDate == meetingSummary.MeetingData.MeetingDate)
                    {
                        meetingSummary.ExpandSummary(meetingSeparator.Selected, true);
                    }
                }

                meetingSummary.RaceContentTransform.SetParent(targetParent);
                meetingSummary.RaceContentTransform.anchoredPosition = Vector2.zero;
                meetingSummary.ResetActiveRaceButton();
            }
        }

        #endregion MEETINGS

        #region UPCOMING
        /// <summary>
        /// Builds the pool only while the list is empty, but adds the subscriptions on every call.
        /// </summary>
        private void CreatePooledUpcomingSummaries(int count = MAXIMUM_UPCOMING_EVENT_COUNT + 1)
        {
            if(upcomingSummaryList.Count <= 0)
            {
                for(int i = 0; i < count; i++)
                {
                    UIUpcomingSummaryUpdated instance = UtilityGameObject.InstantiatePrefab(upcomingSummaryPrefab, meetingsParentTransform);
                    noSubscriptionPanel.transform.SetAsLastSibling();
                    upcomingSummaryList.Add(instance);
                    instance.Initialise(layout);
                }
            }

            EventDataManager.SubscribeToNewMeetingAvaliable(NewMeetingDownloaded);
            EventDataManager.SubscribeToEventStatusUpdate(EventStatusUpdated);
        }
       
        /// <summary>
        /// Asks EventDataManager to fill upcomingEvents and lastJumpedEvent, then writes the last
        /// jumped race to row 0 and upcoming race i to row i + 1, so one recent race and ten
        /// upcoming races fill all 11 rows.
        /// </summary>
        private void RefreshUpcomingRacesDisplay()
        {
            EventDataManager instance = EventDataManager.Instance;

            if(instance != null)
            {
                instance.PopulateUpcomingRacesArray(ref upcomingEvents, ref lastJumpedEvent);

                // Show Recently Closed Event //
                SetUpcomingRaceDisplay(lastJumpedEvent, 0);

                // Show Upcoming Event //
                for(int i = 0; i < upcomingEvents.Length; i++)
                {
                    int listIndex = i + 1;

                    SetUpcomingRaceDisplay(upcomingEvents[i], listIndex);
                }
            }
        }

        /// <summary>
        /// Updates one pooled row and skips it when it already shows this race object. A null race
        /// hides the row. Race-result watching moves from the old race to the new one, so each row
        /// watches the race it shows. The layout is marked dirty only when visibility changes.
        /// </summary>
        private void SetUpcomingRaceDisplay(RaceData raceData, int index)
        {
            UIUpcomingSummaryUpdated instance = upcomingSummaryList[index];
            
            if(instance != null && raceData != instance.EventData)
            {
                bool validRaceData = raceData != null;

                if(instance.gameObject.activeSelf != validRaceData)
                {
                    instance.gameObject.SetActive(validRaceData);
                    layout.SetLayoutDirty();
                }

                if(instance.EventData != null)
                    RaceResultsManager.StopWatchingRace(instance.EventData.Id.EventId);

                if(raceData != null)
                    RaceResultsManager.WatchRace(raceData.Id.EventId);

                instance.SetRace(raceData);
            }
        }

        /// <summary>
        /// Applies to every pooled row, hidden ones included.
        /// </summary>
        public void ToggleUpcomingMeetings(bool expand)
        {
            for(int i = upcomingSummaryList.Count, j = 0; j < i; j++)
            {
                upcomingSummaryList[j].ExpandSummary(expand);
                layout.SetLayoutDirty();
            }
        }
        #endregion UPCOMING
        
        
        /// <summary>
        /// Refreshes the upcoming rows only when a race's closed state differs between its previous
        /// and current status; other status changes leave the rows unchanged.
        /// </summary>
        private void EventStatusUpdated(RaceData race, RaceResultData results)
        {
            if(race.PreviousStatus.IsClosed() != race.Status.IsClosed())
            {
                RefreshUpcomingRacesDisplay();
            }
        }
    }
}
