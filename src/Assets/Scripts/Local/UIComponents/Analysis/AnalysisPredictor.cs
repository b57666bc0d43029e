/*
 * Scores each horse in a race field against a set of weighted predictor fields and shows the
 * scores as rows in a chart. UpdatePredictorField stores the analysed horses and records each
 * field's minimum and maximum over unscratched horses. It then makes sure there is an active row
 * per horse and computes the scores. The weightings component is given RefreshFieldWeightings as
 * its callback, so scores are recomputed when weights change. Rows are reused between races, and
 * scratched horses are moved below the runners in both the data order and the row hierarchy.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using Briteto.ContentLibrary;
using Briteto.ContentLibrary.UIModule;

namespace Briteto.VELNETIX
{
    public class AnalysisPredictor : BritetoBehaviour
    {
        /// <summary>
        /// The member order matters: SortRowOrder casts its int argument straight to this enum, so
        /// 0 is BarrierNo, 1 HorseNo and 2 DisplayedOdds. The member names also form the sort label
        /// key.
        /// </summary>
        private enum SortOrder
        {
            BarrierNo,
            HorseNo,
            DisplayedOdds,
            Count
        }
        [Header("Configuration")]
        [SerializeField]
        private Color activeColor = Color.white;
        [SerializeField]
        private Color noDataColor = Color.white;

        [Header("Prefabs")]
        [SerializeField]
        private PredictorChartRow predictorRowPrefab;

        [Header("Scene Objects")]
        [SerializeField]
        private Transform chartTransformParent;
        [SerializeField]
        private PredictorWeightings predictorWeightings;
        [SerializeField]
        private BritetoTextMeshProAddOn sortTypeText;

        private HorseAnalysisSpreadsheetData[] fieldData = null;
        private List<PredictorChartRow> predictorRows = new List<PredictorChartRow>();

        /// <summary>
        /// Per-field ranges indexed by the PredictorField value, filled by UpdatePredictorField and
        /// used to scale each horse's value into 0 to 1.
        /// </summary>
        private float[] predictorMinimums = new float[(int)PredictorField.Count];
        private float[] predictorMaximums = new float[(int)PredictorField.Count];

        private RaceData selectedRace = null;

        private SortOrder currentSortOrder = SortOrder.BarrierNo;

        protected override void Awake()
        {
            base.Awake();

            // Hands the weightings component the refresh method so a change to any weight rescores
            // every row.
            predictorWeightings.Initialise(RefreshFieldWeightings);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            selectedRace = null;
        }

        public void Reset()
        {
            // Clears the shown percentage on each row without touching the stored data or ranges.
            predictorRows.ForEach(x => { x.ResetPercentage(); });
        }

        public void ClearData()
        {
            // Passing nulls empties fieldData, and the row refresh that follows deactivates every
            // existing row. The list is emptied afterwards, so the next data set instantiates
            // fresh rows instead of reusing these.
            UpdatePredictorField(null, null);
            predictorRows.Clear();
            currentSortOrder = SortOrder.BarrierNo;
        }

        public void UpdatePredictorField(HorseAnalysisSpreadsheetData[] analysedData, RaceData race)
        {
            int barrierIndex = 0;
            selectedRace = race;
            if (analysedData == null)
            {
                fieldData = null;
            }
            else
            {
                fieldData = analysedData;
                // Each field gets its own pass over the horses. Min and max start at the opposite
                // extremes, so the first non-null value sets both.
                for (int fieldIndex = 0; fieldIndex < (int)PredictorField.Count; fieldIndex++)
                {
                    float fieldMin = float.MaxValue;
                    float fieldMax = float.MinValue;
                    for (int horseIndex = 0; horseIndex < fieldData.Length; horseIndex++)
                    {
                        if (!fieldData[horseIndex].Data.RaceHorse.IsScratched)
                        {
                            // barrierIndex is only advanced during the BarrierNumber pass and is
                            // never reset. It gives each unscratched horse its 1-based position
                            // among runners, e.g. horses A, scratched B and C get 1 and 2.
                            if (fieldIndex == (int)PredictorField.BarrierNumber)
                            {
                                barrierIndex++;
                            }
                            float currentVal = fieldData[horseIndex].Data.GetPredictorFieldValue((PredictorField)fieldIndex, barrierIndex);
                            // Values that the field reports as null are left out of the range. If
                            // every value is null, the range stays at MaxValue and MinValue.
                            if (!((PredictorField)fieldIndex).IsNullValue(currentVal))
                            {
                                if (currentVal < fieldMin)
                                {
                                    fieldMin = currentVal;
                                }
                                if (currentVal > fieldMax)
                                {
                                    fieldMax = currentVal;
                                }
                            }
                            // The range is written only after an unscratched horse, so a field
                            // where every horse is scratched keeps the range from the previous
                            // data set.
                            predictorMinimums[fieldIndex] = fieldMin;
                            predictorMaximums[fieldIndex] = fieldMax;
                        }
                    }
                }
            }
            RefreshRowVisibility();
            RefreshFieldWeightings();
        }
        public void RefreshRowVisibility()
        {
            int fieldCount = 0;
            if (fieldData != null)
            {
                fieldCount = fieldData.Length;
            }
            int currentRowCount = predictorRows.Count;
            PredictorChartRow currentRow = null;

            // Runs to the larger of the existing row count and the horse count. This creates
            // missing rows, activates one row per horse, and hides any surplus rows instead of
            // destroying them.
            for (int rowIndex = 0; rowIndex < currentRowCount || rowIndex < fieldCount; rowIndex++)
            {
                currentRow = null;
                if (rowIndex >= currentRowCount)
                {
                    currentRow = predictorRowPrefab.InstantiatePrefab(chartTransformParent);
                    predictorRows.Add(currentRow);
                }
                else
                {
                    currentRow = predictorRows[rowIndex];
                }
                if (rowIndex < fieldCount)
                {
                    if (!currentRow.gameObject.activeSelf)
                    {
                        currentRow.gameObject.SetActive(true);
                    }
                }
                else
                {
                    if (rowIndex < predictorRows.Count && currentRow.gameObject.activeSelf)
                    {
                        currentRow.gameObject.SetActive(false);
                    }
                }
            }

            if (fieldData != null)
            {
                // Rows and horses are paired by index here. Rows whose horse is scratched are
                // pushed to the bottom of the chart parent.
                for (int i = 0; i < predictorRows.Count && i < fieldData.Length; i++)
                {
                    if (fieldData[i].Data.RaceHorse.IsScratched)
                    {
                        predictorRows[i].transform.SetAsLastSibling();
                    }
                }
            }

            if (sortTypeText != null)
            {
                // Builds a localisation key from the enum name, e.g. "ui_SortBy_BarrierNo".
                sortTypeText.SetText("ui_SortBy_" + currentSortOrder.ToString());
            }
        }

        /// <summary>
        /// Overload that takes a slider value so it can serve as a value-changed callback. The
        /// value itself is ignored, because the weights are read back from the weightings
        /// component.
        /// </summary>
        public void RefreshFieldWeightings(float sliderValue)
        {
            RefreshFieldWeightings();
        }

        public void RefreshFieldWeightings()
        {
            if (fieldData != null)
            {
                // Reorders the data to match the current sort. HorseNo parses the program number
                // as an int, so a non-numeric program number throws a FormatException.
                // DisplayedOdds keeps the existing order.
                switch (currentSortOrder)
                {
                    case SortOrder.BarrierNo:
                        fieldData = fieldData.OrderBy(x => x.Data.RaceHorse.BarrierNumber).ToArray();
                        break;
                    case SortOrder.HorseNo:
                        fieldData = fieldData.OrderBy(x => int.Parse(x.Data.RaceHorse.ProgramNumber)).ToArray();
                        break;
                    case SortOrder.DisplayedOdds:
                        break;
                    default:
                        break;
                }

                // OrderBy is a stable sort and false sorts before true, so runners stay in sorted
                // order ahead of the scratched horses.
                fieldData = fieldData.OrderBy(x => x.Data.RaceHorse.IsScratched).ToArray();

                int barrierIndex = 0;
                float totalWeight = predictorWeightings.GetTotalWeight();
                for (int i = 0; i < fieldData.Length; i++)
                {
                    float percentValue = 0f;

                    // Relies on RefreshRowVisibility having already created at least one row per
                    // horse. Row i is given horse i at the end of each pass.
                    PredictorChartRow currentRow = predictorRows[i];
                    if (!fieldData[i].Data.RaceHorse.IsScratched)
                    {
                        HorseAnalysisSpreadsheetData.HorseData currentHorse = fieldData[i].Data;
                        if (totalWeight > 0 && currentHorse != null)
                        {
                            for (int fieldIndex = 0; fieldIndex < (int)PredictorField.Count; fieldIndex++)
                            {
                                PredictorField currentPredictorField = (PredictorField)fieldIndex;
                                float sliderWeight = predictorWeightings.GetWeight(currentPredictorField);

                                // Positions are only renumbered while sorting by barrier. In other
                                // sort orders, each row keeps the index it last received.
                                if (currentPredictorField == PredictorField.BarrierNumber && currentSortOrder == SortOrder.BarrierNo)
                                {
                                    barrierIndex++;
                                    predictorRows[i].barrierNumberIndex = barrierIndex;
                                }
                                if (sliderWeight > 0)
                                {
                                    float horseFieldValue = currentHorse.GetPredictorFieldValue(currentPredictorField, predictorRows[i].barrierNumberIndex);
                                    if (!currentPredictorField.IsNullValue(horseFieldValue))
                                    {
                                        float tempValue = 0f;
                                        // Scales into 0 to 1 across the field, e.g. min 2, max 10,
                                        // value 4 gives 0.25. A lower-is-better field flips this
                                        // to 0.75. If every horse shares one value, the horse
                                        // scores the full 1.
                                        if (predictorMaximums[fieldIndex] != predictorMinimums[fieldIndex])
                                        {
                                            tempValue = (horseFieldValue - predictorMinimums[fieldIndex]) / (predictorMaximums[fieldIndex] - predictorMinimums[fieldIndex]);
                                            if (currentPredictorField.IsLowerBetter())
                                            {
                                                tempValue = (1 - tempValue);
                                            }
                                        }
                                        else
                                        {
                                            tempValue = 1;
                                        }

                                        // Takes the weight's share of the total, e.g. 0.75 with
                                        // weight 3 of a total of 6 adds 0.375 to the horse's
                                        // percentage.
                                        tempValue = (tempValue * sliderWeight) / totalWeight;

                                        percentValue += tempValue;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        currentRow.transform.SetAsLastSibling();
                    }
                    // Scratched horses, and any horse scored while the total weight is zero, are
                    // shown with a percentage of 0.
                    currentRow.SetData(fieldData[i].Data.RaceHorse, selectedRace, percentValue);
                }
            }
        }

        /// <summary>
        /// Finds the smallest and largest positive average time in seconds across entries that have
        /// analysed data. With no such entry, min stays at float.MaxValue and max stays at 0.
        /// </summary>
        private void SortByPredictedWin(List<HorseAnalysisSpreadsheetData> analysedEntryData, out float minValue, out float maxValue)
        {
            minValue = float.MaxValue;
            maxValue = 0.0f;
            for (int i = 0; i < analysedEntryData.Count; ++i)
            {
                var horseData = analysedEntryData[i].Data;
                if (horseData.AnalysedData != null)
                {
                    float timeAvg = (float)horseData.AnalysedData.TimeAverage.TotalSeconds;
                    if (timeAvg < minValue && timeAvg > 0)
                    {
                        minValue = timeAvg;
                    }
                    if (timeAvg > maxValue && timeAvg > 0)
                    {
                        maxValue = timeAvg;
                    }
                }
            }
        }

        public void ShowAllComponents(bool value)
        {

        }

        /// <summary>
        /// Needs fieldData set and at least as many rows as horses, because only the first
        /// fieldData.Length rows are taken and re-sorted. Rows are ordered by the entry each one
        /// was last given.
        /// </summary>
        public void SortRowOrder(int n)
        {
            List<PredictorChartRow> sortedPredictionRows = predictorRows.GetRange(0, fieldData.Length);

            currentSortOrder = (SortOrder)n;
            switch (currentSortOrder)
            {
                case SortOrder.BarrierNo:
                    sortedPredictionRows = sortedPredictionRows.OrderBy(x => x.selectedEntry.BarrierNumber).ToList();
                    break;
                case SortOrder.HorseNo:
                    sortedPredictionRows = sortedPredictionRows.OrderBy(x => int.Parse(x.selectedEntry.ProgramNumber)).ToList();
                    break;
                case SortOrder.DisplayedOdds:
                    break;
                default:
                    break;
            }

            if (sortTypeText != null)
            {
                sortTypeText.SetText("ui_SortBy_" + currentSortOrder.ToString());
            }


            int totalIgnoreWeight = 0;

            // Each step either moves past a runner or moves the scratched row at the current
            // position to the end. After one step per horse, scratched rows sit last in their
            // original relative order, e.g. A, S, B becomes A, B, S.
            for (int i = 0; i < fieldData.Length; i++)
            {
                PredictorChartRow row = sortedPredictionRows[totalIgnoreWeight];
                if (row.selectedEntry.IsScratched)
                {
                    sortedPredictionRows.RemoveAt(totalIgnoreWeight);
                    sortedPredictionRows.Add(row);
                    row.transform.SetSiblingIndex(fieldData.Length - 1);
                }
                else
                {
                    totalIgnoreWeight++;
                }
            }

            // The row list becomes the sorted subset, so any surplus hidden rows beyond the horse
            // count are no longer tracked afterwards.
            predictorRows = sortedPredictionRows;

            int scratchTracker = 0;
            // Rewrites the sibling indices from 0 so the on-screen order matches the sorted list.
            for (int i = 0; i < sortedPredictionRows.Count; i++)
            {
                sortedPredictionRows[i].transform.SetSiblingIndex(scratchTracker++);
            }
        }
    }
}
