using System;
using Newtonsoft.Json;
using System.Globalization;
using Briteto.ContentLibrary;

namespace Briteto.VELNETIX
{	
	public struct MeetingDataVersion {
		[JsonProperty]
		public int Major { get; private set; }
		[JsonProperty]
		public int Minor { get; private set; }

		public MeetingDataVersion(int major, int minor) {
			Major = major;
			Minor = minor;
		}

		public override string ToString()
		{
			return Major + "." + Minor;
		}
	}

	/// <summary>
	/// Data we send from the AusRace/AmRace Dist partner to the Client.
	/// </summary>
	public class MeetingData
	{
		/// <summary>
		/// the Json format contains the date in string format from 2016-12-20
		/// so we want to bypass the serialise using this json conversion parser.
		/// </summary>
		[JsonIgnore]
		public DateTime MeetingDate;

		[JsonProperty("Date")]
		private string dateJsonString
		{
			set
			{
				MeetingDate = DateTime.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
			}
		}

		[JsonProperty(Order = -10)]
		public MeetingIdentifier Id { get; private set; }

		// Metadata for us to look in to a meetings data so we don't lose future
		// events from a mearly redundant passing of the meeting.
		[JsonProperty(Order = -9)]
		public DateTime LastUpdateTimeUtc { get; private set; }

		[JsonProperty(Order = -5)]
		public TrackData Track;

		[JsonProperty(Order = -4)]
		public string RailPosition;

		// The timezone hours offset in seconds that the track is currently in (this will have daylight savings applied).
		[JsonProperty(Order = -6)]
		public int TimeOffset { get; private set; }

		/// <summary>
		/// if race doesn't have the time offset DO NOT EXPORT THE FILE
		/// </summary>
		[JsonProperty(Order = -6)]
		[Obsolete("if race doesn't have the time offset DO NOT EXPORT THE FILE")]
		public bool HasTimeOffset { get; private set; }

		/// <summary>
		/// If the provider has prices for this meeting or not.
		/// Will mainly affect Tote odds shown to the player.
		/// </summary>
		[JsonProperty(Order = 0)]
		public bool HasOddsProvider = true;

		//The users TAB code stored with the meeting.
		[JsonProperty(Order = 0, DefaultValueHandling = DefaultValueHandling.Ignore)]
		public TABIndicator TabIndicator;

		/// <summary>
		/// To replace with UTC DateTime LastUpdateTimeUtc.
		/// </summary>
		[JsonIgnore]
		[Obsolete("Use LastUpdateTimeUTC")]
		public string Checksum;

		[JsonIgnore]
		public bool HasUpdate;

		[JsonProperty(Order = -11)]
		public static readonly MeetingDataVersion Version = new MeetingDataVersion(1, 0);

		[JsonProperty(Order = -1)]
		public RaceData[] Races { get; set; }

		[JsonIgnore]
		public DistributionRegion DistributionRegion { get; private set; }

		[JsonIgnore]
		public int RaceCount {
			get {
				return Races == null ? 0 : Races.Length;
			}
		}

		public static bool IsPremiumMeeting(DateTime meetingStartDate, int gmtOffsetSeconds)
		{
			if (GameManager.Instance.ApplicationSettings.HasPremiumSubscription)
			{
				// as races are started at gmt 0 hours time.
				// we offset to the race time they are on.
				// so we don't open premium races before the async time.
				DateTime gmtTime = DateTime.UtcNow;
				gmtTime = gmtTime.AddSeconds(gmtOffsetSeconds);

				return gmtTime.Date <= meetingStartDate.Date;
			}

			return false;
		}
		public bool IsPremiumMeeting()
		{
			return IsPremiumMeeting(MeetingDate, TimeOffset);
		}

		public void SetDistributionRegion(DistributionRegion region)
		{
			if (DistributionRegion == DistributionRegion.Unknown)
			{
				DistributionRegion = region;
			}
			else
			{
				TDebug.LogError("Meeting already has it's distribution region set: {0}, trying to Change to {1}", DistributionRegion, region);
			}
		}

		public MeetingDataSortingInfo CreateMeetingDataSortingInfo()
		{
			return new MeetingDataSortingInfo(false, MeetingDate, Track.Name, Id.MeetingId);
		}

		public RaceData GetNextEvent(int minuteAllowance = 0)
		{
			var minAllowedDateTime = DateTime.Now.AddMinutes(-minuteAllowance);

			if (Races != null)
			{
				for (int i = 0; i < Races.Length; i++)
				{
					var race = Races[i];
					if (race.Status != EventStatus.Abandoned &&
						race.UserTime >= minAllowedDateTime)  // when the race is supposted to start.
					{
						return race;
					}
				}
			}

			return null;
		}

		public RaceData GetEvent(EventIdentifier eventId)
		{
			if (Races != null)
			{
				for (int i = 0; i < Races.Length; i++)
				{
					var race = Races[i];
					if (race.Id == eventId)
					{
						return race;
					}
				}
			}

			return null;
		}
	}
}
