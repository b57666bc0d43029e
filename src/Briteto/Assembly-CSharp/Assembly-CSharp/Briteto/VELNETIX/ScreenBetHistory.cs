/*
 * Shows the player's settled bets in a spreadsheet that can be narrowed by venue and by an
 * optional date range. Start fills the spreadsheet with won or lost bets from every affiliate,
 * subscribes BetUpdated to each affiliate's bet updates, and builds the venue dropdown from those
 * bets; OnDestroy removes the same subscriptions. The dropdown, the two calendars and the date
 * toggle all end in FilterSpreadsheet. It rebuilds the rows from the affiliates' current bets,
 * using the shared startDateRange, endDateRange and includeDateRange fields and the selected
 * dropdown text. SetRaceResults writes a results string onto matching rows and stops watching a
 * race once its bets have a result.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using Briteto.ContentLibrary.LocalisationModule;
using Briteto.ContentLibrary;
using UIWidgets;
using Briteto.Spreadsheet;
using Briteto.ContentLibrary.UIModule;

namespace Briteto.VELNETIX
{
    public class ScreenBetHistory : BritetoScreen
    {
        /// <summary>
        /// Number of finishing places requested from the race result when SetRaceResults builds a
        /// bet's results string.
        /// </summary>
        private const int POSITION_COUNT = 6;

        #region SERIALIZE FIELDS
        [Header("Screen Historical Bets")]
        [SerializeField]
        Spreadsheet.Spreadsheet spreadsheet;
        [SerializeField]
        ListViewCategories categories;
        [SerializeField]
        Dropdown trackDropdown;

        [Header("Calendars")]
        [SerializeField]
        Calendar startDateCalendar;
        [SerializeField]
        Calendar endDateCalendar;
        [SerializeField]
        CanvasGroup startDateCalendarCanvas;
        [SerializeField]
        CanvasGroup endDatecalendarCanvas;

        [SerializeField]
        Button startDateButton;
        [SerializeField]
        Button endDateButton;
        [SerializeField]
        Image startDateButtonOverlay;
        [SerializeField]
        Image endDateButtonOverlay;
        [SerializeField]
        BritetoTextMeshProAddOn startDateText;
        [SerializeField]
        BritetoTextMeshProAddOn endDateText;
        [SerializeField]
        BritetoTextMeshProAddOn filterDatesText;
        #endregion

        Coroutine calendarRoutine = null;
        /// <summary>
        /// While false, FilterSpreadsheet never reads the two dates and only the venue filter
        /// applies; ToggleDateRange sets it.
        /// </summary>
        public bool includeDateRange = false;
        private bool isLoadingScreens = false;
        /// <summary>
        /// Venue names for the dropdown, filled once by FindTracks.
        /// </summary>
        private List<string> trackNamesList = new List<string>();
        /// <summary>
        /// Holds only the bets whose status was Win or Loss when Start ran; FindTracks takes its
        /// venue names from this list.
        /// </summary>
        private List<PlayerBets> playerBetsList = new List<PlayerBets>();
        private List<UIMeetingSummary> meetingsPool = new List<UIMeetingSummary>();
        /// <summary>
        /// Start replaces this with 14 days before endDateRange, so by default the filter covers
        /// the last two weeks.
        /// </summary>
        public DateTime startDateRange = DateTime.MinValue;
        public DateTime endDateRange = DateTime.Today;
        /// <summary>
        /// Set in Start and added as the first dropdown option; when the selected option's text
        /// equals it, no venue filter is applied.
        /// </summary>
        private string localisedAllTracksString = string.Empty;
        public string CurrentTrackName = string.Empty;

        private void Start()
        {
            
            localisedAllTracksString = LocalisationManager.Parse("ui_HistoricalBets_AllTracks");

            // The spreadsheet is set up for PlayerBets before the bet loop below adds rows to it
            // through BetUpdated.
            spreadsheet.Initialise<PlayerBets>(SpreadsheetConfigurationType.BetHistory);
            spreadsheet.RefreshCategoryVisibility();
            CurrentTrackName = localisedAllTracksString;
            // The all-tracks option is added before FindTracks appends the venues, so it stays
            // first in the list.
            trackDropdown.options.Add(new Dropdown.OptionData { text = CurrentTrackName });

            // With endDateRange at today, the start lands 14 days earlier; the calendars and
            // labels below show these two dates.
            startDateRange = endDateRange.AddDays(-14.0);

            startDateCalendar.currentDate = startDateRange.ToString(startDateCalendar.Format);
            endDateCalendar.currentDate = DateTime.Today.ToString(endDateCalendar.Format);
            startDateText.SetText(startDateRange.ToString("dd MMM yyyy"));
            endDateText.SetText(endDateRange.ToString("dd MMM yyyy"));

            // Either calendar's change goes to UpdateDateRange, which stores the date and
            // refilters; a dropdown change goes to SelectTrack.
            startDateCalendar.OnDateChanged.AddListener((a) => UpdateDateRange(true));
            endDateCalendar.OnDateChanged.AddListener((a) => UpdateDateRange(false));
            trackDropdown.onValueChanged.AddListener((a) => SelectTrack());

            AffiliateManager am = AffiliateManager.Instance;
            if (am != null)
            {
                for (int i = 0; i < am.GetAffiliateCount(); i++)
                {
                    Affiliate affililateInventory = am.GetAffiliateByIndex(i);
                    for (int j = 0; j < affililateInventory.GetBetCount(); j++)
                    {
                        PlayerBets bet = affililateInventory.GetBetByIndex(j);
                        if (bet != null)
                        {
                            // Only settled bets are offered to the table and the venue list;
                            // BetUpdated still adds a row only if the bet reports itself as
                            // historic.
                            if (bet.Status == BetStatus.Win || bet.Status == BetStatus.Loss)
                            {
                                BetUpdated(bet);
                                playerBetsList.Add(bet);
                                if (bet.EventId != null)
                                {
                                    // Starts watching the bet's race; SetRaceResults stops the
                                    // watch once the bet has a results string other than "-".
                                    RaceResultsManager.WatchRace(bet.EventId.EventId);
                                }
                            }
                        }
                    }
                    // Later changes to this affiliate's bets reach BetUpdated; OnDestroy removes
                    // this subscription.
                    affililateInventory.SubscribeToBetsUpdates(BetUpdated);
                }
            }

            // Runs after the loop because the venue names come from playerBetsList.
            FindTracks();
        }

        protected override void OnDestroy()
        {
            AffiliateManager am = AffiliateManager.Instance;
            if (am != null)
            {
                // Mirrors the subscriptions made in Start, so affiliates stop calling BetUpdated
                // on this screen once it is destroyed.
                for (int i = 0; i < am.GetAffiliateCount(); i++)
                {
                    Affiliate affililateInventory = am.GetAffiliateByIndex(i);
                    affililateInventory.UnsubscribeToBetsUpdates(BetUpdated);
                }
            }

            base.OnDestroy();
        }

        public override void Enable(bool instant = false)
        {
            ScreenSideTabs.Instance.SetSideTabFlags();

            base.Enable(instant);
        }

        private void FilterSpreadsheet()
        {
            // Rows are rebuilt from scratch on every filter change, so earlier filters never stack
            // up; with no AffiliateManager the table is left empty.
            spreadsheet.DataSource.Clear();

            // The option text, not its index, is the filter key, compared with each bet's
            // VenueName.
            string trackName = trackDropdown.options[trackDropdown.value].text;
            PlayerBets bet;
            List<PlayerBets> _betsToUse = new List<PlayerBets>();

            AffiliateManager am = AffiliateManager.Instance;
            if (am != null)
            {
                for (int i = 0; i < am.GetAffiliateCount(); i++)
                {
                    Affiliate affililateInventory = am.GetAffiliateByIndex(i);
                    for (int j = 0; j < affililateInventory.GetBetCount(); j++)
                    {
                        bet = affililateInventory.GetBetByIndex(j);
                        if (bet != null)
                        {
                            if (bet.GetGrossProfit() == 0f) //the winnings are 0, the bet is either a Loss or Refunded
                            {
                                continue;
                            }

                            // Both bounds are inclusive comparisons on the bet's MeetingDate; a
                            // bet must also pass the venue check below.
                            if (!includeDateRange || (includeDateRange && (bet.EventId.MeetingDate >= startDateRange && bet.EventId.MeetingDate <= endDateRange)))
                            {
                                if (trackName == localisedAllTracksString)
                                {
                                    _betsToUse.Add(bet);
                                }
                                else if (bet.VenueName == trackName)
                                {
                                    _betsToUse.Add(bet);
                                }
                            }
                        }
                    }
                }
                // The filtered bets replace the spreadsheet's data in one call.
                spreadsheet.ChangeData(_betsToUse.ToArray(), true);
            }
        }

        private void SetRaceResults(string raceId, RaceResultData resultData)
        {
            // Collects every row whose bet belongs to raceId; the predicate skips rows whose bet
            // has no EventId.
            ObservableList<Spreadsheet.SpreadsheetItem> findAllResult = spreadsheet.DataSource.FindAll(
                delegate (Spreadsheet.SpreadsheetItem match)
                {
                    return ((PlayerBets)match.Data).EventId != null && ((PlayerBets)match.Data).EventId.EventId == raceId;
                }, true
            );

            foreach (Spreadsheet.SpreadsheetItem match in findAllResult)
            {
                PlayerBets bet = match.Data as PlayerBets;
                if (resultData != null)
                {
                    if (bet.EventId.EventId == raceId)
                    {
                        bool anyScratched = false;
                        // The results string covers the first POSITION_COUNT places; the scratched
                        // flag returned with it is not used.
                        bet.SetRaceResultsString(resultData.GetResultsString(POSITION_COUNT, out anyScratched));
                    }

                    // Once a bet has a real result, neither null nor "-", its race no longer needs
                    // watching.
                    if (bet.FormattedRaceResults != null && bet.FormattedRaceResults != "-")
                    {
                        RaceResultsManager.StopWatchingRace(bet.EventId.EventId);
                    }
                }

            }

            // Refreshed once, after every matching row has been updated.
            spreadsheet.RefreshContent();
        }

        /// <summary>
        /// Serves both the seeding in Start and the affiliates' update events. Deleted bets are
        /// found by matching the exact PlayerBets reference and removed; historic bets already
        /// shown only trigger a refresh, new ones are added, and all other bets are ignored.
        /// BeginUpdate and EndUpdate bracket the loop so the data source changes are grouped.
        /// </summary>
        public void BetUpdated(params PlayerBets[] bets)
        {
            if (bets != null)
            {
                //update all of the spreadsheets
                spreadsheet.DataSource.BeginUpdate();

                for (int i = 0; i < bets.Length; i++)
                {
                    PlayerBets bet = bets[i];
                    if (bet.Status == BetStatus.Delete)
                    {
                        //if the bet has been deleted and it is displayed in this historic betshistoric ill need to unflag it
                        Spreadsheet.SpreadsheetItem item = spreadsheet.DataSource.Find(delegate (Spreadsheet.SpreadsheetItem match)
                        {
                            return match.Data == bet;
                        });

                        spreadsheet.RemoveData(item);
                    }
                    else if (bet.IsBetHistoric()) // a historical bet
                    {
                        if (spreadsheet.DataSource.Exists(delegate (Spreadsheet.SpreadsheetItem match) { return match.Data == bet; }))
                        {
                            spreadsheet.RefreshContent();
                        }
                        else
                        {
                            spreadsheet.AddData(bet);
                        }
                    }
                }
                spreadsheet.DataSource.EndUpdate();
            }
        }

        /// <summary>
        /// Builds the venue list only on the first call, while trackNamesList is still empty. An
        /// empty string is added first so the inner loop always has an entry to reach. A venue is
        /// appended only when the scan reaches the last entry without a match, and only for bets
        /// with no refunds. Example: venues A, B, A give "", A, B; the empty entry is then removed,
        /// the list sorted and appended after the all-tracks option.
        /// </summary>
        private void FindTracks()
        {
            if (trackNamesList.Count == 0)
            {
                trackNamesList.Add(string.Empty);

                for (int i = 0; i < playerBetsList.Count; i++)
                {
                    for (int j = 0; j < trackNamesList.Count; j++)
                    {
                        if (trackNamesList[j] == playerBetsList[i].VenueName)
                        {
                            break;
                        }
                        else if (j == trackNamesList.Count - 1 && playerBetsList[i].Refunds == 0)
                        {
                            trackNamesList.Add(playerBetsList[i].VenueName);
                        }
                    }
                }
                trackNamesList.RemoveAt(0);
                trackNamesList.Sort();
                trackDropdown.AddOptions(trackNamesList);
            }
        }

        /// <summary>
        /// Stores the chosen venue and refilters. For all tracks it calls ShowAllComponents(true);
        /// otherwise it marks each remaining bet Selected by whether its VenueName matches, then
        /// calls ShowAllComponents(false).
        /// </summary>
        private void SelectTrack()
        {
            PlayerBets bet =  null;
            string trackName = trackDropdown.options[trackDropdown.value].text;

            CurrentTrackName = trackName;

            FilterSpreadsheet();

            if (trackName == localisedAllTracksString)
            {
                spreadsheet.ShowAllComponents(true);
            }
            else
            {
                for (int i = 0; i < spreadsheet.DataSource.Count; i++)
                {
                    bet = spreadsheet.DataSource[i].Data as PlayerBets;
                    if (bet.VenueName == trackName)
                    {
                        bet.Selected = true;
                    }
                    else
                    {
                        bet.Selected = false;
                    }
                }
                spreadsheet.ShowAllComponents(false);
            }
        }

        /// <summary>
        /// The start calendar is limited to dates up to the current end date, so the chosen start
        /// cannot fall after the end; the calendar is flagged open only in the callback run once
        /// the canvas activation finishes.
        /// </summary>
        public void OpenStartDateCalendar()
        {
            startDateCalendar.SetDateRange(DateTime.MinValue, endDateRange);
            startDateCalendar.DateText.SetText(startDateRange.ToString(startDateCalendar.Format));

            startDateCalendarCanvas.SetCanvasActiveOverTime(true, 0.2f, 0f, null, () => { startDateCalendar.isCalendarOpen = true; });
        }

        /// <summary>
        /// The end calendar is limited to the span from the current start date to today.
        /// </summary>
        public void OpenEndDateCalendar()
        {
            endDateCalendar.SetDateRange(startDateRange, DateTime.Today);
            endDateCalendar.DateText.SetText(endDateRange.ToString(endDateCalendar.Format));

            endDatecalendarCanvas.SetCanvasActiveOverTime(true, 0.2f, 0f, null, () => { endDateCalendar.isCalendarOpen = true; });
        }

        /// <summary>
        /// Called from either calendar's OnDateChanged. The allowed range is set again against the
        /// other bound, the chosen date becomes the new bound and its label, and the calendar is
        /// closed. The rows are refiltered even while includeDateRange is false.
        /// </summary>
        public void UpdateDateRange(bool isStartDate)
        {
            if (isStartDate)
            {
                startDateCalendar.SetDateRange(DateTime.MinValue, endDateRange);
                startDateText.SetText(startDateCalendar.Date.ToString("dd MMM yyyy"));
                startDateRange = startDateCalendar.Date;
                startDateCalendar.CloseCalendar(true);
            }
            else
            {
                endDateCalendar.SetDateRange(startDateRange, DateTime.Today);
                endDateText.SetText(endDateCalendar.Date.ToString("dd MMM yyyy"));
                endDateRange = endDateCalendar.Date;
                endDateCalendar.CloseCalendar(true);
            }

            FilterSpreadsheet();
        }

        /// <summary>
        /// Swaps the label between the filtered and all-dates text keys, makes the two date buttons
        /// clickable only while filtering by date, and refilters.
        /// </summary>
        public void ToggleDateRange(bool filterDates)
        {
            includeDateRange = filterDates;

            if (includeDateRange)
            {
                filterDatesText.SetText("ui_HistoricalBets_FilterDates");
            }
            else
            {
                filterDatesText.SetText("ui_HistoricalBets_AllDates");
            }

            startDateButton.interactable = includeDateRange;
            endDateButton.interactable = includeDateRange;

            FilterSpreadsheet();
        }
    }
}
