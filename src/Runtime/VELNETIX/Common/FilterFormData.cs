/*
 * Holds one user-defined set of race-form filter settings, decides whether each past form line of
 * a runner passes them, and keeps a readable summary of the settings in step with every change.
 * Setter methods store values, rebuild the summary part for the one affected filter type, clear
 * any saved name and raise OnFilterUpdatedCallback, so listeners see the new state. ApplyFilter
 * reads the same values, per-type on/off flags and the current race to accept or reject a form
 * line, and records the verdict on the form object. The summary is put together from per-type
 * StringBuilders plus placeholder argument tables, which UpdateDetailsTextElement hands to the
 * text components. Copies and saved filters go through JSON, and deserialisation rebuilds the
 * summary state, which is not serialised.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using Briteto.ContentLibrary.UIModule;

namespace Briteto.VELNETIX
{

    /// <summary>
    /// Serialised both by Unity and by Newtonsoft JSON; the JSON shape comes from the public and
    /// [JsonProperty] members, and private working fields without the attribute are rebuilt rather
    /// than saved.
    /// </summary>
    [System.Serializable]
	public class FilterFormData
	{
        #region Enums
        /// <summary>
        /// Filter categories; each value from First up to Count - 1 indexes the per-type arrays and
        /// is stored by its name as a key of activeFilterData. Count sizes those arrays, and
        /// NotApplicable lies outside the range that the active-state checks accept.
        /// </summary>
        public enum FilterDataTypes
        {
            NotApplicable = -1,
            First = 0,
            Distance = First,
            Margin = 1,
            Weight = 2,
            TrackLocation = 3,
            StartSamples = 4,
            SpeedFigure = 5,
            FinishPosition = 6,
            TrackRating = 7,
            BarrierAdjusted = 8,
            Count = 9
        }

        /// <summary>
        /// Indexes into nonLocalisedArgs and the ParameterIndex of localised arguments, so the
        /// position of each member is the placeholder number the summary text refers to; FilterName
        /// at 0 matches the {0} prefix added by UpdateDetailsTextElement.
        /// </summary>
        public enum FilterStringParams
        {
            FilterName,
            DefinitionDistanceUnit,
            DistanceFrom,
            DistanceTo,
            DistanceUnit,
            MarginLength,
            MarginCalculatedLength,
            WeightFrom,
            WeightTo,
            WeightUnit,
            StartsWeeks,
            StartsMax,
            SpeedFigFrom,
            SpeedFigTo,
            Count
        }

        #endregion

        #region Pseudo Constants
        /// <summary>
        /// ApplyFilter lets any placing of this number or higher through when this value is
        /// selected, and a selection holding this many entries or more turns the finish position
        /// check off.
        /// </summary>
        public const int FinishPositionOtherStart = 12;
        #endregion

        #region Fields

        /// <summary>
        /// Raised after every setter, name change and reset; it is not serialised, so a Clone or
        /// loaded copy starts with a fresh event and no listeners.
        /// </summary>
        [JsonIgnore]
        public UnityEvent OnFilterUpdatedCallback = new UnityEvent();

        /// <summary>
        /// When false, form lines with no margin or no finish position are rejected by the margin
        /// and finish position checks; static, so shared by all instances.
        /// </summary>
        [JsonIgnore]
        static bool BypassEmptyData = false;

        //Less data can exist and defaults must be initialised for this
        //These are the flags as to whether the data is to be sued in filtering
        [JsonProperty]
        Dictionary<string, bool> activeFilterData = new Dictionary<string, bool>();
        [JsonProperty]
        public string Name { get; set; }
        [JsonProperty]
        public float DistanceFrom { get; private set; }
        [JsonProperty]
        public float DistanceTo { get; private set; }
        [JsonProperty]
        public bool IsDistanceRelative { get; private set; }
        [JsonProperty]
        public DistanceUnits DistanceUnits { get; private set; }
        /// <summary>
        /// Margin threshold; 0 or less turns the margin check off, and the summary also shows it
        /// multiplied by DefinitionLength.
        /// </summary>
        [JsonProperty]
        public float MarginDifference { get; private set; }
        /// <summary>
        /// Writing these public fields directly skips the summary rebuild and callback that
        /// SetWeightData performs.
        /// </summary>
        [JsonProperty]
        public float WeightFrom = 0;
        [JsonProperty]
        public float WeightTo = 0;
        [JsonProperty]
        public bool IsWeightRelative = false;
        [JsonProperty]
        public WeightUnits WeightUnits { get; private set; }
        /// <summary>
        /// null allows every location; an empty array rejects every form line in ApplyFilter.
        /// </summary>
        [JsonProperty]
        public TrackLocation[] Locations { get; private set; }
        [JsonProperty]
        public bool ThisTrackOnly { get; private set; }
        /// <summary>
        /// 0 turns the start count limit off.
        /// </summary>
        [JsonProperty]
        public int StartsMax { get; private set; }
        /// <summary>
        /// 0 turns the date window off.
        /// </summary>
        [JsonProperty]
        public int StartsWithinWeeks { get; private set; }
        [JsonProperty]
        public bool ToFirstRest { get; private set; }
        [JsonProperty]
        public bool IncludeUnofficialRaces { get; private set; }
        [JsonProperty]
        public int MinimumSpeedFigure { get; private set; }
        [JsonProperty]
        public int MaximumSpeedFigure { get; private set; }
        /// <summary>
        /// null allows every rating; TrackRatingCount is compared with the selection size to
        /// describe it as all.
        /// </summary>
        [JsonProperty]
        public TrackCondition[] TrackRatings { get; private set; }
        [JsonProperty]
        public int TrackRatingCount { get; private set; }
        /// <summary>
        /// null allows every finish position.
        /// </summary>
        [JsonProperty]
        public int[] FinishPositions { get; private set; }
        [JsonProperty]
        public int FinishPositionOptionCount { get; private set; }
        [JsonProperty]
        public bool UseBarrierAdjustment { get; private set; }
        [JsonProperty]
        public float DefinitionLength { get; private set; }
        [JsonProperty]
        public float DefinitionBarrier { get; private set; }
        [JsonProperty]
        public DistanceUnits DefinitionDistanceUnits { get; private set; }

        /// <summary>
        /// One flag per filter type, set while building its summary part when the settings leave
        /// nothing to match; any true flag prefixes the joined summary with the ExcludeAll code.
        /// </summary>
        private bool[] allRacesExcludedArray = new bool[(int)FilterDataTypes.Count];
        /// <summary>
        /// Per-type summary parts, created on first build and cleared on each rebuild; inactive
        /// types stay empty and are skipped when joined.
        /// </summary>
        private StringBuilder[] detailsStrings = new StringBuilder[(int)FilterDataTypes.Count];
        private StringBuilder fullDetailsStrings = new StringBuilder();

        /// <summary>
        /// Plain placeholder values indexed by FilterStringParams, passed as format arguments
        /// together with the summary.
        /// </summary>
        private string[] nonLocalisedArgs = new string[(int)FilterStringParams.Count];
        /// <summary>
        /// Localised placeholders, at most one per FilterStringParams index, created on demand by
        /// GetLocalisedArgument.
        /// </summary>
        private List<BritetoTextLocalisedArgument.LocalisedArgument> localisedArguments = new List<BritetoTextLocalisedArgument.LocalisedArgument>();

        #endregion

        #region Constructors
        /// <summary>
        /// ResetToDefaultValues already builds the summary parts; InitialiseDescription also fills
        /// the name placeholder, which the reset does not.
        /// </summary>
        public FilterFormData(RaceData raceData)
        {
            ResetToDefaultValues(raceData);
            InitialiseDescription();
        }

        /// <summary>
        /// Used by JSON deserialisation; field initialisers still run, so the arrays and event
        /// exist before OnDeserialized builds the summary from the loaded values.
        /// </summary>
        [JsonConstructor]
        public FilterFormData()
        { }
        #endregion

        #region ConvertToFastFiveParamType Functions
        /// <summary>
        /// Turns a finish position into display text: 0 gives "Other", a positive number its
        /// ordinal, and a negative number null, which AppendList then leaves out.
        /// </summary>
        public string ConvertPositionNumberToString(int position)
        {
            if (0 == position)
            {
                return "Other";
            }
            else if (0 < position)
            {
                return HelperFunctions.Ordinal(position);
            }
            return null;
        }
        #endregion

        #region Json Serialized
        /// <summary>
        /// Deep copy by serialising to JSON and reading it back, so only serialised members carry
        /// over; the callback starts with no listeners and OnDeserialized rebuilds the summary.
        /// </summary>
        public FilterFormData Clone()
        {
            return JsonConvert.DeserializeObject<FilterFormData>(JsonConvert.SerializeObject(this));
        }

        /// <summary>
        /// Runs after Newtonsoft has filled the properties; the builders and argument tables are
        /// not in the JSON, so without this a loaded filter would have an empty summary.
        /// </summary>
        [OnDeserialized]
        public void OnDeserialized(StreamingContext context)
        {
            InitialiseDescription();
        }
        #endregion

        #region Filter Details Strings
        /// <summary>
        /// Fills both inputs the summary needs: the name placeholder, and every per-type part plus
        /// the joined string.
        /// </summary>
        void InitialiseDescription()
        {
            RefreshNameParameter();
            BuildAllDetailsDescription();
        }

        /// <summary>
        /// Stores the name with a trailing ": " so it reads as a prefix of the summary, or an empty
        /// string when there is no name.
        /// </summary>
        void RefreshNameParameter()
        {
            //Name
            nonLocalisedArgs[(int)FilterStringParams.FilterName] = string.IsNullOrEmpty(Name) ? "" : Name + ": ";
        }

        /// <summary>
        /// Restores default values from application settings and the active profile, then rebuilds
        /// the summary and raises the callback. It leaves Name, the active flags, TrackRatingCount
        /// and FinishPositionOptionCount as they were, and does not go through FilterChanged, so a
        /// saved name survives a reset.
        /// </summary>
        public void ResetToDefaultValues(RaceData raceData)
        {
            var applicationSettings = GameManager.Instance.ApplicationSettings;
            var activeProfile = ProfileManager.Active;

            //Some defaults depend on the data
            //Resort to application defaults where it is not valid
            DefinitionLength = applicationSettings.LengthDistance;
            DefinitionBarrier = applicationSettings.BarrierWidth;
            DefinitionDistanceUnits = applicationSettings.DefaultDistanceUnit;

            UseBarrierAdjustment = false;

            StartsMax = 0;
            StartsWithinWeeks = 0;
            ToFirstRest = false;
            //When Default - Must be not be set as this will override default to release data where all data is required for filter
            IncludeUnofficialRaces = false;

            MinimumSpeedFigure = 0;
            MaximumSpeedFigure = 150;

            ThisTrackOnly = false;
            Locations = null;
            TrackRatings = null;

            DistanceUnits = activeProfile.GetDefaultDistanceUnit();
            //Ensure distance units is set correctly
            if (false == DistanceUnits.IsValidDistanceUnit())
            {
                // raceData is only read here, when the profile's unit is not valid.
                DistanceUnits = raceData.Distance.DefaultUnit;
            }

            //Must be vanilla for filters to work with 0
            DistanceFrom = 0;
            IsDistanceRelative = false;

            //Default to a prettier range when they are all zeros
            switch (DistanceUnits)
            {
                // Units other than these five leave DistanceTo unchanged; for example Furlong
                // gives the range 0 to 20.
                case DistanceUnits.Metres:
                    DistanceTo = 4000; break;
                case DistanceUnits.Feet:
                    DistanceTo = 4000; break;
                case DistanceUnits.Yard:
                    DistanceTo = 1500; break;
                case DistanceUnits.Furlong:
                    DistanceTo = 20; break;
                case DistanceUnits.Mile:
                    DistanceTo = 3; break;
            }

            FinishPositions = null;
            MarginDifference = 0;
            IsWeightRelative = false;

            WeightUnits = activeProfile.GetDefaultWeightUnit();
            if (false == WeightUnits.IsValidWeightUnit())
            {
                WeightUnits = applicationSettings.DefaultWeightUnit;
            }

            // Only kilograms and pounds set a range; any other unit keeps the previous WeightFrom
            // and WeightTo.
            switch (WeightUnits)
            {
                case WeightUnits.Kilograms:
                    WeightFrom = 50;
                    WeightTo = 90;
                    break;
                case WeightUnits.Pounds:
                    WeightFrom = 100;
                    WeightTo = 200;
                    break;
            }

            // Every value may have changed, so all per-type parts are rebuilt.
            BuildAllDetailsDescription();

            OnFilterUpdatedCallback.Invoke();

        }

        /// <summary>
        /// A type with no entry, a null dictionary or a value outside First to Count - 1 counts as
        /// active, so a filter loaded without flags applies every check.
        /// </summary>
        public bool IsFilterDataTypeActive(FilterDataTypes filterDataType)
        {
            if (filterDataType >= FilterDataTypes.First && filterDataType < FilterDataTypes.Count)
            {
                return (activeFilterData == null) ? true : 
                    false == activeFilterData.ContainsKey(filterDataType.ToString()) ? true : 
                                            activeFilterData[filterDataType.ToString()];
            }
            return true;
        }

        /// <summary>
        /// Shared tail of every value setter: once the values change, the saved name no longer
        /// describes them, so it is cleared before listeners are told.
        /// </summary>
        void FilterChanged()
        {
            if (!string.IsNullOrEmpty(Name))
            {
                Name = null;
                RefreshNameParameter();
            }

            OnFilterUpdatedCallback.Invoke();
        }

        /// <summary>
        /// Adding a missing key as true before comparing means a first call with active = true
        /// stores the flag but neither rebuilds nor raises the event, matching the default-active
        /// rule of IsFilterDataTypeActive. Only an actual change rebuilds the part and calls
        /// FilterChanged.
        /// </summary>
        public void SetFilterDataTypeActive(FilterDataTypes filterDataType, bool active)
        {
            if (filterDataType >= FilterDataTypes.First && filterDataType < FilterDataTypes.Count)
            {
                if (activeFilterData == null)
                {
                    activeFilterData = new Dictionary<string, bool>();
                }
                if (!activeFilterData.ContainsKey(filterDataType.ToString()))
                {
                    activeFilterData.Add(filterDataType.ToString(), true);
                }
                if (activeFilterData[filterDataType.ToString()] != active)
                {
                    activeFilterData[filterDataType.ToString()] = active;
                    // Rebuilding resets this type's exclusion flag, and empties its part when the
                    // type is switched off.
                    BuildDetailsDescription(filterDataType);
                    FilterChanged();
                }

            }
        }

        /// <summary>
        /// Raises the callback directly instead of calling FilterChanged, which would clear the
        /// name again.
        /// </summary>
        public void SetFilterName(string name)
        {
            Name = name;
            RefreshNameParameter();
            OnFilterUpdatedCallback.Invoke();
        }

        /// <summary>
        /// When isDistanceRelative is true, ApplyFilter adds both bounds as offsets to the race
        /// distance.
        /// </summary>
        public void SetDistanceData(float distanceFrom, float distanceTo, bool isDistanceRelative, DistanceUnits distanceUnits)
        {
            this.DistanceFrom = distanceFrom;
            this.DistanceTo = distanceTo;
            this.IsDistanceRelative = isDistanceRelative;
            this.DistanceUnits = distanceUnits;

            BuildDetailsDescription(FilterDataTypes.Distance);
            FilterChanged();
        }


        /// <summary>
        /// The bounds are read in whichever unit is set after this call, so when the unit is kept
        /// they must already be in the current WeightUnits.
        /// </summary>
        public void SetWeightData(float weightFrom, float weightTo, bool relativeWeight, WeightUnits weightUnits = WeightUnits.Unset)
        {
            this.WeightFrom = weightFrom;
            this.WeightTo = weightTo;
            this.IsWeightRelative = relativeWeight;

            //If no valid unit use existing
            if (weightUnits.IsValidWeightUnit())
            {
                this.WeightUnits = weightUnits;
            }

            BuildDetailsDescription(FilterDataTypes.Weight);
            FilterChanged();
        }

        /// <summary>
        /// A threshold of 0 or below turns the margin check off in ApplyFilter and selects the
        /// "all" summary code.
        /// </summary>
        public void SetMarginData(float marginThreshold)
        {
            MarginDifference = marginThreshold;

            BuildDetailsDescription(FilterDataTypes.Margin);
            FilterChanged();
        }

        /// <summary>
        /// null allows every location; an empty array excludes all lines, which the summary flags.
        /// </summary>
        public void SetTrackLocationData(TrackLocation[] trackLocation, bool thisTrackOnly)
        {
            Locations = trackLocation;
            ThisTrackOnly = thisTrackOnly;

            BuildDetailsDescription(FilterDataTypes.TrackLocation);
            FilterChanged();
        }

        /// <summary>
        /// 0 for either count turns that limit off.
        /// </summary>
        public void SetStartSamplesData(int startsMax, int startsWithinWeeks, bool toFirstRest, bool includeUnofficialRaces)
        {
            StartsMax = startsMax;
            StartsWithinWeeks = startsWithinWeeks;
            ToFirstRest = toFirstRest;
            IncludeUnofficialRaces = includeUnofficialRaces;

            BuildDetailsDescription(FilterDataTypes.StartSamples);
            FilterChanged();
        }

        public void SetSpeedFigureData(int minimumSpeedFigure, int maximumSpeedFigure)
        {
            MinimumSpeedFigure = minimumSpeedFigure;
            MaximumSpeedFigure = maximumSpeedFigure;

            BuildDetailsDescription(FilterDataTypes.SpeedFigure);
            FilterChanged();
        }

        /// <summary>
        /// trackConditionCount is the number of available options; a selection of that size is
        /// summarised as all.
        /// </summary>
        public void SetTrackConditionsData(TrackCondition[] trackConditions, int trackConditionCount)
        {
            TrackRatings = trackConditions;
            TrackRatingCount = trackConditionCount;

            BuildDetailsDescription(FilterDataTypes.TrackRating);
            FilterChanged();
        }

        /// <summary>
        /// finishPositionOptionCount is the number of available options; a selection of that size
        /// is summarised as all.
        /// </summary>
        public void SetFinishPositionData(int[] finishPositions, int finishPositionOptionCount)
        {
            FinishPositions = finishPositions;
            FinishPositionOptionCount = finishPositionOptionCount;

            BuildDetailsDescription(FilterDataTypes.FinishPosition);
            FilterChanged();
        }

        /// <summary>
        /// DefinitionLength scales the calculated margin placeholder; DefinitionDistanceUnits is
        /// not changed here.
        /// </summary>
        public void SetDefinitionData(float lengthDefinition, float barrierDefinition)
        {
            DefinitionLength = lengthDefinition;
            DefinitionBarrier = barrierDefinition;
            //Will affect both Margin and Barrier Adjustement
            BuildDetailsDescription(FilterDataTypes.Margin);
            FilterChanged();
        }

        public void SetAnalysisData(bool useBarrierAdjustments)
        {
            UseBarrierAdjustment = useBarrierAdjustments;

            BuildDetailsDescription(FilterDataTypes.BarrierAdjusted);
            FilterChanged();
        }

        #endregion

        #region Apply Filter
        /// <summary>
        /// Tests one form line against each active filter type in a fixed order and returns false
        /// at the first failing check. passesFilter is cleared first and set only just before the
        /// final return, so it matches the result on every path.
        /// </summary>
        public bool ApplyFilter(RaceData raceData, RaceHorse raceHorse, HorseForm horseForm, DateTime previousFormRaceDate, int validStartsCount)
        {

            horseForm.passesFilter = false;

            //Check Distance
            if (IsFilterDataTypeActive(FilterDataTypes.Distance))
            {
                var horseFormDistance = horseForm.Distance.GetDistance(DistanceUnits);
                var raceDataDistance = raceData.Distance.GetDistance(DistanceUnits);

                // Relative bounds are offsets from the race's own distance in the filter's unit.
                // Example: race 1200, DistanceFrom -200 and DistanceTo 200 give 1000 to 1400; both
                // ends are inclusive.
                var distanceFrom = IsDistanceRelative ? raceDataDistance + DistanceFrom : DistanceFrom;
                var distanceTo = IsDistanceRelative ? raceDataDistance + DistanceTo : DistanceTo;

                if (horseFormDistance < distanceFrom || distanceTo < horseFormDistance)
                {
                    return false;
                }
            }

            if (IsFilterDataTypeActive(FilterDataTypes.StartSamples))
            {
                //Starts Max
                if (0 != StartsMax)
                {
                    //If Starts Max is not 0
                    //If Starts Max is less than count we can filter more
                    if (StartsMax <= validStartsCount)
                    {
                        // Example: StartsMax 5 rejects when validStartsCount is 5 and accepts when
                        // it is 4.
                        return false;
                    }
                }

                //Starts within weeks
                if (0 != StartsWithinWeeks)
                {
                    //Passed earliest date, filter
                    DateTime earliestDate = raceData.UserTime.Date.AddDays((-StartsWithinWeeks) * 7);
                    // Example: StartsWithinWeeks 2 puts the cut-off 14 days before the race's user
                    // date; a form line on exactly that day is rejected.
                    if (horseForm.MeetingDate <= earliestDate)
                    {
                        return false;
                    }
                }

                //All starts to be consecutive this time and this race has previous form (within 28days) and this form date is allowed
                if (ToFirstRest && null != raceHorse.Form && raceHorse.Form.Length > 0)
                {
                    //If the First form is not within the past 28days filter as there is no consecutive starts
                    var form1TimeSpan = raceData.Id.MeetingDate - raceHorse.Form[0].MeetingDate;
                    //If form[0] has no valid meeting date it wll fail here too
                    if (GameConstants.DaysForRestShort <= form1TimeSpan.TotalDays)
                    {
                        return false;
                    }
                    //If we make it to here form 1 must be within 28days and could be an error as its difference could be invalid
                    //loop until to this form checking if consecutive, filter when not conse
                    for (int i = 0; i < raceHorse.Form.Length; ++i)
                    {
                        // Only lines listed before this form line are checked, not the gap
                        // recorded on this line itself; if horseForm is not in the array, every
                        // line is checked.
                        if (raceHorse.Form[i] == horseForm)
                        {
                            break;
                        }
                        // A gap of DaysForRestShort days or more on any earlier line breaks the
                        // run of consecutive starts.
                        if (GameConstants.DaysForRestShort <= raceHorse.Form[i].DaysSinceLastRun)
                        {
                            return false;
                        }
                    }
                }

                //Unofficial Barrier Trials
                if (false == IncludeUnofficialRaces)
                {
                    if (horseForm.IsBarrierTrial)
                    {
                        return false;
                    }
                }
            }
            else if (horseForm.IsBarrierTrial)
            {
                //When Start Samples filters are not applied - exclude all barrier trials from original list
                return false;
            }


            //Speed Figures
            if (IsFilterDataTypeActive(FilterDataTypes.SpeedFigure))
            {
                // When the race lacks the speed figure flag, this check lets every form line
                // through; with it, both ends of the range are inclusive.
                if (raceData.HasDataFlag(RaceData.RaceDataFlags.HasSpeedFigure))
                {
                    if ((MinimumSpeedFigure > horseForm.SpeedFigure)
                        || (MaximumSpeedFigure < horseForm.SpeedFigure))
                    {
                        return false;
                    }
                }
            }


            //Track Location/position
            if (IsFilterDataTypeActive(FilterDataTypes.TrackLocation))
            {
                if (ThisTrackOnly)
                {
                    // Tracks are matched by abbreviation only.
                    if (raceData.TrackData.Abbrev != horseForm.Track.Abbrev)
                    {
                        return false;
                    }
                }

                if (null != Locations)
                {
                    // Membership test over the selected locations; an empty array rejects every
                    // line.
                    if (false == Locations.Contains(horseForm.Track.Location))
                    {
                        return false;
                    }
                }
            }

            if (IsFilterDataTypeActive(FilterDataTypes.TrackRating))
            {
                if (null != TrackRatings)
                {
                    // The form line's condition becomes Unknown when IsUknownCondition reports it
                    // against this race's condition flag, so selecting Unknown covers those lines.
                    TrackCondition rating = TrackConditionScaleExtensions.IsUknownCondition(raceData.TrackConditionFlag, horseForm.Course.Condition) ? TrackCondition.Unknown : horseForm.Course.Condition;

                    if (!TrackRatings.Contains(rating))
                    {
                        return false;
                    }
                }
            }


            if (IsFilterDataTypeActive(FilterDataTypes.Margin))
            {
                //Margin bypass must be checked here as it can be if finish position has no data
                if (0 < MarginDifference)
                {
                    // Winners, with finish position 1, are never rejected here, whatever their
                    // margin.
                    if (false == (1 == horseForm.Positions.FinishPos))
                    {
                        if (false == horseForm.Margin.HasValue)
                        {
                            if (false == BypassEmptyData)
                                return false;
                        }
                        else
                        if (MarginDifference < Math.Abs(horseForm.Margin.Value))
                        {
                            // The sign of the margin is ignored. Example: threshold 2 rejects a
                            // margin of -2.5 and keeps 2.0.
                            return false;
                        }
                    }
                }
            }

            //Must be all checked together as Finish position == 0 this is a valid position
            if (IsFilterDataTypeActive(FilterDataTypes.FinishPosition))
            {
                // A null selection, or one with FinishPositionOtherStart or more entries, is
                // treated as no restriction and skipped.
                if (null != FinishPositions && FinishPositions.Length < FinishPositionOtherStart)
                {
                    // A missing finish position becomes 0 and is rejected like any position of 0
                    // or less unless BypassEmptyData is set.
                    int position = horseForm.Positions.FinishPos ?? 0;
                    if (0 >= position)
                    {
                        if (false == BypassEmptyData)
                            return false;
                    }
                    else
                    {
                        // Placings at or above FinishPositionOtherStart pass when that value is
                        // selected. Example: with selection {1, 2, 12}, position 15 passes, 2
                        // passes and 5 fails.
                        if (false == FinishPositions.Contains(FinishPositionOtherStart)
                            || position < FinishPositionOtherStart)
                        {
                            if (false == FinishPositions.Contains(position))
                            {
                                return false;
                            }
                        }
                    }
                }
            }

            //Notes regarding relative wieghts:
            ////  If, for example, the “has” weight was 8.0kg, and “relatives weight” was set to plus-minus 1.0
            ////  the user would be selecting horses with an official weight between 8.0kg +/- 1.0kg — or between 7.0kg and 9.0kg
            if (IsFilterDataTypeActive(FilterDataTypes.Weight))
            {
                // Relative bounds are offsets from the runner's weight in this race, converted to
                // WeightUnits just like the form weight; both ends are inclusive.
                float raceWeight = raceHorse.Weight.GetWeightInUnits(WeightUnits);
                float horseFormWeight = horseForm.Weight.GetWeightInUnits(WeightUnits);

                //Relative weights are converted from relative to result
                float weightFrom = IsWeightRelative ? raceWeight + WeightFrom : WeightFrom;
                float weightTo = IsWeightRelative ? raceWeight + WeightTo : WeightTo;

                if (horseFormWeight < weightFrom || weightTo < horseFormWeight)
                {
                    return false;
                }
            }

            horseForm.passesFilter = true;

            //All data passes filter
            return true;
        }
        #endregion

        #region Details
        /// <summary>
        /// Finds the localised argument for a placeholder index or adds an empty one, so each index
        /// appears at most once and later builds overwrite its StringCode.
        /// </summary>
        BritetoTextLocalisedArgument.LocalisedArgument GetLocalisedArgument(FilterStringParams param)
        {
            BritetoTextLocalisedArgument.LocalisedArgument arg = localisedArguments.Find(x => x.ParameterIndex == (int)param);

            if (arg == null)
            {
                arg = new BritetoTextLocalisedArgument.LocalisedArgument("", (int)param);
                localisedArguments.Add(arg);
            }

            return arg;
        }
        
        /// <summary>
        /// Rebuilds the summary part for one filter type: clears its builder and exclusion flag,
        /// then, only when the type is active, appends string codes chosen from the current values
        /// and refreshes the placeholders they use. Callers rebuilding several types pass false and
        /// join once at the end.
        /// </summary>
        void BuildDetailsDescription(FilterDataTypes filterDataToRefresh, bool rebuildFullString = true)
        {
            //Grab String Builder
            StringBuilder stringBuilder = null;

            int filterDataTypeIndex = (int)filterDataToRefresh;

            if (filterDataToRefresh < FilterDataTypes.Count)
            {
                // Reset before the switch so a type that is now inactive, or no longer excludes
                // everything, drops out of the ExcludeAll check.
                allRacesExcludedArray[filterDataTypeIndex] = false;

                //Initialise if required
                if (detailsStrings[filterDataTypeIndex] == null)
                {
                    detailsStrings[filterDataTypeIndex] = new StringBuilder();
                }
                else
                {
                    //Reset
                    detailsStrings[(int)filterDataToRefresh].Remove(0, detailsStrings[(int)filterDataToRefresh].Length);
                }

                stringBuilder = detailsStrings[(int)filterDataToRefresh];
            }

            if (IsFilterDataTypeActive(filterDataToRefresh))
            {
                switch (filterDataToRefresh)
                {
                    case FilterDataTypes.Distance:

                        GetLocalisedArgument(FilterStringParams.DistanceUnit).StringCode = DistanceUnits.GetLocalisationCode(true);
                        // The lower bound is shown without its sign, so a relative bound of -200
                        // is shown as 200.
                        nonLocalisedArgs[(int)FilterStringParams.DistanceFrom] = Mathf.Abs(DistanceFrom).ToString();
                        nonLocalisedArgs[(int)FilterStringParams.DistanceTo] = DistanceTo.ToString();

                        if (IsDistanceRelative)
                        {
                            // Symmetric offsets such as -100 and 100 use the single-range code;
                            // any other relative pair uses the plus/minus code.
                            if (DistanceFrom == -DistanceTo)
                            {
                                _ = stringBuilder.Append("ui_filter_details_DistanceRelRange");
                            }
                            else
                            {
                                _ = stringBuilder.Append("ui_filter_details_DistanceRelRangePlusMinus");
                            }
                        }
                        else
                        {
                            if (DistanceFrom == DistanceTo)
                            {
                                // A fixed range of 0 to 0 matches only a distance of exactly 0, so
                                // it is flagged as excluding all.
                                if (0 == DistanceFrom)
                                {
                                    allRacesExcludedArray[(int)filterDataToRefresh] = true;
                                    _ = stringBuilder.Append("ui_filter_details_DistanceNone");
                                }
                                else
                                {
                                    // A single fixed distance is written with the placeholder
                                    // format strings directly instead of a string code.
                                    _ = stringBuilder.Append(FilterStringParams.DistanceFrom.GetFormatString() 
                                        + FilterStringParams.DistanceUnit.GetFormatString());
                                }
                            }
                            else
                            {
                                _ = stringBuilder.Append("ui_filter_details_DistanceRange");
                            }
                        }

                        break;
                    case FilterDataTypes.Margin:

                        GetLocalisedArgument(FilterStringParams.DefinitionDistanceUnit).StringCode = DefinitionDistanceUnits.GetLocalisationCode(true);
                        nonLocalisedArgs[(int)FilterStringParams.MarginLength] = MarginDifference.ToString();
                        // Example: MarginDifference 2 with DefinitionLength 2.4 gives 4.8 for the
                        // calculated placeholder.
                        nonLocalisedArgs[(int)FilterStringParams.MarginCalculatedLength] = (MarginDifference * DefinitionLength).ToString();

                        if (0 < MarginDifference)
                        {
                            _ = stringBuilder.Append("ui_filter_details_margin");
                        }
                        else
                        {
                            _ = stringBuilder.Append("ui_filter_details_marginAll");
                        }

                        break;
                    case FilterDataTypes.Weight:

                        GetLocalisedArgument(FilterStringParams.WeightUnit).StringCode = WeightUnits.GetLocalisationCode(true);
                        nonLocalisedArgs[(int)FilterStringParams.WeightFrom] = Mathf.Abs(WeightFrom).ToString();
                        nonLocalisedArgs[(int)FilterStringParams.WeightTo] = WeightTo.ToString();

                        if (!IsWeightRelative)
                        {
                            if (WeightFrom == WeightTo)
                            {
                                _ = stringBuilder.Append(FilterStringParams.WeightTo.GetFormatString() 
                                    + FilterStringParams.WeightUnit.GetFormatString());
                                
                            }
                            else
                            {
                                _ = stringBuilder.Append("ui_filter_details_WeightRange");
                            }
                        }
                        else
                        {
                            // A relative pair with a positive lower offset and a negative upper
                            // offset uses the all-weights code.
                            if (0 < WeightFrom && 0 > WeightTo)
                            {
                                _ = stringBuilder.Append("ui_filter_details_WeightAll");
                            }
                            else
                            {
                                // Symmetric offsets such as -2 and 2 use the single-range code;
                                // other relative pairs use the plus/minus code.
                                if (WeightFrom == -WeightTo)
                                {
                                    _ = stringBuilder.Append("ui_filter_details_WeightRelRange");
                                }
                                else
                                {
                                    _ = stringBuilder.Append("ui_filter_details_WeightRelRangePlusMinus");
                                }
                            }
                        }
                        
                        break;
                    case FilterDataTypes.TrackLocation:

                        if (ThisTrackOnly)
                        {
                            _ = stringBuilder.Append("ui_filter_details_thisTrackOnly");
                        }
                        else
                        {
                            int locationCount = (null == Locations) ? 0 : Locations.Length;
                            // A null array or one with 4 entries is described as all locations.
                            if (null == Locations || 4 == locationCount)
                            {
                                _ = stringBuilder.Append("ui_filter_details_LocationsAll");
                            }
                            else
                            {
                                if (0 == locationCount)
                                {
                                    allRacesExcludedArray[(int)FilterDataTypes.TrackLocation] = true;
                                    _ = stringBuilder.Append("ui_filter_details_LocationsNone");
                                }
                                else
                                {
                                    string[] locations = new string[locationCount];
                                    for (int i = 0; i < locationCount; ++i)
                                    {
                                        locations[i] = Locations[i].GetLocalisationCode(false);
                                    }

                                    // The location codes follow the range code, joined by commas.
                                    _ = stringBuilder.Append("ui_filter_details_LocationsRange" + " ");
                                    AppendList(stringBuilder, locations);
                                }
                            }
                        }

                        break;
                    case FilterDataTypes.StartSamples:

                        nonLocalisedArgs[(int)FilterStringParams.StartsMax] = StartsMax.ToString();
                        // 1 takes the singular code, above 0 the plural code, and 0 or less the
                        // all-starts code; the following parts are joined with ", ".
                        if (1 == StartsMax)
                        {
                            _ = stringBuilder.Append("ui_filter_details_StartSample" + ", ");
                        }
                        else if (0 < StartsMax)
                        {
                            _ = stringBuilder.Append("ui_filter_details_StartSamples" + ", ");
                        }
                        else
                        {
                            _ = stringBuilder.Append("ui_filter_details_StartsAll" + ", ");
                        }

                        nonLocalisedArgs[(int)FilterStringParams.StartsWeeks] = StartsWithinWeeks.ToString();
                        if (1 == StartsWithinWeeks)
                        {
                            _ = stringBuilder.Append("ui_filter_details_StartWeek");
                        }
                        else if (0 < StartsWithinWeeks)
                        {
                            _ = stringBuilder.Append("ui_filter_details_StartWeeks");
                        }
                        else
                        {
                            _ = stringBuilder.Append("ui_filter_details_StartsDatesAll");
                        }

                        if (ToFirstRest)
                        {
                            _ = stringBuilder.Append(", " + "ui_filter_details_StartsFirstRest");
                        }

                        if (IncludeUnofficialRaces)
                        {
                            _ = stringBuilder.Append(", " + "ui_filter_details_StartsUnofficialIncluded");
                        }

                        break;
                    case FilterDataTypes.SpeedFigure:

                        nonLocalisedArgs[(int)FilterStringParams.SpeedFigFrom] = MinimumSpeedFigure.ToString();
                        nonLocalisedArgs[(int)FilterStringParams.SpeedFigTo] = MaximumSpeedFigure.ToString();

                        // No text is appended for speed figures; a 0 to 0 range only raises the
                        // exclusion flag.
                        if (MinimumSpeedFigure == MaximumSpeedFigure && 0 == MinimumSpeedFigure)
                        {
                            allRacesExcludedArray[(int)FilterDataTypes.SpeedFigure] = true;
                        }

                        break;
                    case FilterDataTypes.TrackRating:
                        int locationCount2 = (null == TrackRatings) ? 0 : TrackRatings.Length;
                        // This branch is tested first, so when TrackRatingCount is 0 an empty
                        // selection is described as all rather than none.
                        if (null == TrackRatings || TrackRatingCount == locationCount2)
                        {
                            _ = stringBuilder.Append("ui_filter_details_TrackRatingAll");
                        }
                        else if (0 == locationCount2)
                        {
                            allRacesExcludedArray[(int)FilterDataTypes.TrackRating] = true;
                            _ = stringBuilder.Append("ui_filter_details_TrackRatingNone");
                        }
                        else
                        {
                            string[] ratings = new string[locationCount2];
                            for (int i = 0; i < locationCount2; ++i)
                            {
                                ratings[i] = TrackRatings[i].GetLocalisedCode(true);
                            }

                            _ = stringBuilder.Append("ui_filter_details_TrackRatingRange" + " ");
                            AppendList(stringBuilder, ratings);
                        }
                        break;
                    case FilterDataTypes.FinishPosition:
                        // -1 marks a null selection, which is described as all; 0 entries raise
                        // the exclusion flag; a full selection also reads as all.
                        int positionTypeCount = (null == FinishPositions) ? -1 : FinishPositions.Length;
                        if (0 == positionTypeCount)
                        {
                            allRacesExcludedArray[(int)FilterDataTypes.FinishPosition] = true;
                            _ = stringBuilder.Append("UI_FilterDetails_FinishPosNone");
                        }
                        else if (FinishPositionOptionCount == positionTypeCount || -1 == positionTypeCount)
                        {
                            _ = stringBuilder.Append("UI_FilterDetails_FinishPosAll");
                        }
                        else if (0 < positionTypeCount)
                        {
                            string[] ratings = new string[positionTypeCount];
                            for (int i = 0; i < positionTypeCount; ++i)
                            {
                                // Negative positions convert to null and are left out by
                                // AppendList.
                                ratings[i] = ConvertPositionNumberToString(FinishPositions[i]);
                            }

                            _ = stringBuilder.Append("UI_FilterDetails_FinishPosRange" + " ");
                            AppendList(stringBuilder, ratings);
                        }
                        break;
                    case FilterDataTypes.BarrierAdjusted:
                        if (UseBarrierAdjustment)
                        {
                            _ = stringBuilder.Append("UI_FilterDetails_BarrierAdjusted");
                        }
                        break;
                    default:
                        // Reached only for values without a case, which append nothing.
                        Debug.LogError("Filter Data Type: " + filterDataToRefresh.ToString() + " is not supported");
                        break;
                }
            }

            if (rebuildFullString)
            {
                RebuildFullDetailsDescription();
            }
        }

        /// <summary>
        /// Joins the current parts without rebuilding any of them; if any type is flagged as
        /// excluding everything, the ExcludeAll code comes first.
        /// </summary>
        void RebuildFullDetailsDescription()
        {
            fullDetailsStrings.Remove(0, fullDetailsStrings.Length);

            //All ACTIVE Races Excluded
            bool allRacesExcluded = false;
            for (int i = 0; i < allRacesExcludedArray.Length; ++i)
            {
                if (allRacesExcludedArray[i])
                {
                    allRacesExcluded = true;
                    break;
                }
            }

            if (allRacesExcluded)
            {
                _ = fullDetailsStrings.Append("ui_filter_details_ExcludeAll" + " ");
            }

            // The StringBuilder array is passed as object[]; null and empty parts are skipped, so
            // inactive types add nothing.
            AppendList(fullDetailsStrings, detailsStrings);
        }

        /// <summary>
        /// Rebuilds every type with the join suppressed, then joins once.
        /// </summary>
        void BuildAllDetailsDescription()
        {
            for (int i = (int)FilterDataTypes.First; i < (int)FilterDataTypes.Count; ++i)
            {
                BuildDetailsDescription((FilterDataTypes)i, false);
            }
            //Single operation, rebuild once
            RebuildFullDetailsDescription();
        }

        //Details Strings
        public void UpdateDetailsTextElement(BritetoTextMeshProAddOn textAddon, BritetoTextLocalisedArgument localiedArgComponent, bool showName = true)
        {
            // With showName, the coloured {0} takes nonLocalisedArgs[0], the FilterName
            // placeholder, which is empty when there is no name.
            textAddon.SetText((showName ? "<color=#FFCC00>{0}</color>" : "") + fullDetailsStrings.ToString(), nonLocalisedArgs);

            // Pushes each localised placeholder to the component under its parameter index.
            for (int i = 0; i < localisedArguments.Count; ++i)
            {
                localiedArgComponent.SetLocalisedParameter(localisedArguments[i].StringCode, localisedArguments[i].ParameterIndex);
            }
        }

        /// <summary>
        /// Appends the non-empty string forms of the items, separated by ", ". Example: {"a", null,
        /// "", "b"} appends "a, b"; nothing is added before the first item, so callers add their
        /// own spacing.
        /// </summary>
        void AppendList(StringBuilder stringBuilder, object[] objects)
        {
            bool shouldAddComma = false;

            for (int i = 0; i < objects.Length; ++i)
            {
                if (null != objects[i])
                {
                    string text = objects[i].ToString();
                    if (false == string.IsNullOrEmpty(text))
                    {
                        if (shouldAddComma)
                        {
                            stringBuilder.Append(", ");
                            shouldAddComma = false;
                        }

                        stringBuilder.Append(text);
                        shouldAddComma = true;
                    }
                }
            }
        }
        #endregion

    }
}
