using Newtonsoft.Json;

using System;
using System.Runtime.Serialization;

using Briteto.ContentLibrary;
using Briteto.Spreadsheet;

using UnityEngine;
using UnityEngine.UI;


namespace Briteto.VELNETIX
{
	/// <summary>
	/// A bet record stored through Json.NET and shown as a spreadsheet row. Private setters are
	/// filled on load through JsonProperty.
	/// </summary>
	[Serializable]
	public class PlayerBets : ISpreadsheetData
    {
		/// <summary>
		/// Gets the time in the users current time zone
		/// </summary>
		/// <value>The event time user.</value>
		[JsonIgnore]
		public DateTime EventTimeUser
		{
			// Adds the profile offset to UTC, e.g. 02:00 UTC with an offset of 36000 seconds gives
			// 12:00.
			get { return EventTimeUTC.AddSeconds( TimeManager.GMTOffsetInSeconds ); }
        }

        /// <summary>
        /// The bet is still returned when event data is missing. In that case EventId is null, and
        /// EventTimeUTC stays at DateTime's default, as it also does when the event has no UTC
        /// time.
        /// </summary>
        public static PlayerBets CreateNewBet(BetEntrySelectionUpdated entrySelection, RegionId regionId, int stake, int totalStake, BetStatus betStatus = BetStatus.Creating, AffiliateBetId betId = null )
        {
            PlayerBets newBetData = new PlayerBets();
            newBetData.BetId = betId;
            newBetData.RegionId = regionId;
            newBetData.Type = entrySelection.BetType;

            newBetData.Entries = entrySelection.GetEntrySelectionForBetSlip();

            newBetData.Stake = stake;
            newBetData.TotalStake = totalStake;

            if(entrySelection.OddsStream != null)
            {
                newBetData.OddVendorId = entrySelection.OddsStream.Id;
            }

            newBetData.Status = betStatus;
            newBetData.PreviousStatus = BetStatus.Unknown;

			if( entrySelection.EventData != null )
			{
				newBetData.EventId = entrySelection.EventData.Id;
				newBetData.VenueName = entrySelection.EventData.TrackData.Name;

				if( entrySelection.EventData.TimeUtc.HasValue )
				{
					newBetData.EventTimeUTC = entrySelection.EventData.TimeUtc.Value;
				}
			}
			else
			{
				FF7Debug.LogError("Bet is missing event data!");
			}

			return newBetData;
        }

		/// <summary>
		/// Auto type handling writes a type name when the runtime type differs from AffiliateBetId,
		/// so a derived id comes back as that type.
		/// </summary>
		[JsonProperty( TypeNameHandling = TypeNameHandling.Auto )]
		public AffiliateBetId BetId { get; private set; }

		[JsonProperty]
		public EventIdentifier EventId { get; private set; }

		[JsonProperty]
		public RegionId RegionId { get; private set; }

		[JsonProperty]
		public string VenueName { get; private set; }

		// The event time this bet was created for in UTC format
		[JsonProperty]
		public DateTime EventTimeUTC { get; private set; }    

		[JsonProperty]
		[JsonConverter( typeof( StringEnumConverterWithDefault ) )]
		public BetType Type { get; private set; }     

		[JsonProperty]
		public int Stake { get; private set; }

		[JsonProperty]
		public int TotalStake { get; private set; }

		[JsonProperty]
		public int? OddVendorId { get; private set; }

		[JsonProperty]
		public float? FixedOdds { get; private set; }

		/// <summary>
		/// Get the number of entry groups (3 in the case of a trifecta bet, 1 in the case of a win bet)
		/// </summary>
		[JsonIgnore]
		public int EntryGroupCount { get { return (Entries != null) ? Entries.Length: 0; } }

		// An array of groups of horse numbers, such as [[3], [1,2], [1,2,3,4]]
		[JsonProperty]
		private int[][] Entries;   

		[JsonProperty]
		public BetStatus Status { get; private set; }

		[JsonIgnore]
		public BetStatus PreviousStatus { get; private set; }

		[JsonProperty]
		public float Refunds { get; private set; }		// This is the previous bet paid out to old bets when the bet is canceled

		[JsonProperty]
		public float Dividends { get; private set; }	// This is the total dollars the bet generated after the race

		[JsonProperty]
		public string RaceResults { get; private set; }

		[JsonProperty]
		public string FormattedRaceResults { get; private set; }

		public bool Selected { get; set; }

		public bool CanChangeSelected { get { return false; } }

		public SpreadsheetItem.Priority SortPriority { get { return SpreadsheetItem.Priority.STANDARD; } }

		#region Constructors

		/// <summary>
		/// PreviousStatus is not stored, so after loading it equals Status. A FailedToCancel that
		/// follows a reload therefore reverts to the loaded status.
		/// </summary>
		[OnDeserialized]
		private void OnDeserializedMethod( StreamingContext context )
		{
			PreviousStatus = Status;
		}

		#endregion Constructors

		public Affiliate GetAffiliateInstance()
		{
			if( BetId != null)
			{
				return BetId.GetAffiliateInstance();
			}

			FF7Debug.LogError("No affiliate instance assigned to the bet!");
			return null;
		}

		public void SetAssociatedRace( RaceData race )
		{
			// Only override event data if we don't already have it and we have a valid race!
			if ( (EventId == null) && (race != null) )
			{
				EventId = race.Id;
				VenueName = race.TrackData.Name;
			}
		}

		public void OnRefreshComponentData( SpreadsheetComponent component )
		{
			if( component != null )
			{
				component.SetSelected( Selected );
			}
		}

		public void OnComponentPreUpdate( SpreadsheetComponent component )
		{
			if( component != null )
			{
				AssignColors( component );
				// Assumes each row has at least six elements.
				component.ComponentElements[5].Text.TextComponent.richText = true;
				component.SetSelected( Selected );
			}
		}

		public void OnComponentElementUpdate( string itemFullName, SpreadsheetComponentElement element )
		{
		}

		public void OnComponentPostUpdate( SpreadsheetComponent component, SpreadsheetComponentElement[] elements )
		{
		}

		[ItemName( "ui_blank" )]
		[PreferredSize( 160f )]
		[FilterDisplay( false, true, true, false, false, false )]
		private Sprite SpreadsheetDataAffiliateLogo
		{
			get
			{
				Affiliate affiliate = null;
				if( BetId != null)
				{
					affiliate = BetId.GetAffiliateInstance();
				}

				return (affiliate != null) ? affiliate.Icon : null;
			}
		}

		/// <summary>
		/// Returns an empty name when there is no affiliate, so those rows sort together.
		/// </summary>
		public object SpreadsheetDataAffiliateLogo_SortValue()
		{
			Affiliate affiliate = null;
			if( BetId != null)
			{
				affiliate = BetId.GetAffiliateInstance();
			}

			return (affiliate != null) ? affiliate.Name : "";
		}

		[ItemName( "ui_header_date" )]
        [PreferredSize( 300f )]
		[FilterDisplay( true, false, true, false, false, false )]
		private string SpreadsheetDataEventDate { get { return EventTimeUser.ToString( "dd MMM yyyy" ); } }

		/// <summary>
		/// Sorts on the UTC time rather than the displayed "dd MMM yyyy" text.
		/// </summary>
		public object SpreadsheetDataEventDate_SortValue()
		{
			return EventTimeUTC;
		}

		[ItemName( "ui_header_trackname", "ui_header_trackname_short" )]
        [PreferredSize( 500f )]
		private string spreadsheetDataTrackName { get { return VenueName; } }

		[ItemName( "ui_Race" )]
        [PreferredSize( 140f )]
		private string SpreadsheetDataEventNumber { get { return (EventId != null) ? EventId.EventNumber.ToString() : ""; } }

		public object SpreadsheetDataEventNumber_SortValue()
		{
			// Boxes the number so sorting is numeric rather than by text. Rows with no event
			// return null.
			return (EventId != null) ? (object)EventId.EventNumber : null;
		}

		[ItemName( "ui_header_horse" )]
        [PreferredSize( 180f )]
		private string SpreadsheetDataHorse { get { return GetFullEntryString(); } }

		[ItemName( "ui_header_betType", "ui_header_type" )]
		[FilterDisplay( true, true, true, true, true, true )]
        [PreferredSize( 220f )]
		private string SpreadSheetDataBetType { get { return Type.GetLocalisedCode(); } }

		[ItemName( "ui_header_odds" )]
        [PreferredSize( 180f )]
		private string SpreadsheetDataOdds { get { return FixedOdds.ToString(); } }

		public object SpreadsheetDataOdds_SortValue()
		{
			return FixedOdds;
		}

		[ItemName( "ui_header_betStake" )]
        [PreferredSize( 200f )]
		private string SpreadsheedDataStake { get { return "$" + GetTotalStake().ToString( "n0" ); } }

		public object SpreadsheedDataStake_SortValue()
		{
			return GetTotalStake();
		}

		[ItemName( "ui_header_winnings" )]
        [PreferredSize( 250f )]
		private string SpreadsheetDataWinngings
		{
			get
			{
				float grossDollarsPaid = GetGrossProfit();

				// Zero winnings show as "-". Positive winnings use the "n" format, e.g. 12.5
				// becomes "$12.50".
				if( (grossDollarsPaid) > 0 )
					return "$" + grossDollarsPaid.ToString( "n" );
				else
					return "-";  // only show this if we don't win
			}
		}

		public object SpreadsheetDataWinngings_SortValue()
		{
			return GetGrossProfit();
		}

		public string GetEntryGroupString( int entryGroupIndex )
		{
			if( entryGroupIndex.IsInRange( 0, EntryGroupCount ) )
			{
				return Entries[entryGroupIndex].JoinToString( "," );
			}
			else return null;
		}

		/// <summary>
		/// Groups are separated by "/" and entries within a group by ",", e.g. [[3],[1,2]] gives
		/// "3/1,2". No groups gives an empty string.
		/// </summary>
		public string GetFullEntryString()
		{
			string fullEntryString = string.Empty;
			for( int i = 0; i < EntryGroupCount; ++i )
			{
				if( i != 0 ) fullEntryString += "/";
				fullEntryString += GetEntryGroupString( i );
			}

			return fullEntryString;
		}

		/// <summary>
		/// A bet with no id adopts the server's id, and updates are applied only when the ids
		/// compare equal with ==.
		/// </summary>
		public void UpdateBetData( PlayerBetsServerUpdate updatedData )
		{
			// If we don't have an ID yet for this bet assign it
			if (BetId == null)
			{
				BetId = updatedData.AffiliateId;
			}

			// If not a unique ID - update it
			if (BetId == updatedData.AffiliateId)
			{
				// Null, zero or negative odds from the server keep the odds already held.
				if(updatedData.FixedOdds != null && updatedData.FixedOdds > 0)
				{
					FixedOdds = updatedData.FixedOdds;
				}

				// Status is updated first, so IsComplete below sees the new status before
				// dividends and refunds are copied.
				UpdateBetData(updatedData.Status);

				if( Status.IsComplete() )
				{
					Dividends = updatedData.Dividends;
					Refunds = updatedData.Refunds;
				}
			}
		}

		/// <summary>
		/// FailedToCancel is accepted only from Cancelling. It returns the bet to the status held
		/// before cancelling, and from any other status the call changes nothing. For example, X
		/// -&gt; Cancelling -&gt; FailedToCancel gives Status X with PreviousStatus Cancelling.
		/// </summary>
		public void UpdateBetData( BetStatus newStatus )
		{
			// Validate the bet update
			if( newStatus == BetStatus.FailedToCancel )
			{
				// All other states can not be transitioned to
				if( Status != BetStatus.Cancelling )
						return;

				// Revert to the previous state
				newStatus = PreviousStatus;
			}

			PreviousStatus = Status;
			Status = newStatus;
		}

		/// <summary>
		/// Once paid out, refunds are deducted unless the original stake is asked for, e.g.
		/// TotalStake 20 with Refunds 5 gives 15.
		/// </summary>
		public float GetTotalStake( bool originalStake = false )
		{
			if( Status.IsPaidOut() && !originalStake )
			{
				return (TotalStake - Refunds);
			}

			return TotalStake;
		}

		/// <summary>
		/// Returns net profit, though we don't want to show this to the user
		/// Nets are negative if lost
		/// </summary>
		public float GetNetProfit( bool usePreviousStatus = false )
		{
			BetStatus status = (usePreviousStatus) ? PreviousStatus : Status;
			switch( status )
			{
				case BetStatus.Win:
				case BetStatus.Loss:
					return (Dividends - GetTotalStake());

				default:
					return 0;
			}
		}

		/// <summary>
		/// This return the number of dollars actually won 
		/// </summary>
		/// <returns>The gross profit in dollars</returns>
		public float GetGrossProfit( bool usePreviousStatus = false )
		{
			BetStatus status = (usePreviousStatus) ? PreviousStatus : Status;
			switch( status )
			{
				case BetStatus.Win:
					return Dividends;

				case BetStatus.Loss:
					return 0;

				default:
					return 0;
			}
		}

		public bool IsBetHistoric()
		{
			// A bet without a server id is never historic.
			return ( (BetId != null) && Status.IsComplete() && Status.IsPaidOut() );
		}

		/// <summary>
		/// The checks run in order: cancelled or deleted is inactive, and unknown status or no
		/// event is active. Otherwise only a meeting date before today's local date is inactive, so
		/// a race today stays active.
		/// </summary>
		public bool IsBetActive()
		{
		    if( (Status == BetStatus.Cancelled) || (Status == BetStatus.Delete) )
		        return false;

			if( Status == BetStatus.Unknown )
				return true;

			// If we don't have any event data the bet is not finalized
			if ( EventId == null )
				return true;

            // if the race date was before today
            if (DateTime.Compare(EventId.MeetingDate, DateTime.Now.Date) < 0)
            {
                return false; // race already done            
            }

			return true;
		}

		public void SetRaceResultsString( string raceResults )
		{
			RaceResults = raceResults;

			string[] results = raceResults.Split( ' ' );

			for( int i = 0; i < results.Length; i++ )
			{					
				if( Entries.ToString() == results[i])
				{
					results[i] = String.Format( "<size=16><b>{0}</b></size>", Entries );
				}				
			}

			FormattedRaceResults = string.Join( " ", results );
		}

		public bool ValidateBetData()
		{
			return Type.IsCompleteAndValidSelection( Entries ) && (Status != BetStatus.Unknown);
		}

		/// <summary>
		/// Returns the entry in groupIndex [groupIndex][entryIndex]
		/// So in a trifecta for example where 1,2,3 are entries and 4,5,6 are the trifecta legs this
		/// would get the second entry for the second trifecta leg.
		/// Returns -1 in the event of an error
		/// </summary>
		/// <returns>The entry.</returns>
		/// <param name="groupIndex">Group index.</param>
		/// <param name="entryIndex">Entry index.</param>
		public int GetEntry( int groupIndex = 0, int entryIndex = 0 )
		{
			// Returns -1 when either index is out of range or there are no entries.
			if( ( groupIndex.IsInRange(0, EntryGroupCount) ) && ( entryIndex.IsInRange(0, Entries[groupIndex].Length) ) )
			{
				return Entries[groupIndex][entryIndex];
			}

			return -1;
		}

		/// <summary>
		/// Assigns the colors.
		/// </summary>
		/// <param name="component">Component.</param>
		private void AssignColors( SpreadsheetComponent component )
		{
            // The win gradient is shown only when gross profit is positive, which only a Win
            // status gives.
            if (GetGrossProfit() > 0)
            {	// we won something

                if (component.winGradient != null)
                {
                    component.winGradient.color = Singleton<StaticReferences>.Instance.WinColor;
                    component.winGradient.enabled = true;
                }
            }
            else if (GetGrossProfit() <= 0)
            {
                // we lost
                if (component.winGradient != null)
                {
                    component.winGradient.enabled = false;
                }               
            }
        }
    }
}
