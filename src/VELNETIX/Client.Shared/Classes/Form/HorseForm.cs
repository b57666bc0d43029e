/*
 * Holds one horse's record of a past run, read from JSON, and works out its speed and time. Two
 * write-only string properties turn the JSON date and duration text into DateTime and TimeSpan
 * values, and an OnDeserialized hook replaces null Distance and Course with empty instances. Run
 * speed uses the barrier-adjusted distance and prefers the recorded RunTime. Without it, a
 * non-winner's margin in lengths is taken off and the event duration is used, and the run-time
 * properties build on that speed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using Rewired;
using UnityEngine;

namespace Briteto.VELNETIX
{
    public sealed class HorseForm
    {
        public int HorseNumber;
        public int BarrierNumber;

        public Jockey Jockey;
        [Obsolete("All use needs to be removed from the client")]
        public float WeightCarried; // in kg
        public Weight Weight;

        [JsonIgnore] public DateTime MeetingDate;
        public string GearChanges;

        public int DaysSinceLastRun;

        public TrackData Track = new TrackData();
        public CourseData Course = new CourseData();
        public Distance Distance = new Distance();

        public FormRaceSummary Race;

        public bool IsBarrierTrial;
        public string[] Classes;
        public Restrictions Restrictions;

        public float EventPrizeMoney;

        public string RailPosition;
        public int Starters;

        public List<FormHorseSummary> OtherRunners;

        [JsonIgnore] public TimeSpan EventDuration;

        [JsonConverter(typeof(NullableTimeSpanConverter))]
        public TimeSpan? RunTime;
        [JsonConverter(typeof(NullableTimeSpanConverter))]
        public TimeSpan? TimeDifference;

        public float? Margin;
        public float? MarginPerHorse;
        
        //Last recorded occurance of each position the horse has been in for the race
        public FormPositions Positions;

        public RaceFractional[] FormFractionals;

        public int? HorsePrizeMoney;

        public int? SpeedFigure;

        public string StewardsReport;

        [JsonIgnore] public bool passesFilter;

        // processed through json deserialization
        [JsonProperty("MeetingDate")]
        string meetingDateJsonString
        {
            set
            {
                // Only text in exact year-month-day form parses; anything else makes ParseExact
                // throw, which stops deserialization.
                MeetingDate = DateTime.ParseExact(value, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        // processed through json deserialization
        [JsonProperty("EventDuration")]
        string eventDurationJsonString
        {
            set
            {
                bool success = true;
                // Text such as "1:05.32" splits into 1, 05 and 32, giving 1 minute, 5 seconds and
                // 320 ms; any other number of parts is rejected.
                var bits = value.Split(new[] { ':', '.' });
                int minutes, seconds, milliseconds;
                // The single & runs all three TryParse calls, so every out variable is assigned
                // before use.
                if (bits.Length == 3 && success & int.TryParse(bits[0], out minutes) &
                    int.TryParse(bits[1], out seconds) &
                    int.TryParse(bits[2], out milliseconds))
                {
                    milliseconds *= 10; // the value is in hundredths of a second, so convert to milliseconds
                    EventDuration = new TimeSpan(0, 0, minutes, seconds, milliseconds);
                }
                else
                {
                    // EventDuration is left as it was, so later speed and time results rely on
                    // that earlier value.
                    Debug.LogError("Unable to parse EventDuration: " + value);
                }
            }
        }

        [OnDeserialized]
        public void OnDeserialized(StreamingContext context)
        {
            // JSON null overwrites the field initialisers, so empty instances are restored here
            // for GetAdjustedRunDistance and other readers.
            if (Distance == null)
            {
                Distance = new Distance();
            }
            if (Course == null)
            {
                Course = new CourseData();
            }
        }

        /// <summary>
        /// Returns the run distance for this horse for this form. If barrier adjusted is true we include the barrier in the count
        /// </summary>
        public float GetAdjustedRunDistance(DistanceUnits distanceUnit, bool barrerAdjusted)
        {
            float distance = Distance.GetDistance(distanceUnit);
            if (barrerAdjusted)
            {
                // Adds the extra distance returned for this barrier number to the distance in the
                // requested unit.
                distance += UtilityTormeTia.GetBarrierAdjustmentDistance(this.BarrierNumber);
            }

            return distance;
        }

        [JsonIgnore]
        public float CalculatedRunSpeed
        {
            get
            {
                // A finish position of zero or less gives 0, which CalculatedRunTimeInSeconds
                // treats as having no speed.
                if (Positions.FinishPos <= 0)
                    return 0f;

                float distance = GetAdjustedRunDistance(DistanceUnits.Metres, true);

                if (RunTime.HasValue == true)
                {
                    return distance / (float)RunTime.Value.TotalSeconds;
                }

                // Subtract the margin in lengths (2.5m per length by default) for horses that didn't win, if we don't have race time set
                if (Positions.FinishPos > 1)
                {
                    Profile activeProfile = ProfileManager.Active;
                    float length = activeProfile == null ? Profile.LengthMeasurementDefault : activeProfile.LengthMeasurement;
                    // For a 1200 m race, a margin of 2 and a length of 2.5 m, the distance becomes
                    // 1195 m.
                    distance -= Margin.GetValueOrDefault() * length;
                }

                return distance / (float)EventDuration.TotalSeconds;
            }
        }

        [JsonIgnore]
        public float CalculatedRunTimeInSeconds
        {
            get
            {
                if (RunTime.HasValue == true)
                {
                    return (float)RunTime.Value.TotalSeconds;
                }

                // Without a recorded time, the winner's time is the event duration.
                if (Positions.FinishPos == 1)
                {
                    return (float)EventDuration.TotalSeconds;
                }

                float runSpeed = CalculatedRunSpeed;
                // A non-winner's time comes back out of the derived speed: 1200 m over 72 s with a
                // margin of 2 lengths of 2.5 m gives 1195 / 72 ≈ 16.60 m/s, and 1200 / 16.60 ≈
                // 72.3 s.
                return runSpeed > 0f ? GetAdjustedRunDistance(DistanceUnits.Metres, true) / runSpeed : 0f;
            }
        }

        [JsonIgnore]
        public TimeSpan CalculatedRunTime
        {
            get
            {
                // The cast drops any fraction of a millisecond, so 72.3012 s becomes 72301 ms.
                return new TimeSpan(0, 0, 0, 0, (int)(CalculatedRunTimeInSeconds * 1000f));
            }
        }
    }
}
