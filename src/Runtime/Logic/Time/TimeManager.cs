/*
 * Polls a database for the UTC start times of races that callers have subscribed to, pushes the
 * results into EventDataManager, and tracks the device's UTC offset. Initialise must run first so
 * the class registers with BritetoBehaviourManager. After that, UpdateScript counts down on each
 * frame while a session is logged in. Every 60 seconds it sends subscribed ids to
 * ForceUpdateStartTime if their cached user time is still ahead or they have no cached data.
 * ForceUpdateStartTime builds a quoted id list for DatabaseManager, whose callback passes each
 * returned id and time to SetJumpTime, which accepts only ids still subscribed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Briteto.ContentLibrary;

namespace Briteto.VELNETIX
{
    public class TimeManager : Singleton<TimeManager>
    {
        #region Fields

        /// <summary>
        /// Seconds added back to the countdown after each poll.
        /// </summary>
        private const float TIME_BETWEEN_START_TIME_POLLS = 60;

        /// <summary>
        /// Event ids polled each cycle; SubscribeToRaceStartTime keeps it free of duplicates, and
        /// SetJumpTime ignores ids not in it.
        /// </summary>
        private List<string> racesToRequestStartTimeUTC = new List<string>();
        /// <summary>
        /// Counts down rather than up, and starting at zero makes the first logged-in frame poll at
        /// once, e.g. 0 - 0.016 &lt; 0.
        /// </summary>
        private float timeSinceLastPoll = 0.0f;
        
        /// <summary>
        /// Last start time received per subscribed id; SetJumpTime drops an entry again once its
        /// time is earlier than UTC now.
        /// </summary>
        Dictionary<string, DateTime> startTimeData = new Dictionary<string, DateTime>();

        /// <summary>
        /// Device offset from UTC in seconds, e.g. 36000 at UTC+10; refreshed by Initialise and
        /// whenever the app regains focus.
        /// </summary>
        public static float GMTOffsetInSeconds = 0.0f;
        #endregion

        #region Ovveriding Methods

        public void Initialise()
        {
            SetCurrentTimeZone();

            // Register for updates
            BritetoBehaviourManager.AddUpdate( this, 1000 );
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            // Deregister for updates
            BritetoBehaviourManager.RemoveUpdate( this );
        }

        public override void UpdateScript()
        {
            base.UpdateScript();

            if ( SessionManager.IsLoggedIn() )
            {
                // Countdown timer
                timeSinceLastPoll -= UnityEngine.Time.deltaTime;
                // Adding the interval rather than assigning it keeps any overshoot, so a poll that
                // fires 0.5 s late puts the next one 59.5 s away.
                if ( timeSinceLastPoll < 0 )
                {
                    // Reset countdown for next poll
                    timeSinceLastPoll += TIME_BETWEEN_START_TIME_POLLS;
                    
                    List<string> raceIdsToRequest = new List<string>();

                    // Loop thought all the races that want the UTC start time
                    foreach ( string raceId in racesToRequestStartTimeUTC )
                    {
                        // Get the cached race data, if it exists
                        RaceData raceData = EventDataManager.Instance.GetRaceData( new EventIdentifier( raceId ) );
                        if ( raceData != null )
                        {
                            DateTime adjustedTime = raceData.UserTime.AddHours( 0.0 );
                            // A race with cached data is polled only while its user time is later
                            // than local now; once that passes it drops out of the request but
                            // stays subscribed.
                            if ( adjustedTime > DateTime.Now )
                            {
                                // If the race has cached data, use that to see if it's past the race start time
                                raceIdsToRequest.Add( raceData.Id.EventId );
                            }
                        }
                        else
                        {
                            // The race doesn't have cached data, just query it
                            raceIdsToRequest.Add( raceId );
                        }
                    }

                    if ( raceIdsToRequest.Count > 0 )
                    {
                        ForceUpdateStartTime( raceIdsToRequest );
                    }
                }
            }
        }

        // Pauses (and resumes) the start time polling
        public void PauseTime()
        {
            SetPaused( true, 0 );
        }

        public void UnPauseTime()
        {
            SetPaused( false, 0 );
        }

        /// <summary>
        /// Builds a parenthesised, comma-separated list of single-quoted ids with embedded quotes
        /// doubled, e.g. ["A", "O'B"] gives ('A','O''B'), and hands it to DatabaseManager with
        /// ProcessRaceStartTimeResponse as the callback. A null or empty list sends nothing, and
        /// null or empty ids are skipped.
        /// </summary>
        public void ForceUpdateStartTime( List<string> raceIds )
        {
            if ( raceIds == null || raceIds.Count < 1 )
                return;

            StringBuilder sb = new StringBuilder( "(" );

            if ( !string.IsNullOrEmpty( raceIds[0] ) )
            {
                sb.Append( string.Format( "'{0}'", raceIds[0].Replace( "'", "''" ) ) );
            }

            for ( int i = 1; i < raceIds.Count; i++ )
            {
                if ( !string.IsNullOrEmpty( raceIds[i] ) )
                {
                    sb.Append( string.Format( ",'{0}'", raceIds[i].Replace( "'", "''" ) ) );
                }
            }

            sb.Append( ")" );

            DatabaseManager.GetRaceStartTimeUTC( sb.ToString(), ProcessRaceStartTimeResponse );
        }
        

        /// <summary>
        /// Duplicates are ignored, so a race subscribed twice needs only one unsubscribe.
        /// </summary>
        public void SubscribeToRaceStartTime( RaceData race )
        {
            if ( !racesToRequestStartTimeUTC.Contains( race.Id.EventId ) )
            {
                racesToRequestStartTimeUTC.Add( race.Id.EventId );
            }
        }

        public void UnsubscribeToRaceStartTime( RaceData race )
        {
            if ( racesToRequestStartTimeUTC.Contains( race.Id.EventId ) )
            {
                racesToRequestStartTimeUTC.Remove( race.Id.EventId );
            }
        }
        
        public void ClearRaceStartTimeRequests()
        {
            racesToRequestStartTimeUTC.Clear();
        }

        public void UpdateRaceStartTime()
        {
            // Passes the live subscription list, so every subscribed id is requested whatever its
            // cached time.
            ForceUpdateStartTime( racesToRequestStartTimeUTC );
        }

        public void UpdateRaceStartTime( string raceId )
        {
            List<string> raceIds = new List<string>();
            raceIds.Add( raceId );
            ForceUpdateStartTime( raceIds );
        }

        private void ProcessRaceStartTimeResponse( WWWDataResponse response )
        {
            if ( response.Error == WWWError.None )
            {
                // Times are applied only when the request had no error and its result code is 3;
                // any other response is ignored.
                if ( response.result == 3 )
                {
                    Dictionary<string, DateTime> jsonResponse = response.GetJsonData<Dictionary<string, DateTime>>();
                    if ( jsonResponse != null )
                    {
                        for ( int i = 0; i < jsonResponse.Count; i++ )
                        {
                            string id = jsonResponse.ElementAt( i ).Key;
                            DateTime startTime = jsonResponse.ElementAt( i ).Value;
                            SetJumpTime( id, startTime );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ids that are not subscribed are ignored, so a late response for a removed race changes
        /// nothing. The time is stored, passed to EventDataManager if an instance exists, and then
        /// removed from the local cache if it is already earlier than UTC now.
        /// </summary>
        public void SetJumpTime( string raceId, DateTime startTime )
        {
            if ( racesToRequestStartTimeUTC.Contains( raceId ) )
            {
                if ( startTimeData.ContainsKey( raceId ) )
                {
                    startTimeData[raceId] = startTime;
                }
                else
                {
                    startTimeData.Add( raceId, startTime );
                }
                
                EventIdentifier eventID = new EventIdentifier( raceId );
                EventDataManager eventDataManager = EventDataManager.Instance;
                if ( eventDataManager != null )
                {
                    eventDataManager.SetRaceStartTime( eventID, startTime );
                }

                if ( startTime < DateTime.UtcNow )
                {
                    startTimeData.Remove( raceId );
                }
            }
        }

        public void SetCurrentTimeZone()
        {
            DateTime now = DateTime.Now;
            GMTOffsetInSeconds = (float)TimeZone.CurrentTimeZone.GetUtcOffset( now ).TotalSeconds;
        }

        public static int GetSecondsSinceEpoch()
        {
            // Casts the long Unix seconds value down to int.
            return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        /// <summary>
        /// Re-reads the offset on regaining focus, since the device time zone may have changed
        /// while the app was in the background.
        /// </summary>
        private void OnApplicationFocus( bool focusStatus )
        {
            if ( focusStatus )
            {
                SetCurrentTimeZone();
            }
        }
        #endregion
    }
}
