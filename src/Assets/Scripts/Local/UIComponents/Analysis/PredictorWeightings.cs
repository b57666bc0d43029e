/*
 * Holds the predictor weight sliders of the analysis view, plus helpers that describe how each
 * predictor field ranks. GetWeight finds the slider for one field, and GetTotalWeight sums every
 * slider. Initialise forwards one change callback to all sliders and expects the array to be
 * assigned.
 */
using System;
using UnityEngine;

namespace Briteto.VELNETIX
{
    public static class PredictorFieldExtensions
    {
        /// <summary>
        /// Barrier number and both odds fields rank better when smaller; every other field ranks
        /// better when larger.
        /// </summary>
        public static bool IsLowerBetter(this PredictorField field)
        {
            switch (field)
            {
                case PredictorField.BarrierNumber: return true;
                case PredictorField.CumulativeOdds: return true;
                case PredictorField.DisplayedOdds: return true;
                default: return false;
            }
            
        }

        public static bool IsNullValue(this PredictorField field, float nullValue)
        {
            // The field argument is not used: a value of exactly zero counts as null for every
            // field.
            return nullValue == 0;
        }
    }
    public class PredictorWeightings : BritetoBehaviour
    {
        [Header("Scene Objects")]
        [SerializeField]
        private AnalysisPredictorWeightSlider[] weightingSliders;

        public float GetWeight(PredictorField field)
        {
            if (weightingSliders != null)
            {
                // Takes the first slider bound to the field; a missing array or a missing slider
                // gives weight 0.
                AnalysisPredictorWeightSlider sliderForField = Array.Find(weightingSliders, x => x.PredictorField == field);
                if (sliderForField != null)
                {
                    return sliderForField.PredictorWeighting;
                }
            }
            return 0;
        }

        public void Initialise(UnityEngine.Events.UnityAction<float> sliderValuesChangedCallback)
        {
            for (int i = 0; i < weightingSliders.Length; i++)
            {
                weightingSliders[i].AddWeightingChangedCallback(sliderValuesChangedCallback);
            }
        }

        public float GetTotalWeight()
        {
            float total = 0f;

            // Sums raw slider values, so the total ranges from 0 to the slider count, e.g. 0.5 +
            // 0.25 + 1 = 1.75.
            for (int i = 0; i < weightingSliders.Length; i++)
            {
               total += weightingSliders[i].PredictorWeighting;
            }

            return total;
        }
    }
}
