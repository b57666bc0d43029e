/*
 * Wraps a meeting id string, compares and hashes by that string alone with ordinal comparison, and
 * derives MeetingDate from its first eight characters. Newtonsoft.Json writes only MeetingId and
 * rebuilds through the string constructor, so the date is recomputed on load.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace Briteto.VELNETIX
{
    /// <summary>
    /// ID for a meeting: its date, country, optional state and track, e.g. June 10, 2019, Randwick = 20190610_AUS_NSW_RAN
    /// </summary>
    public class MeetingIdentifier
    {
        [JsonProperty]
        public string MeetingId { get; private set; }

        /// <summary>
        /// The date the meeting's id starts with
        /// </summary>
        [JsonIgnore]
        public DateTime MeetingDate { get; private set; }

        /// <summary>
        /// Lets subclasses build first and set the id later through SetMeetingId, which keeps the
        /// date in step.
        /// </summary>
        protected MeetingIdentifier() { }

        [JsonConstructor]
        public MeetingIdentifier(string meetingId)
        {
            SetMeetingId(meetingId);
        }

        protected void SetMeetingId(string meetingId)
        {
            MeetingId = meetingId;
            // An id that is null, shorter than eight characters or not starting with a valid
            // yyyyMMdd date gives default(DateTime) rather than throwing.
            MeetingDate = (meetingId != null && meetingId.Length >= 8 && DateTime.TryParseExact(meetingId.Substring(0, 8), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date)) ? date : default;
        }

        public override string ToString()
        {
            return MeetingId;
        }

        public static bool operator ==(MeetingIdentifier id1, MeetingIdentifier id2)
        {
            if (ReferenceEquals(id1, id2)) { return true; }
            // Reaching here with id1 null means id2 is not null, so they differ; otherwise Equals
            // handles a null id2.
            if (ReferenceEquals(id1, null)) { return false; }
            return id1.Equals(id2);
        }

        public static bool operator !=(MeetingIdentifier id1, MeetingIdentifier id2)
        {
            return !(id1 == id2);
        }

        public override bool Equals(object obj)
        {
            MeetingIdentifier otherMeetingId = obj as MeetingIdentifier;
            return otherMeetingId != null && string.Equals(MeetingId, otherMeetingId.MeetingId, StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            return MeetingId == null ? 0 : MeetingId.GetHashCode();
        }
    }
}
