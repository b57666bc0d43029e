/*
 * Controls the options of the historical bets bar graph: a day-interval slider with its label, and
 * a track dropdown. It redraws the graph through GraphManager and ScreenRacing whenever one of
 * them changes. InitialiseData borrows the bet list from the parent ScreenHistoricalBetsGraph,
 * fills the dropdown with distinct sorted venue names and syncs the slider. After that, slider
 * moves, mode toggles and explicit redraw calls each clear the graph and call ShowBetGraph with
 * the bets, the current day interval and the selected track. The slider can be used only in DAYS
 * mode while the bets screen has no date range.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Briteto.ContentLibrary.UIModule;

namespace Briteto.VELNETIX
{
    public class HistoricalBetsGraphConfiguration : BritetoBehaviour
    {
        public int DayInterval => this.dayInterval;

        [Header("Parent Screen")]
        [SerializeField]
        private ScreenHistoricalBetsGraph screenHistoricalGraphs;
        [SerializeField]
        private ScreenHistoricalBets screenHistoricalBets;

        [Header("Weekly Configurations")]
        [SerializeField]
        private BritetoTextMeshProAddOn weeklyIntervalText;

        public Slider intervalSlider;

        [Header("Track Configuration")]
        [SerializeField]
        private Dropdown trackDropdown;

        private List<string> trackNamesList = new List<string>();
        private List<PlayerBets> playerBetsList;

        private int dayInterval = 1;

        public GraphManager.BarGraphMode BarGraphMode;

        private void Start()
        {
            // Every slider change redraws through AdjustIntervals; the slider's float argument is
            // ignored and the value is read back inside.
            intervalSlider.onValueChanged.AddListener(delegate { AdjustIntervals(); });
            
        }

        public void AdjustIntervals(string overrideTrackName = null)
        {
            // Indexing options by the dropdown's value requires an option to exist at that index.
            string selectedTrack = trackDropdown.options[trackDropdown.value].text;
            if(BarGraphMode == GraphManager.BarGraphMode.DAYS)
            {
                // The float is truncated, so 3.7 becomes 3; in other modes dayInterval keeps its
                // last value and is still passed on below.
                dayInterval = (int)intervalSlider.value;
                weeklyIntervalText.SetText(dayInterval.ToString());
            }

            Singleton<GraphManager>.Instance.ClearHistoricBetsGraph();

            // A non-null overrideTrackName takes precedence over the dropdown selection.
            Singleton<ScreenRacing>.Instance.ShowBetGraph(playerBetsList, dayInterval, overrideTrackName ?? selectedTrack);
        }

        public void InitialiseData()
        {
            if (playerBetsList == null)
            {
                // Holds a reference to the parent's list object, so later refills of that same
                // list are seen here.
                playerBetsList = screenHistoricalGraphs.playerBetsList;
            }

            // Names are built only while none are cached, so dropdown options are added once
            // rather than on every call.
            if (trackNamesList.Count == 0)
            {
                // The empty seed gives the inner loop one entry to compare against, and a venue
                // that reaches the last entry without a match is appended. For venues A, B, A the
                // list becomes "", A, B, and after the seed is removed and the list is sorted it
                // is A, B. A venue with an empty name matches the seed and is dropped.
                trackNamesList.Add(string.Empty);
                for (int i = 0; i < playerBetsList.Count; i++)
                {
                    for(int j = 0; j < trackNamesList.Count; j++)
                    {
                        if (trackNamesList[j] == playerBetsList[i].VenueName)
                        {
                            break;
                        }
                        else if(j == (trackNamesList.Count - 1))
                        {
                            trackNamesList.Add(playerBetsList[i].VenueName);
                            break;

                        }
                    }
                }

                trackNamesList.RemoveAt(0);
                trackNamesList.Sort();

                trackDropdown.AddOptions(trackNamesList);
            }

            // Assigning a different slider value raises onValueChanged, which runs AdjustIntervals
            // and redraws.
            intervalSlider.value = dayInterval;
            weeklyIntervalText.SetText(dayInterval.ToString());
            SetSliderInteractable();
        }

        public void ToggleBarGraphMode()
        {
            // Steps to the next enum value and wraps to DAYS on reaching the COUNT sentinel; the
            // new mode is then copied to the parent screen.
            BarGraphMode += 1;

            if(BarGraphMode == GraphManager.BarGraphMode.COUNT)
            {
                BarGraphMode = GraphManager.BarGraphMode.DAYS;
            }

            SetSliderInteractable();

            screenHistoricalGraphs.BarGraphMode = BarGraphMode;

            Singleton<GraphManager>.Instance.ClearHistoricBetsGraph();

            Singleton<ScreenRacing>.Instance.ShowBetGraph(playerBetsList, dayInterval, trackDropdown.options[trackDropdown.value].text);
        }

        public void CreateBarGraphs()
        {
            Singleton<GraphManager>.Instance.ClearHistoricBetsGraph();

            Singleton<ScreenRacing>.Instance.ShowBetGraph(playerBetsList, dayInterval, trackDropdown.options[trackDropdown.value].text);
        }

        public void CreateCharts()
        {
            
        }

        private void SetSliderInteractable()
        {
            if(BarGraphMode == GraphManager.BarGraphMode.DAYS && !screenHistoricalBets.includeDateRange)
            {
                intervalSlider.interactable = true;
            }
            else
            {
                intervalSlider.interactable = false;
            }
        }
    }
}
