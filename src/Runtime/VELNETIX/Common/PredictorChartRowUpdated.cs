/*
 * Shows one horse's predicted win chance as a percentage label and as a bar whose width follows
 * its anchorMax x. SetData stores the horse and race and animates the bar; ToggleEntrySelected
 * later uses both to flip the horse's selection.
 */
using UnityEngine;
using Briteto.ContentLibrary;
using Briteto.ContentLibrary.UIModule;

namespace Briteto.VELNETIX
{
    public class PredictorChartRowUpdated : BritetoBehaviour
    {
        /// <summary>
        /// The percentage of the graph that is the min percentage
        /// </summary>
        const float percentMinRange = 0.25f;

        #region SERIALIZE FIELDS
        [Header("SceneObjects")]
        [SerializeField]
        RectTransform winPercentageTransform;
        [SerializeField]
        BritetoTextMeshProAddOn predictedPercentageText;
        #endregion

        RaceData selectedRace;
        public RaceHorse selectedEntry;

        Coroutine transitionRoutine = null;

        protected override void Awake()
        {
            // The bar starts at percentMinRange, a quarter of the parent's width.
            ResetPercentage();
        }

        protected override void OnDestroy()
        {
            selectedRace = null;
            selectedEntry = null;

            base.OnDestroy();
        }

        public void ResetPercentage()
        {
            winPercentageTransform.anchorMax = new Vector2(percentMinRange, winPercentageTransform.anchorMax.y);
        }

        public void SetData(RaceHorse entry, RaceData race, float winPercent)
        {
            selectedEntry = entry;
            selectedRace = race;

            // Scratched horses and inactive rows keep their current bar and text.
            if (!selectedEntry.IsScratched && isActiveAndEnabled)
            {
                UpdateWinPercentageValue(winPercent);
            }
        }

        /// <summary>
        /// winPercent is a fraction: 0.4 shows as 40 percent through "P0" and moves the bar's right
        /// anchor to 0.4 of the parent's width. Any running animation is stopped, and the new one
        /// starts from the bar's current anchor and runs over 0.5 with smooth easing.
        /// </summary>
        public void UpdateWinPercentageValue(float winPercent)
        {
            SetPredictorText(winPercent.ToString("P0"));

            if (transitionRoutine != null)
                TransitionManager.StopTransition(transitionRoutine);

            Vector2 startMaxAnchor = winPercentageTransform.anchorMax;
            Vector2 desiredMaxAnchor = new Vector2(winPercent, startMaxAnchor.y);

            transitionRoutine = TransitionManager.StartTransition((lerp) =>
            {
                winPercentageTransform.anchorMax = Vector2.Lerp(startMaxAnchor, desiredMaxAnchor, (float)lerp);
            },
            new object[] { 0f, 1f }, 0.5f, TransitionManager.TransitionSmooth);

        }

        private void SetPredictorText(string percentage)
        {
            // Null or empty text leaves the current label unchanged.
            if(predictedPercentageText != null && !string.IsNullOrEmpty(percentage))
            {
                predictedPercentageText.SetText(percentage, false);
            }
        }

        public void ToggleEntrySelected()
        {
            // Does nothing until SetData has supplied both horse and race.
            if (selectedRace != null && selectedEntry != null)
            {
                bool tempSelected = selectedEntry.Selected;
                selectedEntry.SelectHorse(!tempSelected, selectedRace, true);
            }
        }
    }
}
