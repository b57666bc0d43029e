/*
 * Renders one placed bet inside an accordion list, showing bet type, selections, stake breakdown,
 * odds, outcome status and affiliate badge. SetBetData resets the odds state. For straight bets
 * priced by a vendor that is not fixed-odds, it starts watching the race's live tote odds, and
 * RefreshStraightToteOdds writes those into the odds label. SetBetData, ClearBetData and OnDestroy
 * call StopWatchingToteOdds to release that watch. RefreshDisplay rebuilds the other fields from
 * BetData, and GetSortingValue orders slips by bet type, then first selection.
 */
using UnityEngine;
using UnityEngine.UI;

using Briteto.ContentLibrary;
using Briteto.ContentLibrary.UIModule;

namespace Briteto.VELNETIX
{
    public class ActiveBetSlip : AccordionContent
    {
        [Header("Affiliate Bet Objects")]
        [SerializeField]
        private GameObject affiliateSection;
        [SerializeField]
        private Image affiliateLogo;
        [SerializeField]
        private Graphic affiliateBackgroundColor;
        
        [Header("Scene Objects")]
        [SerializeField]
        private BritetoTextMeshProAddOn betTypeText;
        [SerializeField]
        private BritetoTextMeshProAddOn betSelectionsText;
        [SerializeField]
        private BritetoTextMeshProAddOn oddsText;
        [SerializeField]
        private BritetoTextMeshProAddOn stakeText;
        [SerializeField]
        private GameObject cancelButton;
        [SerializeField]
        private GameObject betStatusContainer;
        [SerializeField]
        private BritetoTextMeshProAddOn betStatusText;
        [SerializeField]
        private Image gradientImage;

        public PlayerBets BetData { get; private set; }

        /// <summary>
        /// False keeps the odds label hidden on an open bet that has neither fixed nor tote odds.
        /// </summary>
        private bool hasDisplayableOdds = true;

        private float displayedToteOdds = 0;
        /// <summary>
        /// Records whether a tote watch was registered, so StopWatchingToteOdds only unregisters
        /// one that exists.
        /// </summary>
        private bool usingToteOdds = false;

        public void SetBetData(PlayerBets betData)
        {
            // Clear previous tote odds watch
            StopWatchingToteOdds();

            // Must follow the stop call, which reads the old bet's event and vendor ids.
            BetData = betData;

            // Clear previously calculated odds
            displayedToteOdds = 0;
            hasDisplayableOdds = false;
            usingToteOdds = false;
            // A "?" placeholder stays until RefreshDisplay sets fixed odds or the first usable
            // tote update arrives.
            oddsText.SetFormatArg(0, "?");

            // Tote odds are watched only for a straight bet with no fixed price, a vendor id, and
            // a vendor that is not fixed-odds.
            if (betData != null && betData.Type.IsStraightBet() && !betData.FixedOdds.HasValue && betData.OddVendorId.HasValue && !Singleton<OddsManager>.Instance.GetOddVendor(betData.OddVendorId.Value).IsFixedOdds)
            {
                hasDisplayableOdds = true;
                usingToteOdds = true;
                Singleton<OddsManager>.Instance.WatchRaceForOdds(BetData.EventId, RefreshStraightToteOdds, true, false, BetData.OddVendorId ?? -1);
            }
            
            // The chosen label text holds a {0} slot that SetFormatArg fills with the odds value.
            oddsText.SetText(usingToteOdds ? "ui_header_toteodds: {0}" : "ui_header_fixedodds: {0}");

            RefreshDisplay();
        }

        public void ClearBetData()
        {
            StopWatchingToteOdds();
            BetData = null;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            ClearBetData();
        }

        private void StopWatchingToteOdds()
        {
            if(BetData != null && usingToteOdds)
            {
                Singleton<OddsManager>.Instance.StopWatchingRaceForOdds(BetData.EventId, RefreshStraightToteOdds, false, BetData.OddVendorId ?? -1);
            }
        }

        private void RefreshStraightToteOdds(EventOdds raceOdds, int[] preferedOddVendorIds)
        {
            // The watch callback can carry another race's odds, so event ids are matched first,
            // ignoring case.
            if (BetData != null && string.Equals(BetData.EventId.EventId, raceOdds.EventId, System.StringComparison.OrdinalIgnoreCase))
            {
                int oddVendorId = BetData.OddVendorId ?? -1;
                // The first selection is a 1-based horse number, so horse 3 reads HorseOdds[2].
                int horseIndex = BetData.GetEntry(0, 0) - 1;
                
                if(raceOdds.BookmakerOdds.ContainsKey(oddVendorId))
                {
                    // Picks the odds from the pool that matches the bet type.
                    float currentBetClassOdds = raceOdds.BookmakerOdds[oddVendorId].HorseOdds[horseIndex].GetOddsForPool(BetData.Type.ToOddPool());

                    // Try to update it
                    if (currentBetClassOdds > 0 && currentBetClassOdds != displayedToteOdds)
                    {
                        displayedToteOdds = currentBetClassOdds;

                        oddsText.SetFormatArg(0, displayedToteOdds.ToString("n"));
                    }
                }
            }
        }

        public override object GetSortingValue()
        {
            // Bet type dominates the order, e.g. type 2 with first entry 7 gives 2007, as long as
            // entry numbers stay below 1000.
            return ((int)BetData.Type * 1000) + BetData.GetEntry(0, 0);
        }

        public void RefreshDisplay()
        {
            // RebuildDisplay
            betTypeText.SetText(BetData.Type.GetLocalisedCode());
            betSelectionsText.SetText(BetData.GetFullEntryString());

            // Populate stake
            float totalStake = BetData.GetTotalStake(true);
            float netProfit = BetData.GetTotalStake(false);


            string netStakeString = $"${netProfit:n}";
            // The struck-through, faded gross amount appears only when it differs from the net
            // amount, and the bracketed stake only when that differs too. For example, net 15,
            // gross 20 and stake 5 produce all three parts.
            string grossStakeString = totalStake == netProfit ? null : $"<alpha=#66><s>${totalStake:n0}</s></color>";
            string betQtyString = netProfit == BetData.Stake ? null : $"(${BetData.Stake:n0})";
            stakeText.SetFormatArg(0, UtilityString.Join(" ", true, netStakeString, grossStakeString, betQtyString));

            // Populate odds
            if (BetData.FixedOdds.HasValue)
            {
                hasDisplayableOdds = true;
                // Fixed odds replace the "?" placeholder and make the odds label displayable.
                oddsText.SetFormatArg(0, BetData.FixedOdds.Value.ToString("n"));
            }

            // Populate status
            if (BetData.Status.IsComplete()
                || BetData.Status.IsPendingServerValidation())
            {
                // Settled bets and bets awaiting server validation hide the odds and cancel button
                // and show a status panel instead.
                oddsText.gameObject.SetActive(false);
                betStatusContainer.gameObject.SetActive(true);
                cancelButton.SetActive(false);
                if (BetData.Status == BetStatus.Win)
                {
                    gradientImage.color = StaticReferences.Instance.WinColor;
                    // Win and loss show a raw money amount, so localisation is turned off; other
                    // statuses show a localised status code.
                    betStatusText.ShouldLocalise = false;
                    betStatusText.SetText($"${BetData.GetGrossProfit(false):n}");
                }
                else if (BetData.Status == BetStatus.Loss)
                {
                    gradientImage.color = StaticReferences.Instance.LoseColor;
                    betStatusText.ShouldLocalise = false;
                    betStatusText.SetText($"${BetData.GetGrossProfit(false):n}");
                }
                else
                {
                    gradientImage.color = Color.grey;
                    betStatusText.ShouldLocalise = true;
                    betStatusText.SetText(BetData.Status.GetLocalisedCode());
                }
            }
            else
            {
                // Open bets show odds only when fixed or tote odds exist, and never show a status
                // gradient.
                oddsText.gameObject.SetActive(hasDisplayableOdds);
                cancelButton.SetActive(true);
                betStatusContainer.gameObject.SetActive(false);
                gradientImage.color = Color.clear;
            }

            // Populate affiliate
            Affiliate affiliate = null;
            AffiliateManager affiliateManager = Singleton<AffiliateManager>.Instance;
            // The affiliate badge appears only when more than one affiliate is registered.
            if (affiliateManager != null && affiliateManager.GetAffiliateCount() > 1)
            {
                affiliateSection.SetActive(true);

                if (BetData.BetId != null)
                {
                    affiliate = BetData.BetId.GetAffiliateInstance();
                }

                if (affiliate != null)
                {
                    affiliateLogo.enabled = true;
                    affiliateLogo.sprite = affiliate.Icon;
                    affiliateBackgroundColor.color = affiliate.PrimaryColour;
                }
                else
                {
                    // Without an affiliate for the bet id, the badge shows no logo on a black
                    // background.
                    affiliateLogo.enabled = false;
                    affiliateLogo.sprite = null;
                    affiliateBackgroundColor.color = Color.black;
                }
            }
            else
            {
                affiliateSection.SetActive(false);
            }
        }

        public void DuplicateBet()
        {
        }

        public void CancelBet()
        {
            // Does nothing without a bet id or a matching affiliate; otherwise the affiliate
            // handles the cancellation.
            if (BetData != null && BetData.BetId != null)
            {
                Affiliate affiliate = BetData.GetAffiliateInstance();
                if (affiliate != null)
                {
                    affiliate.CancelBet(BetData);
                }
            }

        }
    }
}
