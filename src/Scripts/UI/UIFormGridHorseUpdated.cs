/*
 * Shows one horse's past race form as a row of grid cells, in either a summary view or a packed or
 * weekly timeline. SetEntryData stores the horse and caches the event view whose colour key the
 * summary view reads, so it must run before UpdateDisplay. UpdateDisplay records its arguments and
 * the race, then sends the work to one of two builders. Both builders write every cell through
 * SetFormCell and put a race count in the total text. UpdateGridColors redraws with the last
 * recorded arguments.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Briteto.ContentLibrary;
using Briteto.ContentLibrary.UIModule;

namespace Briteto.VELNETIX
{
    public class UIFormGridHorseUpdated : BritetoBehaviour
    {
        #region Public Variables
        #endregion Public Variables

        #region Private Variables
        /// <summary>
        /// Two background colours that alternate on weekly spacer cells, chosen by whether the cell
        /// index is odd or even.
        /// </summary>
        private static UnityEngine.Color GridColor_Space1 = new UnityEngine.Color(0.09375f, 0.0625f, 0.015625f, 1f);
        private static UnityEngine.Color GridColor_Space2 = new UnityEngine.Color(0.140625f, 0.09375f, 0.0234375f, 1f);
        /// <summary>
        /// Background for trailing cells when there are more cells than form entries to show.
        /// </summary>
        private static UnityEngine.Color GridColor_NoRemainingForm = new UnityEngine.Color(0.0f, 0.0f, 0.0f, 0.5f);

        [Header("Scene Objects")]
        [SerializeField]
        private HorizontalLayoutGroup layoutGroup = null;
        [SerializeField]
        private BritetoTextMeshProAddOn totalRaceText = null;
        /// <summary>
        /// Cells in display order. Its length sets gridLength, and both view builders index it
        /// directly.
        /// </summary>
        public UIFormGridRaceUpdated[] formRow;

        public string[] stringNames;

        /// <summary>
        /// The last arguments given to UpdateDisplay, kept so UpdateGridColors can redraw with the
        /// same settings.
        /// </summary>
        RaceFormViewMode viewTypeUpdate;
        RaceFormDataType dataTypeUpdate ;
        RaceData raceDataUpdate ;
        EventView horseList;
        bool analysedOnlyUpdate;
        #endregion Private Variables

        #region Properties
        private int gridLength
        {
            get { return formRow == null ? 0 : formRow.Length; }
        }

        public RaceHorse RaceHorse { get; private set; }
        public RaceData RaceData { get; private set; }
        #endregion Properties

        #region Methods

        #region Form Row Base Functions
        protected override void OnEnable()
        {
        }

        protected override void OnDisable()
        {
        }
        #endregion

        /// <summary>
        /// Also caches the event view the first time only. Later calls replace the horse but keep
        /// that first cached view.
        /// </summary>
        public void SetEntryData(RaceHorse horse)
        {
            RaceHorse = horse;

            if (null == horseList)
            {
                horseList = SceneGameplay.Instance.ScreenHorseRacing.EventView;

            }
        }

        /// <summary>
        /// Returns the next form index after currentIndex, or totalFormCount when none is left.
        /// With analysedOnly false the loop condition fails after one increment, so the result is
        /// simply currentIndex + 1. With it true the loop steps forward until a form has
        /// passesFilter set, so passing 2 when only index 5 passes returns 5.
        /// </summary>
        private int GetNextValidRace(int currentIndex, int totalFormCount, bool analysedOnly)
        {
            while ((++currentIndex < totalFormCount) && analysedOnly)
            {
                HorseForm horseForm = RaceHorse.Form[currentIndex];
                if (!analysedOnly || horseForm.passesFilter)
                {
                    break;
                }
            }
            return currentIndex;
        }

        public void UpdateDisplay(RaceFormViewMode view, RaceFormDataType dataType, RaceData raceData, bool analysedOnly)
        {
            viewTypeUpdate = view;
            dataTypeUpdate = dataType;
            raceDataUpdate = raceData;

            analysedOnlyUpdate = analysedOnly;

            // Set before the builders run because the packed and weekly builder reads the meeting
            // date from this property, not from its parameter.
            RaceData = raceData;

            if (view == RaceFormViewMode.Summary)
            {
                UpdateDisplayAsSummary(dataType, raceData, analysedOnly);
                return;
            }
            // Packed and Weekly share one builder. The flag picks rest-spell cells for Packed and
            // 7-day spacer cells for Weekly.
            UpdateDisplayAsPackedWeekly(dataType, raceData, analysedOnly, view == RaceFormViewMode.Packed);
        }

        /// <summary>
        /// Groups the horse's form into the colour key's scale buckets and shows one cell per
        /// non-empty bucket, with its count. Needs horseList, so SetEntryData must have been called
        /// first.
        /// </summary>
        void UpdateDisplayAsSummary(RaceFormDataType dataType, RaceData raceData, bool analysedOnly)
        {
            // The colour key gives the scale buckets, the unit for distance and weight values, and
            // the bucket-to-colour mapping.
            var usedColorList = horseList.formGridColorKey;
            Func<HorseForm, float> fromDataCallback;
            switch (dataType)
            {
                case RaceFormDataType.Position:
                    // A missing finish position becomes -1, which then goes through the scale
                    // lookup like any other value.
                    fromDataCallback = (horseform) => horseform.Positions.FinishPos ?? -1;
                    break;
                case RaceFormDataType.Distance:
                    DistanceUnits distanceUnit = (DistanceUnits)usedColorList.ExtraScaleData;
                    fromDataCallback = (horseform) => horseform.Distance.GetDistance(distanceUnit);
                    break;
                case RaceFormDataType.Weight:
                    WeightUnits weightUnit = (WeightUnits)usedColorList.ExtraScaleData;
                    fromDataCallback = (horseform) => horseform.Weight.GetWeightInUnits(weightUnit);
                    break;
                case RaceFormDataType.Condition:
                    fromDataCallback = (horseform) => (float)horseform.Course.Condition;
                    break;
                case RaceFormDataType.TrackLocation:
                    fromDataCallback = (horseform) => (float)horseform.Track.Location;
                    break;
                case RaceFormDataType.Margin:
                    fromDataCallback = (horseform) => horseform.Margin.GetValueOrDefault();
                    break;
                default:
                    Debug.LogError($"Form grid summary view for {dataType.ToString()} has not been implemented!");
                    return;
            }

            int totalFormCount = (RaceHorse != null && RaceHorse.Form != null) ? RaceHorse.Form.Length : 0;
            // Starting from -1 makes the first checked index 0.
            int currentFormIndex = GetNextValidRace(-1, totalFormCount, analysedOnly);

            {
                int colorScaleCount = usedColorList.GetScaleCount();
                int[] viewableFormCount = new int[colorScaleCount];
                int validViewableFormCount = 0;
                while (currentFormIndex < totalFormCount)
                {
                    HorseForm horseform = RaceHorse.Form[currentFormIndex];
                    float rawData = fromDataCallback(horseform);
                    int indexForValue = usedColorList.GetScaleIndexForValue(rawData);
                    // Values the key cannot place are logged and left out of the total.
                    if (indexForValue.IsInRange(0, colorScaleCount))
                    {
                        viewableFormCount[indexForValue]++;
                        validViewableFormCount++;
                    }
                    else
                    {
                        FF7Debug.LogError("Unable to sort Race From data to Key");
                    }
                    currentFormIndex = GetNextValidRace(currentFormIndex, totalFormCount, analysedOnly);
                }

                int totalValue = 0;
                for (int i = 0; i < gridLength; ++i)
                {
                    // With nothing counted, cell 0 shows a gray not-applicable label. Every later
                    // cell is then hidden because all bucket counts are zero.
                    if ((validViewableFormCount == 0) && (i == 0))
                    {
                        formRow[i].gameObject.SetActive(true);
                        SetFormCell(i, false, "ui_NotApplicable", null, UnityEngine.Color.gray, null, totalValue);
                    }
                    else
                    {
                        // Cells past the number of buckets, and buckets with no races, are hidden.
                        if ((i < viewableFormCount.Length) && (viewableFormCount[i] > 0))
                        {
                            int indexForKey = usedColorList.GetColorIndexFromScaleIndex(i);
                            UnityEngine.Color newColor = Singleton<StaticReferences>.Instance.GetOrdinalColorScheme(dataType.GetOrdinalColorScheme(), indexForKey);
                            string i_string = viewableFormCount[i].ToString();

                            // Each cell's layout gets only its own bucket count, not a running
                            // sum. For example, counts {3,0,2} give cell 0 a value of 3, hide cell
                            // 1, and give cell 2 a value of 2.
                            totalValue = viewableFormCount[i];

                            formRow[i].gameObject.SetActive(true);
                            SetFormCell(i, false, i_string, null, newColor,null,totalValue);
                        }
                        else
                        {
                            formRow[i].gameObject.SetActive(false);
                        }
                    }
                }
                totalRaceText.SetText(validViewableFormCount.ToString());
                  
            }
        }

        /// <summary>
        /// Walks the form in array order and fills cells left to right until either runs out. Then
        /// it fills leftover cells and counts any valid races that did not fit.
        /// </summary>
        void UpdateDisplayAsPackedWeekly(RaceFormDataType dataType, RaceData raceData, bool analysedOnly, bool isPacked)
        {
            // The gap for the first form is measured from the current race's meeting. Each later
            // gap is measured from the form handled before it.
            DateTime meetingDate = RaceData.Id.MeetingDate;

            int totalFormCount = (RaceHorse != null && RaceHorse.Form != null) ? RaceHorse.Form.Length : 0;
            int currentFormIndex = 0;
            int viewedFormIndex = 0;
            int totalValidFormCount = 0;
            for (int i = 0; i < gridLength; ++i)
            {
                formRow[i].gameObject.SetActive(true);
            }
            //iterate formData times
            while (currentFormIndex < totalFormCount && viewedFormIndex < gridLength)
            {
                HorseForm currentHorseForm = RaceHorse.Form[currentFormIndex];
                // The gap is cut to whole days.
                int daySinceLastRace = (int)(meetingDate - currentHorseForm.MeetingDate).TotalDays;
                if (isPacked)
                {
                    // In packed mode a gap of at least DaysForRestShort days adds a rest cell
                    // before the race. It is labelled B below DaysForRestMedium, L below
                    // DaysForRestLong, and S otherwise. The rest cell takes a grid slot even if
                    // the race after it is filtered out.
                    if(GameConstants.DaysForRestShort <= daySinceLastRace) 
                    {
                        string daysName = "S";
                        if(daySinceLastRace < GameConstants.DaysForRestMedium)
                        {
                            daysName = "B";
                        }
                        else if(daySinceLastRace < GameConstants.DaysForRestLong)
                        {
                            daysName = "L";
                        }

                        string daysValue = $"{daySinceLastRace}timeUnit_day_short";

                        SetFormCell(viewedFormIndex, true, daysName, daysValue, UnityEngine.Color.grey, new RaceFormCellData(RaceHorse, daySinceLastRace));

                        viewedFormIndex++;
                    
                    }
                    // In packed mode the reference date moves on every form, filtered or not. In
                    // weekly mode it moves only on forms that pass.
                    meetingDate = currentHorseForm.MeetingDate;
                }
                
                if (!analysedOnly || currentHorseForm.passesFilter)
                {
                    if (!isPacked)
                    {
                        // Adds one spacer per extra week. A 20-day gap adds two spacers (20
                        // becomes 13, then 6), then the race cell.
                        while (daySinceLastRace > 7 && viewedFormIndex < gridLength)
                        {
                            int isOdd = viewedFormIndex % 2;
                            SetFormCell(viewedFormIndex, false, null, null, isOdd == 1? GridColor_Space1 : GridColor_Space2);
                            viewedFormIndex++;
                            daySinceLastRace -= 7;
                        }
                        meetingDate = currentHorseForm.MeetingDate;
                    }

                    if (viewedFormIndex < gridLength)
                    {
                        string textValue = null;
                        string extraInfoValue = null;

                        if (currentHorseForm.IsBarrierTrial)
                        {
                            extraInfoValue = "ui_event_trial";
                        }
                        if (!currentHorseForm.Positions.FinishPos.HasValue)
                            Debug.Log("finish Position is null!");
                        int finishPos = currentHorseForm.Positions.FinishPos.GetValueOrDefault();
                        // Only a recorded finish position above zero gets data-type text, a
                        // finish-position colour and cell data. Without the cell data, SetFormCell
                        // would make the cell non-clickable.
                        if(currentHorseForm.Positions.FinishPos.HasValue && finishPos > 0)
                        {
                            switch (dataType)
                            {
                                case RaceFormDataType.Position:
                                    textValue = HelperFunctions.Ordinal(finishPos);
                                    break;
                                case RaceFormDataType.Condition:
                                    textValue = currentHorseForm.Course.Condition.GetLocalisedCode();
                                    break;
                                case RaceFormDataType.Distance:
                                    // Distance and Weight pass these literal format strings as the
                                    // cell text instead of a computed value.
                                    textValue = "{0}";
                                    break;
                                case RaceFormDataType.TrackLocation:
                                    textValue = currentHorseForm.Track.Location.GetLocalisationCode();
                                    break;
                                case RaceFormDataType.Weight:
                                    textValue = "{1}";
                                    break;
                                case RaceFormDataType.Margin:
                                    textValue = currentHorseForm.Margin.ToString();
                                    break;
                            }
                            SetFormCell(viewedFormIndex, true, textValue, extraInfoValue,Singleton<StaticReferences>.Instance.GetOrdinalColorScheme(StaticReferences.OrdinalColorSchemeIdentifier.FinishPositions, finishPos), new RaceFormCellData(RaceHorse, currentHorseForm));
                        }
                        else
                        {
                            // Zero or a missing position is cast to a placing value and shown as
                            // its abbreviation. No cell data is passed, so the cell cannot be
                            // clicked.
                            textValue = ((HorsePlacingValues)finishPos).ToAbbrevString();

                            SetFormCell(viewedFormIndex, true, textValue, null, Singleton<StaticReferences>.Instance.GetOrdinalColorScheme(
                                StaticReferences.OrdinalColorSchemeIdentifier.FinishPositions, finishPos));
                        }
                        
                        viewedFormIndex++;
                    }
                    // Counts passing forms even when the grid is already full and no cell is
                    // written.
                    totalValidFormCount++;
                }
                currentFormIndex++;
            }

            while (viewedFormIndex < gridLength)
            {
                SetFormCell(viewedFormIndex, false, null, null, GridColor_NoRemainingForm);
                viewedFormIndex++;
            }
            // Total valid races
            if (currentFormIndex < totalFormCount)
            {
                currentFormIndex = GetNextValidRace(currentFormIndex - 1, totalFormCount, analysedOnly);
                while (currentFormIndex < totalFormCount)
                {
                    totalValidFormCount++;
                    currentFormIndex = GetNextValidRace(currentFormIndex, totalFormCount, analysedOnly);
                }
            }

            totalRaceText.SetText(totalValidFormCount.ToString());
        }

        /// <summary>
        /// A cell is clickable only if text and cellData are both present, whatever the caller asks
        /// for. A cellValue of -1 is the default for cells that have no count.
        /// </summary>
        void SetFormCell(int rowIndex, bool interactable, string text, string subText, UnityEngine.Color color, RaceFormCellData cellData = null, int cellValue = -1)
        {
            if (string.IsNullOrEmpty(text) || cellData == null)
            {
                interactable = false;
            }

            UIFormGridRaceUpdated row = formRow[rowIndex];
            row.UpdateText(text, subText);
            row.UpdateBGColor(color);
            row.UpdateLayout(cellValue);
            row.SetButtonInteractable(interactable);
            row.SetCellData(cellData);
        }

        public void ButtonFormGridClicked(UIFormGridRace formCell)
        {
            for (int i = 0; i < Singleton<ScreenRacing>.Instance.horseList.horseSummaryPool.Count; i++)
            {
            }
        }

        /// <summary>
        /// Calls UpdateDisplay again with the last stored arguments. It relies on UpdateDisplay
        /// having run at least once.
        /// </summary>
        void UpdateGridColors()
        {
            UpdateDisplay(viewTypeUpdate, dataTypeUpdate, raceDataUpdate, analysedOnlyUpdate);
        }

        #endregion Methods
    }
}
