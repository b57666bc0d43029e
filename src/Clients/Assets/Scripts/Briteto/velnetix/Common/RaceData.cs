using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Rewired;
using Briteto.ContentLibrary.UIModule;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
    public class RaceData
    {
        [FlagsAttribute]
        public enum RaceDataFlags
        {
            NoFlags = 0,
            /// <summary>
            /// Alias of NoFlags with the value 0. Testing for it never returns true.
            /// </summary>
            None = NoFlags,
            HasSpeedFigure = 1 << 0,
            HasTrackLocation = 1 << 1,
            HasMarginToFirst = 1 << 2,
            IsFinishTimeEstimated = 1 << 3
        }

        /// <summary>
        /// The negative Order values place these members first in serialized output, in this
        /// sequence.
        /// </summary>
        [JsonProperty(Order = -10)]
        public EventIdentifier Id { get; private set; }
        [JsonProperty(Order = -9)]
        public List<AffiliateEventIdContainer> AffiliateIds { get; private set; }
        [Obsolete("Value exists in Id. Last used in client 0.63.3. Needed to create Id -> Move to server implementation"), JsonProperty(Order = -8)]
        public int Number { get; set; }
        [JsonProperty(Order = -7)]
        public string Name;
        [JsonProperty(Order = -6)]
        public int DataFlags { get; private set; }
        [Obsolete("default should really be unknown / not set")]
        private TrackConditionScale trackConditionFlag = TrackConditionScale.AusTrackRatings;
        [JsonProperty]
        public TrackConditionScale TrackConditionFlag
        {
            get { return trackConditionFlag; }
            private set { trackConditionFlag = value; }
        }
        /// <summary>
        /// This is the time in the UTC timezone.
        /// If we do not yet know the offset, returns null.
        /// </summary>
        [JsonIgnore]
        public DateTime? TimeUtc
        {
            get
            {
                if (HasTimeOffset)
                {
                    try
                    {
                        // TimeOffset is in seconds and is subtracted, e.g. TimeLocal 14:00 with
                        // TimeOffset 3600 gives 13:00. A result outside the DateTime range throws,
                        // which is logged and turned into null.
                        return TimeLocal.AddSeconds(-TimeOffset);
                    }
                    catch (Exception)
                    {
                        FF7Debug.LogErrorFormat("Unable to offset local race time {0}, for race {1}", this.TimeLocal, this.Id.EventId);
                    }
                }
                return null;
            }
            set 
            {
                // Writes are silently dropped when the value is null or the offset is not yet
                // known, so TimeLocal keeps its old value.
                if (value.HasValue && HasTimeOffset)
                {
                    this.TimeLocal = value.Value.AddSeconds(TimeOffset);
                }
            }
        }
        /// <summary>
        /// This is the time in the local timezone.
        /// </summary>
        [JsonIgnore]
        public DateTime TimeLocal;
        /// <summary>
        /// The user's local timezone offset from the race times.
        /// </summary>
        [JsonProperty]
        public int TimeOffset { get; private set; }
        /// <summary>
        /// Separates a real offset of 0 from an offset that is not yet known. TimeUtc is null until
        /// this is true.
        /// </summary>
        [JsonProperty]
        public bool HasTimeOffset { get; private set; }
        public string[] Classes;
        [JsonProperty]
        public int HorseCount { get; private set; }
        [JsonProperty]
        public int TotalPrizeMoney { get; private set; }
        public string WeightType;
        public float? MinHandicapWeight;
        public Restrictions Restrictions;
        public List<HorseSummary> HorseSummaries;
        public RaceHorse[] Horses;
        public string[] EarlyScratches;

        public List<Prize> Prizes;
        [JsonIgnore]
        public TrackData TrackData;
        public CourseData Course = new CourseData();
        public Distance Distance = new Distance();
        public string PrizeSymbol = "$";
        public List<int> FlaggedHorses = new List<int>();
        private EventStatus previousStatus;
        private EventStatus status;
        private RaceResultData currentResults;
        
        [JsonIgnore]
        public DistributionRegion DistributionRegion { get; private set; }
        [JsonIgnore]
        public EventStatus Status => status;
        [JsonIgnore]
        public EventStatus PreviousStatus => previousStatus;
        [JsonIgnore]
        public RaceResultData CurrentResults => currentResults;
        
        public int GetIndexOfHorseByDisplayNumber(string displayNumber)
        {
            // Returns -1 when no horse matches. The comparison is ordinal, so "01" and "1" are
            // different numbers. Throws if Horses is null.
            return Array.FindIndex(Horses, x => x.ProgramNumber.Equals(displayNumber, StringComparison.Ordinal));
        }
        
        public RaceHorse GetHorseByDisplayNumber(string displayNumber)
        {
            // Returns null when no horse matches.
            return Array.Find(Horses, x => x.ProgramNumber.Equals(displayNumber, StringComparison.Ordinal));
        }

        public void AddDataFlag(RaceDataFlags flag)
        {
            DataFlags |= (int)flag;
        }

        public bool HasDataFlag(RaceDataFlags flag)
        {
            // With a combined flag argument this is true if any one of its bits is set. None
            // always gives false.
            return (DataFlags & (int)flag) != 0;
        }

        public static bool HasDataFlag(int flags, RaceDataFlags flag)
        {
            return (flags & (int)flag) != 0;
        }

        [Obsolete("Use EventIdentifier")]
        public static string CreateEventId(string meetingId, int eventNumber)
        {
            if (eventNumber <= 0 || string.IsNullOrEmpty(meetingId))
            {
                FF7Debug.LogErrorFormat("Race ID params are incorrect. Meeting ID: {0}, Event No: {1}", meetingId, eventNumber);
                return null;
            }

            // The number is padded to at least two digits, e.g. ("ABC", 7) gives "ABC_07". Numbers
            // of 100 or more produce three digits, which DestructEventId cannot split back
            // correctly.
            var retValue = string.Format("{0}_{1:00}", meetingId, eventNumber);

            if (retValue.Length > HorseRacingConstants.RaceIDLength)
            {
                FF7Debug.LogErrorFormat("Race ID is too long for the database! may cause conflicts. ID: {0}, {1}/{2}",
                    retValue, retValue.Length, HorseRacingConstants.RaceIDLength);
            }

            return retValue;
        }

        [Obsolete("Use EventIdentifier")]
        public static bool DestructEventId(string eventId, out string meetingId, out int eventNumber)
        {
            meetingId = null;
            eventNumber = 0;

            // A null eventId throws here. The last three characters are taken as a separator plus
            // a two-digit number, e.g. "ABC_07" gives "ABC" and 7. The separator character itself
            // is not checked.
            var lastIndex = eventId.Length;

            if (lastIndex >= 3)
            {
                meetingId = eventId.Substring(0, lastIndex - 3);

                // Event Number
                if (!int.TryParse(eventId.Substring(lastIndex - 2, 2), out eventNumber))
                {
                    meetingId = null;
                    eventNumber = 0;
                    return false;
                }

                return true;
            }

            return false;
        }

        public T GetAffiliateEventId<T>()
        {
            if (AffiliateIds != null)
            {
                var item = AffiliateIds.Find(x =>
                {
                    // Matches the exact runtime type only; a derived type does not match.
                    return x.DataType == typeof(T);
                });

                if (item != null)
                {
                    return item.GetEventId<T>();
                }
            }

            return default;
        }

        public bool HasAffiliateEventId(AffiliateEventId eventId)
        {
            // Uses the runtime type of eventId, so a null argument throws.
            var affiliteType = eventId.GetType();

            if (AffiliateIds != null)
            {
                var item = AffiliateIds.Find(x =>
                {
                    return x.DataType == affiliteType;
                });

                if (item != null)
                {
                    return eventId.Equals(item.GetEventId<AffiliateEventId>());
                }
            }

            return false;
        }

        public string GetAffiliateIdNames()
        {
            if(AffiliateIds != null && AffiliateIds.Count > 0)
            {
                string[] affiliates = new string[AffiliateIds.Count];
                for (int i = 0; i < AffiliateIds.Count; i++)
                {
                    affiliates[i] = AffiliateIds[i].ToDebugString();
                }
                return String.Join(",", affiliates);
            }

            return String.Empty;
        }

        public override string ToString()
        {
            // Throws if Id has not been set.
            return Id.EventId;
        }

        [JsonProperty("StartTime")]
        private string timeJsonString
        {
            set
            {
                // Keeps the date already in TimeLocal and replaces only the time of day, so "Date"
                // must be read before "StartTime". Newtonsoft applies properties in the order they
                // appear in the JSON, and the Date setter below discards any time already set.
                TimeLocal = TimeLocal.Date.Add(Convert.ToDateTime(value).TimeOfDay);
            }
        }

        [JsonProperty("Date")]
        private string dateJsonString
        {
            set
            {
                // Replaces the whole value with midnight of the parsed day, with Kind Unspecified.
                // Any string not in exactly "yyyy-MM-dd" form throws FormatException and fails the
                // deserialization.
                TimeLocal = DateTime.ParseExact(value, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
            }
        }
        #region Events

        [System.Runtime.Serialization.OnDeserialized]
        private void OnDeserialised(System.Runtime.Serialization.StreamingContext context)
        {
            // Runs after every JSON property has been set, so the time fields are complete before
            // the jump check uses them.
            UpdateJumpedStatus();
        }

        /// <summary>
        /// To help correct for significant hits to the Hub race title load times we need to update the race
        /// states manually. Otherwise the Status won't update as quickly, or accurately, as each client will
        /// need to hit the server separately to get the correct status. This will allow us to update the status
        /// without alerting the server.
        /// Note: The race won't send a race update until the timeframe to the server indicates that it has.
        /// Note: To keep consistancy between clients serverTimeOffset is ignored as it is differnet between
        /// clients. Instead the localtime is used as it doesn't need the server.
        /// Note: Now by default clients will adjust offset to make the users desktop client time sync nicely
        /// with the server time. It should be accurate from the UTC time.
        /// </summary>
        public bool UpdateJumpedStatus()
        {
            if (!Status.HasJumped())
            {
                // HasValue is tested first so UserTime cannot throw; swapping the operands would
                // break races with no offset. The race counts as closed once its start is more
                // than one minute behind the local clock.
                if (TimeUtc.HasValue && UserTime < DateTime.Now.AddMinutes(-1))
                {
                    // Like the server we can assume that this means
                    // betting is closed - unconfirmed at the least...
                    SetEventStatus(EventStatus.UnconfirmedClosed, null);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// This is the time in the UTC timezone at the time of jumping
        /// </summary>
        [JsonIgnore]
        public DateTime UserTime
        {
            // Throws InvalidOperationException when TimeUtc is null, so callers must check
            // TimeUtc.HasValue first. When Kind is Unspecified, as the date parser produces,
            // ToLocalTime treats the value as UTC.
            get { return TimeUtc.Value.ToLocalTime(); }
        }

        /// <summary>
        /// Hold an event specific filter reference to be used in UI generation (i.e: horse highlighting)
        /// Note: only one active highlight filter can exist and take preferance over the global one
        /// </summary>
        [JsonIgnore]
        public FilterFormData FormFilter
        {
            get
            {
                // Created lazily on first read. The profile preset's filter is used as is, without
                // Clone, so it is the same object the profile holds.
                if (formFilter == null)
                {
                    var profile = ProfileManager.Active;
                    if (profile != null && profile.DefaultFilterPreset != null)
                        formFilter = profile.DefaultFilterPreset.Filter;
                    else
                        formFilter = new FilterFormData(this);
                }
                return formFilter;
            }

            set
            {
                // Detaches from the old filter first so it can no longer fire this race's
                // callbacks after being replaced.
                if (formFilter != null) formFilter.OnFilterUpdatedCallback.RemoveListener(InvokeFilterUpdatedCallback);

                // Stores a copy, so later edits to the caller's object do not reach this race. A
                // null value throws on Clone.
                formFilter = value.Clone();

                if (formFilter != null) formFilter.OnFilterUpdatedCallback.AddListener(InvokeFilterUpdatedCallback);

                // Listeners are told even when the new filter equals the old one.
                if (filterUpdatedCallback != null) filterUpdatedCallback(formFilter);
            }
        }
        private FilterFormData formFilter;
        #endregion

        #region Update Data
        /// <summary>
        /// Adds event odds to the race. Requires event entries to have been added first.
        /// </summary>
        public void UpdateEventOdds(EventOdds raceOdds, int[] preferedOddVendorIds)
        {
            if (Horses != null)
            {
                for (int i = 0; i < Horses.Length; i++)
                    Horses[i].UpdateEventOdds(this, raceOdds, preferedOddVendorIds);
            }
        }
        #endregion

        #region Race Event Callbacks
        private Action<FilterFormData> filterUpdatedCallback;
        private Action WatchingForFlagChangesCallbacks;
        #endregion

        #region methods

        /// <summary>
        /// This will trigger all callbacks watching for changes to Active Form Filter (even if unchanged)
        /// Note: used by global update to propegate the event to children through the race
        /// </summary>
        public void InvokeFilterUpdatedCallback()
        {
            if (filterUpdatedCallback != null) filterUpdatedCallback(formFilter);
        }

        public void RegisterOnFilterUpdatedCallback(Action<FilterFormData> callback, bool callImmediately = false)
        {
            if (callback != null)
            {
                filterUpdatedCallback += callback;
                // Passes the formFilter field, which is still null if FormFilter has never been
                // read or set.
                if (callImmediately)
                    callback(formFilter);
            }
        }

        public void UnregisterOnFilterUpdatedCallback(Action<FilterFormData> callback)
        {
            if (callback != null)
            {
                filterUpdatedCallback -= callback;
            }
        }

        public void CreateScreenTitle(BritetoTextMeshProAddOn raceTitle, Image countryFlag, bool includeRaceName = true)
        {
            if (raceTitle != null)
            {
                DistanceUnits savedDistUnit;
                var distance = Distance.GetDistance(out savedDistUnit);
                if (includeRaceName)
                {
                    // The localisation code is joined straight onto the format string after the
                    // last placeholder. TrackData is JsonIgnore, so it must be assigned before
                    // this is called or the call throws.
                    raceTitle.SetText("{0}, ui_race {1} - {2}, {3}" + savedDistUnit.GetLocalisationCode(), this.TrackData.Name, this.Id.EventNumber.ToString(), this.Name,
                        distance.ToString());
                }
                else
                {
                    raceTitle.SetText("{0}, ui_race {1} - {2}" + savedDistUnit.GetLocalisationCode(), this.TrackData.Name, this.Id.EventNumber.ToString(),
                        distance.ToString());
                }
            }

            if (countryFlag != null)
            {
                // The result of the country lookup is used without a null check.
                CountryInfo infoCountry = CountryInfo.GetCountryByCode(this.TrackData.Country);
                countryFlag.sprite = StaticReferences.Instance.GetCountryFlag(infoCountry.Country);
            }
        }
        
        public void SetDistributionRegion(DistributionRegion region)
        {
            // The region can be set only once, while it is still None. Later attempts are logged
            // and ignored.
            if (DistributionRegion == DistributionRegion.None)
            {
                DistributionRegion = region;
            }
            else
            {
                TDebug.LogError("Race already has it's distribution region set: {0}, trying to Change to {1}", DistributionRegion, region);
            }
        }

        public bool HasHorse(RaceHorse horse)
        {
            if (Horses != null)
            {
                for (int i = 0; i < Horses.Length; i++)
                {
                    if (horse == Horses[i])
                        return true;
                }
            }

            return false;
        }

        public int GetFlaggedEntryCount()
        {
            return FlaggedHorses.Count;
        }

        public bool IsEntryFlaged(int entryNumber)
        {
            return FlaggedHorses.Contains(entryNumber);
        }

        public void FlagEntry(int entryNumber, bool triggerCallback = true)
        {
            // Duplicates are not added, but the callback still fires even when nothing changed.
            if (!IsEntryFlaged(entryNumber))
                FlaggedHorses.Add(entryNumber);

            if (triggerCallback)
                FlaggedHorsesChanged();
        }

        public void UnflagEntry(int entryNumber, bool triggerCallback = true)
        {
            // List.Remove removes one occurrence; FlagEntry never adds a second.
            if (IsEntryFlaged(entryNumber))
                FlaggedHorses.Remove(entryNumber);

            if (triggerCallback)
                FlaggedHorsesChanged();
        }

        /// <summary>
        /// Manually trigger the Flagged Horse Change callbacks
        /// </summary>
        public void FlaggedHorsesChanged()
        {
            if (this.WatchingForFlagChangesCallbacks != null)
            {
                this.WatchingForFlagChangesCallbacks();
            }
        }

        public void SubscribeToFlaggedHorseChanges(Action callback, bool callImmediately = false)
        {
            if (callback != null)
            {
                WatchingForFlagChangesCallbacks += callback;
                
                if (callImmediately)
                {
                    callback();
                }
            }
        }

        public void UnsubscribeToFlaggedHorseChanges(Action callback)
        {
            if (callback != null && WatchingForFlagChangesCallbacks != null)
            {
                WatchingForFlagChangesCallbacks -= callback;
            }
        }

        /// <summary>
        /// For democlients the status can change, you should call this method if this happens
        /// In normal operation the VELNETIX server should do this using a flag, not the client
        /// Returns false if the update could not happen (e.g no results in Status state)
        /// </summary>
        public bool SetEventStatus(EventStatus newStatus, RaceResultData results, bool allowStatusRegression = false)
        {
            // Unknown is never accepted, and without allowStatusRegression only a higher enum
            // value is accepted, so this relies on EventStatus being declared in progression
            // order.
            if (newStatus != EventStatus.Unknown && (allowStatusRegression || newStatus > status))
            {
                if (newStatus != status)
                {
                    // A status that carries results is refused without them, leaving status,
                    // previousStatus and currentResults untouched.
                    if (newStatus.HasResults() && results == null)
                    {
                        FF7Debug.LogError(string.Format("Status update {0} is missing results", newStatus));
                        return false;
                    }

                    // previousStatus changes only on a real transition; setting the same status
                    // again returns false and keeps the old history.
                    previousStatus = status;
                    status = newStatus;

                    // Results are kept only while the status carries them, so moving to a status
                    // without results clears them.
                    if (status.HasResults())
                        currentResults = results;
                    else
                        currentResults = null;

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Return a bool stating if the event has jumped
        /// Can optionally check for Confirmed Jumped
        /// </summary>
        /// <returns></returns>
        public bool HasEventJumped(bool serverConfirmed = false)
        {
            return status.HasJumped(serverConfirmed);
        }

        /// <summary>
        /// Return a bool stating if betting on the event has closed
        /// Can optionally check for Confirmed Closed
        /// </summary>
        /// <returns></returns>
        public bool HasBettingClosed(bool serverConfirmed = false)
        {
            return status.IsClosed() || (!serverConfirmed && status > EventStatus.Unknown);
        }

        /// <summary>
        /// A helper function to quickly check for any result.
        /// </summary>
        public bool HasEventGotResults()
        {
            return status.HasResults() || status.IsCompleted();
        }

        /// <summary>
        /// A helper function to check on event cancellation.
        /// </summary>
        public bool IsEventCancelled()
        {
            return status == EventStatus.Abandoned || status == EventStatus.EventDeleted;
        }
        
        // General Data Functions
        private struct ExoticBetEntrySelectionKey
        {
            public BetType BetType { get; private set; }           // This is the wager type identifier
            public int BookmakerId { get; private set; }           // This is the bookmaker id.Decide to filter by bookie / region

            public ExoticBetEntrySelectionKey(BetType betType, int bookmakerId)
            {
                BetType = betType;
                BookmakerId = bookmakerId;
            }

            public override bool Equals(object obj)
            {
                if (!(obj is ExoticBetEntrySelectionKey))
                    return false;

                var key = (ExoticBetEntrySelectionKey)obj;

                return key.BetType == BetType && key.BookmakerId == BookmakerId;
            }

            /// <summary>
            /// Equal keys must give equal hashes for the dictionary. Overriding Equals and
            /// GetHashCode also avoids the reflection-based defaults of a struct.
            /// </summary>
            public override int GetHashCode()
            {
                var hashCode = -352787807;
                hashCode = hashCode * -1521134295 + BetType.GetHashCode();
                hashCode = hashCode * -1521134295 + BookmakerId.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// One selection object per bet type and bookmaker pair, created on first request and
        /// reused after that.
        /// </summary>
        private Dictionary<ExoticBetEntrySelectionKey, BetEntrySelectionUpdated> cachedExoticBets = new Dictionary<ExoticBetEntrySelectionKey, BetEntrySelectionUpdated>();
        private List<BetEntrySelectionUpdated> cachedStraightBetsList = new List<BetEntrySelectionUpdated>();

        public BetEntrySelectionUpdated GetExoticBetEntrySelectionData(BetType betType, int bookmakerId)
        {
            var key = new ExoticBetEntrySelectionKey(betType, bookmakerId);
            if (cachedExoticBets.ContainsKey(key))
            {
                return cachedExoticBets[key];
            }

            var retData = new BetEntrySelectionUpdated();

            retData.Initialise(betType, this, bookmakerId);

            cachedExoticBets.Add(key, retData);

            return retData;
        }

        public List<BetEntrySelectionUpdated> GetStraightBetEntrySelectionDataList()
        {
            return cachedStraightBetsList;
        }

        public void AddStraightBet(BetEntrySelectionUpdated betEntrySelection)
        {
            if (betEntrySelection == null)
                return;

            // Selections whose bet type is not straight are ignored.
            if (betEntrySelection.BetType.IsStraightBet())
            {
                cachedStraightBetsList.Add(betEntrySelection);
            }
        }

        public void RemoveStraightBet(BetEntrySelectionUpdated betEntrySelection)
        {
            cachedStraightBetsList.Remove(betEntrySelection);
        }

        public void RemoveStraightBet(RaceHorse activeRaceHorse, BetType betType, bool deleteBetSlip = true)
        {
            if (betType.IsStraightBet())
            {
                // Only the first match is removed.
                var betEntrySelection = cachedStraightBetsList.Find(x =>
                {
                    return x.IsEntrySelected(activeRaceHorse) && x.BetType == betType;
                });

                if (betEntrySelection != null)
                {
                    RemoveStraightBet(betEntrySelection);

                    if (deleteBetSlip)
                        betEntrySelection.RemoveBetSlip();
                }
            }
        }


        /// <summary>
        /// Are there horse entries in this race?
        /// </summary>
        public bool HasEntryData()
        {
            // An empty array still counts as having entry data.
            return Horses != null;
        }
        /// <summary>
        /// Set the entries of the race
        /// </summary>
        public void SetEntryData(EventEntryData entryData)
        {
            // On an id mismatch or null data the existing Horses are kept and only an error is
            // logged.
            if (entryData != null && entryData.EventId == this.Id)
            {
                Horses = entryData.Entries;
            }
            else
            {
                FF7Debug.LogError("Failed to download valid EntryData for Event: " + Id.EventId);
            }
        }
        public void SetRaceStartTimesUTC(string raceId, DateTime newStartTime)
        {
            // Goes through the TimeUtc setter, so nothing changes while the offset is unknown.
            if (raceId == Id.EventId)
                TimeUtc = newStartTime;
        }
        #endregion
    }

    public static class RaceDataExtensions
    {
        public static RaceData FirstEvent(this RaceData[] raceList)
        {
            RaceData firstEvent = null;
            if (raceList != null)
            {
                for (int i = 0; i < raceList.Length; i++)
                {
                    // On equal event numbers the earlier element is kept. A null element throws.
                    if (firstEvent == null)
                        firstEvent = raceList[i];
                    else if (raceList[i].Id.EventNumber < firstEvent.Id.EventNumber)
                        firstEvent = raceList[i];
                }
            }


            return firstEvent;
        }

        public static RaceData LastEvent(this RaceData[] raceList)
        {
            RaceData lastEvent = null;
            if (raceList != null)
            {
                for (int i = 0; i < raceList.Length; i++)
                {
                    if (lastEvent == null)
                        lastEvent = raceList[i];
                    else if (raceList[i].Id.EventNumber > lastEvent.Id.EventNumber)
                        lastEvent = raceList[i];
                }
            }

            return lastEvent;
        }

        public static RaceData GetEvent(this RaceData[] eventList, int eventNumber)
        {
            if(eventList != null)
            {
                for(int i = 0; i < eventList.Length; i++)
                {
                    if(eventList[i].Id.EventNumber == eventNumber)
                    {
                        return eventList[i];
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Gets the next event to jump based upon the given Event list. Keep in mind the events may have different jumptime times
        /// Ensure the given event list is filtered before passing to this function.
        /// </summary>
        public static RaceData GetNextEventToJump(this RaceData[] eventList)
        {
            // Assumes eventList is in jump order. Example: [jumped, jumped, open, open] scans back
            // from index 2, finds index 1 jumped and returns index 2. If every event has jumped,
            // the last one is returned.
            if(eventList == null || eventList.Length < 1)
            {
                return null;
            }

            if(!eventList[0].HasEventJumped())
            {
                // eventList may not be ordered from the first event to the last event so the first event might not be the next event to jump
                return eventList[0];
            }
            else if(eventList[eventList.Length - 1].HasEventJumped())
            {
                // The last event in eventList is the next event to jump, all the eventlist events have jumped.
                return eventList[eventList.Length - 1];
            }

            for (int i = (eventList.Length - 2); i >= 0; i--)
            {
                if (eventList[i].HasEventJumped())
                {
                    // This is the event after i as i has already jumped.
                    int nextEventToJump = i + 1;
                    return eventList[nextEventToJump];
                }
            }

            return null;
        }
    }
}
