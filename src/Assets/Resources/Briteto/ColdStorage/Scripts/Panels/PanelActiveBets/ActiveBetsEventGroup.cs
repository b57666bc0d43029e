/*
 * Shows one race's bets as an expandable accordion entry: a header with the race number, venue and
 * jump time, a nested accordion of bet slips, and badges summing up the pending stake and count
 * and the net profit of paid-out bets. Initialise resets the entry and requests the meeting data,
 * so that the time text can be bound to the race once MeetingDownloaded runs. AddBet, RemoveBet
 * and RefreshBet keep the activeBets list and the four running totals in step, and
 * RecalculatePendingStake rebuilds the totals from that list; each of these paths ends in
 * RefreshPendingText. Slips come from, and go back to, a pool the caller passes in. Initialise
 * must run before any bet is added, because it creates the list.
 */
namespace Briteto.VELNETIX
{
    using System;
    using System.Collections.Generic;
    using Briteto.ContentLibrary;
    using Briteto.ContentLibrary.UIModule;
    using UnityEngine;
    using UnityEngine.UI;

    public class ActiveBetsEventGroup : AccordionContent
    {
        [SerializeField, Header("Scene Objects")]
        private BritetoTextMeshProAddOn eventNameText;

        [SerializeField]
        private BritetoTextMeshProAddOn eventVenueText;

        /// <summary>
        /// Cleared in Initialise and handed the race in MeetingDownloaded once the meeting data
        /// arrives.
        /// </summary>
        [SerializeField]
        private EventJumpsInText eventTimeText;

        /// <summary>
        /// Nested accordion holding this race's bet slips.
        /// </summary>
        [SerializeField]
        private AccordionGroup betSlipGroup;

        /// <summary>
        /// Shown only while TotalPendingBets is above zero, and hidden otherwise by
        /// RefreshPendingText.
        /// </summary>
        [SerializeField, Header("Pending Bets")]
        private GameObject pendingBetCountGroup;

        [SerializeField]
        private BritetoTextMeshProAddOn pendingBetStakeText;

        [SerializeField]
        private BritetoTextMeshProAddOn PendingBetCountText;

        /// <summary>
        /// Shown only while at least one paid-out bet is counted in TotalBetsResultedCount.
        /// </summary>
        [SerializeField, Header("Resulted Bets")]
        private GameObject resultedBetCountGroup;

        [SerializeField]
        private BritetoTextMeshProAddOn resultedBetProfitText;

        /// <summary>
        /// Tinted with the win or lose colour according to the sign of TotalBetProfit.
        /// </summary>
        [SerializeField]
        private Graphic resultedBetBackground;

        [Header("Prefabs")]
        private ActiveBetSlip openBetSlipPrefab;

        /// <summary>
        /// Slips currently shown for this race, matched to bets by reference. It is replaced with a
        /// new empty list in Initialise, and it is the source for both the recount and
        /// GetOpenBetsForEvent.
        /// </summary>
        private List<ActiveBetSlip> activeBets;

        private string meetingId;

        private int eventNumber;

        private RegionId regionId;

        private EventIdentifier eventId;

        private DateTime eventTime;

        /// <summary>
        /// Chooses both the sorting key and whether the venue text is visible.
        /// </summary>
        private bool sortByMeeting = false;

        /// <summary>
        /// Sum of TotalStake over bets that are not complete;
        /// ActiveBetsMeetingGroup.RecalculatePendingBets reads this and the other three totals.
        /// </summary>
        public int TotalPendingStake { get; private set; }

        public int TotalPendingBets { get; private set; }

        /// <summary>
        /// Sum of GetNetProfit over complete bets that are paid out; it can be negative.
        /// </summary>
        public float TotalBetProfit { get; private set; }

        public int TotalBetsResultedCount { get; private set; }

        protected override void Awake()
        {
            // The name text is built in code as "R" plus the race number, so localisation is
            // turned off for it before the base setup runs.
            this.eventNameText.ShouldLocalise = false;
            base.Awake();
        }

        /// <summary>
        /// Acts only when the mode really changes. The venue is hidden in meeting mode because the
        /// meeting header above already carries the venue name, and it is shown when races are
        /// listed outside their meeting.
        /// </summary>
        public void SetSortMode(bool byMeeting)
        {
            if (byMeeting != this.sortByMeeting)
            {
                this.sortByMeeting = byMeeting;
                this.eventVenueText.TextComponent.enabled = !byMeeting;
            }
        }

        /// <summary>
        /// In meeting mode the boxed race number orders races inside a meeting as R1, R2, R3 and so
        /// on; otherwise the event DateTime orders races by start time.
        /// </summary>
        public override object GetSortingValue()
        {
            if (this.sortByMeeting)
            {
                return this.eventNumber;
            }
            else
            {
                return eventTime;
            }

        }

        /// <summary>
        /// Resets a pooled entry for a new race. For example, eventNumber 7 gives the header "R7".
        /// With all totals at zero, RefreshPendingText hides both badges until bets are added.
        /// </summary>
        public void Initialise(string meetingId, int eventNumber, string venueName, RegionId regionId, DateTime eventTime, bool sortByMeeting)
        {
            this.eventId = new EventIdentifier(meetingId, eventNumber);

            this.meetingId = meetingId;
            this.eventNumber = eventNumber;
            this.eventTime = eventTime;
            this.regionId = regionId;
            this.sortByMeeting = sortByMeeting;

            this.eventTimeText.ClearData();

            this.eventNameText.SetText("R" + eventNumber);
            this.eventVenueText.SetText(venueName);
            this.eventVenueText.TextComponent.enabled = !sortByMeeting;

            this.TotalPendingStake = 0;
            this.TotalPendingBets = 0;
            this.TotalBetProfit = 0;
            this.TotalBetsResultedCount = 0;
            RefreshPendingText();

            this.activeBets = new List<ActiveBetSlip>();

            this.eventTimeText.isMeetingExpanded = true;
            // The reply arrives asynchronously in MeetingDownloaded.
            Singleton<EventDataManager>.Instance.RequestMeetingData(meetingId, null, this.MeetingDownloaded);
        }

        /// <summary>
        /// A null reply only logs an error and leaves the time text cleared.
        /// </summary>
        private void MeetingDownloaded(MeetingData meetingData)
        {
            if (meetingData == null)
            {
                Debug.LogError("Unabled to download meeting: " + this.meetingId + " For bet: " + this.eventId.EventId);
                return;
            }

            // The ordinal id check ignores a late reply for a meeting this entry no longer shows,
            // which can happen after it is reused from the pool.
            if (string.Equals(meetingData.Id.MeetingId, this.meetingId, StringComparison.Ordinal))
            {
                // If the meeting has no race with this number, the time text stays cleared.
                RaceData raceData = meetingData.Races.GetEvent(this.eventNumber);

                if (raceData != null)
                {
                    this.eventTimeText.SetRace(raceData);
                }
            }
        }

        /// <summary>
        /// Takes a slip from the pool, binds it and records it. An incomplete bet adds to the
        /// pending totals, a complete paid-out bet adds to the resulted totals, and a complete bet
        /// that is not paid out is listed but counted in neither. For example, two pending bets of
        /// 10 and 5 give TotalPendingStake 15 and TotalPendingBets 2.
        /// </summary>
        public void AddBet(PlayerBets betData, PrefabPool<ActiveBetSlip> openBetsPool)
        {
            ActiveBetSlip betSlip = openBetsPool.Get();
            betSlip.SetBetData(betData);
            this.activeBets.Add(betSlip);

            // Add the values the pending bets
            if (!betData.Status.IsComplete())
            {
                this.TotalPendingStake += betData.TotalStake;
                this.TotalPendingBets++;
            }
            else if (betData.Status.IsPaidOut())
            {
                this.TotalBetProfit += betData.GetNetProfit();
                this.TotalBetsResultedCount++;
            }
            this.RefreshPendingText();

           this.betSlipGroup.AddAccordionItem(betSlip, true);
        }

        /// <summary>
        /// Finds the slip by reference to the bet object. Returns false, and changes nothing, when
        /// this race does not hold it.
        /// </summary>
        public bool RemoveBet(PlayerBets betToRemove, PrefabPool<ActiveBetSlip> openBetsPool)
        {
            ActiveBetSlip betSlip = activeBets.Find(x => x.BetData == betToRemove);

            // It's in the display list and will need to be removed
            if (betSlip != null)
            {
                // The slip is unbound, dropped from the list and taken out of the accordion before
                // it goes back to the pool, so a reused slip carries no old state.
                betSlip.ClearBetData();
                this.activeBets.Remove(betSlip);


                this.betSlipGroup.RemoveAccordionItem(betSlip);

                openBetsPool.Put(betSlip);

                // PreviousStatus is tested because the bet's current Status is already the one
                // that caused the removal; the stake is taken back only if the bet had been
                // counted as pending.
                if (!betToRemove.PreviousStatus.IsComplete())
                {
                    this.TotalPendingStake -= betToRemove.TotalStake;
                    this.TotalPendingBets--;
                }

                //remove the pending bet Values

                this.RefreshPendingText();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Redraws the slip from its bet data and then recounts every total, since the status may
        /// have moved from pending to resulted. Returns false when the bet is not held here.
        /// </summary>
        public bool RefreshBet(PlayerBets betData)
        {
            ActiveBetSlip betSlip = activeBets.Find(x => x.BetData == betData);

            if (betSlip != null)
            {
                betSlip.RefreshDisplay();

                this.RecalculatePendingStake();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Rebuilds all four totals in one pass over activeBets. For example, pending bets of 10
        /// and 20, where the 20 is then paid out with a net profit of 15, give pending 1 with stake
        /// 10, and resulted 1 with profit 15.
        /// </summary>
        public void RecalculatePendingStake()
        {
            int pendingStake = 0;
            int pendingCount = 0;
            int totalResulted = 0;
            float totalProfit = 0f;

            for (int i = 0; i < this.activeBets.Count; i++)
            {
                if (!this.activeBets[i].BetData.Status.IsComplete())
                {
                    // Add the values the pending bets
                    pendingCount++;
                    pendingStake += this.activeBets[i].BetData.TotalStake;
                }
                else if (this.activeBets[i].BetData.Status.IsPaidOut())
                {
                    totalResulted++;
                    totalProfit += this.activeBets[i].BetData.GetNetProfit();
                }
            }

            // If we have made any changes then update everything
            if (pendingCount != TotalPendingBets || pendingStake != this.TotalPendingStake ||
                totalProfit != this.TotalBetProfit || totalResulted != this.TotalBetsResultedCount)
            {
                this.TotalPendingBets = pendingCount;
                this.TotalPendingStake = pendingStake;
                this.TotalBetsResultedCount = totalResulted;
                this.TotalBetProfit = totalProfit;
                this.RefreshPendingText();
            }
        }

        /// <summary>
        /// Counts every slip, resulted ones included; the meeting group drops this race when the
        /// count reaches zero.
        /// </summary>
        public int GetOpenBetsForEvent()
        {
            return this.activeBets.Count;
        }

        /// <summary>
        /// Opens the horse racing view on this race. It does nothing unless the screen manager, the
        /// horse racing screen and the gameplay scene all exist. In portrait layout the bet
        /// management screen is also closed.
        /// </summary>
        public void ActivateEvent_OnClick()
        {
            ScreenManagerTormeTia manager = ScreenManagerTormeTia.Instance;
            if (manager != null)
            {
                ScreenHorseRacing screen = manager.GetScreen<ScreenHorseRacing>(GameConstants.ScreenHorseRacingNameHash);
                SceneGameplay gameplay = SceneGameplay.Instance;
                if (screen != null && gameplay != null)
                {
                    gameplay.ShowHorseRacing();
                    screen.ActivateRace(this.eventId);
                    if (!manager.IsScreenLandscape())
                    {
                        ScreenManagerTormeTia.DisableScreen(GameConstants.ScreenBetManagementNameHash);
                    }
                }
            }
        }

        /// <summary>
        /// Brings the badges in line with the totals, calling SetActive only when visibility
        /// changes. The stake is formatted with "n0", so 1234 shows as "$1,234" with
        /// culture-dependent separators. The count is capped, so 150 pending bets show "99".
        /// </summary>
        private void RefreshPendingText()
        {
            bool isEnablePending = this.TotalPendingBets > 0;
            bool isEnableResulted = this.TotalBetsResultedCount > 0;

            if (this.pendingBetCountGroup.activeSelf != isEnablePending)
            {
                this.pendingBetCountGroup.SetActive(isEnablePending);
            }

            // If we have a bet to show then show it
            if (isEnablePending)
            {
                this.pendingBetStakeText.SetText("$" + this.TotalPendingStake.ToString("n0"));
                this.PendingBetCountText.SetText(Mathf.Min(99, this.TotalPendingBets).ToString());
            }

            // Display the resulted bet data.
            if (this.resultedBetCountGroup.activeSelf != isEnableResulted)
            {
                this.resultedBetCountGroup.SetActive(isEnableResulted);
            }

            if (isEnableResulted)
            {
                bool isPositive = false;
                // ToCurrencyString reports the sign through isPositive; the background is tinted
                // only when StaticReferences exists.
                this.resultedBetProfitText.SetText(this.TotalBetProfit.ToCurrencyString(out isPositive));

                StaticReferences references = Singleton<StaticReferences>.Instance;
                if (references != null)
                {
                    resultedBetBackground.color = isPositive ? references.WinColor : references.LoseColor;
                }
            }
        }
    }
}
