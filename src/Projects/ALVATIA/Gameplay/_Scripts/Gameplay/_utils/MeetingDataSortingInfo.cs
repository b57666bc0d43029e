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
			SortDate = meetingDateLocalTime.Date;
			TrackName = trackName;
			MeetingId = meetingId;
		}
	}

	public class MeetingDataSortingComparer : IComparer<MeetingDataSortingInfo>
	{
		public int Compare(MeetingDataSortingInfo x, MeetingDataSortingInfo y)
		{
			int num = x.SortDate.CompareTo(y.SortDate);
			if (num == 0)
			{
				int num2 = y.IsHeader.CompareTo(x.IsHeader);
				if (num2 == 0)
				{
					int num3 = x.TrackName.CompareTo(y.TrackName);
					if (num3 == 0)
					{
						return x.MeetingId.CompareTo(y.MeetingId);
					}
					return num3;
				}
				return num2;
			}
			return num;
		}
	}
}
