/*
 * Wraps a UI slider as a 0–1 weight for one predictor field and shows that weight as a
 * whole-number percentage label. Awake fixes the slider range and registers the label refresh on
 * value changes. Other code reads the weight through PredictorWeighting or adds its own listener
 * with AddWeightingChangedCallback.
 */
using Briteto.ContentLibrary.UIModule;
using UnityEngine;
using UnityEngine.UI;
using Slider = UnityEngine.UI.Slider;

namespace Briteto.VELNETIX
{
    public class AnalysisPredictorWeightSlider : BritetoBehaviour
    {
        [SerializeField]
        private PredictorField predictorField = PredictorField.Count;
        [SerializeField]
        private Slider weightingSlider;
        [SerializeField]
        private BritetoTextMeshProAddOn percentageText;

        public PredictorField PredictorField { get { return predictorField; } }
        public float PredictorWeighting { get { return weightingSlider.value; } }

        protected override void Awake()
        {
            base.Awake();

            if (weightingSlider != null)
            {
                // With the range fixed to 0..1, "P0" formatting shows 0% to 100%, for example 0.42
                // shows "42%".
                weightingSlider.minValue = 0f;
                weightingSlider.maxValue = 1f;

                weightingSlider.onValueChanged.AddListener(RefreshPercentText);
            }
            else
            {
                Debug.LogError("Weighting slider Missing from " + name);
            }

            if (percentageText != null)
            {
                // Sets the label once from the serialized starting value, since the change event
                // only fires on later moves.
                RefreshPercentText(weightingSlider.value);
            }
            else
            {
                Debug.LogError("Percentage Text Missing from " + name);
            }
        }

        public void AddWeightingChangedCallback(UnityEngine.Events.UnityAction<float> sliderValuesChangedCallback)
        {
            weightingSlider.onValueChanged.AddListener(sliderValuesChangedCallback);
        }

        private void RefreshPercentText(float newValue)
        {
            // Reads the slider directly rather than the argument, so the initial call from Awake
            // and event calls give the same text.
            percentageText.SetText(weightingSlider.value.ToString("P0"));
        }
    }
}
