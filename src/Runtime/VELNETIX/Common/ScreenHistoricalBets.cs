using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using Briteto.Spreadsheet;
using UIWidgets;
using Briteto.ContentLibrary.LocalisationModule;
using Briteto.ContentLibrary;
using Briteto.ContentLibrary.UIModule;
using UnityEngine.Events;

namespace Briteto.VELNETIX
{
	/// <summary>
	/// Shows the player's historic bets in a spreadsheet, bar graphs and a hit-rate panel. They can
	/// be filtered by track and, optionally, by an inclusive start/end date range.
	/// </summary>
	public class ScreenHistoricalBets : BritetoBehaviour
	{
		#region Preinitialised Variables
		[Header("Screen Historical Bets")]
		[SerializeField] private Spreadsheet.Spreadsheet spreadsheet = null;
		[SerializeField] private Spreadsheet.ListViewCategories categories = null;
		[SerializeField] private UISlideBlock screenCategoryConfiguration = null;
		[SerializeField] private UIWidgets.TabsIcons tabs = null;
		[SerializeField] private Dropdown trackDropdown = null;

		[Header("Calendars")]
		[SerializeField] private UIWidgets.Calendar startDateCalendar = null;
		[SerializeField] private UIWidgets.Calendar endDateCalendar = null;
		[SerializeField] private CanvasGroup startDateCalendarCanvas = null;
		[SerializeField] private CanvasGroup endDatecalendarCanvas = null;
		[SerializeField] private Button startDateButton = null;
		[SerializeField] private Button endDateButton = null;
		[SerializeField] private Image startDateButtonOverlay = null;
		[SerializeField] private Image endDateButtonOverlay = null;
		[SerializeField] private BritetoTextMeshProAddOn startDateText = null;
		[SerializeField] private BritetoTextMeshProAddOn endDateText = null;

        [Header("Graph Configuration")]
        [SerializeField] private HistoricalBetsGraphConfiguration graphConfiguration = null;
        [SerializeField] private ScreenHistoricalBetsGraph historicalBetsGraph = null;
        [SerializeField] private HistoricalBetsHitRate historicalBetsHitRate = null;

        // How many cells should the track selection show
        private const int POSITION_COUNT = 6;

        // Stores each different track name for filter
        private List<string> trackNamesList = new List<string>();

		// Stores the PlayerBets objects per race
		private List<PlayerBets> playerBetsList = new List<PlayerBets>();

		// Stores the BetDetailItem objects in the pool
		private List<UIMeetingSummary> meetingsPool = new List<UIMeetingSummary>();

		[SerializeField] private BritetoTextMeshProAddOn filterDatesText = null;

		public DateTime startDateRange = DateTime.MinValue;
		public DateTime endDateRange = DateTime.Today;
		private Coroutine calendarRoutine = null;
		#endregion

		#region Run-Time
		private string localisedAllTracksString = string.Empty;

		// Save the current track name for update
		public string CurrentTrackName = string.Empty;

		// Add all unique tracks to the dropdown for filtering
		private void Start ()
		{
			// This localised text is the "all tracks" option. Track filters compare option text
			// against it, so a venue with the same name would behave as "all tracks".
			localisedAllTracksString = LocalisationManager.Parse("ui_HistoricalBets_AllTracks");

			// Initialise the spreadsheet manager and categories
			spreadsheet.Initialise<PlayerBets>(SpreadsheetConfigurationType.BetHistory);
			spreadsheet.RefreshCategoryVisibility();
			categories.Initialise(spreadsheet);

			// Initialise the dropdown menu for tracks
			CurrentTrackName = localisedAllTracksString;
			// The all-tracks entry is always option 0. FindTracks appends the venues after it.
			trackDropdown.options.Add(new Dropdown.OptionData() { text = CurrentTrackName });

			// Set default valus for dates
			startDateRange = endDateRange.AddDays(-14);
			startDateCalendar.currentDate = startDateRange.ToString(startDateCalendar.Format);
			endDateCalendar.currentDate = DateTime.Today.ToString(endDateCalendar.Format);
			startDateText.SetText(startDateRange.ToString("dd MMM yyyy"));
			endDateText.SetText(endDateRange.ToString("dd MMM yyyy"));

			// Subscribe to calendar clicks
			startDateCalendar.OnDateChanged.AddListener(delegate { UpdateDateRange(true); });
			endDateCalendar.OnDateChanged.AddListener(delegate { UpdateDateRange(false); });

			// Subscribe to filter dropdown
			trackDropdown.onValueChanged.AddListener(delegate { SelectTrack(); });

			// Subscribe to bets from Affiliate Manager
			AffiliateManager affiliateManager = AffiliateManager.Instance;

			if (affiliateManager != null)
			{
				for (int i = 0; i < affiliateManager.GetAffiliateCount(); i++)
				{
					Affiliate affiliate = affiliateManager.GetAffiliateByIndex(i);

					for (int j = 0; j < affiliate.GetBetCount(); j++)
					{
						// Get the bet at index
						PlayerBets playerBets = affiliate.GetBetByIndex(j);

                        // Only bets with non-zero gross profit are loaded. FilterSpreadsheet
                        // applies the same rule.
                        if (playerBets != null && playerBets.GetGrossProfit() != 0)
                        {
                            // Update and add to list
                            BetUpdated(playerBets);
							// This list is filled only here. Bets that arrive later through
							// BetUpdated reach the spreadsheet but not this list, so the track
							// list and hit rate do not include them.
							playerBetsList.Add(playerBets);
                            RaceResultsManager.WatchRace(playerBets.EventId.EventId);
                        }   
					}

					// Subscribing after the existing bets are loaded means those bets are only
					// added here. OnDestroy removes the same handler.
					affiliate.SubscribeToBetsUpdates(BetUpdated);
				}
			}

			// Get the bar graphs
			historicalBetsGraph.CreateGraphs();

			FindTracks();
		}

		protected override void OnDestroy()
		{
			// Unsubscribe to bets from Affiliate Manager
			AffiliateManager affiliateManager = AffiliateManager.Instance;

			if (affiliateManager != null)
			{
				for (int i = 0; i < affiliateManager.GetAffiliateCount(); i++)
				{
					Affiliate affiliate = affiliateManager.GetAffiliateByIndex(i);
					affiliate.UnsubscribeToBetsUpdates(BetUpdated);
				}
			}

			base.OnDestroy();
		}

		/// <summary>
		/// Tab 0 is the spreadsheet, so the graphs are cleared. If the graph has no bets yet, it is
		/// built and the hit rate is left unchanged. Otherwise intervals and hit rate are refreshed
		/// for the current track and date filter.
		/// </summary>
		public void ChangeTabs()
		{
			// Check for the current tab
			if (tabs.SelectedTab == tabs.TabObjects[0]) // Spreadsheet
			{
				historicalBetsGraph.ClearGraphs();
				return;
			}
			else if (historicalBetsGraph.playerBetsList.Count == 0) //Check graph
			{
				historicalBetsGraph.CreateGraphs();
				return;
			}
            else //Update graph
            {
                graphConfiguration.AdjustIntervals(CurrentTrackName);
            }

			historicalBetsHitRate.ClearData();

			// Update hit rate information
			if (includeDateRange)
			{
				historicalBetsHitRate.UpdateTrackField(playerBetsList.ToArray(), startDateRange, endDateRange);
			}
			else
			{
				historicalBetsHitRate.UpdateTrackField(playerBetsList.ToArray());
			}
		}

		// Filters the spreadsheet's tracks
		private void FilterSpreadsheet()
		{
			// The data is cleared before the affiliate check, so with no AffiliateManager the
			// spreadsheet stays empty.
			spreadsheet.DataSource.Clear();

			// Get the selected text
			string selectedOption = trackDropdown.options[trackDropdown.value].text;

			// Create a temp list for bets
			PlayerBets playerBets = null;
			List<PlayerBets> playerBetsListTemp = new List<PlayerBets>();

			// Subscribe to bets from Affiliate Manager
			AffiliateManager affiliateManager = AffiliateManager.Instance;

			if (affiliateManager != null)
			{
				for (int i = 0; i < affiliateManager.GetAffiliateCount(); i++)
				{
					Affiliate affiliate = affiliateManager.GetAffiliateByIndex(i);

					for (int j = 0; j < affiliate.GetBetCount(); j++)
					{
						// Get the bet at index
						playerBets = affiliate.GetBetByIndex(j);

                        if (playerBets != null && playerBets.GetGrossProfit() != 0)
                        {
                            // Both date bounds are inclusive.
                            if (!includeDateRange || (includeDateRange && playerBets.EventId.MeetingDate >= startDateRange && playerBets.EventId.MeetingDate <= endDateRange))
                            {
                                // Check for track name
                                if (selectedOption == localisedAllTracksString)
                                {
                                    playerBetsListTemp.Add(playerBets);
                                }
                                else if (playerBets.VenueName == selectedOption)
                                {
                                    playerBetsListTemp.Add(playerBets);
                                }
                            }
                        }
					}
				}

				// The rows are rebuilt from the affiliates rather than from playerBetsList, so
				// bets received after Start are included.
				spreadsheet.ChangeData(playerBetsListTemp.ToArray());
			}
		}
		
		// Set the results for a race by id
		private void SetRaceResults(string raceId, RaceResultData resultData)
		{
			// This assumes every row's Data is a PlayerBets.
			ObservableList<SpreadsheetItem> searchBets = spreadsheet.DataSource.FindAll(x => (x.Data as PlayerBets).EventId.EventId == raceId);

			for(int i = 0; i < searchBets.Count; i++)
			{
				PlayerBets playerBets = searchBets[i].Data as PlayerBets;

				if(resultData != null)
				{
					// Update the race results
					if(playerBets.EventId.EventId == raceId)
					{
						bool hasResults;
						// Result strings cover the first POSITION_COUNT (6) finishing positions.
						playerBets.SetRaceResultsString(resultData.GetResultsString(POSITION_COUNT, out hasResults));
					}
					
					// Remove watching the race if the results have already been placed
					if(playerBets.FormattedRaceResults != null && playerBets.FormattedRaceResults != "-")
					{
						RaceResultsManager.StopWatchingRace(playerBets.EventId.EventId);
					}
				}
			}
			
			// Update the spreadsheet display
			spreadsheet.RefreshContent();
		}
		
		// Add/update the given bet in a spreadsheet
		public void BetUpdated(params PlayerBets[] bets)
		{
			if (bets != null)
			{
				for (int i = 0; i < bets.Length; i++)
				{
					PlayerBets bet = bets[i];

					// Matching is by reference, so a different object for the same bet counts as
					// new.
					bool playerBetExists = spreadsheet.DataSource.Exists(x => x.Data == bet);

					// Deleted bets are removed only if shown. A historic bet that is already shown
					// is just redrawn. Bets that are neither deleted nor historic are ignored.
					if (bet.Status == BetStatus.Delete)
					{
						if (playerBetExists)
						{
							spreadsheet.RemoveData(bet);
							spreadsheet.RefreshContent();
						}
					}
					else if (bet.IsBetHistoric())
					{
						if (playerBetExists)
						{
							spreadsheet.RefreshContent();
						}
						else
						{
							spreadsheet.AddData(bet);
						}
					}
				}
			}
		}
		
		// Find tracks in the data source
		private void FindTracks()
		{
			if(trackNamesList.Count == 0)
			{
				// The empty seed gives the inner loop one entry to compare against. It is removed
				// before sorting, and a venue with an empty name never gets added.
				trackNamesList.Add(String.Empty);

				// Loop through all data
				for(int i = 0; i < playerBetsList.Count; i++)
				{
					// Loop through all tracks
					for(int j = 0; j < trackNamesList.Count; j++)
					{
						// Check if the track exists
						if(trackNamesList[j] == playerBetsList[i].VenueName)
						{
							break;
						}
						else if(j == trackNamesList.Count - 1)
						{
							// Add new track to list
							if(playerBetsList[i].Dividends != 0)
							{
								trackNamesList.Add(playerBetsList[i].VenueName);
								break;
							}
						}
					}
				}

				// Apply tracks to dropdown
				trackNamesList.RemoveAt(0);
				trackNamesList.Sort();
				// AddOptions appends the sorted venues after the all-tracks option.
				trackDropdown.AddOptions(trackNamesList);
			}
		}
		
		// Toggle races based on track name
		private void SelectTrack()
		{
			// Record track used
			PlayerBets temp = null;

			// Get the selected text
			string selectedOption = trackDropdown.options[trackDropdown.value].text;
			CurrentTrackName = selectedOption;

			// Filtering first limits the rows to the chosen venue. The Selected flags then drive
			// ShowAllComponents(false).
			FilterSpreadsheet();

			if (selectedOption == localisedAllTracksString)
			{
				spreadsheet.ShowAllComponents(true);
			}
			else
			{
				for(int i = 0; i < spreadsheet.DataSource.Count; i++)
				{
					temp = spreadsheet.DataSource[i].Data as PlayerBets;
					if (temp.VenueName == selectedOption)
					{
						temp.Selected = true;
					}
					else
					{
						temp.Selected = false;
					}
				}

				spreadsheet.ShowAllComponents(false);
			}
            graphConfiguration.AdjustIntervals(selectedOption);
        }

		// Open Start Date Calendar
		public void OpenStartDateCalendar()
		{
			// Limiting the start date to the current end date, and the end date to between start
			// and today, keeps start no later than end.
			startDateCalendar.SetDateRange(DateTime.MinValue, endDateRange);
			startDateCalendar.isCalendarOpen = !startDateCalendar.isCalendarOpen;
			startDateCalendar.DateText.SetText(startDateRange.ToString(startDateCalendar.Format));

			startDateCalendarCanvas.SetCanvasActiveOverTime(startDateCalendar.isCalendarOpen);
		}

		// Open End Date Calendar
		public void OpenEndDateCalendar()
		{
			endDateCalendar.SetDateRange(startDateRange, DateTime.Today);
			endDateCalendar.isCalendarOpen = !endDateCalendar.isCalendarOpen;
			endDateCalendar.DateText.SetText(endDateRange.ToString(endDateCalendar.Format));

			endDatecalendarCanvas.SetCanvasActiveOverTime(endDateCalendar.isCalendarOpen);
		}

		public void UpdateDateRange(bool isStartDate)
		{
			if (isStartDate)
			{
				startDateCalendar.SetDateRange(DateTime.MinValue, endDateRange);
				startDateText.SetText(startDateCalendar.Date.ToString("dd MMM yyyy"));
				startDateRange = startDateCalendar.Date;

				// Close calendar
				startDateCalendar.CloseCalendar(true);
			}
			else
			{
				endDateCalendar.SetDateRange(startDateRange, DateTime.Today);
				endDateText.SetText(endDateCalendar.Date.ToString("dd MMM yyyy"));
				endDateRange = endDateCalendar.Date;

				// Close calendar
				endDateCalendar.CloseCalendar(true);
			}

			// Update the data
			historicalBetsHitRate.ClearData();
			// The graph date range must be set before AdjustIntervals uses it.
			GraphManager.Instance.SetDateRange(startDateRange, endDateRange);
			graphConfiguration.AdjustIntervals(CurrentTrackName);

			historicalBetsHitRate.UpdateTrackField(playerBetsList.ToArray(), startDateRange, endDateRange);

			FilterSpreadsheet();
		}

		public bool includeDateRange = false;
		
		// Toggle the start and end date filter buttons. Switch between all dates and specified date range
		public void ToggleDateRange(bool filterDates)
		{
			includeDateRange = filterDates;

			if (includeDateRange)
			{
				// Update text
				filterDatesText.SetText("ui_HistoricalBets_FilterDates");
				// The interval slider is locked while a date range is active.
				graphConfiguration.intervalSlider.interactable = false;

				GraphManager.Instance.SetDateRange(startDateRange, endDateRange);
				graphConfiguration.AdjustIntervals(CurrentTrackName);
			}
			else
			{
				// Update text
				filterDatesText.SetText("ui_HistoricalBets_AllDates");

				// Reset interval if track configuration is on
				if (graphConfiguration.BarGraphMode == BarGraphs.TrackConfiguration)
				{
					graphConfiguration.intervalSlider.interactable = true;
				}
				graphConfiguration.intervalSlider.interactable = !includeDateRange;

				// A MinValue for both ends is the range used when all dates are shown.
				GraphManager.Instance.SetDateRange(DateTime.MinValue, DateTime.MinValue);
				graphConfiguration.AdjustIntervals(CurrentTrackName);
			}

			startDateButton.interactable = includeDateRange;
			startDateButtonOverlay.enabled = includeDateRange;
			endDateButton.interactable = includeDateRange;
			endDateButtonOverlay.enabled = includeDateRange;

			// Graph and hit rate are refreshed for the new filter state before the spreadsheet is
			// rebuilt.
			ChangeTabs();
			FilterSpreadsheet();
		}
		#endregion

		#region Public Functions

		// Opens the configuration menu
		public void OpenConfigurationMenu()
		{
			screenCategoryConfiguration.Open();
		}
		#endregion
	}
}
