/*
 * Holds the shared state and flow for a betting account source: appearance, odd-stream and stake
 * settings set in the inspector, the login flag, the balance, and the user's bets. Derived classes
 * supply their own setup, placing and cancelling, and the public PlaceBets and CancelBet forward
 * to them. Bets pass through AddBet, which drops duplicates, parks bets with no event id in a
 * queue and stores the valid ones. UpdateScript drains that queue one bet per update while logged
 * in. Subscribers learn of login changes, account data changes and bet changes through three
 * delegate chains.
 */
using System;
using System.Collections.Generic;
using Briteto.ContentLibrary;
using UnityEngine;

//The base class for all affiliates.
//Each affiliate should implement this as shuould the account information class (see FantasyBookiAccount)
namespace Briteto.VELNETIX
{
	/// <summary>
	/// Derived classes must implement Logout, PlaceAffiliateBets and CancelAffiliateBet and report
	/// UsesRealMoney. They reach base state, such as bets, through the protected members below.
	/// </summary>
	public abstract class Affiliate : BritetoBehaviour
	{
		[Header("Appearance")]
        [SerializeField] private string name;
		[SerializeField] private Sprite icon;
		[SerializeField] private Color primaryColour = Color.white;

		[SerializeField] private bool useRestrictedOddStreams;
		/// <summary>
		/// These are the names returned by GetAllowedOddStreamName by index; a null array counts as
		/// zero streams.
		/// </summary>
		[SerializeField] private string[] restrictedOddStreams;

        [Header("Odds")]
        [SerializeField] private bool useOddStreamStakeRestrictions = true;
        [SerializeField] private float minStake = -1.0f;
        [SerializeField] private float maxStake = -1.0f;

        /// <summary>
        /// Holds bets that passed ValidateBetData. It is protected so a derived class can point it
        /// at another list, and every lookup and ClearUserData reads whatever list it holds at that
        /// moment.
        /// </summary>
        protected List<PlayerBets> bets = new List<PlayerBets>();
        /// <summary>
        /// Holds bets whose EventId was null when added, until UpdateScript retries them.
        /// IsBetDuplicate checks this list too, so a queued bet cannot be queued twice.
        /// </summary>
        private List<PlayerBets> missingEventBetQueue = new List<PlayerBets>();

        private Action<Affiliate> authenticationStatusChangedCallbacks = null;
		private Action<Affiliate> UserDataUpdatedCallbacks = null;
        private Action<PlayerBets[]> betsUpdatedCallbacks = null;

        private bool loggedIn = false;
		private bool isInitialised = false;
        /// <summary>
        /// Starts at DateTime's default value, so the first UpdateBankBalance with any later time
        /// is accepted.
        /// </summary>
        private DateTime balanceLastUpdateTime;
        #region Affiliate Properties
        public abstract bool UsesRealMoney { get; }
        public string Name { get { return name; } }
		public Sprite Icon { get { return icon; } }
		public Color PrimaryColour { get { return primaryColour; } }
        public bool UseRestrictedOddStreams { get { return useRestrictedOddStreams; } }

        public bool UseOddStreamStakeRestrictions { get { return useOddStreamStakeRestrictions; } }

        public float GetAffiliateStakeMinimum { get { return minStake; } }

        public float GetAffiliateStakeMaximum { get { return maxStake; } }

        public virtual string AccountUserName
        {
            get; protected set;
        }
        public virtual float AccountBalance
        {
            get; protected set;
        }
        public bool IsLoggedIn
        {
            get
            {
                return loggedIn;
            }
            protected set
            {
                // Only a real change notifies subscribers, so setting the same value twice raises
                // the callback once.
                if (loggedIn != value)
                {
                    loggedIn = value;

                    if (authenticationStatusChangedCallbacks != null)
                    {
                        authenticationStatusChangedCallbacks(this);
                    }
                }
            }
        }
        #endregion
        //Functions to be overwritten by derived classes
        #region Abstract Methods
        public abstract void Logout();
        protected virtual bool InitialiseAffiliate()
        {
            //Overwrite to set up anything that is unique to the affiliate and needs to happen after login has been confirmed before any logged in functions are available
            return true;
        }
        protected abstract void PlaceAffiliateBets(PlayerBets[] bets);
        protected abstract void CancelAffiliateBet(PlayerBets cancellingBet);
        #endregion

        protected override void Awake()
        {
            base.Awake();
            // Spaces in the inspector name become U+00A0 before anything reads Name.
            name = name.Replace(' ', Convert.ToChar(160));//'\u00A0'
            BritetoBehaviourManager.AddUpdate(this, 1000);
        }
        public override void UpdateScript()
        {
            base.UpdateScript();
            // Retries at most one queued bet per update, and only while logged in. A bet whose
            // race still can't be found is logged and not put back in the queue.
            if (loggedIn && missingEventBetQueue.Count > 0)
            {
                PlayerBets bet = missingEventBetQueue[0];
                missingEventBetQueue.RemoveAt(0);
                FindBetsRaceCoroutine(bet);
            }
        }

        /// <summary>
        /// Looks up each bet's odds vendor name, then hands the whole array to the derived class in
        /// one call. A null array does nothing.
        /// </summary>
        public void PlaceBets(PlayerBets[] bets)
        {
            if (bets != null)
            {
                OddsManager affiliateOddsManager = OddsManager.Instance;
                for (int i = 0; i < bets.Length; i++)
                {
                    string streamName = string.Empty;
                    if (bets[i].OddVendorId != null && affiliateOddsManager != null)
                    {
                        //Get odds vendor
                        OddVendor oddVendor = affiliateOddsManager.GetOddVendor(bets[i].OddVendorId.Value);
                        if (oddVendor != null)
                        {
                            streamName = oddVendor.Name;
                        }
                    }
                }

                PlaceAffiliateBets(bets);
            }
        }

        public void CancelBet(PlayerBets cancellingBet)
        {
            if (cancellingBet != null)
            {
                CancelAffiliateBet(cancellingBet);
            }
        }
        /// <summary>
        /// Runs synchronously: it looks up the race by the bet's affiliate event id and, if found,
        /// attaches it and passes the bet back through AddBet. AddBet queues it again if EventId is
        /// still null afterwards.
        /// </summary>
        private void FindBetsRaceCoroutine(PlayerBets bet)
        {
            bool foundRace = false;
            if(bet.BetId.AffiliteEventId != null)
            {
                RaceData foundRaceData = EventDataManager.Instance.GetRaceDataByAffiliateId(bet.BetId.AffiliteEventId);
                if (foundRaceData != null)
                {
                    bet.SetAssociatedRace(foundRaceData);
                    foundRace = true;
                }
            }

            if (foundRace)
            {
                AddBet(bet);
            }
            else
            {
                FF7Debug.LogWarning("Unable to find race for bet");
            }
        }
        /// <summary>
        /// InitialiseAffiliate runs only while isInitialised is false, and its result becomes the
        /// return value.
        /// </summary>
        public bool Initialise()
        {
            return isInitialised || InitialiseAffiliate();
        }

        /// <summary>
        /// Ignores stale updates: if the last accepted time is T1, a balance stamped earlier than
        /// or equal to T1 is dropped, and only a later stamp replaces the balance and becomes the
        /// new T1.
        /// </summary>
        public void UpdateBankBalance(float newBalance, DateTime newBalanceUpdateTime)
        {
            if(newBalanceUpdateTime > balanceLastUpdateTime)
            {
                AccountBalance = newBalance;
                balanceLastUpdateTime = newBalanceUpdateTime;
            }
        }

		public int GetAllowedOddsStreamCount()
		{
			return restrictedOddStreams == null ? 0 : restrictedOddStreams.Length;
		}

		/// <summary>
		/// Returns null and logs an error when the array is null or IsInRange rejects the index
		/// against the array length.
		/// </summary>
		public string GetAllowedOddStreamName(int index)
		{
			if(restrictedOddStreams != null && index.IsInRange(0, restrictedOddStreams.Length))
			{
				return restrictedOddStreams[index];
			}

			FF7Debug.LogErrorFormat("Affiliate: {0} does not have an odd stream for index: {1}",
				name,
				index);

			return null;
		}


		#region Bets
		public int GetBetCount()
        {
            return bets.Count;
        }
        /// <summary>
        /// Out-of-range indexes give null instead of throwing.
        /// </summary>
        public PlayerBets GetBetByIndex(int index)
        {
            if(index.IsInRange(0, bets.Count))
            {
                return bets[index];
            }

            return null;
        }
        /// <summary>
        /// List.Find returns null when no bet's BetId matches.
        /// </summary>
        public PlayerBets GetBetById(AffiliateBetId id)
        {
            return bets.Find((x) => { return x.BetId == id; });
        }
        #endregion

        #region Callback Events
        /// <summary>
        /// All six subscribe and unsubscribe methods ignore null callbacks, and subscribers are
        /// invoked in the order they were added.
        /// </summary>
        public void SubscribeToAuthenticationStatusChanged(Action<Affiliate> callback)
		{
			if(callback != null)
			{
				authenticationStatusChangedCallbacks += callback;
			}
		}
		public void UnsubscribeToAuthenticationStatusChanged(Action<Affiliate> callback)
		{
			if(callback != null)
			{
				authenticationStatusChangedCallbacks -= callback;
			}
		}
        public void SubscribeToUserAccountChanges(Action<Affiliate> callback)
        {
            if (callback != null)
            {
                UserDataUpdatedCallbacks += callback;
            }
        }
        public void UnsubscribeToUserAccountChanges(Action<Affiliate> callback)
        {
            if (callback != null)
            {
				UserDataUpdatedCallbacks -= callback;
            }
        }
        public void SubscribeToBetsUpdates(Action<PlayerBets[]> callback)
        {
            if (callback != null)
            {
                betsUpdatedCallbacks += callback;
            }
        }
        public void UnsubscribeToBetsUpdates(Action<PlayerBets[]> callback)
        {
            if (callback != null)
            {
                betsUpdatedCallbacks -= callback;
            }
        }
        #endregion

        /// <summary>
        /// Marks every stored bet Delete and sends them all in one callback before clearing, so
        /// subscribers see the deleted bets; clearing first would send an empty array. Queued bets
        /// are dropped without notification.
        /// </summary>
        protected virtual void ClearUserData()
        {
            AccountUserName = null;
            AccountBalance = 0;

            for (int i = 0; i < bets.Count; i++)
            {
                bets[i].UpdateBetData(BetStatus.Delete);
            }
            TriggerBetUpdateCallback(bets.ToArray());
            bets.Clear();
            missingEventBetQueue.Clear();
        }

        protected void TriggerUserDataUpdatedCallback()
        {
            if (UserDataUpdatedCallbacks != null)
            {
                UserDataUpdatedCallbacks(this);
            }
        }

        /// <summary>
        /// A bet counts as a duplicate if its id matches one in either the stored list or the
        /// missing-event queue.
        /// </summary>
        protected bool IsBetDuplicate(AffiliateBetId betId)
        {
            if (bets.Exists(x => x.BetId == betId))
            {
                return true;
            }
            if (missingEventBetQueue.Exists(x => x.BetId == betId))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Order matters. The duplicate check comes first, so a re-sent bet that is already queued
        /// isn't queued again. Bets with no EventId are queued without a callback, and bets failing
        /// ValidateBetData are dropped silently. Only a newly stored bet triggers a callback.
        /// </summary>
        protected void AddBet(PlayerBets bet)
        {
            if (bet != null)
            {
                if (IsBetDuplicate(bet.BetId))
                {
                    return;
                }
                if (bet.EventId == null)
                {
                    missingEventBetQueue.Add(bet);
                    return;
                }
                if (bet.ValidateBetData())
                {
                    bets.Add(bet);

                    TriggerBetUpdateCallback(bet);
                }
            }
        }

        /// <summary>
        /// Applies a server update to the stored bet with the matching id and notifies subscribers;
        /// an unknown id only logs an error.
        /// </summary>
        protected void UpdateBet(PlayerBetsServerUpdate betUpdate)
        {
            if (betUpdate != null)
            {
                PlayerBets bet = GetBetById(betUpdate.AffiliateId);
                if (bet != null)
                {
                    bet.UpdateBetData(betUpdate);

                    TriggerBetUpdateCallback(bet);
                }
                else
                {
                    FF7Debug.LogError("No bet exists for bet id " + betUpdate.AffiliateId);
                }
            }
        }
        /// <summary>
        /// Because of params, a caller can pass a single bet, which reaches subscribers as a
        /// one-element array.
        /// </summary>
        protected void TriggerBetUpdateCallback(params PlayerBets[] bets)
        {
            if (betsUpdatedCallbacks != null)
            {
                betsUpdatedCallbacks(bets);
            }
        }
    }

}
