/*
 * Keeps the race-day data for the app. It downloads meetings with at most three in flight, holds
 * every loaded race in one list ordered by start time, caches race forms per meeting, and tells
 * subscribers about changes through static subscribe helpers. RequestCurrentMeetings fetches
 * meeting lists, and each listed meeting passes through RequestMeetingData, DownloadNextMeeting
 * and MeetingDownloadFinished, which inserts its races into sortedRaces. On each managed update,
 * UpdateUpcomingList walks that ordered list to track the latest race that has jumped, and it
 * raises a status callback when one newly jumps. Race forms follow a separate path through
 * RequestFullRaceData and RaceDownloaded, and ClearDownloadCache resets both paths so that late
 * responses are dropped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using System;
using System.Linq;
using Briteto.ContentLibrary;

namespace Briteto.VELNETIX
{
    public class EventDataManager : Singleton<EventDataManager>
    {
        public const int UnverifiedJumpedTimeLeway = 1;
        /// <summary>
        /// Cap on meeting downloads in flight at once; DownloadNextMeeting compares
        /// currentDownloadingMeetings against it.
        /// </summary>
        public const int MaxConcurrentDownloads    = 3;

        /// <summary>
        /// Loaded meetings keyed by meeting id; a newer download for the same id replaces the
        /// entry.
        /// </summary>
        private Dictionary<string, MeetingData>   meetings            = new Dictionary<string, MeetingData>();
        /// <summary>
        /// Race forms per meeting id, with one slot per race at index EventNumber - 1; a slot stays
        /// null until its form downloads.
        /// </summary>
        private Dictionary<string, EventEntryData[]> races               = new Dictionary<string, EventEntryData[]>();
        /// <summary>
        /// Every race of every loaded meeting, kept ordered by UserTime through BinarySearchRange
        /// so UpdateUpcomingList can walk it in start order.
        /// </summary>
        private List<RaceData> sortedRaces = new List<RaceData>();
        /// <summary>
        /// Queue of requested meetings, holding both waiting and in-flight items; an item leaves
        /// only when its download finishes.
        /// </summary>
        private List<DownloadItem<MeetingData>> downloadingMeetings = new List<DownloadItem<MeetingData>>();
        /// <summary>
        /// EventIds of race forms currently downloading; WaitingOnRaceDownloading polls this list
        /// to learn when a form has arrived.
        /// </summary>
        private List<string> downloadingRaceForm = new List<string>();
        public MeetingData ActiveMeeting { get; private set; }
        public RaceData ActiveRace { get; private set; }
        public RaceHorse ActiveHorse { get; private set; }

        Action<MeetingData> newMeetingAvaliableCallbacks;
        Action<RaceData, RaceResultData> eventStatusChangedCallbacks;
        Action<RaceData, DateTime> eventTimeChangedCallbacks;
        Action<int> meetingDownloadingCountChangedCallbacks;
        Action<bool> meetingListDownloadingChangedCallbacks;
        /// <summary>
        /// Number of queue items that have downloading set and have not yet finished.
        /// </summary>
        int currentDownloadingMeetings;
        int currentDownloadingRaces;
        /// <summary>
        /// Index in sortedRaces of the latest race seen past ProgramTime; the update scan and
        /// PopulateUpcomingRacesArray both start from it.
        /// </summary>
        int cachedLastJumpedIndex;
        
        /// <summary>
        /// These helpers are static so callers need no instance; when no instance exists, the
        /// subscription is dropped without notice. The other helpers below follow the same pattern.
        /// </summary>
        public static void SubscribeToNewMeetingAvaliable(Action<MeetingData> callback)
        {
            EventDataManager eventManager = EventDataManager.Instance;
            if (eventManager != null)
            {
                eventManager.newMeetingAvaliableCallbacks += callback;
            }
        }

        public static void UnsubscribeToNewMeetingAvaliable(Action<MeetingData> callback)
        {
            EventDataManager eventManager = EventDataManager.Instance;
            if (eventManager != null)
            {
                eventManager.newMeetingAvaliableCallbacks -= callback;
            }
        }

        public static void SubscribeToEventStatusUpdate(Action<RaceData, RaceResultData> callback)
        {
            EventDataManager eventManager = EventDataManager.Instance;
            if (eventManager != null)
            {
                eventManager.eventStatusChangedCallbacks += callback;
            }
        }

        public static void UnsubscribeToEventStatusUpdate(Action<RaceData, RaceResultData> callback)
        {
            EventDataManager eventManager = EventDataManager.Instance;
            if (eventManager != null)
            {
                eventManager.eventStatusChangedCallbacks -= callback;
            }
        }

        public static void SubscribeToEventTimeUpdate(Action<RaceData, DateTime> callback)
        {
            EventDataManager eventManager = EventDataManager.Instance;
            if (eventManager != null)
            {
                eventManager.eventTimeChangedCallbacks += callback;
            }
        }

        public static void UnsubscribeToEventTimeUpdate(Action<RaceData, DateTime> callback)
        {
            EventDataManager eventManager = EventDataManager.Instance;
            if (eventManager != null)
            {
                eventManager.eventTimeChangedCallbacks -= callback;
            }
        }

        /// <summary>
        /// With triggerNow, the callback is called at once with the queue size, which counts
        /// waiting and in-flight meetings alike, so a new listener sees the current state without
        /// waiting for the next change.
        /// </summary>
        public static void SubscribeToMeetingDownloadCountChanged(Action<int> callback, bool triggerNow = true)
        {
            EventDataManager eventManager = EventDataManager.Instance;
            if (eventManager != null)
            {
                eventManager.meetingDownloadingCountChangedCallbacks += callback;
                if (triggerNow) callback(eventManager.downloadingMeetings.Count);
            }
        }

        public static void UnsubscribeToMeetingDownloadCountChanged(Action<int> callback)
        {
            EventDataManager eventManager = EventDataManager.Instance;
            if (eventManager != null)
            {
                eventManager.meetingDownloadingCountChangedCallbacks -= callback;
            }
        }

        public static void SubscribeToMeetingListDownloadingChanged(Action<bool> callback)
        {
            EventDataManager eventManager = EventDataManager.Instance;
            if (eventManager != null)
            {
                eventManager.meetingListDownloadingChangedCallbacks += callback;
            }
        }

        public static void UnsubscribeToMeetingListDownloadingChanged(Action<bool> callback)
        {
            EventDataManager eventManager = EventDataManager.Instance;
            if (eventManager != null)
            {
                eventManager.meetingListDownloadingChangedCallbacks -= callback;
            }
        }

        /// <summary>
        /// Drops every listener of all five callbacks and leaves loaded data and downloads as they
        /// are.
        /// </summary>
        public void ClearSubscribedEvents()
        {
            newMeetingAvaliableCallbacks = null;
            eventStatusChangedCallbacks = null;
            eventTimeChangedCallbacks = null;
            meetingDownloadingCountChangedCallbacks = null;
            meetingListDownloadingChangedCallbacks = null;
        }

        protected override void Awake()
        {
            base.Awake();
            // Registers with BritetoBehaviourManager, which then calls UpdateScript instead of a
            // Unity Update method.
            BritetoBehaviourManager.AddUpdate(this, 1000);
        }

        public override void UpdateScript()
        {
            UpdateUpcomingList();
        }

        /// <summary>
        /// Moves forward from cachedLastJumpedIndex. Races past ProgramTime in the enum's order
        /// only advance the index, and the first race at or before ProgramTime is asked to
        /// UpdateJumpedStatus. If it reports a jump, the index moves to it and one status callback
        /// fires; either way the scan stops there, so at most one race changes per call. Example:
        /// with races 0 and 1 past ProgramTime and race 2 not, a call starting at 0 moves the index
        /// to 1 and then checks race 2.
        /// </summary>
        void UpdateUpcomingList()
        {
            //Check for any races that are over
            if(sortedRaces != null)
            {
                for (int i = cachedLastJumpedIndex; i < sortedRaces.Count; i++)
                {
                    RaceData nextRace = sortedRaces[i];
                    if (nextRace.Status <= EventStatus.ProgramTime)
                    {
                        if (nextRace.UpdateJumpedStatus())
                        {
                            cachedLastJumpedIndex = i;
                            TriggerEventStatusChangedCallbacks(nextRace, null);
                            break;
                        }
                        else break;
                    }
                    else cachedLastJumpedIndex = i;
                }
            }
        }

        /// <summary>
        /// Choosing a meeting resets the race and horse selections; SetActivateRace below resets
        /// only the horse.
        /// </summary>
        public void SetActivateMeeting(MeetingData meeting)
        {
            this.ActiveMeeting = meeting;
            this.ActiveRace = null;
            this.ActiveHorse = null;
        }

        public void SetActivateRace(RaceData race)
        {
            this.ActiveRace = race;
            this.ActiveHorse = null;
        }

        public void SetActiveHorse(RaceHorse horse)
        {
            this.ActiveHorse = horse;
        }

        public void DeactivateAll()
        {
            this.ActiveMeeting = null;
            this.ActiveRace = null;
            this.ActiveHorse = null;
        }

        /// <summary>
        /// Fills the caller's array in place. Every slot is nulled first, lastJumpedEvent becomes
        /// the race at cachedLastJumpedIndex, and the slots are filled in start order with later
        /// races that are not cancelled, leaving unused slots null. Example: a 3-slot array, index
        /// 2 and six sorted races with race 4 cancelled give races 3 and 5 plus one null slot. A
        /// null array leaves both references untouched.
        /// </summary>
        public void PopulateUpcomingRacesArray(ref RaceData[] nextRaces, ref RaceData lastJumpedEvent)
        {
            RaceData eventData = null;
            int nextRacesIt = 0;

            if (nextRaces != null)
            {
                lastJumpedEvent = null;

                for (int i = 0; i < nextRaces.Length; i++)
                    nextRaces[i] = null;

                // With no races loaded, both outputs stay cleared; at the starting index of 0, the
                // first sorted race is reported as lastJumpedEvent.
                if (cachedLastJumpedIndex >= 0 && sortedRaces.Count > 0)
                {
                    lastJumpedEvent = sortedRaces[cachedLastJumpedIndex];

                    for (int j = cachedLastJumpedIndex + 1; j < sortedRaces.Count && nextRacesIt < nextRaces.Length; j++)
                    {
                        eventData = sortedRaces[j];

                        if (!eventData.IsEventCancelled())
                        {
                            nextRaces[nextRacesIt] = eventData;
                            nextRacesIt++;
                        }
                    }
                }
            }
        }
        
        void TriggerEventStatusChangedCallbacks(RaceData eventData, RaceResultData results)
        {
            if(eventData != null && eventStatusChangedCallbacks != null)
            {
                eventStatusChangedCallbacks(eventData, results);
            }
        }
        
        void TriggerEventTimeChangedCallbacks(RaceData eventData, DateTime newStartTime)
        {
            if(eventData != null && eventTimeChangedCallbacks != null)
            {
                eventTimeChangedCallbacks(eventData, newStartTime);
            }
        }

        /// <summary>
        /// Statuses whose HasResults is true must come with results; otherwise an error is logged
        /// and nothing changes. The race is looked up by affiliate id among loaded races, and an
        /// unknown id is ignored without a callback.
        /// </summary>
        public void SetRaceStatusByAffiliateId(AffiliateEventId affiliateEventId, EventStatus newStatus, RaceResultData eventResults = null)
        {
            if(newStatus.HasResults() && eventResults == null)
            {
                FF7Debug.LogError("Missing event data for status: " + newStatus + " from: " + affiliateEventId);
                return;
            }

            //Find the event, we need to search through all events for the correct data
            var eventData = GetRaceDataByAffiliateId(affiliateEventId);

            if(eventData != null)
            {
                eventData.SetEventStatus(newStatus, eventResults, false);
                TriggerEventStatusChangedCallbacks(eventData, eventResults);
            }
        }

        /// <summary>
        /// Takes the new status from the results themselves, so eventResults must not be null;
        /// unknown meetings or events are ignored.
        /// </summary>
        public void SetKnownHorseFinishPositions(EventIdentifier eventId, RaceResultData eventResults)
        {
            if (eventId != null && meetings.ContainsKey(eventId.MeetingId))
            {
                RaceData eventData = meetings[eventId.MeetingId].GetEvent(eventId);
                if(eventData != null)
                {
                    eventData.SetEventStatus(eventResults.EventStatus, eventResults, false);
                    TriggerEventStatusChangedCallbacks(eventData, eventResults);
                }
            }
        }

        /// <summary>
        /// Stores the new start time on the race under its EventId and notifies time listeners; the
        /// race keeps its current position in sortedRaces.
        /// </summary>
        public void SetRaceStartTime(EventIdentifier eventId, DateTime newStartTime)
        {
            if (eventId != null && meetings.ContainsKey(eventId.MeetingId))
            {
                RaceData eventData = meetings[eventId.MeetingId].GetEvent(eventId);
                if(eventData != null)
                {
                    eventData.SetRaceStartTimesUTC(eventId.EventId, newStartTime);
                    TriggerEventTimeChangedCallbacks(eventData, newStartTime);
                }
            }
        }

        /// <summary>
        /// Resets all downloaded data and in-flight bookkeeping, while subscriptions survive.
        /// Responses that arrive afterwards fail the Contains checks in MeetingDownloadFinished and
        /// RaceDownloaded and are dropped.
        /// </summary>
        public void ClearDownloadCache()
        {
            currentDownloadingMeetings = 0;
            downloadingMeetings.Clear();
            meetings.Clear();

            currentDownloadingRaces = 0;
            downloadingRaceForm.Clear();
            races.Clear();

            cachedLastJumpedIndex = 0;
            sortedRaces.Clear();
        }

        /// <summary>
        /// Sends two list requests, one for today and one for the range from two days back to one
        /// day ahead, each preceded by a true downloading notification; HandleMeetingListResponse
        /// sends false once per response.
        /// </summary>
        public void RequestCurrentMeetings()
        {
            if (meetingListDownloadingChangedCallbacks != null)
                meetingListDownloadingChangedCallbacks(true);

            DatabaseManager.RequestMeetingsListForDate(DateTime.Now, HandleMeetingListResponse);
            if (meetingListDownloadingChangedCallbacks != null)
                meetingListDownloadingChangedCallbacks(true);

            DatabaseManager.RequestMeetingsListForDateRange(DateTime.Now.AddDays(-2), DateTime.Now.AddDays(1), HandleMeetingListResponse);
        }

        /// <summary>
        /// The false notification goes out before the result is checked, so a failed or unparseable
        /// response still ends the downloading state. Each listed meeting is requested with its
        /// LastUpdateTimeUtc, so meetings already cached at that time or later come from the cache
        /// instead of being downloaded again.
        /// </summary>
        void HandleMeetingListResponse(WWWDataResponse response)
        {
            if (meetingListDownloadingChangedCallbacks != null)
                meetingListDownloadingChangedCallbacks(false);
            if(response.Error == WWWError.None)
            {
                MeetingListResponse meetingListResponse = null;
                try
                {
                    meetingListResponse = JsonConvert.DeserializeObject<MeetingListResponse>(response.data);
                }
                catch (Exception e)
                {
                    FF7Debug.LogException(e);
                }
                if(meetingListResponse != null && meetingListResponse.AvaliableMeetings != null)
                {
                    for (int it = 0; it < meetingListResponse.AvaliableMeetings.Count; it ++)
                    {
                        MeetingResponse meetingMetaData = meetingListResponse.AvaliableMeetings[it];
                        RequestMeetingData(meetingMetaData.MeetingId, lastUpdateTimeUtc: meetingMetaData.LastUpdateTimeUtc);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the meeting has not been loaded.
        /// </summary>
        public MeetingData GetMeetingData(string meetingId)
        {
            MeetingData meetingData = null;

            if (meetings.ContainsKey(meetingId))
            {
                meetingData = meetings[meetingId];
            }

            return meetingData;
        }

        /// <summary>
        /// The meeting is served from cache when it is loaded and either no update time is given or
        /// the given time is not newer than the cached one; in that case the new-meeting and
        /// completion callbacks both fire synchronously. Otherwise, a queued download for the same
        /// id, matched ignoring case, only gains the callbacks, and just a new request is queued
        /// and started.
        /// </summary>
        public void RequestMeetingData(string meetingId, 
                                       DateTime? lastUpdateTimeUtc = null, 
                                       Action<MeetingData> onMeetingDownloadedCallback = null,
                                       Action<float> onProgressUpdateCallback = null)
        {
            if(meetings.ContainsKey(meetingId) && (!lastUpdateTimeUtc.HasValue || lastUpdateTimeUtc <= meetings[meetingId].LastUpdateTimeUtc))
            {
                MeetingData data = meetings[meetingId];
                if (data != null)
                {
                    if (newMeetingAvaliableCallbacks != null)
                    {
                        newMeetingAvaliableCallbacks(data);
                    }
                }

                if (onMeetingDownloadedCallback != null)
                {
                    onMeetingDownloadedCallback(data);
                }

                return;
            }

            DownloadItem<MeetingData> download = downloadingMeetings.Find(x => string.Equals(x.itemKey, meetingId, StringComparison.InvariantCultureIgnoreCase));
            if(download != null)
            {
                if (onProgressUpdateCallback != null)
                {
                    download.progressCallbacks += onProgressUpdateCallback;
                }
                if (onMeetingDownloadedCallback != null)
                {
                    download.completeCallbacks += onMeetingDownloadedCallback;
                }
            }
            else
            {
                download                    = new DownloadItem<MeetingData>();
                download.itemKey            = meetingId;
                download.progressCallbacks  = onProgressUpdateCallback;
                download.completeCallbacks  = onMeetingDownloadedCallback;

                //Check if we have a pre-existing race forms for the meeting and clear it out if we do
                if (races.ContainsKey(meetingId))
                {
                    // Old race forms are dropped so that later RequestFullRaceData calls fetch
                    // forms again instead of reusing ones from the older meeting data.
                    races.Remove(meetingId);
                }

                downloadingMeetings.Add(download);

                if(meetingDownloadingCountChangedCallbacks != null)
                {
                    meetingDownloadingCountChangedCallbacks(downloadingMeetings.Count);
                }

                DownloadNextMeeting();
            }
        }

        /// <summary>
        /// Starts at most one download per call: the first queued item not yet downloading, and
        /// only while fewer than MaxConcurrentDownloads are in flight. MeetingDownloadFinished
        /// calls back here, so the queue drains as slots free up. Example: five requests start
        /// three; when one finishes, the queue holds four, two are in flight, and the fourth
        /// starts.
        /// </summary>
        void DownloadNextMeeting()
        {
            if(currentDownloadingMeetings < MaxConcurrentDownloads && downloadingMeetings.Count > currentDownloadingMeetings)
            {
                DownloadItem<MeetingData> download = null;
                for (int it = 0; it < downloadingMeetings.Count; it++)
                {
                    if (!downloadingMeetings[it].downloading)
                    {
                        download = downloadingMeetings[it];
                        break;
                    }
                }

                if (download != null)
                {
                    currentDownloadingMeetings++;
                    download.downloading = true;
                    // The lambda captures this item so the finish handler can find it in the queue
                    // by reference.
                    DatabaseManager.Instance.RequestMeetingNewNew(download.itemKey, (MeetingData meetingData) => { MeetingDownloadFinished(download, meetingData); });
                }
            }
        }

        /// <summary>
        /// Acts only if the item is still queued; after ClearDownloadCache it is not, so the
        /// response is discarded, but the next download is still tried.
        /// </summary>
        void MeetingDownloadFinished(DownloadItem<MeetingData> download, MeetingData meetingData)
        {
            if (downloadingMeetings.Contains(download))
            {
                string meetingKey = download.itemKey;
                if (meetingData != null)
                {
                    // A replaced meeting is flagged HasUpdate and its races leave sortedRaces
                    // before the new races are inserted, so no race appears twice.
                    if (meetings.ContainsKey(meetingKey))
                    {
                        var oldMeeting = meetings[meetingKey];
                        oldMeeting.HasUpdate = true;
                        meetings.Remove(meetingKey);

                        for(int it = 0; it < oldMeeting.RaceCount; it++) {
                            sortedRaces.Remove(oldMeeting.Races[it]);
                        }
                    }

                    meetings.Add(meetingKey, meetingData);

                    for(int it = 0; it < meetingData.RaceCount; it++)
                    {
                        var race = meetingData.Races[it];
                        // Each race's EventId goes to TimeManager.UpdateRaceStartTime before the
                        // race is placed by UserTime.
                        TimeManager.Instance.UpdateRaceStartTime(race.Id.EventId);

                        // The insertion index falls after any races with the same UserTime, so
                        // races sharing a start time keep their arrival order.
                        var index = BinarySearchRange(sortedRaces, race, (RaceData x, RaceData y) => { return DateTime.Compare(x.UserTime, y.UserTime); });
                        sortedRaces.Insert(index, race);
                    }

                    UpdateUpcomingList();
                }
                else
                {
                    FF7Debug.LogWarning("Failed to download meeting: " + meetingKey);
                }

                // Removal happens before the callbacks, so count listeners see the reduced size; a
                // failed download still fires completion callbacks, with null.
                downloadingMeetings.Remove(download);
                
                if (meetingData != null && newMeetingAvaliableCallbacks != null)
                {
                    newMeetingAvaliableCallbacks(meetingData);
                }

                if (download.completeCallbacks != null)
                {
                    download.completeCallbacks(meetingData);
                }

                if(meetingDownloadingCountChangedCallbacks != null)
                {
                    meetingDownloadingCountChangedCallbacks(downloadingMeetings.Count);
                }

                // Decremented last, so the DownloadNextMeeting call below sees the freed slot.
                currentDownloadingMeetings--;
            }

            DownloadNextMeeting();
        }

        /// <summary>
        /// Linear search over the races of loaded meetings only, returning the first match or null.
        /// </summary>
        public RaceData GetRaceDataByAffiliateId(AffiliateEventId eventId)
        {
            return sortedRaces.Find(x => x.HasAffiliateEventId(eventId));
        }

        /// <summary>
        /// eventId must not be null; an unknown meeting returns null, and an unknown event depends
        /// on MeetingData.GetEvent.
        /// </summary>
        public RaceData GetRaceData(EventIdentifier eventId)
        {
            if (meetings.ContainsKey(eventId.MeetingId))
            {
                return meetings[eventId.MeetingId].GetEvent(eventId);
            }
            return null;
        }

        /// <summary>
        /// Has three outcomes: wait on an in-flight download of the same EventId, answer from the
        /// cached form, or start a download whose result RaceDownloaded stores. EventNumber is
        /// treated as 1-based and must lie within the meeting's race count.
        /// </summary>
        public void RequestFullRaceData(EventIdentifier eventId, 
                                        bool unlockPremiumPreview,
                                        Action<string, EventEntryData> onRaceDownloadedCallback = null, 
                                        Action<float> onProgressUpdateCallback = null)
        {
            if (downloadingRaceForm.Contains(eventId.EventId))
            {
                //We are currently downloading a race form already, just wait for it to finish
                StartCoroutine(WaitingOnRaceDownloading(eventId, onRaceDownloadedCallback));
                return;
            }

            //Check to see if we have the race form for this event, if we do fire the callback straight away
            if (races.ContainsKey(eventId.MeetingId) && races[eventId.MeetingId][eventId.EventNumber -1] != null)
            {
                // With a cached form and no callback, there is nothing left to do.
                if (onRaceDownloadedCallback != null)
                {
                    onRaceDownloadedCallback(eventId.EventId, races[eventId.MeetingId][eventId.EventNumber - 1]);
                    return;
                }
                else
                {
                    //We already have the race, and we dont need any callbacks so just exit
                    return;
                }
            }

            //We didn't have the race form, begin downloading it
            downloadingRaceForm.Add(eventId.EventId);
            DatabaseManager.Instance.RequestRaceFormData(eventId.EventId, unlockPremiumPreview, (string requestedRaceId, EventEntryData raceData) => { RaceDownloaded(eventId, raceData, onRaceDownloadedCallback); }, onProgressUpdateCallback);
        }

        /// <summary>
        /// Polls once per frame until the EventId leaves downloadingRaceForm, then reads the cached
        /// slot; the callback gets null when the meeting has no form array. Without a callback, the
        /// coroutine ends at once.
        /// </summary>
        IEnumerator WaitingOnRaceDownloading(EventIdentifier eventId, Action<string, EventEntryData> onRaceDownloadedCallback)
        {
            if (onRaceDownloadedCallback != null)
            {
                while(downloadingRaceForm.Contains(eventId.EventId))
                {
                    yield return null;
                }

                //Its done, check to make sure we have it?
                EventEntryData raceData = null;
                if (races.ContainsKey(eventId.MeetingId))
                {
                    raceData = races[eventId.MeetingId][eventId.EventNumber - 1];
                }

                onRaceDownloadedCallback(eventId.EventId, raceData);
            }
        }

        /// <summary>
        /// Ignored unless the EventId is still marked as downloading, which also drops responses
        /// that arrive after ClearDownloadCache. The form is attached to its race in the meeting
        /// and stored in the races array, which is created on first use with one slot per race of
        /// the meeting. Clearing the mark releases any WaitingOnRaceDownloading coroutines, and the
        /// callback runs even when the download returned null.
        /// </summary>
        void RaceDownloaded(EventIdentifier eventId, EventEntryData racesHorseData, Action<string, EventEntryData> additionalRaceDownloadedCallback = null)
        {
            if (downloadingRaceForm.Contains(eventId.EventId))
            {
                if (racesHorseData != null)
                {
                    string meetingKey = racesHorseData.EventId.MeetingId;
                    if (meetings.ContainsKey(racesHorseData.EventId.MeetingId))
                    {
                        meetings[meetingKey].GetEvent(racesHorseData.EventId).SetEntryData(racesHorseData);
                    }
                    if(!races.ContainsKey(eventId.MeetingId) && meetings.ContainsKey(eventId.MeetingId))
                    {
                        int meetingNumb = (meetings[eventId.MeetingId]).RaceCount;
                        races.Add(eventId.MeetingId, new EventEntryData[meetingNumb]);
                    }
                    races[eventId.MeetingId][eventId.EventNumber-1] = racesHorseData;
                }

                downloadingRaceForm.Remove(eventId.EventId);

                if (additionalRaceDownloadedCallback != null)
                {
                    additionalRaceDownloadedCallback(eventId.EventId, racesHorseData);
                }
            }
        }

        /// <summary>
        /// Upper-bound binary search on an ascending list: it returns the first index whose item
        /// sorts after newItem, so equal items stay ahead of it. Default bounds of -1 mean the
        /// whole list, [0, Count). Example with times [10:00, 10:30, 10:30, 11:00] and 10:30:
        /// middle 2 compares equal, so the low bound moves to 3; middle 3 is later, so the high
        /// bound becomes 3; the result is 3. An empty list gives 0 and a null list gives -1.
        /// </summary>
        int BinarySearchRange<T>(List<T> list, T newItem, Func<T, T, int> comparePredicate, int lowerRange = -1, int upperRange = -1)
        {
            if (list == null || lowerRange > upperRange) return -1;
            if(lowerRange < 0 || upperRange < 0)
            {
                lowerRange = 0;
                upperRange = list.Count;
            }

            if (lowerRange == upperRange)
                return lowerRange;
            else
            {
                int middle = ((upperRange - lowerRange) / 2) + lowerRange;

                if (comparePredicate(newItem, list[middle]) < 0)
                    upperRange = middle;
                else
                    lowerRange = middle + 1;

                return BinarySearchRange(list, newItem, comparePredicate, lowerRange, upperRange);
            }
        }

        /// <summary>
        /// One queued meeting request. The multicast callbacks gather every caller waiting on the
        /// same key, and downloading is set once the request is sent.
        /// </summary>
        class DownloadItem<T> {
            public string itemKey;
            public Action<T> completeCallbacks;
            public Action<float> progressCallbacks;
            public bool downloading;
        }
    }
}
