/*
 * Orders meeting list entries by calendar day, with each day's header first, then track name, then
 * meeting id.
 */
using System;
using System.Collections.Generic;

namespace Briteto.VELNETIX
{
	public class MeetingDataSortingInfo
	{
		public bool IsHeader { get; private set; }

		public DateTime SortDate { get; private set; }

		public string TrackName { get; private set; }

		public string MeetingId { get; private set; }

		public MeetingDataSortingInfo(bool isHeader, DateTime meetingDateLocalTime, string trackName, string meetingId)
		{
			IsHeader = isHeader;
			// Only the date part is kept, so meetings at different times on one day compare equal
			// here.
			SortDate = meetingDateLocalTime.Date;
			TrackName = trackName;
			MeetingId = meetingId;
		}
	}

	public class MeetingDataSortingComparer : IComparer<MeetingDataSortingInfo>
	{
		public int Compare(MeetingDataSortingInfo x, MeetingDataSortingInfo y)
		{
			int dateComparison = x.SortDate.CompareTo(y.SortDate);
			if (dateComparison == 0)
			{
				// The operands are swapped so a header, being true, sorts before non-headers on
				// the same day.
				int headerComparison = y.IsHeader.CompareTo(x.IsHeader);
				if (headerComparison == 0)
				{
					int trackNameComparison = x.TrackName.CompareTo(y.TrackName);
					if (trackNameComparison == 0)
					{
						return x.MeetingId.CompareTo(y.MeetingId);
					}
					return trackNameComparison;
				}
				return headerComparison;
			}
			return dateComparison;
		}
	}
}
