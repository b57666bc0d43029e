/*
 * Supplies one row of a horse-analysis spreadsheet. Each row wraps one horse's race data in a
 * HorseData, and the attributed string properties give the cell text while the matching _SortValue
 * methods give the sort keys. The component callbacks recolour the row, refresh its number and
 * silk panels, and flash the odds cell when the odds move. A separate constructor stores race
 * results in a static field, and every row's colour pass reads that field to mark finishing
 * positions. Rows with no horse, with a scratched horse or with no AnalysedData fall back to null
 * or zero cells and lower sort priorities.
 */
using System;
using System.Linq;
using DataTypes;
using Briteto.ContentLibrary;
using UnityEngine;
using DataTypes.UI;
using Briteto.ContentLibrary.LocalisationModule;
using Briteto.Spreadsheet;

namespace Briteto.VELNETIX
{
    /// <summary>
    /// A row built with a null horse, or through the results constructor, has a null Data, and
    /// every member below guards for that case.
    /// </summary>
    [Serializable]
    public sealed class HorseAnalysisSpreadsheetDataUpdated : ISpreadsheetData
    {
        private static bool hasResults = false;
        public string[] horseNumbers;

        private SpreadsheetComponent spreadSheetComponentUpdate;

        /// <summary>
        /// Holds the finishing position that AssignColors last looked up. When raceResults is null
        /// the value is not refreshed and stays at its previous value, which starts at 0. It is
        /// passed to the component in either case.
        /// </summary>
        public int position = 0;

        /// <summary>
        /// With no horse data the getter reports true and the setter does nothing. Otherwise both
        /// go to the RaceHorse, and the setter passes along the row's RaceData and a true flag.
        /// </summary>
        public bool Selected {
                        get
            {
                return Data==null || Data.RaceHorse.Selected;
            }
                        set
            {
                if (Data!=null)
                {
                    Data.RaceHorse.SelectHorse(value, Data.RaceData, true);
                }
            }
        }

        /// <summary>
        /// Mirrors the Selected setter, which only acts when Data is present.
        /// </summary>
        public bool CanChangeSelected {
                                    get
            {
                return Data!=null;
            }
        }

        /// <summary>
        /// Static, so it is shared by every row. Setting it through the results constructor changes
        /// the colours and positions that all rows pick up on their next colour pass.
        /// </summary>
        public static RaceResultData raceResults;

        /// <summary>
        /// Holds one horse's sampled figures. The nullable members let a cell show nothing when a
        /// figure could not be derived.
        /// </summary>
        public class AnalysedData
        {
            public int StartsSampledTime;
            public int StartsSampledWeight;
            public TimeSpan TimeAverage;
            public TimeSpan TimeDifference;
            public TimeSpan TimeWorst;
            public TimeSpan TimeBest;
            public float AverageSpeedms;

            public TimeSpan CalculatedRunTimeBest;
            public TimeSpan CalculatedRunTimeWorst;
            public TimeSpan CalculatedRunTimeAverage;
            public float? SpeedFigureWorst;
            public float? SpeedFigureBest;
            public float? SpeedFigureAverage;

            public float? WeightAverage;
            public float? WeightDiffAverageAndRace;
            public float? WeightDiffRaceAndRecentRace;

            /// <summary>
            /// Stores the gap as a side effect as well as returning it. For example, an average of
            /// 62 s against a field best of 60 s gives 2 s, and a horse that holds the best average
            /// gets zero.
            /// </summary>
            public TimeSpan CalculateBestAverageTimeDifference(TimeSpan bestAverageRunTimeInField)
            {
                this.TimeDifference = this.TimeAverage - bestAverageRunTimeInField;
                return this.TimeDifference;
            }
        }

        public class HorseData
        {
            public RaceHorse RaceHorse;
            public RaceData RaceData;
            public EntryOdds Odds;
            public float? Weight;
            public bool hasRealFoalingDate;
            public DateTime? HorseFoalingDate;
            public AnalysedData AnalysedData;

            /// <summary>
            /// Copies the horse's total weight, odds and foaling date up front. A horse missing
            /// from the race is only logged as an error, and construction still completes.
            /// </summary>
            public HorseData(RaceData raceData, RaceHorse horse)
            {
                RaceHorse = horse;
                RaceData = raceData;
                if (!RaceData.HasHorse(RaceHorse))
                {
                    Debug.LogError($"Race: {raceData.Id.EventId} does not contain race horse {horse.Name}");
                }

                Weight = horse.Weight.Total;
                hasRealFoalingDate = horse.FoalingDate.HasValue;

                Odds = horse.EntryOdds;

                if (hasRealFoalingDate)
                {
                    HorseFoalingDate = horse.FoalingDate;
                }
                else
                {
                    // With no known foaling date, an estimate is built from the horse's age. If
                    // the current month is before month 8, day 1 of month 8 of this year is used;
                    // otherwise the next year's is used. Take a current month of 3 in year Y and
                    // an Age of 3: the estimate is month 8, day 1 of year Y−3. A current month of
                    // 9 gives year Y−2.
                    DateTime today = DateTime.Today;
                    DateTime fakeBirthday;
                    if (today.Month < 8)
                    {
                       fakeBirthday = new DateTime(today.Year, 8, 1);
                    }
                    else
                    {
                       fakeBirthday = new DateTime(today.Year + 1, 8, 1);
                    }

                    HorseFoalingDate = fakeBirthday.AddYears(-horse.Age);
                }
            }

            /// <summary>
            /// Fields not handled by the switch, and TimeAvg without analysed data, yield 0. For
            /// BarrierNumber, any positive override replaces the real barrier: an override of 5
            /// returns 5, and 0 returns the horse's own barrier.
            /// </summary>
            public float GetPredictorFieldValue(PredictorField predictorField, int barrierOverride = 0)
            {
                switch (predictorField)
                {
                    case PredictorField.TimeAvg:
                        if (AnalysedData==null)
                            return 0;
                        return (float)AnalysedData.TimeAverage.TotalSeconds;
                    case PredictorField.BarrierNumber:
                        return barrierOverride > 0 ? barrierOverride : RaceHorse.BarrierNumber;
                    case PredictorField.WeightCarried:
                        return RaceHorse.Weight.GetWeightSIUnit();
                }
                return 0;
            }
        }

        /// <summary>
        /// Null for rows created without a horse. Every cell property and sort method checks it
        /// first.
        /// </summary>
        public HorseData Data { get; private set; }

        /// <summary>
        /// Builds a row with no horse data. Its lasting effect is to replace the shared raceResults
        /// used by every row.
        /// </summary>
        public HorseAnalysisSpreadsheetDataUpdated(RaceResultData resultsData)
        {
            raceResults = resultsData;
        }

        public HorseAnalysisSpreadsheetDataUpdated(RaceData raceData, RaceHorse horse)
        {
            Data = horse == null ? null : new HorseData(raceData, horse);
        }

        /// <summary>
        /// Ranks rows from best to worst: analysed horses first, then unanalysed ones, then
        /// scratched ones, with rows that have no horse last.
        /// </summary>
        public SpreadsheetItem.Priority SortPriority
        {
            get
            {
                if (Data == null)
                {
                    return SpreadsheetItem.Priority.LOWEST;
                }
                if (Data.RaceHorse.IsScratched)
                {
                    return SpreadsheetItem.Priority.LOW;
                }
                if (Data.AnalysedData == null)
                {
                    return SpreadsheetItem.Priority.STANDARD;
                }
                return SpreadsheetItem.Priority.HIGH;
            }
        }

        public void OnRefreshComponentData(SpreadsheetComponent component) { }

        /// <summary>
        /// Colours are applied before the panel refreshes. AssignColors also remembers the
        /// component, so that UpdateColors can rerun this method later.
        /// </summary>
        public void OnComponentPreUpdate(SpreadsheetComponent component)
        {
            if (component != null)
            {
                AssignColors(component);
            }

            if (component != null && Data != null && component.horseNumberPanel != null)
                component.horseNumberPanel.RefreshHorseNumberDisplay(Data.RaceHorse);

            if (component != null && Data != null && component.horseSilkPanel != null)
                component.horseSilkPanel.SetSilk(Data.RaceHorse);
        }

        public void OnComponentElementUpdate(string itemFullName, SpreadsheetComponentElement element)
        {
            if (null != element)
            {
                // The Initialised flag makes the centring happen only once per element, although
                // this callback runs on every update.
                if (!element.Initialised && itemFullName == "Horse Name")
                {
                    element.SetTextHorizonalAlignment(DataTypes.UI.HorizontalAlignment.CENTER);
                    element.Initialised = true;
                }

                // The flash colour is chosen by the direction of the win-odds change. When the
                // odds did not change, no flash starts.
                if (string.Equals(element.ItemData.HiddenName, "Odds", StringComparison.Ordinal) && Data.Odds != null)
                {
                    if (Data.Odds.DidWinOddsIncrease())
                    {
                        element.StartBackgroundFlash(GameConstants.OddsIncreasedColor);
                    }
                    else if (Data.Odds.DidWinOddsDecrease())
                    {
                        element.StartBackgroundFlash(GameConstants.OddsDecreasedColor);
                    }
                }
            }
        }

        public void OnComponentPostUpdate(SpreadsheetComponent component, SpreadsheetComponentElement[] elements) { }

        [ItemName("ui_configurationdata_tabnumber_long", "ui_configurationdata_tabnumber_short")]
        [PreferredSize(162)]
        [FilterDisplay(true, true, true)]
        public string TabNumber {
                        get
            {
                // Returns the display string. The sort value below uses the numeric horse number
                // instead, so numbers sort as numbers rather than as text.
                return Data?.RaceHorse.GetDisplayNumber();
            }
        }

        public object TabNumber_SortValue()
        {
            // A null sort key for scratched horses matches their lower SortPriority.
            return Data == null || Data.RaceHorse.IsScratched ? (object)null : Data.RaceHorse.HorseNumber;
        }

        [ItemName("ui_configurationdata_horsename_long", "ui_configurationdata_horsename_short")]
        [PreferredSize(400)]
        public string HorseName {
                        get
            {
                return Data?.RaceHorse.Name;
            }
        }

        public object HorseName_SortValue()
        {
            return Data == null || Data.RaceHorse.IsScratched ? (object)null : Data.RaceHorse.Name;
        }

        [ItemName("ui_configurationdata_barrierdraw_long", "ui_SortBy_BarrierNo")]
        [PreferredSize(180)]
        public string BarrierDraw {
                        get
            {
                // The barrier is shown even for scratched horses, but its sort key below is null
                // for them.
                return Data == null? null : Data.RaceHorse.BarrierNumber.ToString();
            }
        }

        public object BarrierDraw_SortValue()
        {
            return (Data == null || Data.RaceHorse.IsScratched) ? (object)null : Data.RaceHorse.BarrierNumber;
        }

        [ItemName("ui_header_odds", null, null, "ui_header_odds")]
        [PreferredSize(150)]
        public string Odds {
                        get
            {
                // Shows only the Top1 odds, and only for a running horse that has odds.
                if (Data != null && Data.Odds != null && !Data.RaceHorse.IsScratched)
                {
                    return Data.Odds.Top1.ToString();
                }

                return null;
            }
        }

        public object Odds_SortValue()
        {
            return Data == null || Data.Odds == null || Data.RaceHorse.IsScratched ? (object)null : Data.Odds.Top1;
        }

        [ItemName("ui_configurationdata_predictedTimeBest_long", "ui_configurationdata_predictedTimeBest_short")]
        [PreferredSize(220)]
        public string PredictedTimeBest {
                        get
            {
                if (Data != null && Data.AnalysedData != null && !Data.RaceHorse.IsScratched)
                {
                    return Data.AnalysedData.CalculatedRunTimeBest.ToStringReadable();
                }

                return null;
            }
        }

        public object predictedtimeBest_SortValue()
        {
            // Sorts on total seconds rather than the readable string, so that, for example, 1:05.2
            // orders after 59.8.
            return Data == null || Data.AnalysedData == null || Data.RaceHorse.IsScratched ? (object)null : Data.AnalysedData.CalculatedRunTimeBest.TotalSeconds;
        }

        [ItemName("ui_configurationdata_predictedtimeaverage_long", "ui_configurationdata_predictedtimeaverage_short")]
        [PreferredSize(220)]
        public string PredictedTimeAverage {
                        get
            {
                if (Data != null && Data.AnalysedData != null && !Data.RaceHorse.IsScratched)
                {
                    return Data.AnalysedData.CalculatedRunTimeAverage.ToStringReadable();
                }

                return null;
            }
        }

        public object PredictedTimeAverage_SortValue()
        {
            return Data == null || Data.AnalysedData == null || Data.RaceHorse.IsScratched ? (object)null : Data.AnalysedData.CalculatedRunTimeAverage.TotalSeconds;
        }

        [ItemName("ui_configurationdata_predictedtimeworst_long", "ui_configurationdata_predictedtimeworst_short")]
        [PreferredSize(220)]
        public string PredictedTimeWorst {
                        get
            {
                if (Data != null && Data.AnalysedData != null && !Data.RaceHorse.IsScratched)
                {
                    return Data.AnalysedData.CalculatedRunTimeWorst.ToStringReadable();
                }

                return null;
            }
        }

        public object PredictedTimeWorst_SortValue()
        {
            return Data == null || Data.AnalysedData == null || Data.RaceHorse.IsScratched ? (object)null : Data.AnalysedData.CalculatedRunTimeWorst.TotalSeconds;
        }

        [ItemName("Speed Figure Average", "ui_header_SpeedFigAvg_short", "ui_header_SpeedFigAvg_long")]
        [PreferredSize(240)]
        public string SpeedFigureAverage {
                        get
            {
                if (Data == null || Data.AnalysedData == null || !Data.AnalysedData.SpeedFigureAverage.HasValue || Data.RaceHorse.IsScratched)
                {
                    return null;
                }

                // The cast truncates instead of rounding: 87.9 is shown as "87". The sort value
                // keeps the full nullable figure.
                return ((int)(Data.AnalysedData.SpeedFigureAverage.Value)).ToString();
            }
        }

        public object SpeedFigureAverage_SortValue()
        {
            return Data == null || Data.AnalysedData == null || Data.RaceHorse.IsScratched ? (object)null : Data.AnalysedData.SpeedFigureAverage;
        }

        public static bool SpeedFigureAverage_CheckExclusionFlags(int exclusionFlags)
        {
            // Returns true unless the HasSpeedFigure bit is set in the given flags. The Best and
            // Worst columns below use the same test.
            return !RaceData.HasDataFlag(exclusionFlags, RaceData.RaceDataFlags.HasSpeedFigure);
        }

        [ItemName("Speed Figure Best", "ui_header_SpeedFigBest_short", "ui_header_SpeedFigBest_long")]
        [PreferredSize(240)]
        public string SpeedFigureBest {
                        get
            {
                if (Data == null || Data.AnalysedData == null || Data.RaceHorse.IsScratched)
                {
                    return null;
                }

                // Formatting an empty nullable yields an empty string, so a missing figure shows
                // as blank text rather than null.
                return Data.AnalysedData.SpeedFigureBest.ToString();
            }
        }

        public object SpeedFigureBest_SortValue()
        {
            return Data == null || Data.AnalysedData == null || Data.RaceHorse.IsScratched ? (object)null : Data.AnalysedData.SpeedFigureBest;
        }

        public static bool SpeedFigureBest_CheckExclusionFlags(int exclusionFlags)
        {
            return !RaceData.HasDataFlag(exclusionFlags, RaceData.RaceDataFlags.HasSpeedFigure);
        }

        [ItemName("Speed Figure Worst", "ui_header_SpeedFigWorst_short", "ui_header_SpeedFigWorst_long")]
        [PreferredSize(240)]
        public string SpeedFigureWorst {
                        get
            {
                if (Data == null || Data.AnalysedData == null || Data.RaceHorse.IsScratched)
                {
                    return null;
                }

                return Data.AnalysedData.SpeedFigureWorst.ToString();
            }
        }

        public object SpeedFigureWorst_SortValue()
        {
            return Data == null || Data.AnalysedData == null || Data.RaceHorse.IsScratched ? (object)null : Data.AnalysedData.SpeedFigureWorst;
        }

        public static bool SpeedFigureWorst_CheckExclusionFlags(int exclusionFlags)
        {
            return !RaceData.HasDataFlag(exclusionFlags, RaceData.RaceDataFlags.HasSpeedFigure);
        }

        [ItemName("ui_configurationdata_racetimes_long", "ui_configurationdata_racetimes_short")]
        [PreferredSize(200)]
        public string StartsSampledTime {
                        get
            {
                // Unlike the other cells, this one shows "0" instead of null when there is no
                // analysed data.
                if (Data != null && Data.AnalysedData != null && !Data.RaceHorse.IsScratched)
                {
                    return Data.AnalysedData.StartsSampledTime.ToString();
                }

                return "0";
            }
        }

        public object StartsSampledTime_SortValue()
        {
            // Scratched horses get a null key, while running rows without analysed data sort as 0,
            // alongside horses that genuinely have no sampled starts.
            if (Data != null && Data.RaceHorse.IsScratched)
            {
                return null;
            }
            return Data == null || Data.AnalysedData == null ? (object)0 : Data.AnalysedData.StartsSampledTime;
        }

        [ItemName("ui_configurationdata_foalingdate_long", "ui_configurationdata_foalingdate_short")]
        [PreferredSize(200)]
        public string HorseFoalingDate {
                        get
            {
                // The localised format is read on every access, including accesses that end up
                // returning null.
                string dateFormatOne = LocalisationManager.Get("ui_Date", false);
                if (Data != null && Data.HorseFoalingDate.HasValue && !Data.RaceHorse.IsScratched)
                {
                    if (!Data.hasRealFoalingDate)
                    {
                        // The quoted literals wrap an estimated date in parentheses, followed by a
                        // space before the closing one, so estimates can be told apart from real
                        // dates.
                        return Data.HorseFoalingDate.Value.ToString("'('" + dateFormatOne + " ')'");
                    }
                    return Data.HorseFoalingDate.Value.ToString(dateFormatOne);
                }

                return null;
            }
        }

        public object HorseFoalingDate_SortValue()
        {
            if (Data != null && Data.HorseFoalingDate.HasValue && !Data.RaceHorse.IsScratched)
            {
                if (!Data.hasRealFoalingDate)
                {
                    return Data.HorseFoalingDate.Value.AddDays(1).ToString("yyyyMMdd"); //ensures fakes dates are always sorted after known values
                }
                // The fixed-width year-month-day string compares in date order, so plain string
                // sorting gives chronological order.
                return Data.HorseFoalingDate.Value.ToString("yyyyMMdd");
            }

            return null;
        }

        [ItemName("ui_configurationdata_averageweight_long", "ui_configurationdata_averageweight_short")]
        [PreferredSize(150)]
        public string WeightAverage {
                        get
            {
                if (Data != null && Data.AnalysedData != null && Data.AnalysedData.WeightAverage.HasValue && !Data.RaceHorse.IsScratched)
                {
                    // Formatted to one decimal place; a weight of 54 is shown as "54.0".
                    return Data.AnalysedData.WeightAverage.Value.ToString("0.0");
                }

                return null;
            }
        }

        public object WeightAverage_SortValue()
        {
            // The unwrapped-null checks make a missing average sort as null, the same as a
            // scratched or unanalysed row.
            return Data == null || Data.AnalysedData == null || !Data.AnalysedData.WeightAverage.HasValue || Data.RaceHorse.IsScratched ? (object)null : Data.AnalysedData.WeightAverage;
        }

        [ItemName("ui_configurationdata_raceweight_long", "ui_configurationdata_raceweight_short")]
        [PreferredSize(150)]
        public string WeightRace {
                        get
            {
                // Uses the race weight copied when HorseData was built, so it does not depend on
                // AnalysedData.
                if (Data != null && Data.Weight.HasValue && !Data.RaceHorse.IsScratched)
                {
                    return Data.Weight.Value.ToString("0.0");
                }

                return null;
            }
        }

        public object WeightRace_SortValue()
        {
            return Data == null || !Data.Weight.HasValue || Data.RaceHorse.IsScratched ? (object)null : Data.Weight.Value;
        }


        [ItemName("ui_configurationdata_averageweightdifference_long", "ui_configurationdata_averageweightdifference_short")]
        [PreferredSize(250)]
        public string WeightAverageDiff {
                        get
            {
                if (Data != null && Data.AnalysedData!=null && Data.AnalysedData.WeightDiffAverageAndRace.HasValue && !Data.RaceHorse.IsScratched)
                {
                    return Data.AnalysedData.WeightDiffAverageAndRace.Value.ToString("0.0");
                }

                return null;
            }
        }

        public object WeightAverageDiff_SortValue()
        {
            // The nullable difference is returned as it is, so an empty value boxes to null just
            // as the guarded cases do.
            return Data == null || Data.AnalysedData == null || Data.RaceHorse.IsScratched ? (object)null : Data.AnalysedData.WeightDiffAverageAndRace;
        }

        [ItemName("ui_configurationdata_recentweightdifference_long", "ui_configurationdata_recentweightdifference_short")]
        [PreferredSize(250)]
        public string WeightLastDiff {
                        get
            {
                if (Data != null && Data.AnalysedData != null && Data.AnalysedData.WeightDiffRaceAndRecentRace.HasValue && !Data.RaceHorse.IsScratched)
                {
                    // A missing difference also shows as null. The sort value below returns the
                    // nullable unchanged.
                    return Data.AnalysedData.WeightDiffRaceAndRecentRace.Value.ToString("0.0");
                }
                return null;
            }
        }

        public object WeightLastDiff_SortValue()
        {
            return Data == null || Data.AnalysedData == null || Data.RaceHorse.IsScratched ? (object)null : Data.AnalysedData.WeightDiffRaceAndRecentRace;
        }


        [ItemName("ui_configurationdata_sampledraceweight_long", "ui_configurationdata_sampledraceweight_short")]
        [PreferredSize(250)]
        public string StartsSampledWeight {
                        get
            {
                if (Data != null && Data.AnalysedData != null && !Data.RaceHorse.IsScratched)
                {
                    // The count is shown whenever analysed data exists, including zero.
                    return Data.AnalysedData.StartsSampledWeight.ToString();
                }

                return null;
            }
        }

        public object StartsSampledWeight_SortValue()
        {
            return Data == null || Data.AnalysedData == null || Data.RaceHorse.IsScratched ? (object)null : Data.AnalysedData.StartsSampledWeight;
        }

        /// <summary>
        /// Recomputes the whole row's colours on each pre-update. The chain is: default background,
        /// then a finishing-position colour, then grey for scratched horses. The text colour is
        /// derived last from the resulting background.
        /// </summary>
        private void AssignColors(SpreadsheetComponent component)
        {
            // Default Background colors:
            Color emptyBackgroundColor = new Color(0.2901961f, 0.172549024f, 0.0745098069f); // Brown
            Color scratchedBackgroundColor = new Color(0.498039216f, 0.498039216f, 0.498039216f); // Gray

            // Remembered so that UpdateColors can repaint this row without being handed the
            // component again.
            spreadSheetComponentUpdate = component;
            
            if (Data != null)
            {

                // Set up default colours
                Color backgroundColor = emptyBackgroundColor;
                // This initial value is always replaced by the brightness-based choice below.
                Color foregroundColor = emptyBackgroundColor;
                
                // Set up dynamic colours
                if (raceResults != null)
                {
                    position = raceResults.GetHorsePosition(Data.RaceHorse.ProgramNumber);
                    // Only positions 1 to 4 get a scheme colour. A result of 0 or a position of 5
                    // or more keeps the default background.
                    if (position > 0 && position < 5)
                        backgroundColor = Singleton<StaticReferences>.Instance.GetOrdinalColorScheme(StaticReferences.OrdinalColorSchemeIdentifier.FinishPositions, position);
                }
                // Called even when no results are set, passing whatever position was last stored.
                component.SetFinishedPosition(position);
                
                // Check for a scratched horse
                if (Data.RaceHorse.IsScratched)
                {
                    // Applied after the position colour, so a scratched horse shows grey even if
                    // it has a finishing position.
                    backgroundColor = scratchedBackgroundColor;
                }
                component.Background.color = backgroundColor;

                // Set foreground colour from the background brightness
                foregroundColor = backgroundColor.GetForgroundColorByBackgroundBrightness(Color.white, Color.black);

                // Loop through the components and set foreground colours
                for (int i = 0; i < component.ComponentElements.Length; i++)
                {
                    // Elements without a Text are skipped. Only text colour is changed here, not
                    // each element's background.
                    if (component.ComponentElements[i].Text != null)
                        component.ComponentElements[i].Text.TextComponent.color = foregroundColor;
                }
            }
        }

        /// <summary>
        /// Does nothing until OnComponentPreUpdate has run once with a non-null component. After
        /// that it repaints the last component this row was drawn into.
        /// </summary>
        public void UpdateColors()
        {
            if (spreadSheetComponentUpdate != null)
                OnComponentPreUpdate(spreadSheetComponentUpdate);
        }

    }
}
