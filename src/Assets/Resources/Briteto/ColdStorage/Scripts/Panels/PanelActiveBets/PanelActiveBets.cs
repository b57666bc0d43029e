/*
 * Builds and keeps the active bets panel: a scrollable accordion of meeting groups, each holding
 * race groups that hold bet slips, along with panel-wide pending and resulted figures. Start feeds
 * every affiliate's existing bets through BetUpdated and then subscribes to later updates;
 * OnDestroy unsubscribes. BetUpdated only queues bets that pass its filter and starts
 * processQueueCoroutine if none is running. The coroutine handles one bet per frame, adding new
 * active bets, removing failed, cancelled or deleted ones, and refreshing the rest. Three pools
 * created in Awake supply and take back meeting groups, race groups and slips, and the panel keeps
 * its own running totals apart from the groups' totals.
 */
namespace Briteto.VELNETIX
{
    using System.Collections;
    using System.Collections.Generic;
    using Briteto.ContentLibrary;
    using Briteto.ContentLibrary.UIModule;
    using UnityEngine;
    using UnityEngine.UI;

    public class PanelActiveBets : BritetoBehaviour
    {
        [SerializeField, Header("Prefabs")]
        private ActiveBetsMeetingGroup EventGroupPrefab;

        [SerializeField]
        private ActiveBetsEventGroup EventPrefab;

        [SerializeField]
        private ActiveBetSlip OpenBetSlipPrefab;

        [SerializeField, Header("Scene Objects")]
        private ScrollRect activeBetsScrollRect;

        [SerializeField]
        private AccordionGroup OpenBetsAccordian;

        [SerializeField]
        private CanvasGroup activeBetsIndicatorCanvasGroup;

        [SerializeField]
        private BritetoTextMeshProAddOn activeBetsIndicatorText;

        [SerializeField, Header("Pending Display")]
        private BritetoTextMeshProAddOn amountInPendingBetText;

        [SerializeField]
        private BritetoTextMeshProAddOn pendingBetCountText;

        [SerializeField, Header("Resulted Display")]
        private BritetoTextMeshProAddOn resultedProfitText;

        [SerializeField]
        private BritetoTextMeshProAddOn resultedStakeText;

        [SerializeField, Header("Pool Transforms")]
        private Transform inactivePoolObjects;

        /// <summary>
        /// Meeting groups keyed by meeting id, with "UNKNOWN" for bets that have no EventId.
        /// </summary>
        private Dictionary<string, ActiveBetsMeetingGroup> openBetEventGroups = new Dictionary<string, ActiveBetsMeetingGroup>();
        /// <summary>
        /// Bets currently shown. The coroutine uses it to choose between adding and updating or
        /// removing, and BetUpdated uses it to accept later updates for known bets that are no
        /// longer active.
        /// </summary>
        private List<PlayerBets> activeBets = new List<PlayerBets>();

        private float pendingBetCount = 0f;
        private float totalAmountInPendingBets = 0f;
        private float resultedProfit = 0f;
        private float resultedStake = 0f;

        /// <summary>
        /// Filled by BetUpdated and drained one bet per frame by processQueueCoroutine.
        /// </summary>
        private Queue<PlayerBets> newBetsQueue = new Queue<PlayerBets>();
        private bool sortByMeetingName = true;

        /// <summary>
        /// Non-null while the coroutine runs, which keeps a second one from starting; it is reset
        /// when the queue empties.
        /// </summary>
        private Coroutine UpdateBets = null;

        #region Pools
        private PrefabPool<ActiveBetsMeetingGroup> OpenBetsEventGoupPool;
        private PrefabPool<ActiveBetsEventGroup> OpenBetsEventPool;
        private PrefabPool<ActiveBetSlip> OpenBetsPool;
        #endregion

        #region Unity Functions

        /// <summary>
        /// The pools must exist before any bet arrives. All three share the inactive transform and
        /// ReturnObjectToPool. With every total at zero, the first display refresh hides the
        /// indicator.
        /// </summary>
        protected override void Awake()
        {
            this.OpenBetsEventGoupPool = new PrefabPool<ActiveBetsMeetingGroup>(this.EventGroupPrefab, this.inactivePoolObjects, null, this.ReturnObjectToPool);
            this.OpenBetsEventPool = new PrefabPool<ActiveBetsEventGroup>(this.EventPrefab, this.inactivePoolObjects, null, this.ReturnObjectToPool);
            this.OpenBetsPool = new PrefabPool<ActiveBetSlip>(this.OpenBetSlipPrefab, this.inactivePoolObjects, null, this.ReturnObjectToPool);

            base.Awake();
            RefreshOpenBetsDisplay();
        }

        /// <summary>
        /// Without an active profile, no bets are loaded and no subscription is made. Existing bets
        /// are fed through BetUpdated before subscribing, so they share the same queue and filter;
        /// null entries are skipped.
        /// </summary>
        private void Start()
        {
            if (ProfileManager.HasActiveProfile)
            {
                var profile = ProfileManager.Active;

                AffiliateManager affiliateManager = Singleton<AffiliateManager>.Instance;
                if (affiliateManager != null)
                {
                    var affCount = affiliateManager.GetAffiliateCount();
                    for (int i = 0; i < affCount; i++)
                    {
                        Affiliate affiliate = affiliateManager.GetAffiliateByIndex(i);

                        var betCount = affiliate.GetBetCount();
                        for (int b = 0; b < betCount; b++)
                        {
                            PlayerBets bet = affiliate.GetBetByIndex(b);


                            if (bet != null)
                            {
                                this.BetUpdated(bet);
                            }
                        }
                        affiliate.SubscribeToBetsUpdates(this.BetUpdated);
                    }
                }
            }

            // Runs even without a profile, so the resulted texts always show values.
            // StaticReferences.Instance is used directly inside.
            this.RefreshProfitDisplay();
        }

        /// <summary>
        /// Unsubscribes from every affiliate the manager lists at destruction time.
        /// </summary>
        protected override void OnDestroy()
        {
            AffiliateManager affiliateManager = Singleton<AffiliateManager>.Instance;
            if (affiliateManager != null)
            {
                var affCount = affiliateManager.GetAffiliateCount();
                for (int i = 0; i < affCount; i++)
                {
                    Affiliate affiliate = affiliateManager.GetAffiliateByIndex(i);
                    affiliate.UnsubscribeToBetsUpdates(this.BetUpdated);
                }
            }
            base.OnDestroy();
        }
        #endregion

        #region Callback Functions

        /// <summary>
        /// A sortMode of 0 means meeting name; any other value means time. Every meeting gets the
        /// new mode before any is reordered, and the ascending or descending choice is then applied
        /// to the top-level accordion.
        /// </summary>
        public void SortModeChangedCallback(int sortMode, SortOrderDropDown.SortOrder sortOrder)
        {
            this.sortByMeetingName = sortMode == 0;

            // Update each meeting so it sorts by the correct value.
            if (openBetEventGroups != null)
            {

                foreach (ActiveBetsMeetingGroup meetingGroup in this.openBetEventGroups.Values)
                {
                    meetingGroup.SetSortingMode(this.sortByMeetingName);
                }

                // Reorder the meetings if required
                foreach (ActiveBetsMeetingGroup meetingGroup in openBetEventGroups.Values)
                {
                    meetingGroup.SortEventsBySortMode();
                }
            }

            this.OpenBetsAccordian.ToggleSortOrder(sortOrder == SortOrderDropDown.SortOrder.Asc);
        }
        #endregion

        #region Public Functions

        /// <summary>
        /// True only when the meeting is shown and it holds a race group for that race number.
        /// </summary>
        public bool DoActiveBetsExistForEvent(EventIdentifier eventId)
        {
            return openBetEventGroups.ContainsKey(eventId.MeetingId) &&
                openBetEventGroups[eventId.MeetingId].DoActiveBetsExistForRace(eventId.EventNumber);
        }

        /// <summary>
        /// Does nothing if the meeting is not shown. Otherwise it expands that meeting and race,
        /// optionally collapses every other meeting, and scrolls so that the race group's top-left
        /// corner lines up with the top-left of the view.
        /// </summary>
        public void ShowBetsForRace(EventIdentifier eventId, bool closeOthers = true)
        {
            ActiveBetsEventGroup requestedRaceGroup = null;
            if (openBetEventGroups.ContainsKey(eventId.MeetingId))
            {
                foreach (var item in openBetEventGroups)
                {
                    if (string.Equals(item.Key, eventId.MeetingId, System.StringComparison.Ordinal))
                    {
                        item.Value.ExpandContentInstant();
                        requestedRaceGroup = item.Value.ExpandToRace(eventId, closeOthers);
                    }
                    else if (closeOthers)
                    {
                        item.Value.CollapseContentInstant();
                    }
                }
            }

            if (requestedRaceGroup != null)
            {
                activeBetsScrollRect.ScrollToObject(requestedRaceGroup.transform as RectTransform, RectTransformExtensions.Point.TopLeft, RectTransformExtensions.Point.TopLeft);
            }
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Pooled objects are deactivated and parented under the inactive transform; the parent is
        /// set only when it differs.
        /// </summary>
        private void ReturnObjectToPool(Component pooledObject)
        {
            pooledObject.gameObject.SetActive(false);

            Transform objTransform = pooledObject.transform;
            if (objTransform.parent != this.inactivePoolObjects)
            {
                objTransform.SetParent(this.inactivePoolObjects);
            }
        }

        /// <summary>
        /// The stake uses "n", so 1234.5 shows as "$1,234.50", and the profit text takes the win or
        /// lose colour from the sign.
        /// </summary>
        private void RefreshProfitDisplay()
        {
            bool isProfitPostive;
            this.resultedProfitText.SetText(this.resultedProfit.ToCurrencyString(out isProfitPostive));
            this.resultedProfitText.TextComponent.color = isProfitPostive ? StaticReferences.Instance.WinColor : StaticReferences.Instance.LoseColor;
            this.resultedStakeText.SetText("$" + this.resultedStake.ToString("n"));
        }

        /// <summary>
        /// The indicator is visible only when the pending count is above zero, and it is capped at
        /// 99. The two figures fill format argument 0 of their texts.
        /// </summary>
        private void RefreshOpenBetsDisplay()
        {
            this.activeBetsIndicatorCanvasGroup.SetCanvasVisible(this.pendingBetCount > 0f);
            this.activeBetsIndicatorText.SetText(Mathf.Min(this.pendingBetCount, 99f).ToString());
            this.amountInPendingBetText.SetFormatArg(0, string.Format("{0:n}", this.totalAmountInPendingBets));
            this.pendingBetCountText.SetFormatArg(0, this.pendingBetCount.ToString());
        }

        /// <summary>
        /// A bet is queued if it is active, if it is cancelling, cancelled or deleted, or if it is
        /// already tracked. Other bets are ignored here.
        /// </summary>
        private void BetUpdated(params PlayerBets[] bets)
        {
           if (bets != null)
            {
                for (int idx = 0; idx < bets.Length; idx++)
                {
                    PlayerBets betData = bets[idx];
                    if (betData.IsBetActive() || betData.Status == BetStatus.Cancelling ||
                        betData.Status == BetStatus.Cancelled || betData.Status == BetStatus.Delete ||
                        this.activeBets.Contains(betData))
                    {
                        newBetsQueue.Enqueue(betData);
                        if (this.UpdateBets == null)
                        {
                            this.UpdateBets = base.StartCoroutine(processQueueCoroutine());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each pass yields before dequeuing, so each bet is handled on a later frame, one per
        /// frame; for example, 30 queued bets take about 30 frames. Bets queued during the run are
        /// handled by the same loop, because Count is checked again on every pass.
        /// </summary>
        private IEnumerator processQueueCoroutine()
        {
            while (newBetsQueue.Count > 0)
            {
                // Spread this operation over multiple frames, there may be a large amount of changes.
                yield return null;

                PlayerBets betData = newBetsQueue.Dequeue();

                // Bets from another region are dropped without being tracked.
                if (betData.RegionId != DatabaseManager.LoginRegionId)
                {
                    continue;
                }

                // An untracked bet is added only if it is active; an untracked cancelled or
                // deleted bet is simply dropped.
                if (!this.activeBets.Contains(betData))
                {

                    if (betData.IsBetActive())
                    {
                        // New Bets need to be added

                        string meetingId = "UNKNOWN";
                        if (betData.EventId != null)
                        {
                            meetingId = betData.EventId.MeetingId;
                        }

                        // A new meeting group is initialised, added to the top-level accordion and
                        // then sorted, which hides it straight away when the panel is sorting by
                        // time.
                        if (!openBetEventGroups.ContainsKey(meetingId))
                        {
                            ActiveBetsMeetingGroup eventGroup = this.OpenBetsEventGoupPool.Get();
                            eventGroup.Initialise(betData, this.sortByMeetingName);
                            this.openBetEventGroups.Add(meetingId, eventGroup);
                            this.OpenBetsAccordian.AddAccordionItem(eventGroup, true);
                            eventGroup.SortEventsBySortMode();
                        }
                        openBetEventGroups[meetingId].AddBet(betData, OpenBetsEventPool, OpenBetsPool);

                        // Record the bet for the future.
                        this.activeBets.Add(betData);

                        // A bet that arrives already complete counts toward the resulted figures
                        // only if it is paid out; an incomplete bet counts as pending.
                        if (betData.Status.IsComplete())
                        {
                            if (betData.Status.IsPaidOut())
                            {
                                this.resultedProfit += betData.GetNetProfit();
                                this.resultedStake += betData.GetTotalStake();
                                this.RefreshProfitDisplay();
                            }
                        }
                        else
                        {
                            this.pendingBetCount++;
                            this.totalAmountInPendingBets += betData.TotalStake;
                            this.RefreshOpenBetsDisplay();
                        }
                    }
                }
                else
                {
                    // Tracked bets without an EventId are left untouched.
                    if (betData.EventId != null)
                    {
                        string meetingId = betData.EventId.MeetingId;

                        if (betData.Status == BetStatus.FailedToCreate ||
                            betData.Status == BetStatus.Cancelled ||
                            betData.Status == BetStatus.Delete)
                        {
                            ActiveBetsMeetingGroup meetingGroup = openBetEventGroups[meetingId];
                            if (meetingGroup.RemoveBet(betData, this.OpenBetsEventPool, this.OpenBetsPool))
                            {
                                this.activeBets.Remove(betData);

                                // Remove the pending bet details
                                if (!betData.PreviousStatus.IsComplete())
                                {
                                    this.pendingBetCount--;
                                    this.totalAmountInPendingBets -= betData.TotalStake;
                                }

                                // A meeting with no races left is unkeyed, removed and returned to
                                // its pool.
                                if (meetingGroup.GetEventCountForMeeting() == 0)
                                {
                                    this.openBetEventGroups.Remove(meetingId);
                                    this.OpenBetsAccordian.RemoveAccordionItem(meetingGroup);
                                    this.OpenBetsEventGoupPool.Put(meetingGroup);
                                }

                                this.RefreshOpenBetsDisplay();
                            }
                        }
                        else
                        {
                            // Update Race bets and perform any actions required
                            if (this.openBetEventGroups[meetingId].RefreshBet(betData))
                            {
                                // Counts the move to complete only once: the status must have
                                // changed, be complete now and have been incomplete before. For
                                // example, a 20 stake paid out with a net profit of 15 lowers the
                                // pending count by 1 and the pending amount by 20, and raises the
                                // profit by 15 and the resulted stake by 20.
                                if (betData.Status != betData.PreviousStatus &&
                                    betData.Status.IsComplete() && !betData.PreviousStatus.IsComplete())
                                {
                                    if (betData.Status.IsPaidOut())
                                    {
                                        this.resultedProfit += betData.GetNetProfit();
                                        this.resultedStake += betData.GetTotalStake();
                                        this.RefreshProfitDisplay();
                                    }

                                    // If it wasn't previously complete, and now it is then this has just happened
                                    this.pendingBetCount--;
                                    this.totalAmountInPendingBets -= betData.TotalStake;
                                    this.RefreshOpenBetsDisplay();
                                }
                            }
                        }
                    }
                }
            }
            // Cleared once the queue is empty, so the next BetUpdated starts a new coroutine.
            this.UpdateBets = null;
        }

        private void DuplicateBet()
        {

        }

        private void DeleteBetSlip()
        {

        }


        #endregion

        /// <summary>
        /// Opens every top-level entry of the panel's accordion.
        /// </summary>
        public void ExpandAll_OnClick()
        {
            this.OpenBetsAccordian.OpenAllContent();
        }

        /// <summary>
        /// Closes every top-level entry of the panel's accordion.
        /// </summary>
        public void CollapseAll_OnClick()
        {
            this.OpenBetsAccordian.CloseAllContent();
        }
    }
}
