/*
 * Side tab that spreads one stake across up to four flagged horses of a race so each would return
 * about the same, over a fixed table of eleven rows of horse combinations. Activating a race
 * subscribes to its flagged-horse and odds changes. Those changes, the best-odds toggle and stake
 * edits all end in BuildBets, which refreshes the horse panels and recomputes every row.
 * CalculateBetSpread splits each row in whole units; the row shows stake and return per column and
 * gets a button that sends its stakes to the bet slip screen. The selected horses, their count,
 * the stake and the odds mode are shared fields read by every step.
 */
#pragma warning disable
namespace Briteto.VELNETIX
{
    using Briteto.ContentLibrary;
    using UnityEngine;
    using TMPro;
    using Briteto.ContentLibrary.UIModule;
    using UnityEngine.UI;
    using System;
    using UnityEngine.Events;
    using System.Linq;

    public class ScreenBetCalculator : TormeTiaSideTabScreen
    {
        [Header("Preinitialised Variables")]

        public float betAmount = 100;

        [SerializeField]
        private Color32 activeFieldColor = new Color(205f / 255, 203f / 255, 149f / 255);
        [SerializeField]
        private Color32 inactiveFieldColor = new Color(93f / 255, 84f / 255, 47f / 255);

        [SerializeField]
        private Color EmptyRowColor = new Color(200, 200, 200);

        [Header("Screen Components")]

        [SerializeField]
        private BetCalcSelectedHorsePanel[] horsePanels;

        /// <summary>
        /// Each BetCalcHorseNBets and BetCalcHorseNBetsPanel array is indexed by row (ROW_COUNT
        /// entries); N is the column and matches selectedHorses[N].
        /// </summary>
        [SerializeField]
        private BritetoTextMeshProAddOn[] BetCalcHorse0Bets;
        [SerializeField]
        private Image[] BetCalcHorse0BetsPanel;
        [SerializeField]
        private BritetoTextMeshProAddOn[] BetCalcHorse1Bets;
        [SerializeField]
        private Image[] BetCalcHorse1BetsPanel;
        [SerializeField]
        private BritetoTextMeshProAddOn[] BetCalcHorse2Bets;
        [SerializeField]
        private Image[] BetCalcHorse2BetsPanel;
        [SerializeField]
        private BritetoTextMeshProAddOn[] BetCalcHorse3Bets;
        [SerializeField]
        private Image[] BetCalcHorse3BetsPanel;
        [SerializeField]
        private BritetoTextMeshProAddOn[] BetCalcPercent;

        [SerializeField]
        private Button[] BetCalcBetRowButton;

        [SerializeField]
        private TMP_InputField stakeInput;

        [SerializeField]
        private BritetoTextMeshProAddOn currencyText;

        [SerializeField]
        private HorseSelectorUpdated horseSelector;

        /// <summary>
        /// Four columns and eleven rows: with four horses BuildBets fills all 11 rows with the full
        /// set, four triples and six pairs.
        /// </summary>
        const int MAX_HORSE_COUNT = 4;
        const int ROW_COUNT = 11;

        const string NAME_NO_HORSE = "ui_none";
        const string SCRATCHED_LOCALISATION_CODE = "ui_scratched";

        /// <summary>
        /// Column k holds the kth flagged horse, or null; shared by BuildBets, RefreshHorseText and
        /// UpdateBetRowValues.
        /// </summary>
        RaceHorse[] selectedHorses = new RaceHorse[MAX_HORSE_COUNT];
        RaceData activeRace;

        /// <summary>
        /// Number of non-null entries in selectedHorses; it picks the combination table in
        /// BuildBets.
        /// </summary>
        int horseSelectedCount;
        bool useBestOdds;

        protected override GameConstants.SideTabFlag SideTabFlag
        {
            get
            {
                return GameConstants.SideTabFlag.BetCalculator;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            // The stake is reparsed and the bets rebuilt whenever editing of the stake field ends.
            stakeInput.onEndEdit.AddListener(a => { RefreshStakeAmount(); });
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Drops the subscriptions made for the current race.
            DeactivateRace(activeRace);
        }

        public override void ActivateRace(MeetingData meetingData, RaceData raceData)
        {
            // Re-activating the current race does nothing. Otherwise the old race is released
            // first, and the new one is kept only if it has entry data, so a race without entry
            // data leaves the screen with no active race.
            if (raceData == activeRace)
            {
                return;
            }

            DeactivateRace(activeRace);

            if (raceData.HasEntryData())
            {
                activeRace = raceData;
            }
            
            if (activeRace != null)
            {
                horseSelector.ActivateRace(activeRace);
                
                activeRace.SubscribeToFlaggedHorseChanges(PopulateHorseData);

                Singleton<OddsManager>.Instance.WatchRaceForOdds(activeRace.Id, OddsUpdated);

                if (currencyText.DisplayText == string.Empty)
                {
                    currencyText.SetText($"({"ui_Currency"})");
                }
                // The stake field gets betAmount only when it is empty, and RefreshStakeAmount
                // then rebuilds all rows.
                if (stakeInput.text == string.Empty)
                {
                    stakeInput.text = betAmount.ToString();
                }
                RefreshStakeAmount();
            }
        }

        public override void DeactivateRace(RaceData race)
        {
            // Only the race currently held is released; the unsubscribes mirror the subscriptions
            // made in ActivateRace.
            if (race != null && race == activeRace)
            {
                horseSelector.DeactivateRace(activeRace);
                
                activeRace.UnsubscribeToFlaggedHorseChanges(PopulateHorseData);

                Singleton<OddsManager>.Instance.StopWatchingRaceForOdds(activeRace.Id, OddsUpdated);

                activeRace = null;
            }
        }

        public void ToggleUseBestOdds(bool useBestOdds)
        {
            this.useBestOdds = useBestOdds;
            // Rows are rebuilt because the odds, stakes and bookmakers all switch between best and
            // regular odds.
            BuildBets();
        }

        void OddsUpdated(EventOdds raceOdds, int[] preferedOddVendors) 
        {
            // Odds for other events are ignored; event ids are compared without regard to case.
            if (raceOdds != null 
                && activeRace != null && string.Equals(raceOdds.EventId, activeRace.Id.EventId, StringComparison.OrdinalIgnoreCase))
            {
                BuildBets();
                var active = (!activeRace.Status.IsClosed());
                // Once the race is closed, every row button is made non-interactive.
                if (!active)
                {
                    for (int i = 0, count = BetCalcBetRowButton.Length; i < count; i++)
                    {
                        BetCalcBetRowButton[i].interactable = active;
                    }
                }
            }
        }

        void PopulateHorseData()
        {
            RaceHorse[] horses = new RaceHorse[MAX_HORSE_COUNT];

            {
                // Flagged horse numbers are looked up in the race's horse list; only the first
                // four count, and a number with no match leaves a null.
                for (int i = 0; i < activeRace.FlaggedHorses.Count && i < MAX_HORSE_COUNT; i++)
                {
                    horses[i] = Array.Find(activeRace.Horses, x => x.HorseNumber == activeRace.FlaggedHorses[i]);
                }
            }

            horseSelectedCount = 0;

            // horses is always four long, so any earlier selection beyond the flagged ones is
            // overwritten with null.
            for (int i = 0; i < horses.Length && i < MAX_HORSE_COUNT; i++)
            {
                selectedHorses[i] = horses[i];
                if (horses[i] != null)
                {
                    horseSelectedCount++;
                }
            }

            BuildBets();
        }

        void RefreshHorseText()
        {
            for(int i = 0; i < MAX_HORSE_COUNT; i++)
            {
                var horse = selectedHorses[i];
                // Every column panel is refreshed, null columns included.
                horsePanels[i].SetHorse(horse, activeRace, useBestOdds);
            }
        }

        void BuildBets()
        {
            RefreshHorseText();

            // Each row is a four-slot array in column order; a horse keeps its column in every row
            // so stakes line up with the per-horse text columns. Unused rows stay all null.
            RaceHorse[][] bets = new RaceHorse[ROW_COUNT][];
            // One horse gives a single row; two horses give the pair, then each horse alone.
            if (horseSelectedCount == 1)
            {
                bets = new RaceHorse[][]{
                            new[]{selectedHorses[0],null,null,null},
                            new RaceHorse[MAX_HORSE_COUNT],
                            new RaceHorse[MAX_HORSE_COUNT],
                            new RaceHorse[MAX_HORSE_COUNT],
                            new RaceHorse[MAX_HORSE_COUNT],
                            new RaceHorse[MAX_HORSE_COUNT],
                            new RaceHorse[MAX_HORSE_COUNT],
                            new RaceHorse[MAX_HORSE_COUNT],
                            new RaceHorse[MAX_HORSE_COUNT],
                            new RaceHorse[MAX_HORSE_COUNT],
                            new RaceHorse[MAX_HORSE_COUNT]
                        };
            }
            else if (horseSelectedCount == 2)
            {
                bets = new RaceHorse[][]{
                            new[] {selectedHorses[0],selectedHorses[1],null,null},
                            new[] {selectedHorses[0],null,null,null},
                            new[] {null,selectedHorses[1],null,null},
                            new RaceHorse[MAX_HORSE_COUNT],
                            new RaceHorse[MAX_HORSE_COUNT],
                            new RaceHorse[MAX_HORSE_COUNT],
                            new RaceHorse[MAX_HORSE_COUNT],
                            new RaceHorse[MAX_HORSE_COUNT],
                            new RaceHorse[MAX_HORSE_COUNT],
                            new RaceHorse[MAX_HORSE_COUNT],
                            new RaceHorse[MAX_HORSE_COUNT],
                        };
            }
            else if (horseSelectedCount == 3)
            {
                // Three horses: all seven non-empty subsets.
                bets = new RaceHorse[][]{
                            new[]{selectedHorses[0],selectedHorses[1],selectedHorses[2],null},
                            new[]{selectedHorses[0],selectedHorses[1],null,null},
                            new[]{selectedHorses[0],null,null,null},
                            new[]{selectedHorses[0],null,selectedHorses[2],null},
                            new[]{null,null,selectedHorses[2],null},
                            new[]{null,selectedHorses[1],selectedHorses[2],null},
                            new[]{null,selectedHorses[1],null,null},
                            new RaceHorse[MAX_HORSE_COUNT],
                            new RaceHorse[MAX_HORSE_COUNT],
                            new RaceHorse[MAX_HORSE_COUNT],
                            new RaceHorse[MAX_HORSE_COUNT]
                        };
            }
            else if (horseSelectedCount == 4)
            {
                // Four horses: the full set, the four triples and the six pairs, filling all 11
                // rows; single horses are not listed.
                bets = new RaceHorse[][]{
                            new[]{selectedHorses[0],selectedHorses[1],selectedHorses[2],selectedHorses[3]},
                            new[]{selectedHorses[0],selectedHorses[1],selectedHorses[2],null},
                            new[]{selectedHorses[0],selectedHorses[1],null,selectedHorses[3]},
                            new[]{selectedHorses[0],null,selectedHorses[2],selectedHorses[3]},
                            new[]{null,selectedHorses[1],selectedHorses[2],selectedHorses[3]},
                            new[]{selectedHorses[0],selectedHorses[1],null,null},
                            new[]{selectedHorses[0],null,selectedHorses[2],null},
                            new[]{selectedHorses[0],null,null,selectedHorses[3]},
                            new[]{null,selectedHorses[1],selectedHorses[2],null},
                            new[]{null,selectedHorses[1],null,selectedHorses[3]},
                            new[]{null,null,selectedHorses[2],selectedHorses[3]}
                        };
            }
            else
            {
                // With no horses, or any count other than one to four, every row is empty.
                bets = new RaceHorse[][]{
                            new RaceHorse[MAX_HORSE_COUNT],
                            new RaceHorse[MAX_HORSE_COUNT],
                            new RaceHorse[MAX_HORSE_COUNT],
                            new RaceHorse[MAX_HORSE_COUNT],
                            new RaceHorse[MAX_HORSE_COUNT],
                            new RaceHorse[MAX_HORSE_COUNT],
                            new RaceHorse[MAX_HORSE_COUNT],
                            new RaceHorse[MAX_HORSE_COUNT],
                            new RaceHorse[MAX_HORSE_COUNT],
                            new RaceHorse[MAX_HORSE_COUNT],
                            new RaceHorse[MAX_HORSE_COUNT]
                        };
            }

            for (int i = 0; i < ROW_COUNT; i++)
            {
                BuildBetRow(i, bets[i]);
            }
        }

        void BuildBetRow(int row, RaceHorse[] horses)
        {
            float[] betPerHorse;
            LabelRow(row, horses);
            float profitPercentage;
            // A row with no valid spread gets profitPercentage 0 and all stakes 0.
            CalculateBetSpread(horses, out betPerHorse, out profitPercentage);
            UpdateBetRowValues(row, betPerHorse, profitPercentage);
            var active = activeRace != null && !activeRace.Status.IsClosed();
            // The button is hidden for rows with no spread. It is interactable only when the
            // worst-case return beats the stake (a ratio above 1) and the race is open.
            BetCalcBetRowButton[row].gameObject.SetActive(profitPercentage > 0);
            BetCalcBetRowButton[row].interactable = (profitPercentage > 1 && active);
            // Listeners are replaced on each rebuild, so a click places the stakes of the latest
            // build, captured in the closure.
            BetCalcBetRowButton[row].onClick.RemoveAllListeners();
            BetCalcBetRowButton[row].onClick.AddListener(() => PlaceBet(horses, betPerHorse));
            // Empty rows get EmptyRowColor after UpdateBetRowValues, overriding the inactive
            // colour it just set.
            if (profitPercentage <= 0)
            {
                Image[] panels = { BetCalcHorse0BetsPanel[row], BetCalcHorse1BetsPanel[row], BetCalcHorse2BetsPanel[row], BetCalcHorse3BetsPanel[row] };
                for (int i = 0, count = panels.Length; i < count; i++)
                {
                    panels[i].color = EmptyRowColor;
                }
            }
        }

        void LabelRow(int row, RaceHorse[] horses)
        {
            // Joins the numbers of the row's horses with '-' in column order, e.g. horses 3 and 7
            // give "3-7"; an empty row gives "N/A".
            string result = "";
            for (int i = 0; i < MAX_HORSE_COUNT; i++)
            {
                if (horses[i] != null)
                {
                    if (result != "")
                    {
                        result += "-";
                    }
                    result += horses[i].HorseNumber.ToString();
                }
            }
            if (result.Length == 0)
            {
                result = "N/A";
            }
        }

        //Always to whole numbers
        void CalculateBetSpread(RaceHorse[] horses, out float[] betAmountPerHorse, out float profitPercentage)
        {
            // Splits betAmount over the row's horses in proportion to 1/odds, so each would return
            // about the same, in whole units of at least minStake.
            int horseCount = horses.Length;
            betAmountPerHorse = new float[horseCount];
            profitPercentage = 0;

            float[] percentages = new float[horseCount];
            float[] odds = new float[horseCount];
            bool[] active = new bool[horseCount];
            float totalPercent = 0;
            int colValid = 0;

            for (int i = 0; i < horseCount; i++)
            {
                // A horse counts only if it is present and has non-zero Top1 odds in the chosen
                // odds set; a horse with missing odds drops out at 0%.
                active[i] = horses[i] != null;

                if (active[i])
                {
                    odds[i] = 0;
                    EntryOdds fixedOdds;
                    fixedOdds = useBestOdds ? horses[i].BestEntryOdds : horses[i].EntryOdds;
                    if (fixedOdds != null)
                    {
                        odds[i] = fixedOdds.Top1;
                    }
                    if (odds[i] == 0)
                    {
                        active[i] = false;
                        percentages[i] = 0;
                    }
                    else
                    {
                        // Implied chance in percent: odds 2.0 give 50, odds 4.0 give 25.
                        percentages[i] = 1 / odds[i] * 100;
                        colValid++;
                    }
                }
                else
                {
                    odds[i] = 0;
                    percentages[i] = 0;
                }

                totalPercent += percentages[i];
            }

            int minStake = 1; //1.00 of local currency
            // When the stake cannot give every valid horse minStake, or no horse has odds, all
            // stakes and profitPercentage stay 0.
            if ((colValid * minStake) <= betAmount && totalPercent > 0)
            {
                float profit = 0.0f;
                int usedBetSum = 0;
                int lossSelectionRow = -1;
                float lossSelectionValue = float.MaxValue;
                int profitSelectionRow = -1;
                float profitSelectionValue = float.MinValue;
                bool selectNextRow = false;

                for (int i = 0; i < horseCount; i++)
                {
                    if (active[i])
                    {
                        // The proportional share is rounded down, so the sum can fall short of the
                        // stake: stake 100 with 50 and 25 (total 75) gives 66 and 33, summing to
                        // 99.
                        int roundedValue = Mathf.FloorToInt(betAmount * percentages[i] / totalPercent);
                        betAmountPerHorse[i] = roundedValue;
                        usedBetSum += roundedValue;

                        if (betAmountPerHorse[i] < minStake)
                        {
                            selectNextRow = true;
                        }

                        // The loss row is the horse with the smallest return (the first one on
                        // ties). The profit row is the horse with the largest return among stakes
                        // above minStake.
                        float value = roundedValue * odds[i];
                        if (value < lossSelectionValue)
                        {
                            lossSelectionValue = value;
                            lossSelectionRow = i;
                        }
                        if (value > profitSelectionValue && roundedValue > minStake)
                        {
                            profitSelectionValue = value;
                            profitSelectionRow = i;
                        }
                    }
                }

                // Repeats until the stakes add up to betAmount and none is below minStake. In the
                // example, the one missing unit goes to loss row 0, giving 67 and 33 with returns
                // 134 and 132, and the loop ends.
                while (usedBetSum != betAmount || selectNextRow)
                {
                    // we enabled all the horses at the minimum required bet, but there's still more money to spend. Note we are forcing a minimum of 1 per
                    // horse so we are only possibly going over, no problem to fix (as far as I can see)
                    if ((int)betAmount - usedBetSum > 0)
                    {
                        usedBetSum++;
                        betAmountPerHorse[lossSelectionRow]++;
                    }
                    // There are too many horses in the selection, started from the top and selecting the next best even if it creates only losses
                    else
                    {
                        // This branch runs when the stake is spent but a horse is below minStake:
                        // one unit moves from the highest-return horse to the lowest. If both are
                        // the same horse, no move can help, so the loop stops.
                        if (lossSelectionRow == profitSelectionRow)
                        {
                            break;
                        }
                        betAmountPerHorse[lossSelectionRow]++;
                        betAmountPerHorse[profitSelectionRow]--;
                    }

                    //Calculate the new selection
                    lossSelectionRow = -1;
                    // The loss and profit rows are recomputed from the updated stakes for the next
                    // pass.
                    lossSelectionValue = float.MaxValue;
                    profitSelectionRow = -1;
                    profitSelectionValue = float.MinValue;
                    selectNextRow = false;
                    for (int i = 0; i < horseCount; i++)
                    {
                        if (active[i])
                        {
                            float value = betAmountPerHorse[i] * odds[i];
                            if (value < lossSelectionValue)
                            {
                                lossSelectionValue = value;
                                lossSelectionRow = i;
                            }
                            if (value > profitSelectionValue && betAmountPerHorse[i] > minStake)
                            {
                                profitSelectionValue = value;
                                profitSelectionRow = i;
                            }
                            if (betAmountPerHorse[i] < minStake)
                            {
                                selectNextRow = true;
                            }
                        }
                    }
                }

                for (int i = 0; i < horseCount; i++)
                {
                    if (active[i])
                    {
                        // profitPercentage ends as the smallest return over total stake among
                        // active horses, a ratio rather than a percentage: 134/100 and 132/100
                        // give 1.32.
                        profit = betAmountPerHorse[i] * odds[i] / usedBetSum;
                        if (profitPercentage != 0)
                        {
                            profitPercentage = Mathf.Min(profitPercentage, profit);
                        }
                        else
                        {
                            profitPercentage = profit;
                        }
                    }
                }
            }
        }

        void UpdateBetRowValues(int row, float[] betAmounts, float profitPercentage)
        {
            // Inside this method the local betAmount is the column's stake and hides the
            // total-stake field.
            BritetoTextMeshProAddOn[] texts = { BetCalcHorse0Bets[row], BetCalcHorse1Bets[row], BetCalcHorse2Bets[row], BetCalcHorse3Bets[row] };
            Image[] panels = { BetCalcHorse0BetsPanel[row], BetCalcHorse1BetsPanel[row], BetCalcHorse2BetsPanel[row], BetCalcHorse3BetsPanel[row] };

            float betAmount;
            Image panel = null;
            int amount = 0;
            for (int i = 0; i < texts.Length; i++)
            {
                betAmount = betAmounts[i];
                amount = Mathf.RoundToInt(betAmount);
                var odds = 0.0f;
                // Odds come from the column's horse in the same odds set as the spread, so the
                // second line is stake times odds, e.g. 67 at 2.0 shows 134.00.
                if (selectedHorses[i] != null)
                {
                    if (!this.useBestOdds && selectedHorses[i].EntryOdds != null)
                    {
                        odds = selectedHorses[i].EntryOdds.Top1;
                    }
                    else if (this.useBestOdds && selectedHorses[i].BestEntryOdds != null)
                    {
                        odds = selectedHorses[i].BestEntryOdds.Top1;
                    }
                }
                // Columns with no stake show "-"; the others show the whole stake and, below it in
                // smaller green text, the return.
                texts[i].SetText((0 != betAmount) ? $"${amount.ToString("n0")}\n{$"<color=#4C7E01FF><size=80%>${(amount * odds).ToString("n")}"}" : "-");
                panel = panels[i];
                if (null != panel)
                {
                    panel.color = (0 != betAmount) ? activeFieldColor : inactiveFieldColor;
                }
            }

            // The ratio is shown with "#%", so 1.32 reads 132%.
            BetCalcPercent[row].SetText(profitPercentage.ToString("#%"));
        }

        public void PlaceBet(RaceHorse[] horses, float[] betAmounts)
        {
            // Creates one Win bet-slip entry per horse with a positive stake, then closes this tab
            // and opens the slip screen scrolled to the bottom.
            if (horses == null)
            {
                Debug.LogError("ScreenBetBuilder.PlaceBetsCoroutine: Could not get horses to bet on");
                return;
            }
            ScreenBetManagement scrnSlip = Singleton<BritetoScreenManager>.Instance.GetScreen<ScreenBetManagement>(GameConstants.ScreenBetManagementNameHash);
            var creationDatas = new ScreenBetManagement.BetSlipCreationData[horses.Length];

            var betWin = BetType.Win;
            for (int i = 0; i < horses.Length; i++)
            {
                if (horses[i] != null && betAmounts[i] > 0)
                {
                    // The bookmaker comes from the same odds set as the stakes; a horse with no
                    // bookmaker odds keeps id -1 and gets no bet.
                    int bookmakerId = -1;
                    if (useBestOdds && horses[i].BestBookmakerOdds != null)
                    {
                        bookmakerId = horses[i].BestBookmakerOdds.BookmakerId;
                    }
                    else if (!useBestOdds && horses[i].BookmakerOdds != null)
                    {
                        bookmakerId = horses[i].BookmakerOdds.BookmakerId;
                    }
                    if (bookmakerId >= 0)
                    {
                        var betSelection = new BetEntrySelectionUpdated();
                        betSelection.Initialise(betWin, activeRace, bookmakerId);
                        betSelection.AddEntry(horses[i], 0, false);
                        // The stake is cast to int; CalculateBetSpread only produces whole
                        // numbers.
                        creationDatas[i] = new ScreenBetManagement.BetSlipCreationData(betSelection, (int)betAmounts[i]);

                        if (scrnSlip != null)
                        {
                            scrnSlip.AddBetToSlip(creationDatas[i]);
                        }
                    }
                }
            }
            SideTabScreen.DeactivateTabScreen(this);
            scrnSlip.Enable(false);
            scrnSlip.SetScrollToBottom();
        }

        public void SetHorseIndex(int index)
        {
            index = Mathf.Clamp(index, 0, 3);
        }

        public void UpdateBetBuilderStake(int stake)
        {
            betAmount = stake;
            // Writes the stake back into the input so it shows the cleaned value, then rebuilds
            // every row.
            stakeInput.text = $"{betAmount}";
            BuildBets();
        }

        void RefreshStakeAmount()
        {
            int parsedStake = 0;
            // Text that does not parse, or that is zero or negative, becomes 1: "abc" and "-5"
            // both give a stake of 1.
            int.TryParse(stakeInput.text, out parsedStake);

            if (parsedStake <= 0)
            {
                parsedStake = 1;
            }

            UpdateBetBuilderStake(Mathf.Abs(parsedStake));
        }
    }
}
