/*
 * Runs an account with play money, whose balance, reset date and bets live in a
 * FantasyBookiAccount; SetUserData swaps that account in and points the base bet list at its Bets.
 * Placing and cancelling a bet update its status and the balance locally first, then call
 * DatabaseManager, whose response handlers finish the status change and adjust the balance again.
 * Unresolved bets are grouped by race id in watchedRaces, and each race is watched through
 * RaceResultsManager while it has bets. When a watched race's status shows payout, its bet results
 * are fetched and applied.
 */
using System;
using System.Collections.Generic;
using Briteto.ContentLibrary;
using UnityEngine;

//Child affiliate of the parent 'Affiliate' class, designed for Fantasy Booki but can be used to make a custom affiliate without real money involved
namespace Briteto.VELNETIX
{
	/// <summary>
	/// UsesRealMoney is false. AccountBalance is redirected to the account object, so base code
	/// such as UpdateBankBalance and ClearUserData writes there too.
	/// </summary>
	public class AffiliateFantasyBooki : Affiliate
	{
        FantasyBookiAccount affiliateAccount = new FantasyBookiAccount();
		/// <summary>
		/// Maps a race id to the unresolved bets on it, with ordinal key comparison. A key exists
		/// only while that race is being watched.
		/// </summary>
		Dictionary<string, List<PlayerBets>> watchedRaces = new Dictionary<string, List<PlayerBets>>(StringComparer.Ordinal);
		public override bool UsesRealMoney { get { return false; } }

        #region Account
        public override float AccountBalance
        {
            get
            {
                return affiliateAccount.Balance;
            }
            protected set
            {
                affiliateAccount.Balance = value;
            }
        }
        public DateTime BalanceResetDateUTC
        {
            get
            {
                return affiliateAccount.BalanceResetDate;
            }
            protected set
            {
                affiliateAccount.BalanceResetDate = value;
            }
        }
        /// <summary>
        /// Converts between UTC and the user's offset: with a GMTOffsetInSeconds of 3600, a stored
        /// 12:00 UTC reads as 13:00, and setting 13:00 stores 12:00 again.
        /// </summary>
        public DateTime BalanceResetDateUser
        {
            get
            {
                return affiliateAccount.BalanceResetDate.AddSeconds(TimeManager.GMTOffsetInSeconds);
            }
            protected set
            {
                affiliateAccount.BalanceResetDate = value.AddSeconds(-TimeManager.GMTOffsetInSeconds);
            }
        }

        /// <summary>
        /// Sets IsLoggedIn at once, which fires the authentication callbacks on the first change.
        /// It also subscribes to the race status updates that drive result fetching.
        /// </summary>
        protected override bool InitialiseAffiliate()
		{
            IsLoggedIn = true;//Always set logged in to true for FF bookie
            EventDataManager.SubscribeToEventStatusUpdate(RaceStatusUpdated);
            return true;
		}

        /// <summary>
        /// Stops watching the previous account's races first, then adopts the new account, or a new
        /// empty one if null. Each unresolved bet goes back on the watch list, every bet is
        /// announced in its own callback, and user data subscribers are told last.
        /// </summary>
        public void SetUserData(string accountUserName, FantasyBookiAccount fantasyBookiAccount)
        {
            ClearCallbacks();//Clear callbacks from any prevents accounts
            AccountUserName = accountUserName;

            affiliateAccount = fantasyBookiAccount;
            if (affiliateAccount == null)
            {
                affiliateAccount = new FantasyBookiAccount();
            }
            bets = affiliateAccount.Bets;

            for (int i = 0; i < affiliateAccount.BetCount; i++)
            {
                PlayerBets bet = affiliateAccount.Bets[i];

                // Add all bets that haven't been resolved to the watch list
                if (!bet.Status.IsComplete())
                {
                    AddBetToWatchList(bet);
                }
                TriggerBetUpdateCallback(new PlayerBets[] { bet });
            }
            TriggerUserDataUpdatedCallback();
        }

        /// <summary>
        /// Passing nulls swaps in a new empty account, so the old account's username, balance and
        /// bets are no longer reachable from this affiliate.
        /// </summary>
        public override void Logout()
        {
            SetUserData(null, null);
            AccountUserName = null;
        }
        #endregion

        protected override void PlaceAffiliateBets(PlayerBets[] newBets)
        {
            if (newBets != null)
            {
                for (int i = 0; i < newBets.Length; i++)
                {
                    // Declared inside the loop, so each server callback captures its own bet.
                    PlayerBets newBet = newBets[i];
                    //Remove Stake from Balance
                    AffiliateFantasyBooki fantasyBookiAffiliate = Briteto.VELNETIX.AffiliateManager.GetAffiliate<AffiliateFantasyBooki>();
                    if (fantasyBookiAffiliate != null)
                    {
                        // The stake deduction runs on the instance AffiliateManager returns, and
                        // only happens if the bet's status is Creating and differs from its
                        // previous status.
                        fantasyBookiAffiliate.AdjustBalanceForBet(newBet);
                    }
                    TriggerBetUpdateCallback(newBet);

                    //Send bet to server
                    DatabaseManager.CreateNewBet(newBet, (WWWDataResponse response) => { ProcessPlaceBetResponse(response, newBet, affiliateAccount); });
                }
            }
        }

        protected override void CancelAffiliateBet(PlayerBets cancellingBet)
        {
            // Cancelling causes no balance change; the stake only comes back once the server
            // reports Cancelled.
            cancellingBet.UpdateBetData(BetStatus.Cancelling);
            TriggerBetUpdateCallback(cancellingBet);

            DatabaseManager.CancelBet(cancellingBet, (WWWDataResponse response) => { ProcessCancelBetResponse(response, cancellingBet, affiliateAccount); });
        }

        public void UpdateBalance(float newAmount)
        {
            AccountBalance = newAmount;
            TriggerUserDataUpdatedCallback();
        }

        public void ResetFantasyBookiAccount(AsyncFunctionComplete callback)
        {
            // The reply goes through ProcessUpdateBalanceResponse, which ends by calling callback
            // with success or failure.
            DatabaseManager.ResetFantasyBookiAccount((WWWDataResponse response) => { ProcessUpdateBalanceResponse(response, affiliateAccount, callback); });
        }

        /// <summary>
        /// Success needs the account to still be current, a result equal to 3 and parsed data. In
        /// that case the balance and reset date are replaced and user data subscribers are notified
        /// before callback(true). Any other case calls callback(false) with the reset limit hours
        /// as an extra argument.
        /// </summary>
        private void ProcessUpdateBalanceResponse(WWWDataResponse response, FantasyBookiAccount account, AsyncFunctionComplete callback)
        {
            if (object.ReferenceEquals(affiliateAccount, account))
            {
                if (response.result == 3)
                {
                    FantasyBookiAccountServerUpdate accountUpdate = response.GetJsonData<FantasyBookiAccountServerUpdate>();
                    if (accountUpdate != null)
                    {
                        AccountBalance = accountUpdate.Balance;
                        BalanceResetDateUTC = accountUpdate.BalanceResetDate;
                        TriggerUserDataUpdatedCallback();

                        callback(true, "ui_fb_resetBalance_success");
                        return;
                    }
                }
            }
            callback(false, "ui_fb_resetBalance_fail", DistributionAPI.FantasyBookiResetLimitHours.ToString());
        }

        /// <summary>
        /// Each adjustment fires the user data callback through UpdateBalance.
        /// </summary>
        public void AdjustBalance(float adjustment)
        {
            UpdateBalance(AccountBalance + adjustment);
        }

        /// <summary>
        /// Moves money only on a status change. Example with a stake of 10, dividends of 25,
        /// refunds of 0 and a balance of 100: Creating gives 90, and FailedToCreate, Cancelled or a
        /// refund status gives the 10 back. Win or Loss adds dividends plus refunds, here 25.
        /// Calling again without a new status changes nothing.
        /// </summary>
        public void AdjustBalanceForBet(PlayerBets bet)
        {
            float stake = bet.TotalStake;
            float returnAmount = bet.Dividends + bet.Refunds;

            //Update balance if status has changed
            if (bet.Status != bet.PreviousStatus)
            {
                switch (bet.Status)
                {
                    case BetStatus.Cancelling:
                    case BetStatus.Active:
                        //No change to balance
                        break;

                    case BetStatus.Creating:
                        //Deduct stake from balance
                        AdjustBalance(-stake);
                        break;

                    case BetStatus.FailedToCreate:
                    case BetStatus.Cancelled:
                    case BetStatus.Refund:
                    case BetStatus.RefundAbandoned:
                        //Add stake to balance
                        AdjustBalance(stake);
                        break;

                    case BetStatus.Win:
                    case BetStatus.Loss:
                        //Trigger taskbar icon animation
                        UtilityWindowsPlatform.FlashTaskBarIcon();
                        //Add dividend to balance
                        AdjustBalance(returnAmount);
                        break;

                    default:
                        FF7Debug.LogError("Unknown bet status: " + bet.Status);
                        break;
                }
            }
        }

        /// <summary>
        /// Ends every race watch and empties the map; SetUserData relies on this before switching
        /// accounts.
        /// </summary>
        private void ClearCallbacks()
        {
            foreach (string raceId in watchedRaces.Keys)
            {
                RaceResultsManager.StopWatchingRace(raceId);
            }
            watchedRaces.Clear();
        }

        /// <summary>
        /// The first bet on a race creates its list and starts watching; later bets only join the
        /// list.
        /// </summary>
        private void AddBetToWatchList(PlayerBets bet)
        {
            string raceId = bet.EventId.EventId;

            // Ensure we have a list for the race id
            if (!watchedRaces.ContainsKey(raceId))
            {
                watchedRaces.Add(raceId, new List<PlayerBets>());

                // Start watching the race
                RaceResultsManager.WatchRace(raceId);
            }

            // Add the bet
            watchedRaces[raceId].Add(bet);
        }

        /// <summary>
        /// Removing a race's last bet drops the key and stops watching, which keeps watches matched
        /// to non-empty lists.
        /// </summary>
        private void RemoveBetFromWatchList(PlayerBets bet)
        {
            string raceId = bet.EventId.EventId;
            if (watchedRaces.ContainsKey(raceId))
            {
                List<PlayerBets> bets = watchedRaces[raceId];
                bets.Remove(bet);

                // Remove race from watch list if it contains no bets
                if (bets.Count == 0)
                {
                    watchedRaces.Remove(raceId);
                    RaceResultsManager.StopWatchingRace(raceId);
                }
            }
        }

        /// <summary>
        /// Passes on only watched races whose status shows bets have paid out.
        /// </summary>
        private void RaceStatusUpdated(RaceData race, RaceResultData results)
        {
            if (race != null && race.Status.HasBetsPayedOut() && watchedRaces.ContainsKey(race.Id.EventId))
            {
                RaceResultsUpdated(results);
            }
        }

        private void RaceResultsUpdated(RaceResultData resultData)
        {
            string raceId = resultData.RaceId;

            // Also requires an EventStatus at or after Resulted in enum order. The fetch then
            // updates all returned bets in one batch.
            if (watchedRaces.ContainsKey(raceId) && resultData.EventStatus >= EventStatus.Resulted)
            {
                DatabaseManager.GetBetsResultsForEvent(raceId, (WWWDataResponse response) =>
                {
                    ProcessBetStatusUpdates(response, affiliateAccount);
                });
            }
        }

        /// <summary>
        /// Applies the server data on success, and a bet still in Creating becomes FailedToCreate.
        /// Active bets join account.Bets and the watch list, while any other status goes through
        /// AdjustBalanceForBet. For example, a failed stake of 10 taken at placement returns, so
        /// the balance goes from 90 back to 100.
        /// </summary>
        private void ProcessPlaceBetResponse(WWWDataResponse response, PlayerBets bet, FantasyBookiAccount account)
        {
            if (object.ReferenceEquals(affiliateAccount, account))
            {
                if (response.Error == 0 && response.result == 3)
                {
                    PlayerBetsServerUpdate betUpdate = response.GetJsonData<PlayerBetsServerUpdate>();
                    bet.UpdateBetData(betUpdate);
                }

                if (bet.Status == BetStatus.Creating)//No response
                {
                    bet.UpdateBetData(BetStatus.FailedToCreate);
                }

                // Add active bets to watch list, revert balance if failed to place
                if (bet.Status == BetStatus.Active)
                {
                    account.Bets.Add(bet);
                    AddBetToWatchList(bet);
                }
                else
                {
                    AdjustBalanceForBet(bet);
                }

                TriggerBetUpdateCallback(bet);
            }
        }

        /// <summary>
        /// Only bets found by account.GetActiveBetById are updated, and unknown ids are skipped.
        /// Each found bet gets its balance change, leaves the watch list if complete, and fires its
        /// own callback.
        /// </summary>
        private void ProcessBetStatusUpdates(WWWDataResponse response, FantasyBookiAccount account)
        {
            if (object.ReferenceEquals(affiliateAccount, account))
            {
                if (response.Error == 0)
                {
                    List<PlayerBetsServerUpdate> statusUpdates = response.GetJsonData<List<PlayerBetsServerUpdate>>();
                    if (statusUpdates != null)
                    {
                        // Find and update each bet in most recent batch
                        for (int i = 0; i < statusUpdates.Count; i++)
                        {
                            PlayerBetsServerUpdate betUpdate = statusUpdates[i];
                            PlayerBets bet = account.GetActiveBetById(betUpdate.AffiliateId);
                            if (bet != null)
                            {
                                bet.UpdateBetData(betUpdate);
                                AdjustBalanceForBet(bet);

                                if (bet.Status.IsComplete())
                                {
                                    // Remove from watch list
                                    RemoveBetFromWatchList(bet);
                                }

                                TriggerBetUpdateCallback(bet);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// No parsed update means FailedToCancel. Only a Cancelled result removes the bet from
        /// account.Bets and returns the stake through AdjustBalanceForBet.
        /// </summary>
        private void ProcessCancelBetResponse(WWWDataResponse response, PlayerBets cancellingBet, FantasyBookiAccount account)
        {
            if (object.ReferenceEquals(affiliateAccount, account))
            {
                PlayerBetsServerUpdate betUpdate = null;
                if (response.Error == 0 && response.result == 3)
                {
                    betUpdate = response.GetJsonData<PlayerBetsServerUpdate>();
                }

                if (betUpdate == null)
                {
                    cancellingBet.UpdateBetData(BetStatus.FailedToCancel);

                }
                else
                {
                    cancellingBet.UpdateBetData(betUpdate);
                }

                // Remove cancelled bets and return their stake to the balance
                if (cancellingBet.Status == BetStatus.Cancelled)
                {
                    account.Bets.Remove(cancellingBet);
                    AdjustBalanceForBet(cancellingBet);
                }

                TriggerBetUpdateCallback(cancellingBet);
            }
        }
    }
}
