/*
 * A button for one runner in a race. It shows the horse's number or short name, its silk, and its
 * odds or scratched state, and it syncs a selected icon with the horse's Selected flag. Initialise
 * binds the horse and race, clears old click listeners, and subscribes to the race's flagged-horse
 * changes. ClearFlaggingCallback removes that subscription. The other methods read
 * activeRaceHorse, so Initialise must run first.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Briteto.ContentLibrary.UIModule;
using Briteto.ContentLibrary;

using UnityEngine.EventSystems;
using Rewired;

namespace Briteto.VELNETIX
{
    public class UIFormHorseButtonUpdated : BritetoBehaviour
    {
        public RaceHorse activeRaceHorse { get; private set; }
        public RaceData activeRaceData { get; private set; }
        public int CurrentHorseNumber { get; private set; }

        #region Private Fields


        [Header("Scene Objects")]
        [SerializeField]
        private Button button = null;
        [SerializeField]
        private Image selectedIcon = null;
        [SerializeField]
        private HorseSilk silk = null;

        [SerializeField]
        private BritetoTextMeshProAddOn horseNumber = null;
        [SerializeField]
        private HorseNumberPanel bracketColoring = null;
        [SerializeField]
        private BritetoTextMeshProAddOn buttonText = null;
        [SerializeField]
        private ToggleButtonGraphic buttonToggle = null;
        [SerializeField]
        private CanvasGroup canvasGroup = null;
        #endregion Private Fields

        /// <summary>
        /// flagSelectedHorse makes SetSelected flag the horse on the race. flagIfHighlighted
        /// instead leaves flagging to ButtonEvent_FlagIfHighlighted.
        /// </summary>
        [SerializeField]
        private bool flagSelectedHorse = false;
        [SerializeField]
        private bool flagIfHighlighted = false;
        bool canDisplayOdds = false;
        bool canSelectScratched = false;
        bool isScratched = false;
        bool isSelected = false;
        bool isFlagged = false;

        /// <summary>
        /// A scratched horse takes priority over odds. An unscratched horse shows odds only when
        /// showOdds is set; otherwise the text is cleared. The callback receives buttonIndex, so a
        /// shared handler can tell the buttons apart.
        /// </summary>
        public void Initialise(RaceHorse horseData, RaceData raceData, bool showOdds, bool canSelectScratched, int buttonIndex = 0, Action<int> callback = null)
        {
            if (string.IsNullOrEmpty(horseData.ProgramNumber))
            {
                horseNumber.SetText(horseData.ShortName);
            }
            else
            {
                horseNumber.SetText(horseData.GetDisplayNumber());
            }
            
            activeRaceData = raceData;
            activeRaceHorse = horseData;
            CurrentHorseNumber = horseData.HorseNumber;
            button.interactable = true;
            canDisplayOdds = false;
            this.canSelectScratched = canSelectScratched;
            isScratched = false;
            if (horseData.IsScratched)
            {
                this.SetScratched();
            }
            else if (showOdds)
            {
                canDisplayOdds = true;
                buttonText.ShouldLocalise = false;
                this.SetOdds(horseData.EntryOdds);
            }
            else
            {
                buttonText.ShouldLocalise = false;
                buttonText.SetText(string.Empty);
            }
            RefreshSelected();

            silk.SetSilk(horseData);

            bracketColoring.RefreshHorseNumberDisplay(activeRaceHorse);

            // Clears earlier listeners so a reused button does not fire old callbacks as well as
            // the new one.
            button.onClick.RemoveAllListeners();
            if (callback != null)
            {
                button.onClick.AddListener(() =>
                {
                    callback(buttonIndex);
                });
            }
            SetFlaggingCallback();
        }

        public void SetFlaggingCallback()
        {
            // Unsubscribes first so repeated calls leave only one RefreshSelected subscription.
            ClearFlaggingCallback();
            if (activeRaceData != null)
            {
                activeRaceData.SubscribeToFlaggedHorseChanges(RefreshSelected, false);
            }
        }

        public void ClearFlaggingCallback()
        {
            if (activeRaceData != null)
            {
                activeRaceData.UnsubscribeToFlaggedHorseChanges(RefreshSelected);
            }
        }

        /// <summary>
        /// Returns true only when this call newly marks the horse as scratched, in which case odds
        /// are not shown. Odds text changes only if odds display was enabled in Initialise and the
        /// horse is not already scratched. A missing or non-positive Top1 shows "-".
        /// </summary>
        public bool SetOdds(EntryOdds odds, bool scratched = false)
        {

            if (scratched && isScratched != scratched)
            {
                this.SetScratched();
                return true;
            }

            if (canDisplayOdds && !isScratched)
            {
                if (odds != null && odds.Top1 > 0.0f)
                {
                    buttonText.SetText(odds.Top1.ToString());
                }
                else
                {
                    buttonText.SetText("-");
                }
            }
            return false;
        }

        public void SetScratched()
        {
            isScratched = true;
            buttonText.ShouldLocalise = true;
            buttonText.SetText("ui_Scratched_short");
            // A scratched button stays clickable only when Initialise allowed selecting scratched
            // horses.
            button.interactable = canSelectScratched;
        }

        public void ToggleSelected()
        {
            // Syncs the local state with the horse's flag first, so the toggle always flips the
            // horse's current state.
            isSelected = activeRaceHorse.Selected;
            this.SetSelected(!isSelected);
        }

        public void SetSelected(bool selected)
        {
            
            // Does nothing when the state is unchanged, so the horse is never flagged twice with
            // the same value.
            if (isSelected != selected)
            {
                isSelected = selected;
                if(buttonToggle != null)
                {
                    if (isSelected)
                    {
                        buttonToggle.SetButtonActive();
                    }
                    else
                    {
                        buttonToggle.SetButtonInactive();
                    }
                }

                if (flagSelectedHorse && !flagIfHighlighted && activeRaceHorse != null)
                {
                    activeRaceHorse.SelectHorse(isSelected, activeRaceData);
                }
            }
        }

        private void FlagHorseIfHightlighted(bool flagHorse)
        {
            isFlagged = flagHorse;
            if(flagIfHighlighted && activeRaceHorse != null)
            {
                activeRaceHorse.SelectHorse(isFlagged, activeRaceData);
            }
        }

        public void RefreshSelected()
        {
            if(selectedIcon != null)
            {
                // The icon follows the horse's own flag, not the button's local selected state.
                // That way flag changes made elsewhere, delivered through the subscription, show
                // up here.
                selectedIcon.enabled = activeRaceHorse.Selected;
            }
        }

        #region Methods

        #region Inherited
        /// <summary>
        /// Only acts while the button is selected. It then flips the horse's current flag through
        /// FlagHorseIfHightlighted, which applies it only when flagIfHighlighted is set.
        /// </summary>
        public void ButtonEvent_FlagIfHighlighted()
        {
            isFlagged =  activeRaceHorse.Selected;
            if (isSelected)
            {
                FlagHorseIfHightlighted(!isFlagged);
            }
        }
        #endregion

        public void SetCanvasActive(bool active)
        {
            if (canvasGroup != null)
            {
                canvasGroup.SetCanvasActive(active);
            }
        }
        #endregion Methods
    }
}
