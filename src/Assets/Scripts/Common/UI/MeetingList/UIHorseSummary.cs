/*
 * Drives one horse row in a race meeting list, binding a RaceData and RaceHorse pair to text,
 * colours, a selection icon and a set of mode-specific element groups. SetEntryData stores the
 * pair, subscribes RefreshEntrySelection to the race's flagged-horse changes, fills the labels and
 * colours, and then starts the row in straight-bet mode. A small state machine switches between
 * straight-bet, exotic-bet, form-grid and scratched states, each of which shows its own
 * GameObjects on enter and hides them on exit. Mode requests go through ChangeToNonScratchedState,
 * which diverts a scratched horse into the scratched state and remembers the requested state for
 * later. Button handlers forward clicks to the callback given to Initialise, so Initialise must
 * run before any button can be pressed.
 */
using System;
using TMPro;
using Briteto.ContentLibrary;
using Briteto.ContentLibrary.LocalisationModule;
using Briteto.ContentLibrary.UIModule;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
    /// <summary>
    /// Represents an entry on the Meeting Event entry list
    /// </summary>
    [Obsolete]
    public class UIHorseSummary : BritetoBehaviour
    {
        /// <summary>
        /// Tells the owner of the row which action was clicked; it is passed to the callback
        /// together with the row itself.
        /// </summary>
        public enum EventType { None, HorseForm, Graph, StraightBetPlaced, Builder, ShowEntryDetails, HorseFormCell }
        [Header("Selected Toggle")]
        [SerializeField]
        private CanvasGroup selectedIconCanvas;
        [SerializeField]
        private Button selectedToggleButton;

        [Header("Entry Information Elements")]
        [SerializeField]
        private BritetoTextMeshProAddOn nameText;
        [SerializeField]
        private BritetoTextMeshProAddOn barrierNumberText;
        [SerializeField]
        private BritetoTextMeshProAddOn subInformationText;

        [SerializeField]
        private Image entryBracketColor;
        [SerializeField]
        private Image silkIcon;
        [SerializeField]
        private Image fluctuationsImage;

        [Header("State Specific Elements")]
        [SerializeField]
        private GameObject[] straightBetElements;
        [SerializeField]
        private GameObject[] exoticBetElements;
        [SerializeField]
        private UIFormGridHorse formGridController;
        [SerializeField]
        private GameObject[] scratchedElements;

        [Header("Exotic Bet Elements")]
        [SerializeField]
        private CanvasGroup[] exoticBetsGroupCanvas;
        [SerializeField]
        private CanvasGroup[] exoticBetsCheckedCanvas;

        [Header("Status Style and Colorable Elements")]
        [SerializeField]
        private Image[] ColorableEventStatusImages;
        [SerializeField]
        private Image[] ColourableHorsePlacingImages;
        [SerializeField]
        private BritetoTextMeshProAddOn[] ColourableForegroundTextElements;
        [SerializeField]
        private Color normalColor = Color.white;
        [SerializeField]
        private Color ClosedBarColor = Color.white;
        [SerializeField]
        private Color ScratchedColor = Color.white;
        [SerializeField]
        private Button horseDetailsButton;
        [SerializeField]
        private GameObject horseSelectedToggleButton;

        /// <summary>
        /// Set by Initialise and invoked by the ButtonEvent handlers and PlaceStraightBet; the
        /// ButtonEvent handlers call it without a null check.
        /// </summary>
        private Action<UIHorseSummary, EventType> buttonClickCallback;

        // State Machine
        private StateMachine stateMachine;
        /// <summary>
        /// Built once in Awake and reused for every horse bound to this row, so each state's enter
        /// and exit handlers run against whatever horse is currently active.
        /// </summary>
        private State stateStraightBets, stateExoticBets, stateFormGrid, stateScratched;
        /// <summary>
        /// Parameters captured before a state change so that the matching enter handler can read
        /// them, because State callbacks receive only the StateMachine.
        /// </summary>
        private BetType currentExoticBetType;
        private UIFormGridHorse.FormGridDataView currectFormGridView;
        private UIFormGridHorse.FormGridDataType currectFormGridDataType;
        private bool currentFormGridAnalysedOnly;

        /// <summary>
        /// One flag per exotic group, so a group index must be between 0 and 3 and must also index
        /// exoticBetsCheckedCanvas.
        /// </summary>
        private bool[] isExoticBetSlotSelected = new bool[4];
        private bool singleOddsShowWin = true;
        /// <summary>
        /// The state to return to when the scratched state is left; it is null when the row is not
        /// scratched or nothing is pending.
        /// </summary>
        private State scratchedExitState;

        // Properties.
        public string HorseName { get { return ActiveRaceHorse != null ? ActiveRaceHorse.Name : string.Empty; } }
        /// <summary>
        /// Returns -1 when no horse is bound, so callers can tell an empty row from a real horse
        /// number.
        /// </summary>
        public int TabNo { get { return ActiveRaceHorse != null ? ActiveRaceHorse.HorseNumber : -1; } }
        public string ProgramNumber { get { return ActiveRaceHorse != null ? ActiveRaceHorse.ProgramNumber : string.Empty; } }
        public float BarrierNo { get { return ActiveRaceHorse == null ? -1 : ActiveRaceHorse.BarrierNumber; } }
        /// <summary>
        /// Returns -1 both when no horse is bound and when the horse has no weight object.
        /// </summary>
        public float Weight { get { return ActiveRaceHorse != null && ActiveRaceHorse.Weight != null ? ActiveRaceHorse.Weight.Total : -1.0f; } }
        public string JockeyName { get { if (subInformationText == null) return ""; return ActiveRaceHorse.Jockey == null ? "" : ActiveRaceHorse.Jockey.Surname; } }
        /// <summary>
        /// Top1 is read as the win price and Top3 as the place price; both read as 0 when there is
        /// no horse or no odds.
        /// </summary>
        public float OddsSlot1Win { get { return (ActiveRaceHorse != null && ActiveRaceHorse.EntryOdds != null) ? ActiveRaceHorse.EntryOdds.Top1 : 0.0F; } }
        public float OddsSlot1Place { get { return (ActiveRaceHorse != null && ActiveRaceHorse.EntryOdds != null) ? ActiveRaceHorse.EntryOdds.Top3 : 0.0F; } }
        public float OddsSlot2Win { get { return 0.0F; } }
        public float OddsSlot2Place { get { return 0.0F; } }
        public RaceHorse ActiveRaceHorse { get; private set; }
        public RaceData ActiveRaceData { get; private set; }
        /// <summary>
        /// Reflects the last value passed to SetEntryData or SetSingleOddsDisplayedMode.
        /// </summary>
        public bool IsTogglableOddsWin { get { return singleOddsShowWin; } }

        /// <summary>
        /// Hides every state-specific element so that no mode is visible until a state is entered,
        /// then builds the four states with enter and exit handlers only.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            // Initialise all entry sub-states
            for (int i = 0; i < straightBetElements.Length; i++)
            {
                straightBetElements[i].SetActive(false);
            }
            for (int i = 0; i < exoticBetElements.Length; i++)
            {
                exoticBetElements[i].SetActive(false);
            }
            formGridController.gameObject.SetActive(false);
            for (int i = 0; i < scratchedElements.Length; i++)
            {
                scratchedElements[i].SetActive(false);
            }

            // State Machine inits:
            stateStraightBets = new State(StateStraightBets_Enter, null, StateStraightBets_Exit, "Straight Bet");
            stateExoticBets = new State(StateExoticBets_Enter, null, StateExoticBets_Exit, "Exotic Bet");
            stateFormGrid = new State(StateFormGrid_Enter, null, StateFormGrid_Exit, "Form Grid");
            stateScratched = new State(StateScratched_Enter, null, StateScratched_Exit, "Scratched");
            stateMachine = new StateMachine();
        }

        /// <summary>
        /// Unsubscribing here stops the race data from calling RefreshEntrySelection on a destroyed
        /// component.
        /// </summary>
        protected override void OnDestroy()
        {
            if (ActiveRaceData != null)
                ActiveRaceData.UnsubscribeToFlaggedHorseChanges(RefreshEntrySelection);

            ActiveRaceData = null;
            ActiveRaceHorse = null;

            base.OnDestroy();
        }

        /// <summary>
        /// Must be called before any button handler fires.
        /// </summary>
        public void Initialise(Action<UIHorseSummary, EventType> onClickCallback)
        {
            buttonClickCallback = onClickCallback;
        }

        /// <summary>
        /// This is called when initially setting up the Entry. Going on from that there is no reason to update this information so it is only done once.
        /// </summary>
        public void SetEntryData(RaceData eventData, RaceHorse entryData, bool displayWinOdds)
        {
            // Dropping the old subscription first keeps a reused row from holding two handlers,
            // one of them for a previous race.
            if (ActiveRaceData != null)
                ActiveRaceData.UnsubscribeToFlaggedHorseChanges(RefreshEntrySelection);

            // Clearing the horse first means a rejected call leaves the row unbound, and the
            // guarded methods below then do nothing.
            ActiveRaceHorse = null;

            // A horse that does not belong to the given race is treated like missing data, and the
            // row is hidden.
            if (eventData == null || entryData == null || !eventData.HasHorse(entryData))
            {
                gameObject.SetActive(false);
                return;
            }

            ActiveRaceData = eventData;
            ActiveRaceHorse = entryData;
            gameObject.SetActive(true);

            ActiveRaceData.SubscribeToFlaggedHorseChanges(RefreshEntrySelection);
            // Draws the selection icon once now, since the subscription only fires on later
            // changes.
            RefreshEntrySelection();

            // With a program number the label reads number, emergency indicator, ". " and then the
            // name; for example, program number 3 gives "3", then the indicator, then ". " and the
            // name. Without a program number only the name is shown.
            if (string.IsNullOrEmpty(entryData.ProgramNumber))
                nameText.SetText("{0}", entryData.Name);
            else
                nameText.SetText("{0}{1}. {2}", entryData.ProgramNumber, entryData.EmergencyIndicator, entryData.Name);
            // The barrier number is wrapped in brackets; for example, barrier 4 shows as "(4)".
            barrierNumberText.SetText("(" + entryData.BarrierNumber + ")", false);

            WeightUnits weightUnits = WeightUnits.Unset;
            // With no weight object, the weight is 0 and the units stay Unset.
            float weight = entryData.Weight != null ? entryData.Weight.GetWeight(out weightUnits) : 0f;
            string jockeyDisplayName = entryData.Jockey != null ? entryData.Jockey.GetDisplayName() : string.Empty;
            // The line is built as the weight to at most one decimal place, then the localisation
            // code for the units, then a full stop, a space and the jockey's display name.
            subInformationText.SetText("{0}" + weightUnits.GetLocalisationCode(true) + "{1} {2}", weight.ToString("0.#'"), ".", jockeyDisplayName);

            // The bracket number overrides the horse number for the colour lookup when it is
            // present; for example, horse 7 with bracket 4 takes colour 4, and horse 7 without a
            // bracket takes colour 7.
            int bracketNumber = entryData.HorseNumber;
            if (entryData.BracketNumber.HasValue)
                bracketNumber = entryData.BracketNumber.Value;
            entryBracketColor.color = Singleton<StaticReferences>.Instance.GetOrdinalColorScheme(StaticReferences.OrdinalColorSchemeIdentifier.BracketColor, bracketNumber);

            singleOddsShowWin = displayWinOdds;
            // The form grid receives its horse once here, so entering the form grid state later
            // only needs UpdateDisplay.
            formGridController.SetEntryData(ActiveRaceHorse);

            RefreshStyleAndColors();

            // After the data changes, every row returns to straight-bet mode, or to the scratched
            // state if the horse is scratched.
            EnterStraightBetMode();
        }

        public void SetHorseSelected(bool selected)
        {
            SetHorseSelected(selected, true);
        }

        /// <summary>
        /// Only updates the model; the icon is redrawn by RefreshEntrySelection when RaceData
        /// reports flagged-horse changes.
        /// </summary>
        public void SetHorseSelected(bool selected, bool triggerCallback)
        {
            if (ActiveRaceHorse != null)
            {
                ActiveRaceHorse.SelectHorse(selected, ActiveRaceData, triggerCallback);
            }
        }

        public void ToggleHorseSelected()
        {
            if (ActiveRaceHorse != null)
            {
                bool isSelected = ActiveRaceHorse.Selected;
                SetHorseSelected(!isSelected);
            }
        }

        /// <summary>
        /// Subscribed to the race's flagged-horse changes, so it runs whenever any horse's
        /// selection in that race changes.
        /// </summary>
        private void RefreshEntrySelection()
        {
            if (ActiveRaceHorse != null)
            {
                selectedIconCanvas.SetCanvasVisible(ActiveRaceHorse.Selected);
                // A scratched horse cannot be toggled.
                selectedToggleButton.interactable = !ActiveRaceHorse.IsScratched;
            }
        }

        public void SetFluctuationImage(Sprite fluctuations)
        {
            if (fluctuationsImage != null)
            {
                fluctuationsImage.sprite = fluctuations;
                fluctuationsImage.enabled = true;
            }
        }

        /// <summary>
        /// Writes the position into the shared RaceHorse model and then recolours, because the
        /// placing colour depends on it.
        /// </summary>
        public void SetFinishPosition(int finishPosition)
        {
            if (ActiveRaceHorse != null)
            {
                ActiveRaceHorse.FinishPosition = finishPosition;
            }
            RefreshStyleAndColors();
        }

        /// <summary>
        /// Called on data binding, on finish-position changes, and on entering or leaving the
        /// scratched state.
        /// </summary>
        public void RefreshStyleAndColors()
        {
            if (ActiveRaceHorse == null)
                return;

            bool hasJumped = ActiveRaceData.HasEventJumped(false);
            Color mainColor;
            // Scratched takes precedence over jumped; for example, a scratched horse in a race
            // that has jumped gets ScratchedColor, not ClosedBarColor.
            if (ActiveRaceHorse.IsScratched)
            {
                mainColor = ScratchedColor;
            }
            else if (hasJumped)
            {
                mainColor = ClosedBarColor;
            }
            else
            {
                mainColor = normalColor;
            }

            // The placing background is looked up in the finish-position scheme, with mainColor
            // passed as the last argument to the lookup.
            Color placingColor = Singleton<StaticReferences>.Instance.GetOrdinalColorScheme(StaticReferences.OrdinalColorSchemeIdentifier.FinishPositions, ActiveRaceHorse.FinishPosition, mainColor);
            // The text colour is chosen from the brightness of the placing background so that it
            // stays readable against it.
            Color contrastColor = UtilityColor.GetForgroundColorByBackgroundBrightness(placingColor);

            int colourIndex;

            // Do any colorable background elements
            for (colourIndex = 0; colourIndex < ColourableHorsePlacingImages.Length; colourIndex++)
            {
                ColourableHorsePlacingImages[colourIndex].color = placingColor;
            }
            for (colourIndex = 0; colourIndex < ColorableEventStatusImages.Length; colourIndex++)
            {
                ColorableEventStatusImages[colourIndex].color = mainColor;
            }
            for (colourIndex = 0; colourIndex < ColourableForegroundTextElements.Length; colourIndex++)
            {
                ColourableForegroundTextElements[colourIndex].TextComponent.color = contrastColor;
                // Scratched horses also get strikethrough text, which is reset to normal once they
                // are no longer scratched.
                ColourableForegroundTextElements[colourIndex].TextComponent.fontStyle = ActiveRaceHorse.IsScratched ? FontStyles.Strikethrough : FontStyles.Normal;
            }

            // Update the exotic selection components
            bool betsClosed = ActiveRaceData.HasBettingClosed(true);
            // Exotic group toggles stop taking input once betting has closed.
            for (int i = 0; i < exoticBetElements.Length; i++)
            {
                exoticBetsGroupCanvas[i].interactable = !betsClosed;
            }

            // Scratched horses lose the details button and the selection toggle.
            horseDetailsButton.interactable = !ActiveRaceHorse.IsScratched;
            horseSelectedToggleButton.SetActive(!ActiveRaceHorse.IsScratched);
        }

        /// <summary>
        /// Simply changed this entry view back to it's basic state of information for the next customer request.
        /// </summary>
        public void EnterStraightBetMode()
        {
            if (ActiveRaceHorse == null)
                return;

            ChangeToNonScratchedState(stateStraightBets);
        }

        /// <summary>
        /// Only straight bet types raise StraightBetPlaced, and nothing is raised when no callback
        /// is set.
        /// </summary>
        public void PlaceStraightBet(BetType betType, int oddVendorSlotIndex)
        {
            if (buttonClickCallback != null && betType.IsStraightBet())
            {
                buttonClickCallback(this, EventType.StraightBetPlaced);

                OddsManager oddsManager = Singleton<OddsManager>.Instance;
                if (oddsManager != null && ActiveRaceHorse != null)
                    oddsManager.GetPreferedOddVendorId(PreferedOddVendor.PreferedOddVendor1);
            }
        }

        public void UpdateOdds(EntryOdds slot1Odds, EntryOdds slot2Odds, bool scratched)
        {
        }

        /// <summary>
        /// Show 'Win' or 'Place' odds in the first position.
        /// </summary>
        /// <param name="displayWinOdds">if FALSE display the the place odds in the first position</param>
        public void SetSingleOddsDisplayedMode(bool displayWinOdds)
        {
            // Stored so that IsTogglableOddsWin reports the mode the odds were last shown in.
            singleOddsShowWin = displayWinOdds;
            RefreshDisplayedOdds();
        }

        public void RefreshDisplayedOdds()
        {
        }

        /// <summary>
        /// Entering the scratched state remembers the current state, and leaving it restores that
        /// state and clears the memory; repeated calls with the same value do nothing.
        /// </summary>
        private void SetScratched(bool scratched)
        {
            if (scratched)
            {
                if (stateMachine.CurrentState != stateScratched)
                {
                    scratchedExitState = stateMachine.CurrentState;
                    stateMachine.ChangeState(stateScratched);
                }
            }
            else
            {
                if (stateMachine.CurrentState == stateScratched)
                {
                    stateMachine.ChangeState(scratchedExitState);
                    scratchedExitState = null;
                }
            }
        }

        public void EnterExoticBetMode()
        {
            EnterExoticBetMode(currentExoticBetType);
        }

        /// <summary>
        /// The bet type is stored before the state change because StateExoticBets_Enter reads it to
        /// decide how many groups to show.
        /// </summary>
        public void EnterExoticBetMode(BetType betType)
        {
            if (ActiveRaceHorse == null)
                return;

            if (betType.IsExotic())
            {
                currentExoticBetType = betType;
                ChangeToNonScratchedState(stateExoticBets);
            }
            else
            {
                // Non-exotic types are logged and the current state is kept.
                FF7Debug.LogError("Tried to change to non-exotic bet type: " + betType);
            }
        }

        /// <summary>
        /// The flag and its checked canvas are kept in step, so the visible tick always matches
        /// isExoticBetSlotSelected.
        /// </summary>
        private void SetExoticBetSelection(int groupIndex, bool selected, bool updateEntrySelection)
        {
            isExoticBetSlotSelected[groupIndex] = selected;
            exoticBetsCheckedCanvas[groupIndex].SetCanvasVisible(selected);
        }

        private void ToggleExoticBetSelection(int flagIndex)
        {
            bool newState = !isExoticBetSlotSelected[flagIndex];
            SetExoticBetSelection(flagIndex, newState, true);
        }

        public void RefreshExoticBetSelection(BetType betType)
        {
        }

        /// <summary>
        /// The view settings are stored first because StateFormGrid_Enter reads them when it runs.
        /// </summary>
        public void EnterFormGridState(UIFormGridHorse.FormGridDataView view, UIFormGridHorse.FormGridDataType dataType, bool analysedOnly)
        {
            if (ActiveRaceHorse == null)
                return;

            currectFormGridView = view;
            currectFormGridDataType = dataType;
            currentFormGridAnalysedOnly = analysedOnly;
            ChangeToNonScratchedState(stateFormGrid);
        }

        /// <summary>
        /// For a scratched horse, the requested state is kept in scratchedExitState and the row
        /// shows the scratched state instead; for example, a form-grid request on a scratched horse
        /// ends in the scratched state with the form grid waiting.
        /// </summary>
        private void ChangeToNonScratchedState(State newState)
        {
            if (ActiveRaceHorse.IsScratched)
            {
                scratchedExitState = newState;
                stateMachine.ChangeState(stateScratched, true);
            }
            else
            {
                scratchedExitState = null;
                stateMachine.ChangeState(newState, true);
            }
        }

        /// <summary>
        /// Re-runs the scratched check, so a horse that is still scratched stays in the scratched
        /// state.
        /// </summary>
        private void ExitScratchedState()
        {
            ChangeToNonScratchedState(scratchedExitState);
        }

        private void StateStraightBets_Enter(StateMachine stateMachine)
        {
            for (int i = 0; i < straightBetElements.Length; i++)
            {
                straightBetElements[i].SetActive(true);
            }
        }

        private void StateStraightBets_Exit(StateMachine stateMachine)
        {
            for (int i = 0; i < straightBetElements.Length; i++)
            {
                straightBetElements[i].SetActive(false);
            }
        }

        /// <summary>
        /// Shows the exotic elements and then limits the visible groups to the bet type's group
        /// count.
        /// </summary>
        private void StateExoticBets_Enter(StateMachine stateMachine)
        {
            for (int i = 0; i < exoticBetElements.Length; i++)
            {
                exoticBetElements[i].SetActive(true);
            }

            // With a group count of 2 and four canvases, groups 0 and 1 are visible and clickable,
            // while groups 2 and 3 get alpha 0 and stop blocking raycasts.
            int activeCount = currentExoticBetType.GetEntryGroupCount();
            for (int i = 0; i < exoticBetsGroupCanvas.Length; i++)
            {
                if (exoticBetsGroupCanvas != null)
                {
                    exoticBetsGroupCanvas[i].blocksRaycasts = i < activeCount;
                    exoticBetsGroupCanvas[i].alpha = i < activeCount ? 1 : 0;
                }
            }

            RefreshExoticBetSelection(currentExoticBetType);
        }

        private void StateExoticBets_Exit(StateMachine stateMachine)
        {
            for (int i = 0; i < exoticBetElements.Length; i++)
            {
                exoticBetElements[i].SetActive(false);
            }
        }

        private void StateFormGrid_Enter(StateMachine stateMachine)
        {
            formGridController.gameObject.SetActive(true);
            // Uses the view, data type and analysed-only flag stored by EnterFormGridState.
            formGridController.UpdateDisplay(currectFormGridView, currectFormGridDataType, ActiveRaceData, currentFormGridAnalysedOnly);
        }

        private void StateFormGrid_Exit(StateMachine stateMachine)
        {
            formGridController.gameObject.SetActive(false);
        }

        /// <summary>
        /// Recolours on entry because scratched rows use ScratchedColor and strikethrough text.
        /// </summary>
        private void StateScratched_Enter(StateMachine stateMachine)
        {
            for (int i = 0; i < scratchedElements.Length; i++)
            {
                scratchedElements[i].SetActive(true);
            }

            RefreshStyleAndColors();
        }

        /// <summary>
        /// Recolours on exit so that the row drops the scratched styling.
        /// </summary>
        private void StateScratched_Exit(StateMachine stateMachine)
        {
            for (int i = 0; i < scratchedElements.Length; i++)
            {
                scratchedElements[i].SetActive(false);
            }

            RefreshStyleAndColors();
        }

        /// <summary>
        /// groupIndex comes from the button and must be a valid exotic group index.
        /// </summary>
        public void ButtonEvent_ToggleExoticBetSelection(int groupIndex)
        {
            ToggleExoticBetSelection(groupIndex);
        }

        /// <summary>
        /// These handlers forward to the Initialise callback with the matching EventType and do
        /// nothing else.
        /// </summary>
        public void ButtonEvent_ShowHorseDetails()
        {
            buttonClickCallback(this, EventType.ShowEntryDetails);
        }

        public void ButtonEvent_ShowFullHorseForm()
        {
            buttonClickCallback(this, EventType.HorseForm);
        }

        public void ButtonEvent_ShowGraphs()
        {
            buttonClickCallback(this, EventType.Graph);
        }

        public void ButtonEvent_ShowBetBuilder()
        {
            buttonClickCallback(this, EventType.Builder);
        }
    }
}
