/*
 * Keeps the list of odds vendors, a record per race being watched for odds, and a cache of odds
 * per event id. UpdateScript polls each watched race that is not finished and has no request in
 * flight once its NextUpdateTime has passed. Poll intervals get shorter as the start time
 * approaches. Responses are merged into cachedOdds and sent to one shared multicast callback,
 * together with two resolved preferred vendor ids. Those ids are recomputed from the profile's two
 * slots, any vendor restriction on the primary affiliate, and the vendor list order. Each
 * recomputation fires the vendor-changed callbacks and then re-sends every cached watched race.
 */
using System.Collections.Generic;
using Briteto.ContentLibrary;
using UnityEngine;
using System;
using System.Linq;

namespace Briteto.VELNETIX
{
    public class OddsManager : Singleton<OddsManager>
    {
        /// <summary>
        /// One record per watched event. References counts how many watchers share it, and
        /// StopWatchingRaceForOdds removes the record when that count reaches zero.
        /// </summary>
        private class WatchedRacesData
        {
            public EventIdentifier EventId { get; private set; }
            public DateTime NextUpdateTime { get; private set; }
            public bool EventFinished { get; private set; }
            /// <summary>
            /// True while an odds request is in flight; UpdateScript skips the race until
            /// ProccessOddsResponse clears it, so requests for one race never overlap.
            /// </summary>
            public bool Updating = false;
            public int References { get; private set; }
            public int AllOddsReferences { get; private set; }
            /// <summary>
            /// Duplicates are allowed, and List.Remove drops a single occurrence, so each add and
            /// its matching remove stay balanced when two watchers name the same vendor.
            /// </summary>
            public List<int> AdditionalOddVendors { get; private set; }

            //-------------------------------
            public WatchedRacesData(EventIdentifier eventId)
            {
                EventId = eventId;
                AdditionalOddVendors = new List<int>();
                CalcNextUpdateTime();
            }

            //-------------------------------
            public void CalcNextUpdateTime()
            {
                // A missing meeting or race list schedules a retry in 5 seconds. A race with
                // results is marked finished, and NextUpdateTime is left as it was. Otherwise the
                // interval depends on the minutes until the start.
                MeetingData meeting = EventDataManager.Instance.GetMeetingData(EventId.MeetingId);
                if (null != meeting && null != meeting.Races)
                {
                    RaceData eventData = meeting.Races.GetEvent(EventId.EventNumber);
                    if (eventData.HasEventGotResults())
                    {
                        EventFinished = true;
                    }
                    else
                    {
                        // The cast truncates toward zero. For example, 4.9 minutes gives 4, which
                        // is under 5, so the next poll is in 3 seconds. 7 minutes gives a
                        // 20-second interval, 45 minutes gives 10 minutes, and a start 3 minutes
                        // ago gives -3, which still polls every 3 seconds.
                        int minutesUntilEvent = (int)eventData.TimeUtc.Value.Subtract(DateTime.UtcNow).TotalMinutes;
                        // More than 5 minutes after the start time with no results yet, polling
                        // eases to every 20 seconds. The minutes are measured in UTC, but
                        // NextUpdateTime uses local time because UpdateScript compares it with
                        // DateTime.Now.
                        if (minutesUntilEvent < -5)
                        {
                            NextUpdateTime = DateTime.Now.AddSeconds(20);
                        }
                        else if (minutesUntilEvent < 5)
                        {
                            NextUpdateTime = DateTime.Now.AddSeconds(3);
                        }
                        else if (minutesUntilEvent < 10)
                        {
                            NextUpdateTime = DateTime.Now.AddSeconds(20);
                        }
                        else if (minutesUntilEvent < 30)
                        {
                            NextUpdateTime = DateTime.Now.AddMinutes(1);
                        }
                        else if (minutesUntilEvent < 120)
                        {
                            NextUpdateTime = DateTime.Now.AddMinutes(10);
                        }
                        else
                        {
                            NextUpdateTime = DateTime.Now.AddMinutes(30);
                        }
                    }
                }
                else
                {
                    NextUpdateTime = DateTime.Now.AddSeconds(5);
                }
            }

            //-------------------------------
            public void AddWatchingReferences(int? additionalVendorId = null, bool watchingAllOddVendors = false)
            {
                // Every watcher adds one reference. Only all-vendor watchers raise
                // AllOddsReferences, and WatchRaceForOdds relies on that count reaching exactly 1
                // to trigger a fresh fetch.
                References++;
                if (additionalVendorId != null)
                {
                    AdditionalOddVendors.Add((int)additionalVendorId);
                }

                if (watchingAllOddVendors)
                {
                    AllOddsReferences++;
                }
            }

            public void RemoveWatchingReferences(int? additionalVendorId = null, bool watchingAllOddVendors = false)
            {
                References--;
                if (additionalVendorId != null)
                {
                    AdditionalOddVendors.Remove((int)additionalVendorId);
                }

                if (watchingAllOddVendors)
                {
                    AllOddsReferences--;
                }
            }
        }

        public delegate void PreferedVendorChangedCallback(params OddVendor[] vendors);
        public delegate void OddsUpdatedCallback(EventOdds raceOdds, int[] preferedOddVendorIds);

        /// <summary>
        /// Sorted by DisplayOrder after any merge that changes something. GetOddVendors hands out
        /// this same list instance.
        /// </summary>
        private List<OddVendor> allOddStreams = new List<OddVendor>();
        /// <summary>
        /// Keyed by the EventId string of EventIdentifier. An existing entry is merged into rather
        /// than replaced, so listeners always receive the same cached object for a race.
        /// </summary>
        private Dictionary<string, EventOdds> cachedOdds = new Dictionary<string, EventOdds>();
        private List<WatchedRacesData> watchedRaces = new List<WatchedRacesData>();

        /// <summary>
        /// Slot ids from the profile (userPreferedVendorIds) and the resolved ids actually used
        /// (preferedVendorIds). Their length of two bounds every loop in
        /// RefreshPreferededVendorIds.
        /// </summary>
        private int[] userPreferedVendorIds = new int[2];
        private int[] preferedVendorIds = new int[2];
        public int numberOfvendors;

        private OddVendor newVendor;

        /// <summary>
        /// Marks an empty preferred slot. It matches no vendor, so GetOddVendor returns null for
        /// it.
        /// </summary>
        public const int InvalidBookmakerId = -1;

        private PreferedVendorChangedCallback preferedVendorChangedCallbacks;
        private OddsUpdatedCallback oddsUpdatedCallback;

        protected override void Awake()
        {
            BritetoBehaviourManager.AddUpdate(this, 1000);

            base.Awake();
        }

        private void Start()
        {
            AffiliateManager.Instance.SubscribeToPrimaryAffiliateChanged(PrimaryAffiliateChanged);
            ProfileManager.Instance.RegisterSetProfileCallback(UserPreferedOddVendorChanged, true);
        }

        public override void UpdateScript()
        {
            DateTime now = DateTime.Now;
            // Watch records stay in place while logged out, and polling resumes for them after
            // login.
            if (SessionManager.IsLoggedIn())
            {
                //For all events being watched...
                for (int i = 0; i < watchedRaces.Count; i++)
                {
                    //If their times has elapsed, request an update from the db.
                    if (!watchedRaces[i].Updating &&
                        !watchedRaces[i].EventFinished &&
                        now >= watchedRaces[i].NextUpdateTime)
                    {
                        // When no vendors are known yet, RequestOdds asks for the vendor list
                        // instead and leaves Updating false, so the race is tried again on a later
                        // tick.
                        RequestOdds(watchedRaces[i]);
                    }
                }
            }
            base.UpdateScript();
        }

        protected override void OnDestroy()
        {
            ProfileManager profileManager = ProfileManager.Instance;
            if (null != profileManager)
            {
                profileManager.UnregisterSetProfileCallback(UserPreferedOddVendorChanged);
            }
            base.OnDestroy();
        }

        public void RequestAllOddVendors()
        {
            // This path merges the received vendors into the existing objects.
            // RequestNewVendorsList instead clears the list first, so every vendor object is
            // replaced.
            DatabaseManager.GetAllOddVendors(ProccessOddVendorResponse);
        }

        private void ProccessOddVendorResponse(WWWDataResponse response)
        {
            if (WWWError.None == response.Error)
            {
                // An error or an unparsable body leaves the vendor list, the count and the
                // affiliates unchanged.
                List<OddVendor> oddVendors = response.GetJsonData<List<OddVendor>>();
                if (null != oddVendors)
                {
                    MergeNewOddVendorList(oddVendors);
                    numberOfvendors = oddVendors.Count;

                    Debug.Log(string.Format("There are {0} vendors", numberOfvendors));

                    AffiliateManager.Instance.RefreshAffiliates();
                }
            }
        }

        //Request the details of all oddVendors
        public void RequestNewVendorsList()
        {
            DatabaseManager.GetAllOddVendors(ProccessNewOddVendorListResponse);
        }

        private void ProccessNewOddVendorListResponse(WWWDataResponse response)
        {
            if (WWWError.None == response.Error)
            {
                List<OddVendor> oddVendors = response.GetJsonData<List<OddVendor>>();
                if (null != oddVendors)
                {
                    SetNewVendorsList(oddVendors);
                    numberOfvendors = oddVendors.Count;

                    Debug.Log(string.Format("There are {0} vendors", numberOfvendors));
                }
            }
        }

        /// <summary>
        /// With callImmediately, only this callback receives the current resolution. Its entries
        /// are null for ids that have no vendor in the list.
        /// </summary>
        public void RegisterVendorChangedCallback(PreferedVendorChangedCallback callback, bool callImmediately = false)
        {
            preferedVendorChangedCallbacks += callback;
            if (callImmediately)
            {
                OddVendor[] oddVendors = GetPreferedOddVendors();
                callback(oddVendors);
            }
        }

        public void UnregisterVendorChangedCallback(PreferedVendorChangedCallback callback)
        {
            preferedVendorChangedCallbacks -= callback;
        }



        /// <summary>
        /// A null profile sets both slots to InvalidBookmakerId, so the resolution falls back to
        /// the first visible vendors in list order.
        /// </summary>
        public void UserPreferedOddVendorChanged(Profile newProfile)
        {
            if (null != newProfile)
            {
                userPreferedVendorIds[0] = newProfile.OddsVendorIdSlot1;
                userPreferedVendorIds[1] = newProfile.OddsVendorIdSlot2;
            }
            else
            {
                userPreferedVendorIds[0] = InvalidBookmakerId;
                userPreferedVendorIds[1] = InvalidBookmakerId;
            }
            RefreshPreferededVendorIds();
        }

        public void PrimaryAffiliateChanged(Affiliate primaryAffiliate)
        {
            RefreshPreferededVendorIds();
        }

        /// <summary>
        /// The visible list is every vendor, unless the primary affiliate restricts odd streams
        /// with a positive allowed count. In that case it holds only the vendors whose Name matches
        /// an allowed name, in the affiliate's order, and names with no match are skipped. An
        /// allowed count of 0 leaves every vendor visible.
        /// </summary>
        private void RefreshPreferededVendorIds()
        {
            List<OddVendor> visibleOddStreams = allOddStreams;
            AffiliateManager affiliateManager = AffiliateManager.Instance;
            if (null != affiliateManager)
            {
                Affiliate primaryAffiliate = affiliateManager.PrimaryAffiliate;
                if ((null != primaryAffiliate) && primaryAffiliate.UseRestrictedOddStreams)
                {
                    int allowedCount = primaryAffiliate.GetAllowedOddsStreamCount();
                    if (allowedCount > 0)
                    {
                        visibleOddStreams = new List<OddVendor>();
                        for (int i = 0; i < allowedCount; i++)
                        {
                            OddVendor vendor = allOddStreams.Find(x => string.Equals(x.Name, affiliateManager.PrimaryAffiliate.GetAllowedOddStreamName(i)));
                            if (null != vendor)
                            {
                                visibleOddStreams.Add(vendor);
                            }
                        }
                    }
                }
            }

            // Profile slots that are visible go first, then the first visible vendors not already
            // chosen. For example, slots {12, -1} with visible ids [5, 12, 9] give 12 at index 0
            // from the first loop and 5 at index 1 from the second, so the result is {12, 5}.
            int prefIndex = 0;

            //Add the user's defaults
            for (int userPrefIndex = 0; userPrefIndex < userPreferedVendorIds.Length && userPrefIndex < preferedVendorIds.Length; userPrefIndex++)
            {
                int profilePrefered = userPreferedVendorIds[userPrefIndex];
                if (profilePrefered != InvalidBookmakerId &&
                    visibleOddStreams.Exists(x => x.Id == profilePrefered))
                {
                    preferedVendorIds[prefIndex] = profilePrefered;
                    prefIndex++;
                }
            }

            //Add the next available defaults
            for (int i = 0; prefIndex < preferedVendorIds.Length && i < visibleOddStreams.Count; i++)
            {
                int currentVendorId = visibleOddStreams[i].Id;
                bool addVendor = true;
                for (int j = 0; j < prefIndex; j++)
                {
                    if (preferedVendorIds[j] == currentVendorId)
                    {
                        addVendor = false;
                        break;
                    }
                }

                if (addVendor)
                {
                    preferedVendorIds[prefIndex] = currentVendorId;
                    prefIndex++;
                }
            }


            // Listeners are notified before the cached odds are re-sent, so odds callbacks already
            // receive the new preferedVendorIds.
            if (null != preferedVendorChangedCallbacks)
            {
                OddVendor[] oddVendors = GetPreferedOddVendors();
                preferedVendorChangedCallbacks(oddVendors);
            }
            ForceOddsCallbackUpdate();
        }

        public int GetPreferedOddVendorId(PreferedOddVendor vendorSlot)
        {
            // Count serves as the out-of-range value. Every other slot value is used directly as
            // an index into the two-element array.
            if (PreferedOddVendor.Count != vendorSlot)
            {
                return preferedVendorIds[(int)vendorSlot];
            }
            return InvalidBookmakerId;
        }

        private OddVendor[] GetPreferedOddVendors()
        {
            OddVendor[] preferedVendors = new OddVendor[preferedVendorIds.Length];
            for (int i = 0; i < preferedVendorIds.Length; i++)
            {
                preferedVendors[i] = GetOddVendor(preferedVendorIds[i]);
            }
            return preferedVendors;
        }


        //Merge and remove
        private void MergeNewOddVendorList(List<OddVendor> newList)
        {
            // A copy, so matched vendors can be removed from it while looping. Whatever remains
            // afterwards is a vendor that is missing from the new list.
            List<OddVendor> oldOddStreams = allOddStreams.ToList();

            bool updatedVendor = false;
            int addedVendors = 0;
            int removedVendors = 0;

            //New vendor data is null, clear every vendor.
            if (null == newList)
            {
                allOddStreams.Clear();
                RefreshPreferededVendorIds();
                return;
            }

            //Merge Data
            for (int i = 0; i < newList.Count; i++)
            {
                int newVendorIndex = oldOddStreams.FindIndex(x => x.Id == newList[i].Id);
                if (newVendorIndex >= 0)
                {
                    // An existing vendor object is refreshed in place rather than replaced, so
                    // references to it held elsewhere stay valid. Its bool result is OR-ed in, so
                    // any single true marks the list as changed.
                    updatedVendor |= oldOddStreams[newVendorIndex].RefreshData(newList[i]);
                    oldOddStreams.RemoveAt(newVendorIndex);
                }
                else //Vendor is in the new list but not the old list.
                {
                    addedVendors++;
                    allOddStreams.Add(newList[i]);
                }
            }

            //Find removed vendors
            removedVendors = oldOddStreams.Count;
            for (int i = 0; i < oldOddStreams.Count; i++)
            {
                allOddStreams.Remove(oldOddStreams[i]);
            }

            // If every id matches and no RefreshData call returns true, nothing is re-sorted and
            // no callbacks fire.
            if (updatedVendor || addedVendors != 0 || removedVendors != 0)
            {
                // OrderBy is stable, so vendors with equal DisplayOrder keep their relative order.
                // The field now holds a new list, so a list obtained earlier from GetOddVendors is
                // not updated.
                allOddStreams = allOddStreams.OrderBy(x => x.DisplayOrder).ToList();
                RefreshPreferededVendorIds();
            }
        }

        public void SetNewVendorsList(List<OddVendor> newVendors)
        {
            //Remove all current oddVendors
            allOddStreams.Clear();
            // Clearing first makes this refresh notify listeners with no vendors. The merge then
            // adds every vendor as new and refreshes a second time, so listeners get two
            // notifications.
            RefreshPreferededVendorIds();

            MergeNewOddVendorList(newVendors);

            AffiliateManager.Instance.RefreshAffiliates();
        }

        //Get the odd vendor on the list with that ID.
        public OddVendor GetOddVendor(int vendorId)
        {
            return allOddStreams.Find(x => x.Id == vendorId);
        }

        //Get the odd vendor on the list with that name.
        public OddVendor GetOddVendor(string name)
        {
            return allOddStreams.Find(x => string.Equals(x.Name, name));
        }

        public List<OddVendor> GetOddVendors()
        {
            return allOddStreams;
        }

        public List<OddVendor> GetVisibleOddVendors()
        {
            // A vendor with no Display value counts as visible; only an explicit false hides it.
            return allOddStreams.Where(x => !x.Display.HasValue || x.Display.Value).ToList();
        }


        //Request the latest odds of a watched race from all odd vendors
        private void RequestOdds(WatchedRacesData watchedRace)
        {
            if (allOddStreams.Count == 0)
            {
                //no odd vendors known yet, request them first
                RequestAllOddVendors();
                return;
            }

            // The request asks for the odds of every known vendor, joined with commas, for example
            // "3,7,12", not only the two preferred ones.
            string oddVendorIds = allOddStreams.Select(x => x.Id).ToArray().JoinToString(",");
            watchedRace.Updating = true;
            // The lambda captures this record, so the response clears Updating on it even if the
            // race has since been removed from watchedRaces.
            DatabaseManager.GetEventOdds(watchedRace.EventId.EventId, oddVendorIds, ((WWWDataResponse response) => { ProccessOddsResponse(watchedRace, response); }));
        }

        private void ProccessOddsResponse(WatchedRacesData watchedRace, WWWDataResponse response)
        {
            // Updating is cleared and the next poll is scheduled before the error check, so a
            // failed request is retried on the normal schedule.
            if (watchedRace != null)
            {
                watchedRace.Updating = false;
                watchedRace.CalcNextUpdateTime();
            }

            if (WWWError.None == response.Error)
            {
                EventOdds eventData = response.GetJsonData<EventOdds>();
                if (null != eventData)
                {
                    string eventId = eventData.EventId;
                    if (cachedOdds.ContainsKey(eventId))
                    {
                        cachedOdds[eventId].MergeOdds(eventData);
                    }
                    else
                    {
                        cachedOdds.Add(eventId, eventData);
                    }
                    if (null != oddsUpdatedCallback)
                    {
                        // One multicast delegate serves every watched race, so each listener
                        // receives odds for all races and must filter by event id itself.
                        oddsUpdatedCallback(cachedOdds[eventId], preferedVendorIds);
                    }
                }
            }
        }

        public void WatchRaceForOdds(EventIdentifier raceId, OddsUpdatedCallback callback = null, bool executeCallbackNow = false, bool watchingAllOddVendors = false, int? additionalVendorId = null)
        {
            WatchedRacesData watchedRace = watchedRaces.Find(x => x.EventId == raceId);
            if (null == watchedRace)
            {
                watchedRace = new WatchedRacesData(raceId);
                watchedRaces.Add(watchedRace);
            }
            watchedRace.AddWatchingReferences(additionalVendorId, watchingAllOddVendors);

            FF7Debug.Log($"Watching Odds: {raceId}, References: {watchedRace.References} (+1)");

            if (null != callback)
            {
                // Delegate combination keeps duplicates, so a callback registered twice is invoked
                // twice until it has been removed twice.
                oddsUpdatedCallback += callback;
                // This invokes the whole multicast delegate, not only the callback just added, so
                // every existing listener also receives this race's cached odds.
                if (executeCallbackNow && cachedOdds.ContainsKey(raceId.EventId))
                {
                    oddsUpdatedCallback(cachedOdds[raceId.EventId], preferedVendorIds);
                }
            }

            // A fetch happens right away only when nothing is cached yet or this is the race's
            // first all-vendor watcher. A second plain watcher of a cached race waits for the
            // regular schedule.
            if ((!cachedOdds.ContainsKey(raceId.EventId)) || (watchingAllOddVendors && watchedRace.AllOddsReferences == 1))
            {
                RequestOdds(watchedRace);
            }
        }

        public void StopWatchingRaceForOdds(EventIdentifier raceId, OddsUpdatedCallback callback, bool watchingAllOddVendors = false, int? additionalOddVendors = null)
        {
            WatchedRacesData watchedRace = watchedRaces.Find(x => x.EventId == raceId);
            if (null != watchedRace)
            {
                // The references are decremented only when the callback is currently registered. A
                // null or unknown callback logs an error and leaves the count unchanged.
                if (null != callback && null != oddsUpdatedCallback && oddsUpdatedCallback.GetInvocationList().Contains(callback))
                {
                    watchedRace.RemoveWatchingReferences(additionalOddVendors, watchingAllOddVendors);

                    TDebug.Log($"Watching Odds: {raceId}, References: {watchedRace.References} (-1)");
                    // The record is dropped when its last watcher leaves, but its entry stays in
                    // cachedOdds.
                    if (watchedRace.References == 0)
                    {
                        watchedRaces.Remove(watchedRace);

                        TDebug.Log($"Removing Watching: {raceId}");
                    }

                    if (null != callback)
                    {
                        oddsUpdatedCallback -= callback;
                    }
                }
                else
                {
                    UnityEngine.Debug.LogError("Callback is not in the delegate list!");
                }
            }
        }

        public void ForceOddsCallbackUpdate()
        {
            if (null == oddsUpdatedCallback)
            {
                return;
            }

            // Invoked once per watched race that has cached odds; races without a cached entry are
            // skipped.
            for (int i = 0; i < watchedRaces.Count; i++)
            {
                if (cachedOdds.ContainsKey(watchedRaces[i].EventId.EventId))
                {
                    oddsUpdatedCallback(cachedOdds[watchedRaces[i].EventId.EventId], preferedVendorIds);
                }
            }
        }
      

        public void SwapVendors(int slot)
        {
            Profile p = ProfileManager.Active;

            p.SwapVendorsID();
            p.SetDefaultBookieID(newVendor, slot);

            Debug.Log(p.OddsVendorIdSlot1 + " and " + p.OddsVendorIdSlot2);
        }


       
    }
}
