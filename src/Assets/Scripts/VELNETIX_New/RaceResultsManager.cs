/*
 * Tracks which race ids are being watched for results, with a count of watchers for each. Every
 * TIME_BETWEEN_RESULTS_POLLS seconds while logged in, it sends one batched request. The request
 * covers the races whose user time has passed, that are awaiting a result, or that
 * EventDataManager does not know. Results for watched races are stored, passed on as finish
 * positions, and stop the polling for their race once the event is completed. Stored results
 * outlive the watching and are served by GetResults.
 */
using System.Collections.Generic;
using UnityEngine;
using Briteto.ContentLibrary;
using System;

namespace Briteto.VELNETIX
{
    public class RaceResultsManager : Singleton<RaceResultsManager>
    {
        //this seems very frequent, but when a race ends, there can be several seconds before results, and then options are updated afterwards... so frequent.
        private const float TIME_BETWEEN_RESULTS_POLLS = 5.0f;
        /// <summary>
        /// When the app regains focus, the countdown is cut to at most this many seconds, so
        /// results are checked soon after returning.
        /// </summary>
        private const float FOCUS_TIME = 1.0f;
        /// <summary>
        /// Starting at the full interval means the first poll comes about 5 seconds after the user
        /// is logged in.
        /// </summary>
        private float timeSinceLastPoll = TIME_BETWEEN_RESULTS_POLLS;

        /// <summary>
        /// Maps a race id to the number of watchers. A race is polled while its key exists,
        /// whatever the count.
        /// </summary>
        private Dictionary<string, int> watchedRaces = new Dictionary<string, int>();
        /// <summary>
        /// Keeps the latest result per race even after the race stops being watched.
        /// </summary>
        private Dictionary<string, RaceResultData> raceResults = new Dictionary<string, RaceResultData>();


        //Get the event results
        public static RaceResultData WatchRace(string raceId)
        {
            RaceResultData resultData = null;
            // Both static wrappers do nothing without an instance, and WatchRace then returns
            // null.
            if (null != Singleton<RaceResultsManager>.Instance)
            {
                resultData = Singleton<RaceResultsManager>.Instance.StartWatchingRaceForResults(raceId);
            }
            return resultData;
        }

        public static void StopWatchingRace(string raceId)
        {
            if (null != Singleton<RaceResultsManager>.Instance)
            {
                Singleton<RaceResultsManager>.Instance.StopWatchingRaceForResults(raceId);
            }
        }

        protected override void Awake()
        {
            base.Awake();
            BritetoBehaviourManager.AddUpdate(this, 1000);
        }

        public override void UpdateScript()
        {
            base.UpdateScript();

            if (SessionManager.IsLoggedIn())
            {
                timeSinceLastPoll -= Time.deltaTime;

                if (timeSinceLastPoll < 0f)
                {
                    // Adding the interval instead of resetting keeps the cadence steady. For
                    // example, -0.3 becomes 4.7, so the next poll is 5 seconds after the previous
                    // due time.
                    timeSinceLastPoll += TIME_BETWEEN_RESULTS_POLLS;

                    //all watching races
                    List<string> racesToCheck = new List<string>();
                    foreach (string raceId in watchedRaces.Keys)
                    {
                        //If the time has passed, ask for results
                        RaceData raceData = EventDataManager.Instance.GetRaceData(new EventIdentifier(raceId));
                        if (null != raceData)
                        {
                            // && binds tighter than ||, so this reads as (user time set and
                            // already past) or (status awaiting a result).
                            if (null != raceData.UserTime && raceData.UserTime < DateTime.Now || raceData.Status.IsAwaitingResult())
                            {
                                racesToCheck.Add(raceData.Id.EventId);
                            }
                        }
                        else
                        {
                            // A race that EventDataManager does not know is still included in the
                            // request, by its raw id.
                            racesToCheck.Add(raceId);
                        }
                    }

                    if (racesToCheck.Count > 0)
                    {
                        DatabaseManager.GetRaceResults(racesToCheck.ToJoinString(","), ProcessResultsResponse);
                    }
                }
            }
        }

        private void ProcessResultsResponse(WWWDataResponse response)
        {
            if (null != response)
            {
                if (WWWError.None == response.Error)
                {
                    List<RaceResultData> results = response.GetJsonData<List<RaceResultData>>();
                    if (null != results)
                    {
                        for (int i = 0; i < results.Count; i++)
                        {
                            RaceResultData raceData = results[i];
                            SetResults(raceData);
                        }
                    }
                }
            }
        }

        public void SetResults(RaceResultData raceResults)
        {
            if (null != raceResults)
            {
                string raceId = raceResults.RaceId;
                // Results for races not being watched are ignored, including those that were
                // dropped after completing.
                if (watchedRaces.ContainsKey(raceId))
                {
                    if (this.raceResults.ContainsKey(raceResults.RaceId))
                    {
                        this.raceResults[raceResults.RaceId] = raceResults;
                    }
                    else
                    {
                        this.raceResults.Add(raceResults.RaceId, raceResults);
                    }

                    //update horse order
                    EventIdentifier eventId = new EventIdentifier(raceId);
                    EventDataManager eventDataManager = EventDataManager.Instance;
                    if (null != eventDataManager)
                    {
                        eventDataManager.SetKnownHorseFinishPositions(eventId, raceResults);
                    }

                    //if the race has gotten results, then don't poll it any longer.
                    if (raceResults.EventStatus.IsCompleted())
                    {
                        // Completion removes the race regardless of its watcher count; a later
                        // StopWatchingRace for it finds no key and does nothing.
                        watchedRaces.Remove(raceResults.RaceId);
                    }
                }
            }
        }

        public RaceResultData GetResults(string raceId)
        {
            if (raceResults.ContainsKey(raceId))
            {
                return raceResults[raceId];
            }
            else
            {
                return null;
            }
        }

        private void OnApplicationFocus(bool focusStatus)
        {
            // This can only shorten the countdown, never lengthen it.
            if (focusStatus && timeSinceLastPoll > FOCUS_TIME)
            {
                timeSinceLastPoll = FOCUS_TIME;
            }
        }


        private RaceResultData StartWatchingRaceForResults(string raceId)
        {
            RaceResultData resultData = null;
            if (raceResults.ContainsKey(raceId))
            {
                resultData = raceResults[raceId];

                // A completed result is returned without registering a watcher; a StopWatchingRace
                // for it afterwards is a no-op.
                if (resultData.EventStatus.IsCompleted())
                {
                    return resultData;
                }
            }

            if (!watchedRaces.ContainsKey(raceId))
            {
                watchedRaces.Add(raceId, 0);
            }
            // Counts stack. For example, two watchers give 2, and after one stop the count is 1
            // and the race is still polled.
            watchedRaces[raceId]++;
            return resultData;
        }

        private void StopWatchingRaceForResults(string raceId)
        {
            if (watchedRaces.ContainsKey(raceId))
            {
                watchedRaces[raceId]--;
                if (watchedRaces[raceId] <= 0)
                {
                    watchedRaces.Remove(raceId);
                }
            }
        }

        public void ClearWatchingForResults()
        {
            // Stops polling for every race at once; stored results are kept.
            watchedRaces.Clear();
        }
    }
}
