/*
 * Gathers one meeting's races under a single accordion entry headed by the venue name and date,
 * and keeps meeting-wide pending and resulted totals. Race groups are keyed by race number in
 * activeBetEvents and are taken from, or returned to, pools the caller passes in. AddBet creates a
 * race group the first time a race appears, and RemoveBet returns it once its last slip is gone,
 * notifying the bet management screen both times. In meeting mode the race groups sit in
 * eventAccordian inside this entry; otherwise SortEventsBySortMode hides this entry and moves them
 * into AccordianGroup. RefreshBet and RecalculatePendingBets rebuild the totals from the race
 * groups' own totals.
 */
namespace Briteto.VELNETIX
{
    using System;
    using System.Collections.Generic;
    using Briteto.ContentLibrary;
    using Briteto.ContentLibrary.UIModule;
    using UnityEngine;
    using UnityEngine.UI;

    public class ActiveBetsMeetingGroup : AccordionContent
    {
        [SerializeField, Header("Scene Objects")]
        private BritetoTextMeshProAddOn meetingNameText;

        [SerializeField]
        private BritetoTextMeshProAddOn meetingDateText;

        /// <summary>
        /// Nested accordion that holds the race groups while sorting by meeting.
        /// </summary>
        [SerializeField]
        private AccordionGroup eventAccordian;

        [SerializeField, Header("Pending Bets")]
        private GameObject pendingBetCountGroup;

        [SerializeField]
        private BritetoTextMeshProAddOn pendingBetStakeText;

        [SerializeField]
        private BritetoTextMeshProAddOn PendingBetCountText;

        [SerializeField, Header("Resulted Bets")]
        private GameObject resultedBetCountGroup;

        [SerializeField]
        private BritetoTextMeshProAddOn resultedBetProfitText;

        [SerializeField]
        private Graphic resultedBetBackground;

        /// <summary>
        /// Keyed by race number only, so bets without an EventId all fall under key 0. Initialise
        /// empties it.
        /// </summary>
        private Dictionary<int, ActiveBetsEventGroup> activeBetEvents = new Dictionary<int, ActiveBetsEventGroup>();

        private string meetingName;

        private DateTime meetingTime;

        /// <summary>
        /// True lists races inside this entry; false hides this entry and lists its races directly
        /// in AccordianGroup.
        /// </summary>
        private bool sortByMeeting = true;

        /// <summary>
        /// Running totals kept alongside those of the race groups; RecalculatePendingBets sums the
        /// race groups' values back into them.
        /// </summary>
        public float TotalPendingStake { get; private set; }

        public float TotalPendingBets { get; private set; }

        public float TotalBetProfit { get; private set; }

        public int TotalBetsResultedCount { get; private set; }

        /// <summary>
        /// Resets a pooled entry for the meeting of betData. EventId is read directly here, so it
        /// must be set. Badges start hidden because every total is zero. The mode is stored without
        /// being passed on, since no race groups exist yet.
        /// </summary>
        public void Initialise(PlayerBets betData, bool sortByMeeting)
        {
            this.TotalPendingStake = 0;
            this.TotalPendingBets = 0;
            this.TotalBetProfit = 0;
            this.TotalBetsResultedCount = 0;
            this.activeBetEvents.Clear();

            this.meetingName = betData.VenueName;
            this.meetingTime = betData.EventId.MeetingDate;

            this.meetingNameText.SetText(this.meetingName);
            this.meetingDateText.SetText(this.meetingTime.ToStringReadableDate());
            this.RefreshPendingBetsText();
            this.sortByMeeting = sortByMeeting;
        }

        /// <summary>
        /// Passes the new mode to every race group, which switches their venue text, but moves
        /// nothing; SortEventsBySortMode has to be called afterwards, as PanelActiveBets does.
        /// </summary>
        public void SetSortingMode(bool sortByMeeting)
        {
            if (this.sortByMeeting != sortByMeeting)
            {
                this.sortByMeeting = sortByMeeting;

                foreach (ActiveBetsEventGroup eventGroup in this.activeBetEvents.Values)
                {
                    eventGroup.SetSortMode(sortByMeeting);
                }
            }
        }

        /// <summary>
        /// Hides this entry when not sorting by meeting. Each race group is taken out of one
        /// accordion and added to the other, so it is never held by both at once.
        /// </summary>
        public void SortEventsBySortMode()
        {
            base.gameObject.SetActive(this.sortByMeeting);
            foreach (ActiveBetsEventGroup eventGroup in this.activeBetEvents.Values)
            {
                if (this.sortByMeeting)
                {
                    AccordianGroup.RemoveAccordionItem(eventGroup, false);
                    this.eventAccordian.AddAccordionItem(eventGroup, true);
                }
                else
                {
                    this.eventAccordian.RemoveAccordionItem(eventGroup, false);
                    AccordianGroup.AddAccordionItem(eventGroup, true);
                }
            }
        }

        /// <summary>
        /// Meeting mode orders meetings alphabetically by name; otherwise the meeting date is used.
        /// </summary>
        public override object GetSortingValue()
        {
            if (this.sortByMeeting)
            {
                return this.meetingName;
            }
            else
            {
                return this.meetingTime;
            }
        }

        public bool DoActiveBetsExistForRace(int eventNumber)
        {
            return this.activeBetEvents.ContainsKey(eventNumber);
        }

        /// <summary>
        /// Matches only on EventNumber, so the caller must pick the right meeting first. Expands
        /// the match and, when closeOthers is set, collapses every other race. Returns the matched
        /// group, or null if none matched.
        /// </summary>
        public ActiveBetsEventGroup ExpandToRace(EventIdentifier eventId, bool closeOthers = true)
        {
            ActiveBetsEventGroup ret = null;
            foreach (var item in this.activeBetEvents)
            {
                if (item.Key == eventId.EventNumber)
                {
                    ret = item.Value;
                    item.Value.ExpandContentInstant();
                }
                else if (closeOthers)
                {
                    item.Value.CollapseContentInstant();
                }
            }
            return ret;
        }

        /// <summary>
        /// When EventId is null, the bet falls back to meeting "UNKNOWN", race 0 and
        /// RegionId.Invalid.
        /// </summary>
        public void AddBet(PlayerBets betData, PrefabPool<ActiveBetsEventGroup> openBetsEventPool, PrefabPool<ActiveBetSlip> openBetsPool)
        {

            string meetingId = "UNKNOWN";
            int eventNumber = 0;
            RegionId regionId = RegionId.Invalid;
            if (betData.EventId != null)
            {
                meetingId = betData.EventId.MeetingId;
                eventNumber = betData.EventId.EventNumber;
                regionId = betData.RegionId;
            }

            if (!this.activeBetEvents.ContainsKey(eventNumber))
            {
                // A race group is created only for bets from the login region.
                if (regionId == DatabaseManager.LoginRegionId)
                {
                    ActiveBetsEventGroup eventGroup = openBetsEventPool.Get();
                    // The meeting name doubles as the venue text, and EventTimeUTC becomes the
                    // race's time-sort value.
                    eventGroup.Initialise(meetingId, eventNumber, this.meetingName, regionId, betData.EventTimeUTC, this.sortByMeeting);
                    this.activeBetEvents.Add(eventNumber, eventGroup);

                    // Placement follows the current mode, the same way SortEventsBySortMode would
                    // place it.
                    if (this.sortByMeeting)
                    {
                        this.eventAccordian.AddAccordionItem(eventGroup, true);
                    }
                    else
                    {
                        this.AccordianGroup.AddAccordionItem(eventGroup, true);
                    }

                    // Tells the bet management screen that this race now has bets; this happens
                    // only when the race group is first created.
                    ScreenManagerTormeTia.ExecuteScreenFunction<ScreenBetManagement>(GameConstants.ScreenBetManagementNameHash, 
                        delegate(ScreenBetManagement screen)
                        {
                            screen.TriggerDoesEventHaveBetsCallback(betData.EventId , true);
                        });
                }
            }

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
            this.RefreshPendingBetsText();

            // The race group then adds the slip and its own totals.
            this.activeBetEvents[eventNumber].AddBet(betData, openBetsPool);
        }

        /// <summary>
        /// Looks up the race group by race number and recounts the meeting totals only if that
        /// group held the bet.
        /// </summary>
        public bool RefreshBet(PlayerBets betData)
        {
            bool ret = this.activeBetEvents[betData.EventId.EventNumber].RefreshBet(betData);

            if (ret)
            {
                this.RecalculatePendingBets();
            }
            return ret;
        }

        /// <summary>
        /// Returns false if there is no group for the race or the group does not hold the bet.
        /// Pending figures are taken back by PreviousStatus, matching the race group's own rule.
        /// </summary>
        public bool RemoveBet(PlayerBets betToRemove, PrefabPool<ActiveBetsEventGroup> openBetsEventPool, PrefabPool<ActiveBetSlip> openBetsPool)
        {
            if (this.activeBetEvents.ContainsKey(betToRemove.EventId.EventNumber))
            {
                ActiveBetsEventGroup eventGroup = this.activeBetEvents[betToRemove.EventId.EventNumber];
                if (eventGroup.RemoveBet(betToRemove, openBetsPool))
                {
                    if (!betToRemove.PreviousStatus.IsComplete())
                    {
                        this.TotalPendingStake -= betToRemove.TotalStake;
                        this.TotalPendingBets--;
                    }
                    this.RefreshPendingBetsText();

                    // Once a race has no slips left, it is unkeyed, removed from both accordions
                    // because either could hold it depending on the mode, returned to the pool,
                    // and reported to the bet management screen as having no bets.
                    if (eventGroup.GetOpenBetsForEvent() == 0)
                    {
                        this.activeBetEvents.Remove(betToRemove.EventId.EventNumber);

                        this.eventAccordian.RemoveAccordionItem(eventGroup);
                        this.AccordianGroup.RemoveAccordionItem(eventGroup);

                        openBetsEventPool.Put(eventGroup);

                        ScreenManagerTormeTia.ExecuteScreenFunction<ScreenBetManagement>(GameConstants.ScreenBetManagementNameHash,
                            delegate (ScreenBetManagement screen)
                            {
                                screen.TriggerDoesEventHaveBetsCallback(betToRemove.EventId, false);
                            });
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Number of races with slips; PanelActiveBets returns the meeting to its pool when this
        /// reaches zero.
        /// </summary>
        public int GetEventCountForMeeting()
        {
            return this.activeBetEvents.Count;
        }

        /// <summary>
        /// Sums the race groups' totals. For example, race A with 2 pending bets staking 30 and
        /// race B with 1 pending bet staking 5 plus one paid-out bet losing 5 give 3 pending
        /// staking 35, and 1 resulted with profit -5.
        /// </summary>
        public void RecalculatePendingBets()
        {
            float totalPendingStake = 0;
            float totalPendingBets = 0;
            float totalBetProfit = 0;
            int totalBetsResulted = 0;

            foreach (ActiveBetsEventGroup eventGroup in this.activeBetEvents.Values)
            {
                totalPendingBets += eventGroup.TotalPendingBets;
                totalPendingStake += eventGroup.TotalPendingStake;
                totalBetProfit += eventGroup.TotalBetProfit;
                totalBetsResulted += eventGroup.TotalBetsResultedCount;
            }

            // If there's been any changes update everything
            if (totalPendingBets != this.TotalPendingBets || totalPendingStake != this.TotalPendingStake ||
                totalBetProfit != this.TotalBetProfit || totalBetsResulted != this.TotalBetsResultedCount)
            {
                this.TotalPendingBets = totalPendingBets;
                this.TotalPendingStake = totalPendingStake;
                this.TotalBetsResultedCount = totalBetsResulted;
                this.TotalBetProfit = totalBetProfit;
                this.RefreshPendingBetsText();
            }
        }

        /// <summary>
        /// Same display rules as the race group. The float stake is formatted with "n0", so 12.6
        /// shows as "$13", and a count of 150 shows "99".
        /// </summary>
        private void RefreshPendingBetsText()
        {
            bool isEnablePending = this.TotalPendingBets > 0f;
            bool isEnableResulted = this.TotalBetsResultedCount > 0;

            if (this.pendingBetCountGroup.activeSelf != isEnablePending)
            {
                this.pendingBetCountGroup.SetActive(isEnablePending);
            }

            // If we have a bet to show then show it
            if (isEnablePending)
            {
                this.pendingBetStakeText.SetText("$" + this.TotalPendingStake.ToString("n0"));
                this.PendingBetCountText.SetText(Mathf.Min(99f, this.TotalPendingBets).ToString());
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
