/*
 * Shows one race entry as a chart row: barrier number, name with win percentage, and program
 * number on a badge coloured by bracket. It also shows a bar whose right anchor animates toward
 * the win chance. SetData binds the row to an entry and a race and subscribes to that race's
 * flagged-horse changes. Those changes refresh the selection overlay, the toggle button and the
 * scratched colours. The subscription moves with each rebind and is dropped in OnDestroy.
 * ToggleEntrySelected asks the entry to flip its selection for the bound race.
 */
using Briteto.ContentLibrary;
using Briteto.ContentLibrary.UIModule;
using UnityEngine;
using UnityEngine.UI;

using Button = UnityEngine.UI.Button;

namespace Briteto.VELNETIX
{
    public class PredictorChartRow : BritetoBehaviour
    {
        [Header("Configuration")]
        [SerializeField]
        private Color activeColor = Color.white;
        [SerializeField]
        private Color noDataColor = Color.white;
        [SerializeField]
        private Color scratchedColor = Color.white;

        [Header("Selected Display")]
        [SerializeField]
        private CanvasGroup selectedCanvas;
        [SerializeField]
        private Button toggleSelectionButton;

        [Header("SceneObjects")]
        [SerializeField]
        private BritetoTextMeshProAddOn barrierNumberText;
        [SerializeField]
        private BritetoTextMeshProAddOn entryNameText;
        [SerializeField]
        private BritetoTextMeshProAddOn entryNumberText;
        [SerializeField]
        private Image entryNumberBg;
        [SerializeField]
        private RectTransform winPercentageTransform;
        [SerializeField]
        private Image backgroundImage;
        [SerializeField]
        private BritetoTextMeshProAddOn noDataText;
        [SerializeField]
        private BritetoTextMeshProAddOn scratchedText;

        private RaceData selectedRace = null;
        public RaceHorse selectedEntry = null;

        public int barrierNumberIndex = 0;

        private Coroutine transitionRoutine = null;
        /// <summary>
        /// Lowest anchorMax.x of the bar, so win chances 0..1 map onto 0.25..1 of the row width.
        /// </summary>
        private const float percentMinRange = 0.25f;

        protected override void Awake()
        {
            // Starts the bar at minimum width, so the first SetData animates up from there.
            ResetPercentage();
        }

        protected override void OnDestroy()
        {
            if (selectedRace != null)
            {
                selectedRace.UnsubscribeToFlaggedHorseChanges(RefreshEntrySelection);
            }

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
            // Unsubscribes from the previous race first, so a reused row no longer refreshes on
            // that race's changes.
            if (selectedRace != null)
            {
                selectedRace.UnsubscribeToFlaggedHorseChanges(RefreshEntrySelection);
            }
            selectedEntry = entry;
            selectedRace = race;
            if (selectedRace != null)
            {
                selectedRace.SubscribeToFlaggedHorseChanges(RefreshEntrySelection);
            }
            
            // Applies the current selection and scratched state now instead of waiting for the
            // next change event.
            RefreshEntrySelection();

            barrierNumberText.SetText(selectedEntry.BarrierNumber + ".");
            Color tempColor = Color.white;
            int bracketOrHorseNumber = selectedEntry.HorseNumber;
            // A bracket number takes precedence over the horse number when picking the badge
            // colour.
            if (selectedEntry.BracketNumber.HasValue)
            {
                bracketOrHorseNumber = selectedEntry.BracketNumber.Value;
            }
            tempColor = StaticReferences.Instance.GetOrdinalColorScheme(StaticReferences.OrdinalColorSchemeIdentifier.BracketColor, bracketOrHorseNumber);
            // A fully transparent scheme colour falls back to white so the badge stays visible.
            if (tempColor.a == 0)
            {
                tempColor = Color.white;
            }
            entryNameText.SetText($"{selectedEntry.Name} ({winPercent:P1})");
            entryNumberText.SetText($"{selectedEntry.ProgramNumber}");
            // Passes the badge's current alpha along with the new colour.
            entryNumberBg.SetColor(tempColor, entryNumberBg.color.a);
            // Maps the win chance onto the bar range, e.g. 0.4 * 0.75 + 0.25 = 0.55, 0 gives 0.25,
            // 1 gives 1.
            float targetPercent = (winPercent * (1 - percentMinRange)) + percentMinRange;
            // Stops any running bar animation so two transitions don't write the same anchor at
            // once.
            if (transitionRoutine != null)
            {
                TransitionManager.StopTransition(transitionRoutine);
            }
            // Animates anchorMax.x from its current value to the target over one second; the
            // lambda keeps anchorMax.y unchanged on each step.
            transitionRoutine = TransitionManager.StartTransition(newAnchorMax => { Vector2 newVector = new Vector2((float)newAnchorMax, winPercentageTransform.anchorMax.y); winPercentageTransform.anchorMax = newVector; }, new object[] { winPercentageTransform.anchorMax.x, targetPercent }, 1f, TransitionManager.TransitionSmooth, 1, 0.1f, null);
        }

        public void ToggleEntrySelected()
        {
            if(selectedRace != null && selectedEntry != null)
            {
                bool before = selectedEntry.Selected;

                selectedEntry.SelectHorse(!before, selectedRace);
            }
        }


        /// <summary>
        /// Only reached through RefreshEntrySelection, which has already checked that selectedEntry
        /// is set.
        /// </summary>
        private void RefreshColors()
        {
            if (backgroundImage != null)
            {
                if (selectedEntry.IsScratched)
                {
                    backgroundImage.color = scratchedColor;
                }
                else
                {
                    backgroundImage.color = activeColor;
                }
                
            }
            
            if (noDataText != null)
            {
                // This row never shows the no-data text once it has an entry.
                noDataText.gameObject.SetActive(false);
            }
            if (scratchedText != null)
            {
                scratchedText.gameObject.SetActive(selectedEntry.IsScratched);
            }
        }

        private void RefreshEntrySelection()
        {
            if (!ReferenceEquals(selectedEntry, null))
            {
                selectedCanvas.SetCanvasVisible(selectedEntry.Selected);
                // Scratched entries cannot be toggled into or out of selection.
                toggleSelectionButton.interactable = !selectedEntry.IsScratched;
                RefreshColors();
            }
        }
    }
}
