/*
 * Builds a per-venue hit-rate chart with one TrackChartRow per venue, each holding bet and win
 * counts and a bar sized from a weight. UpdateTrackField takes the bets, optionally filtered to a
 * date range, and folds each one into its venue's row through RefreshRowVisibility.
 * RefreshTrackWeightings then computes each row's weight, and ButtonEvent_ChangeSortOrder reorders
 * the rows on screen. A weight is either the win count scaled between the lowest and highest win
 * counts across rows, or wins per bet, depending on percentageMode. Rows persist between updates:
 * Reset zeroes their counts and ClearData destroys them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briteto.ContentLibrary;
using Briteto.ContentLibrary.UIModule;
using UnityEngine;

namespace Briteto.VELNETIX
{
    public class HistoricalBetsHitRate : BritetoBehaviour
    {
        [Header("Configuration")]
        [SerializeField]
        private Color activeColor = Color.white;

        [Header("Prefabs")]
        [SerializeField]
        private TrackChartRow trackRowPrefab;

        [Header("Scene Objects")]
        [SerializeField]
        private Transform chartTransformParent;
        [SerializeField]
        private BritetoTextMeshProAddOn modeTitleText;
        [SerializeField]
        private BritetoTextMeshProAddOn sortTypeText;
        [SerializeField]
        private BritetoTextMeshProAddOn sortOrderText;

        /// <summary>
        /// Null after ClearData or an update with null bets, which makes RefreshTrackWeightings do
        /// nothing.
        /// </summary>
        private List<PlayerBets> trackData = new List<PlayerBets>();
        private List<TrackChartRow> trackRows = new List<TrackChartRow>();

        private float trackMinimums;
        private float trackMaximums;

        /// <summary>
        /// False weights rows by win count scaled across all rows; true weights them by wins
        /// divided by bets.
        /// </summary>
        private bool percentageMode;
        private bool reverseSortOrder;

        /// <summary>
        /// Index of the active sort key, 0 to 3, which is reapplied after each data update.
        /// </summary>
        private int sortValue;

        /// <summary>
        /// Last row instantiated; it must be null for RefreshRowVisibility to create the first row
        /// when the row list is empty.
        /// </summary>
        private TrackChartRow currentRow;

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        public void Reset()
        {
            // Zeroes counts and shrinks bars but keeps the row objects, so the next update
            // accumulates into the same rows.
            trackRows.ForEach(x => x.ResetGraph());
        }

        public void ClearData()
        {
            // With null data the weighting step is skipped, while the sort still runs over the
            // rows about to be destroyed.
            UpdateTrackField(null);

            foreach (var row in trackRows)
            {
                Destroy(row.gameObject);
            }
            trackRows = new List<TrackChartRow>();
            // Clearing currentRow lets the next RefreshRowVisibility seed a new first row.
            currentRow = null;
        }

        public void ToggleModes()
        {
            percentageMode ^= true;

            if (percentageMode)
                modeTitleText.SetText("ui_HistoricalBets_Title_Chart_Percentages");
            else
                modeTitleText.SetText("ui_HistoricalBets_Title_Chart_TotalWins");

            // Reweights the existing rows from their stored counts without recounting any bets.
            RefreshTrackWeightings();
        }

        public void UpdateTrackField(PlayerBets[] playerBets, DateTime startDate, DateTime endDate)
        {
            if (playerBets == null)
            {
                trackData = null;
            }
            else
            {
                trackData = new List<PlayerBets>();

                if (percentageMode)
                    modeTitleText.SetText("ui_HistoricalBets_Title_Chart_Percentages");
                else
                    modeTitleText.SetText("ui_HistoricalBets_Title_Chart_TotalWins");

                float minValue = float.MaxValue;
                float maxValue = float.MinValue;

                trackMinimums = minValue;
                trackMaximums = maxValue;

                for (int i = 0; i < playerBets.Length; i++)
                {
                    // Both bounds are inclusive and compare the bet's MeetingDate directly with
                    // startDate and endDate.
                    if (playerBets[i].EventId.MeetingDate >= startDate && playerBets[i].EventId.MeetingDate <= endDate)
                        trackData.Add(playerBets[i]);
                }

                for (int i = 0; i < trackData.Count; i++)
                {
                    RefreshRowVisibility(trackData[i]);
                }
            }

            RefreshTrackWeightings();

            ButtonEvent_ChangeSortOrder(sortValue);
        }

        public void UpdateTrackField(PlayerBets[] playerBets)
        {

            if (playerBets == null)
            {
                trackData = null;
            }
            else
            {
                if (percentageMode)
                    modeTitleText.SetText("ui_HistoricalBets_Title_Chart_Percentages");
                else
                    modeTitleText.SetText("ui_HistoricalBets_Title_Chart_TotalWins");

                // Bets are ordered by venue name before being folded into rows.
                trackData = playerBets.OrderBy(x => x.VenueName).ToList();
                float minValue = float.MaxValue;
                float maxValue = float.MinValue;

                for (int i = 0; i < trackData.Count; i++)
                {
                    RefreshRowVisibility(playerBets[i]);
                }

                trackMinimums = minValue;
                trackMaximums = maxValue;
            }

            RefreshTrackWeightings();

            ButtonEvent_ChangeSortOrder(sortValue);
        }

        public void RefreshRowVisibility(PlayerBets playerBets)
        {
            for (int i = 0; i < trackRows.Count; i++)
            {
                // While rows exist, a bet with zero gross profit is not counted in any row.
                if (playerBets.GetGrossProfit(false) != 0f)
                {
                    if (trackRows[i].BettingResults.VenueName == playerBets.VenueName)
                    {
                        // Net profit is accumulated only on this path, where the venue already has
                        // a row.
                        trackRows[i].TotalWinnings += playerBets.GetNetProfit(false);
                        trackRows[i].NumberOfBets += 1;
                        if(playerBets.Dividends > 0f)
                        {
                            trackRows[i].NumberOfWins += 1;
                        }
                        break;
                    }
                    else if (i == (trackRows.Count - 1))
                    {
                        // Reached at the last row when no row matched the venue, so the venue gets
                        // a new row seeded with this bet, and the bet's own Dividends decide
                        // whether it counts as a win.
                        currentRow = UtilityGameObject.InstantiatePrefab(trackRowPrefab, chartTransformParent);
                        currentRow.SetPlayerBets(playerBets);

                        trackRows.Add(currentRow);
                        // The new row sits at i + 1, the index just appended.
                        trackRows[i + 1].NumberOfBets += 1;
                        if(trackRows[i + 1].BettingResults.Dividends > 0f)
                        {
                            trackRows[i + 1].NumberOfWins += 1;
                        }
                        break;
                    }
                }
            }

            // The loop above cannot run on an empty list, so the first bet seeds the first row
            // here whatever its gross profit.
            if (trackRows.Count <= 0 && currentRow == null)
            {
                currentRow = UtilityGameObject.InstantiatePrefab(trackRowPrefab, chartTransformParent);
                currentRow.SetPlayerBets(playerBets);

                trackRows.Add(currentRow);
                trackRows[0].NumberOfBets += 1;
                if(trackRows[0].BettingResults.Dividends > 0f)
                {
                    trackRows[0].NumberOfWins += 1;
                }
            }
        }

        public void RefreshTrackWeightings()
        {
            if (trackData != null)
            {
                // Starting at the opposite extremes lets the first row's win count set both
                // bounds.
                float minValue = float.MaxValue;
                float maxValue = float.MinValue;

                // get track stats for weighting
                for (int i = 0; i < trackRows.Count; i++)
                {
                    float value = trackRows[i].NumberOfWins;
                    if (value < minValue) minValue = value;
                    if (value > maxValue) maxValue = value;
                }

                trackMinimums = minValue;
                trackMaximums = maxValue;

                // now give weightings based on min/max values
                for (int i = 0; i < trackRows.Count; i++)
                {
                    TrackChartRow row = trackRows[i];

                    float preWeight = 0f;

                    float value = trackRows[i].NumberOfWins;
                    float weight = 0f;
                    // In count mode, rows that all share the same win count would divide by zero,
                    // so each of those rows gets the full weight of 1.
                    if (percentageMode || trackMaximums != trackMinimums)
                    {
                        if (percentageMode)
                        {

                            // Example: 3 wins from 4 bets gives 0.75.
                            weight = (value) / trackRows[i].NumberOfBets;

                        }
                        else
                        {
                            // Example: win counts of 2, 5 and 8 give weights 0, 0.5 and 1.
                            weight = (value - trackMinimums) / (trackMaximums - trackMinimums);
                        }

                    }
                    else
                    {
                        weight = 1;
                    }
                    preWeight += weight;

                    // Passes the row its own BettingResults and win count; SetData turns the
                    // weight into the bar length.
                    row.SetData(trackRows[i].BettingResults, preWeight, trackRows[i].NumberOfWins);
                }
            }
        }

        private void SortMostWin(List<PlayerBets> playerBetsData, out float minValue, out float maxValue)
        {
            minValue = float.MaxValue;
            maxValue = 0;

            for (int i = 0; i < playerBetsData.Count; i++)
            {
            }
        }

        public void ShowAllComponents(bool value)
        {
        }

        public void ButtonEvent_ChangeSortOrder(int newSortValue)
        {
            if (sortValue != newSortValue)
            {
                sortValue = newSortValue;
            }

            // Each key sorts ascending with venue name as the tie-breaker. An unknown key leaves
            // the order unchanged, but reversal and sibling order below still apply.
            switch (sortValue)
            {
                case 0:
                    trackRows = trackRows.OrderBy(x => x.BettingResults.VenueName).ToList();
                    sortTypeText.SetText("ui_HistoricalBets_Header_VenueName");
                    break;
                
                case 1:
                    trackRows = trackRows.OrderBy(x => x.NumberOfBets).ThenBy(x => x.BettingResults.VenueName).ToList();
                    sortTypeText.SetText("ui_HistoricalBets_Header_NumberOfBets");
                    break;
                
                case 2:
                    trackRows = trackRows.OrderBy(x => x.NumberOfWins).ThenBy(x => x.BettingResults.VenueName).ToList();
                    sortTypeText.SetText("ui_HistoricalBets_Header_NumberOfWins");
                    break;
                
                case 3:
                    trackRows = trackRows.OrderBy(x => x.BettingResults.Dividends).ThenBy(x => x.BettingResults.VenueName).ToList();
                    sortTypeText.SetText("ui_HistoricalBets_Header_Winnings");
                    break;
            }

            // Reversing the ascending order gives descending order, so the stored direction
            // survives a re-sort.
            if (reverseSortOrder)
                trackRows.Reverse();

            int count = 0;
            for (int i = 0; i < trackRows.Count; i++)
            {
                // Sibling index sets the on-screen order under the parent, so the row transforms
                // follow the list order.
                trackRows[i].transform.SetSiblingIndex(count++);
            }
        }

        public void ButtonEvent_ToggleSortOrder()
        {
            // Reverses the current list in place rather than re-sorting, and records the direction
            // so ButtonEvent_ChangeSortOrder applies it again later.
            trackRows.Reverse();

            reverseSortOrder ^= true;

            sortOrderText.SetText(reverseSortOrder ? "ui_SortBy_Desc" : "ui_SortBy_Asc");

            int count = 0;

            for (int i = 0; i < trackRows.Count; i++)
            {
                trackRows[i].transform.SetSiblingIndex(count++);
            }
        }
    }
}
