/*
 * Supplies one row of a horse analysis spreadsheet: each public string property is a displayed
 * column, and its matching _SortValue method returns the value used for sorting and filtering.
 * Those sort values are null for placeholder rows, for scratched horses and for missing data. A
 * row either wraps a HorseData built from a race and a horse, or comes from the results
 * constructor, which only fills the static raceResults shared by every row. OnComponentPreUpdate
 * colours the row and, once results are loaded, sets position. FinishPosition and its sort value
 * read position, so they stay at their defaults until a pre-update has run.
 */
using Briteto.ContentLibrary;
using Briteto.ContentLibrary.LocalisationModule;
using Briteto.Spreadsheet;
using DataTypes.UI;
using System;
using UnityEngine;


namespace Briteto.VELNETIX {
	[Serializable]
	public sealed class HorseAnalysisSpreadsheetData : ISpreadsheetData {
		/// <summary>
		/// Per-horse statistics that are filled outside this file; TimeDifference is the only field
		/// this class sets itself. A null speed figure or weight means there is no data, and those
		/// columns then show nothing.
		/// </summary>
		public class AnalysedData {

			public int StartsSampledTime;
			public int StartsSampledWeight;

			public TimeSpan TimeAverage;
			public TimeSpan TimeDifference;
			public TimeSpan TimeWorst;
			public TimeSpan TimeBest;
			public TimeSpan PredictedTime;
			public float AvgSpeed;
			public float? SpeedFigureWorst;
			public float? SpeedFigureBest;
			public float? SpeedFigureAverage;

			public float? WeightAverage;
			public float? WeightDiffAverageAndRace;
			public float? WeightDiffRaceAndRecentRace;

			/// <summary>
			/// Stores and returns how far this horse's average is behind the best average in the
			/// field. For example, an average of 71.20s against a best of 70.50s gives 0.70s, and a
			/// horse faster than that best gets a negative difference.
			/// </summary>
			public TimeSpan CalculateBestAverageTimeDifference(TimeSpan bestAverageRunTimeInField) {
				TimeDifference = TimeAverage - bestAverageRunTimeInField;
				return TimeDifference;
			}
        }

        /// <summary>
        /// Pairs a horse with its race and keeps the carried weight and a foaling date, which is
        /// estimated when the horse has none.
        /// </summary>
        public class HorseData {
            public RaceHorse RaceHorse;
            public RaceData RaceData;
            public EntryOdds Odds;

            /// <summary>
            /// Copied from horse.Weight.Total at construction, so later changes to the horse's
            /// weight do not reach this value.
            /// </summary>
            public float? Weight;
            public bool hasRealFoalingDate;
            public DateTime? HorseFoalingDate;
            public AnalysedData AnalysedData;
            public HorseData(RaceData raceData, RaceHorse horse) {
                RaceHorse = horse;
                RaceData = raceData;
                // A horse missing from the race is only logged; construction still goes on.
                if(!RaceData.HasHorse(RaceHorse)) {
                    Debug.LogError( $"Race: {raceData.Id.EventId} does not contain race horse {horse.Name}" );
                }
                Weight = horse.Weight.Total;
                hasRealFoalingDate = horse.FoalingDate.HasValue;
                if(hasRealFoalingDate) {
                    HorseFoalingDate = horse.FoalingDate.Value;
                }
				else {
					// The estimate takes the next 1 August strictly after the current month and
					// steps back Age years. Today in March of year Y with Age 3 gives 1 August of
					// Y-3. Today in August or September of Y gives 1 August of Y-2.
					var m = DateTime.Today;
					if(m.Month < 8) {
						m = new DateTime( m.Year, 8, 1 );
					}
					else {
						m = new DateTime( m.Year + 1, 8, 1 );
					}
					HorseFoalingDate = m.AddYears( -horse.Age );
				}
			}

            /// <summary>
            /// Returns a number for the predictor: TimeAvg in seconds, or 0 without analysis. A
            /// barrierOverride above 0 replaces the horse's own barrier. Fields not listed give 0.
            /// </summary>
            public float GetPredictorFieldValue(PredictorField predictorField, int barrierOverride=0) {
                switch(predictorField) {
                    case PredictorField.TimeAvg:
                        if(AnalysedData == null) {
                            return 0.0f;
                        }
                        return (float)AnalysedData.TimeAverage.TotalSeconds;
                    case PredictorField.BarrierNumber:
                        if(barrierOverride>0) {
                            return barrierOverride;
                        }
                        return RaceHorse.BarrierNumber;
                    case PredictorField.WeightCarried:
                        return RaceHorse.Weight.GetWeightSIUnit();
                    default:
                        return 0f;
				}
            }
        }

        /// <summary>
        /// Only sets the static results shared by every instance, so this row keeps a null Data,
        /// shows blank columns and sorts with the lowest priority.
        /// </summary>
        public HorseAnalysisSpreadsheetData(RaceResultData resultsData) {
            raceResults = resultsData;
        }

        public HorseAnalysisSpreadsheetData(RaceData raceData, RaceHorse horse) {
			// A null horse gives a placeholder row with no Data.
			Data = horse == null ? null : new HorseData( raceData, horse );
		}

		public HorseData Data { get; private set; }

		/// <summary>
		/// A placeholder row always reports itself selected. The setter passes the change to the
		/// horse with its race and true, and does nothing without Data.
		/// </summary>
		public bool Selected {
			get { return Data == null || Data.RaceHorse.Selected; }
			set {
				if(Data != null) {
					Data.RaceHorse.SelectHorse( value, Data.RaceData, true );
				}
			}
		}

		public bool CanChangeSelected {
			get { return Data != null; }
		}

		/// <summary>
		/// Orders rows: placeholders are LOWEST, scratched horses LOW, unanalysed horses STANDARD
		/// and analysed horses HIGH.
		/// </summary>
		public Briteto.Spreadsheet.SpreadsheetItem.Priority SortPriority {
			get {
				if(Data == null) {
					return Briteto.Spreadsheet.SpreadsheetItem.Priority.LOWEST;
				}

				if(Data.RaceHorse.IsScratched) {
					return Briteto.Spreadsheet.SpreadsheetItem.Priority.LOW;
				}

				if(Data.AnalysedData == null) {
					return Briteto.Spreadsheet.SpreadsheetItem.Priority.STANDARD;
				}

				return Briteto.Spreadsheet.SpreadsheetItem.Priority.HIGH;
			}
		}

		public SpreadsheetConfigurationType ConfigurationType {
			get { return SpreadsheetConfigurationType.HorseForm; }
		}

		public void OnRefreshComponentData(SpreadsheetComponent component) {
		}

        public void OnComponentPreUpdate(SpreadsheetComponent component) {
            if(component != null) {
                AssignColors(component);
            }
        }

        public void OnComponentElementUpdate(string itemFullName, SpreadsheetComponentElement element) {
            if(element != null) {
                // The Initialised flag makes the centring of the Horse Name column happen once per
                // element.
                if(!element.Initialised && "Horse Name" == itemFullName) {
                    element.SetTextHorizonalAlignment(HorizontalAlignment.CENTER);
                    element.Initialised = true;
                }
				// The odds cell flashes one colour when win odds rise and another when they fall;
				// unchanged odds leave it alone.
				if(String.Equals( element.ItemData.HiddenName, "Odds", StringComparison.Ordinal ) && Data.Odds != null) {
                    if(Data.Odds.DidWinOddsIncrease()) {
                        element.StartBackgroundFlash(GameConstants.OddsIncreasedColor);
                    }
                    else if(Data.Odds.DidWinOddsDecrease()) {
                        element.StartBackgroundFlash(GameConstants.OddsDecreasedColor);
                    }
                }
            }
        }

		public void OnComponentPostUpdate(SpreadsheetComponent component, SpreadsheetComponentElement[] elements) {
		}

		#region Sortable and Filterable Fields

		#region Tab Number

		[ItemName(
			Title = "ui_configurationdata_tabnumber_long",
			TitleShort = "ui_configurationdata_tabnumber_short"
		),
		  PreferredSize(width = 65f),
		  FilterDisplay(
			Comparisons = true,
			Checklist = true,
			TextIndicator = true,
			AscendingSort = false,
			DescendingSort = false,
			IncludeExcludeList = false
		  )]
		public string TabNumber {
			get { return Data == null ? null : Data.RaceHorse.ProgramNumber; }
		}

		public object TabNumber_SortValue() {
			// Parses the program number so tab numbers sort numerically, with 10 after 9 rather
			// than after 1.
			return (Data == null || Data.RaceHorse.IsScratched) ? null : (object)(int.Parse( Data.RaceHorse.ProgramNumber ));
		}

		#endregion

		#region Horse Name

		[ItemName(
			Title = "ui_configurationdata_horsename_long",
			TitleShort = "ui_configurationdata_horsename_short"
		),
		  PreferredSize(width = 160f)]
		public string HorseName {
			get { return Data == null ? null : Data.RaceHorse.Name; }
		}

		public object HorseName_SortValue() {
			return (Data == null || Data.RaceHorse.IsScratched) ? null : (object)Data.RaceHorse.Name;
		}

		#endregion

		#region Barrier Draw

		[ItemName(
			Title = "ui_configurationdata_barrierdraw_long",
			TitleShort = "ui_SortBy_BarrierNo"
		),
		  PreferredSize(width = 65f)]
		public string BarrierDraw {
			get { return Data == null ? null : Data.RaceHorse.BarrierNumber.ToString(); }
		}

		public object BarrierDraw_SortValue() {
			return (Data == null || Data.RaceHorse.IsScratched) ? null : (object)Data.RaceHorse.BarrierNumber;
		}

		#endregion

		#region Odds

		[ItemName( "ui_header_odds", null, null, "ui_header_odds" ),
		  PreferredSize(width = 65f)]
		public string Odds {
			get { return (Data == null || Data.Odds == null || Data.RaceHorse.IsScratched) ? null : Data.Odds.Top1.ToString(); }
		}

		public object Odds_SortValue() {
			return (Data == null || Data.Odds == null || Data.RaceHorse.IsScratched) ? null : (object)Data.Odds.Top1;
		}

		#endregion

		#region Finish Position

		/// <summary>
		/// Position state: raceResults is static and shared by all rows, while position is per row
		/// and is set only by AssignColors. Zero means no placing, and negative values are placing
		/// codes read as HorsePlacingValues.
		/// </summary>
		private static bool hasResults;
		public string[] horseNumbers;
		public int position;
		public static RaceResultData raceResults;

        [ItemName(
			Title = "ui_SortBy_FinishPosition",
			TitleShort = "ui_configurationdata_finishposition_short"
		),
		  PreferredSize(width = 60f)]
		public string FinishPosition {
			get {
				// A positive position shows as its number, zero shows "--", and a negative value
				// shows its placing abbreviation.
				if(position > 0) {
					return position.ToString();
				}
				else if(position == 0) {
					return "--";
				}
				return ((HorsePlacingValues)position).ToAbbrevString();
			}
		}

		public object FinishPosition_SortValue() {
			// Only positive finishing places of running horses get a sort value.
			return (position > 0 && !Data.RaceHorse.IsScratched) ? (object)position : null;
		}

        #endregion

        [ItemName(
			Title = "ui_configurationdata_besttime",
			TitleShort = "ui_configurationdata_besttime"
		),
		  PreferredSize(width = 74f)]
		public string TimeBest {
			get { return (Data == null || Data.AnalysedData == null || Data.RaceHorse.IsScratched) ? null : Data.AnalysedData.TimeBest.ToStringReadable(); }
		}

		public object TimeBest_SortValue() {
			return (Data == null || Data.AnalysedData == null || Data.RaceHorse.IsScratched) ? null : (object)Data.AnalysedData.TimeBest.TotalSeconds;
		}

		[ItemName(
			Title = "ui_header_averagetime",
			TitleShort = "ui_header_averagetime_short"
		),
		  PreferredSize(width = 74f)]
		public string TimeAverage {
			get { return (Data == null || Data.AnalysedData == null || Data.RaceHorse.IsScratched) ? null : Data.AnalysedData.TimeAverage.ToStringReadable(); }
		}

		public object TimeAverage_SortValue() {
			if(Data == null || Data.AnalysedData == null || Data.RaceHorse.IsScratched) {
				return null;
			}

			var av = Data.AnalysedData.TimeAverage.TotalSeconds;
			// Unlike the other time columns, a zero or negative average is treated as missing for
			// sorting.
			if(av <= 0.0d) {
				return null;
			}

			return av;
		}

		[ItemName(
			Title = "ui_configurationdata_differencetime_long",
			TitleShort = "ui_configurationdata_differencetime_short"
		),
		  PreferredSize(width = 80f)]
		public string TimeDiff {
			get {
				if(Data == null || Data.AnalysedData == null || Data.RaceHorse.IsScratched) {
					return null;
				}

				// A difference of exactly zero shows "-.--" rather than "0.00".
				if(0.0d == Data.AnalysedData.TimeDifference.TotalMilliseconds) {
					return "-.--";
				}

				// Minutes appear only from one minute up, and the seconds are then padded to two
				// digits. Hundredths are truncated from the milliseconds. For example, 1.237s
				// shows "1.23" and 65.4s shows "1:05.40"; TimeSpan.Minutes excludes hours.
				var hasMinutes = (0 < Data.AnalysedData.TimeDifference.Minutes);

				return string.Format( "{0}{1}.{2}",
									  hasMinutes ? Data.AnalysedData.TimeDifference.Minutes.ToString( "0\':\'" ) : string.Empty,
									  Data.AnalysedData.TimeDifference.Seconds.ToString( hasMinutes ? "00" : "0" ),
									  ((int)(Data.AnalysedData.TimeDifference.Milliseconds / 10)).ToString( "00" )
				);
			}
		}

		public object TimeDiff_SortValue() {
			return (Data == null || Data.AnalysedData == null || Data.RaceHorse.IsScratched) ? null : (object)Data.AnalysedData.TimeDifference.TotalSeconds;
		}

		[ItemName(
			Title = "ui_configurationdata_worsttime",
			TitleShort = "ui_configurationdata_worsttime"
		),
		  PreferredSize(width = 74f)]
		public string TimeWorst {
			get { return (Data == null || Data.AnalysedData == null || Data.RaceHorse.IsScratched) ? null : Data.AnalysedData.TimeWorst.ToStringReadable(); }
		}

		public object TimeWorst_SortValue() {
			return (Data == null || Data.AnalysedData == null || Data.RaceHorse.IsScratched) ? null : (object)Data.AnalysedData.TimeWorst.TotalSeconds;
		}

		[ItemName(
			Title = "Speed Figure Average",
			TitleShort = "ui_header_SpeedFigAvg_short",
			TitleLong = "ui_header_SpeedFigAvg_long"
		),
		  PreferredSize(width = 74f)]
		public string SpeedFigureAverage {
			// The display truncates the figure to a whole number, while the sort value keeps the
			// full nullable float.
			get { return (Data == null || Data.AnalysedData == null || Data.AnalysedData.SpeedFigureAverage.HasValue == false || Data.RaceHorse.IsScratched) ? null : ((int)Data.AnalysedData.SpeedFigureAverage.Value).ToString(); }
		}

		public object SpeedFigureAverage_SortValue() {
			return (Data == null || Data.AnalysedData == null || Data.RaceHorse.IsScratched) ? null : (object)Data.AnalysedData.SpeedFigureAverage;
		}

		/// <summary>
		/// Returns true when the given flags lack HasSpeedFigure, and the best and worst speed
		/// figure columns use the same test.
		/// </summary>
		public static bool SpeedFigureAverage_CheckExclusionFlags(int exclusionFlags) {
			return RaceData.HasDataFlag( exclusionFlags, RaceData.RaceDataFlags.HasSpeedFigure ) == false;
		}

		[ItemName(
			Title = "Speed Figure Best",
			TitleShort = "ui_header_SpeedFigBest_short",
			TitleLong = "ui_header_SpeedFigBest_long"
		),
		  PreferredSize(width = 74f),
		  FilterDisplay(
			Comparisons = true,
			Checklist = false,
			TextIndicator = true,
			AscendingSort = true,
			DescendingSort = true,
			IncludeExcludeList = false
		  )]
		public string SpeedFigureBest {
			// Nullable ToString gives an empty string, not null, when the horse has no best
			// figure, and decimals are shown as stored.
			get { return (Data == null || Data.AnalysedData == null || Data.RaceHorse.IsScratched) ? null : Data.AnalysedData.SpeedFigureBest.ToString(); }
		}

		public object SpeedFigureBest_SortValue() {
			return (Data == null || Data.AnalysedData == null || Data.RaceHorse.IsScratched) ? null : (object)Data.AnalysedData.SpeedFigureBest;
		}

		public static bool SpeedFigureBest_CheckExclusionFlags(int exclusionFlags) {
			return RaceData.HasDataFlag( exclusionFlags, RaceData.RaceDataFlags.HasSpeedFigure ) == false;
		}

		[ItemName(
			Title = "Speed Figure Worst",
			TitleShort = "ui_header_SpeedFigWorst_short",
			TitleLong = "ui_header_SpeedFigWorst_long"
		),
		  PreferredSize(width = 74f),
		  FilterDisplay(
			Comparisons = true,
			Checklist = false,
			TextIndicator = true,
			AscendingSort = true,
			DescendingSort = true,
			IncludeExcludeList = false
		  )]
		public string SpeedFigureWorst {
			get { return (Data == null || Data.AnalysedData == null || Data.RaceHorse.IsScratched) ? null : Data.AnalysedData.SpeedFigureWorst.ToString(); }
		}

		public object SpeedFigureWorst_SortValue() {
			return (Data == null || Data.AnalysedData == null || Data.RaceHorse.IsScratched) ? null : (object)Data.AnalysedData.SpeedFigureWorst;
		}

		public static bool SpeedFigureWorst_CheckExclusionFlags(int exclusionFlags) {
			return RaceData.HasDataFlag( exclusionFlags, RaceData.RaceDataFlags.HasSpeedFigure ) == false;
		}

		[ItemName(
			Title = "ui_configurationdata_racetimes_long",
			TitleShort = "ui_configurationdata_racetimes_short"
		),
		  PreferredSize(width = 50f),]
		public string StartsSampledTime {
			// Shows "0" rather than blank when there is no data or the horse is scratched.
			get { return (Data == null || Data.AnalysedData == null || Data.RaceHorse.IsScratched) ? "0" : Data.AnalysedData.StartsSampledTime.ToString(); }
		}

		public object StartsSampledTime_SortValue() {
			// Only scratched horses with Data get a null sort value; placeholders and unanalysed
			// horses sort as 0.
			if(Data != null && Data.RaceHorse.IsScratched) {
				return null;
			}

			return (Data != null && Data.AnalysedData != null) ? (object)Data.AnalysedData.StartsSampledTime : 0;
		}

		[ItemName(
			Title = "ui_configurationdata_foalingdate_long",
			TitleShort = "ui_configurationdata_foalingdate_short"
		),
		  PreferredSize(width = 74f),
		  FilterDisplay(
			Comparisons = true,
			Checklist = false,
			TextIndicator = true,
			AscendingSort = true,
			DescendingSort = true,
			IncludeExcludeList = false
		  )]
		public string HorseFoalingDate {
			get {
				var dateTag = LocalisationManager.Get( "ui_Date", false );

				if(Data != null && Data.HorseFoalingDate.HasValue && !Data.RaceHorse.IsScratched) {
					// Uses the localised "ui_Date" pattern. An estimated date is wrapped in
					// parentheses through quoted literals in the format string.
					return Data.hasRealFoalingDate ? Data.HorseFoalingDate.Value.ToString( dateTag ) : Data.HorseFoalingDate.Value.ToString( "\'(\'" + dateTag + " \')\'" );
				}

				return null;
			}
		}

		public object HorseFoalingDate_SortValue() {
            if(Data == null || Data.HorseFoalingDate.HasValue == false || Data.RaceHorse.IsScratched) {
                return null;
            }
			// The yyyyMMdd text sorts chronologically as a string. An estimated date is pushed one
			// day later, so a real 1 August sorts ahead of an estimated one.
			return Data.hasRealFoalingDate ? Data.HorseFoalingDate.Value.ToString( "yyyyMMdd" ) : Data.HorseFoalingDate.Value.AddDays( 1 ).ToString( "yyyyMMdd" );
		}

        [ItemName(
			Title="ui_configurationdata_averageweight_long",
			TitleShort="ui_configurationdata_averageweight_short"
		),
		  PreferredSize(width=65f)]
		public string WeightAverage {
			get { return (Data == null || Data.AnalysedData == null || Data.AnalysedData.WeightAverage.HasValue == false || Data.RaceHorse.IsScratched) ? null : Data.AnalysedData.WeightAverage.Value.ToString( "0.0" ); }
		}

		public object WeightAverage_SortValue() {
			return (Data == null || Data.AnalysedData == null || Data.AnalysedData.WeightAverage.HasValue == false || Data.RaceHorse.IsScratched) ? null : (object)Data.AnalysedData.WeightAverage;
		}

		[ItemName(
			Title="ui_configurationdata_raceweight_long",
			TitleShort="ui_configurationdata_raceweight_short"
		),
		  PreferredSize(width=100f),
		  FilterDisplay(
			Comparisons=true,
			Checklist=false,
			TextIndicator=true,
			AscendingSort=true,
			DescendingSort=true,
			IncludeExcludeList=false
		  )]
		public string WeightRace {
			get { return (Data != null && Data.Weight.HasValue && !Data.RaceHorse.IsScratched) ? Data.Weight.Value.ToString( "0.0" ) : null; }
		}

		public object WeightRace_SortValue() {
			return (Data == null || Data.Weight.HasValue == false || Data.RaceHorse.IsScratched) ? null : (object)Data.Weight.Value;
		}

		[ItemName(
			Title = "ui_configurationdata_averageweightdifference_long",
			TitleShort = "ui_configurationdata_averageweightdifference_short"
		),
		  PreferredSize(width = 66f)]
		public string WeightAverageDiff {
			// Blank when the difference is unknown; otherwise shown to one decimal place, as the
			// other weight columns are.
			get { return (Data != null && Data.AnalysedData != null && Data.AnalysedData.WeightDiffAverageAndRace != null && !Data.RaceHorse.IsScratched) ? Data.AnalysedData.WeightDiffAverageAndRace.Value.ToString( "0.0" ) : null; }
		}

		public object WeightAverageDiff_SortValue() {
			return (Data == null || Data.AnalysedData == null || Data.RaceHorse.IsScratched) ? null : (object)Data.AnalysedData.WeightDiffAverageAndRace;
		}

		[ItemName(
			Title = "ui_configurationdata_recentweightdifference_long",
			TitleShort = "ui_configurationdata_recentweightdifference_short"
		),
		  PreferredSize(width = 100f)]
		public string WeightLastDiff {
			get { return (Data != null && Data.AnalysedData != null && Data.AnalysedData.WeightDiffRaceAndRecentRace != null && !Data.RaceHorse.IsScratched) ? Data.AnalysedData.WeightDiffRaceAndRecentRace.Value.ToString( "0.0" ) : null; }
		}

		public object WeightLastDiff_SortValue() {
			return (Data == null || Data.AnalysedData == null || Data.RaceHorse.IsScratched) ? null : (object)Data.AnalysedData.WeightDiffRaceAndRecentRace;
		}

		[ItemName(
			Title="ui_configurationdata_sampledraceweight_long",
			TitleShort="ui_configurationdata_sampledraceweight_short"
		),
		  PreferredSize(width=80f),
		  FilterDisplay(
			Comparisons=true,
			Checklist=false,
			TextIndicator=true,
			AscendingSort=true,
			DescendingSort=true,
			IncludeExcludeList=false
		  )]
		public string StartsSampledWeight {
			get { return (Data != null && Data.AnalysedData != null && !Data.RaceHorse.IsScratched) ? Data.AnalysedData.StartsSampledWeight.ToString() : null; }
		}

		public object StartsSampledWeight_SortValue() {
			return (Data == null || Data.AnalysedData == null || Data.RaceHorse.IsScratched) ? null : (object)Data.AnalysedData.StartsSampledWeight;
		}

		#endregion

		/// <summary>
		/// Without results, or for a placeholder row, each row is tinted blue for a running horse
		/// and grey otherwise, with text contrasting the tint. With results, places 1 to 4 use
		/// colour scheme entries 0 to 3, later places and unplaced runners use entry 4, and the
		/// rest get a grey background. The component is kept for UpdateColors.
		/// </summary>
		private void AssignColors(SpreadsheetComponent component)
		{
			var legalRunnerCol = new Color( 0.32941177f, 0.56078434f, 0.8392157f );
			var scratchedRunnerCol = new Color( 0.49803922f, 0.49803922f, 0.49803922f );
			var backgroundColor = Color.white;
			spreadSheetComponentUpdate = component;
			if(raceResults == null || Data == null) {
				var isLegalHorse = (Data != null && !Data.RaceHorse.IsScratched);
				for(var i = 0; i < component.ComponentElements.Length; ++i) {
					if(isLegalHorse) {
						component.SetColors( legalRunnerCol );
						component.ComponentElements[i].Text.TextComponent.color =
							legalRunnerCol.GetForgroundColorByBackgroundBrightness();
					}
					else {
						component.SetColors( scratchedRunnerCol );
						component.ComponentElements[i].Text.TextComponent.color =
							scratchedRunnerCol.GetForgroundColorByBackgroundBrightness();
					}
				}
			}
			else {
				// Refreshed on every pre-update, so FinishPosition follows the latest results once
				// colouring has run.
				position = raceResults.GetHorsePosition( Data.RaceHorse.ProgramNumber );
				if(position > 0) {
					if(position < 5) {
						backgroundColor = Singleton<StaticReferences>.Instance
																	 .GetFormGridColorScheme( position - 1, "Position" );
						component.Background.color = backgroundColor;
					}
					else {
						backgroundColor = Singleton<StaticReferences>.Instance
																	 .GetFormGridColorScheme( 4, "Position" );
						component.Background.color = backgroundColor;
					}
				}
				else if(position == 0 && !Data.RaceHorse.IsScratched) {
					backgroundColor = Singleton<StaticReferences>.Instance.GetFormGridColorScheme( 4, "Position" );
					component.Background.color = backgroundColor;
				}
				else {
					component.Background.color = scratchedRunnerCol;
				}
				for(var i = 0; i < component.ComponentElements.Length; ++i)
					component.ComponentElements[i].Text.TextComponent.color =
						backgroundColor.GetForgroundColorByBackgroundBrightness();
			}
		}

		/// <summary>
		/// Holds the last component given to a pre-update, so UpdateColors can re-run the
		/// colouring; until then UpdateColors does nothing.
		/// </summary>
		SpreadsheetComponent spreadSheetComponentUpdate;
		public void UpdateColors()
		{
			if(spreadSheetComponentUpdate != null)
				OnComponentPreUpdate( spreadSheetComponentUpdate );
		}
	}
}
