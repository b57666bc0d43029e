/*
 * Models a player's fantasy bookie account: a balance, its reset date and the player's bets, all
 * serialized with Json.NET, plus a smaller message type carrying only the balance and reset date.
 */
namespace Briteto.VELNETIX
{
	using System;
	using System.Collections.Generic;
	using Newtonsoft.Json;

	public class FantasyBookiAccountServerUpdate
	{
		[JsonProperty]
		public float Balance { get; set; }

		[JsonProperty]
		public DateTime BalanceResetDate { get; set; }

		public FantasyBookiAccountServerUpdate( float balance, DateTime balanceResetDate )
		{
			Balance = balance;
			BalanceResetDate = balanceResetDate;
		}
	}

	public class FantasyBookiAccount
	{
		#region Constructors

		[JsonConstructor]
		public FantasyBookiAccount( float balance, DateTime resetDate, List<PlayerBets> bets )
		{
			Balance = balance;
			BalanceResetDate = resetDate;
			// A missing or null bet list becomes an empty list, so Bets is never null after
			// construction.
			Bets = bets ?? new List<PlayerBets>();
		}

		/// <summary>
		/// Starts with a balance of -1 and the current UTC time as the reset date.
		/// </summary>
		public FantasyBookiAccount() : this( -1.0f, DateTime.UtcNow, null )
		{
		}

		#endregion

		[JsonProperty]
		public float Balance { get; set; }

		[JsonProperty]
		public DateTime BalanceResetDate { get; set; }

		[JsonProperty]
		public List<PlayerBets> Bets { get; private set; }

		[JsonIgnore]
		public int BetCount { get { return Bets != null ? Bets.Count : 0; } }

		public PlayerBets GetActiveBetById( AffiliateBetId id )
		{
			for( int i = 0; i < BetCount; ++i )
			{
				// Linear scan using AffiliateBetId's == operator. It returns the first match, or
				// null if no bet matches.
				if( Bets[i].BetId == id )
				{
					return Bets[i];
				}
			}

			return null;
		}
	}
}
