/*
 * Drives one row of a race's horse list. It fills the row's labels, silk, bracket colours and
 * finish badge from a RaceHorse or a HorseSummary, then switches the row between straight-bet,
 * exotic-bet, form-grid, race-analysis and scratched layouts through a StateMachine whose states
 * show and hide matching element groups. The expected order is Initialise with the list's
 * ScrollRect and click callback, ActivateHorse for each race, then UpdateOddsDisplay,
 * SetFinishPosition or the Enter...Mode methods as data changes. Bet toggles write into the active
 * RaceData's straight or exotic selections, and the race's flagged-horse notifications keep the
 * selected icon in step. Rows share a delegate so that a boxing change in one row restyles the
 * exotic buttons of the others.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using TMPro;
using Briteto.ContentLibrary.UIModule;

namespace Briteto.VELNETIX
{
	/// <summary>
	/// Live view horse summary.
	/// </summary>
	public class UIHorseSummaryUpdated : BritetoBehaviour
	{
		/// <summary>
		/// Event types representing what has occured that les other objects should know about.
		/// </summary>
		public enum EventType
		{
			/// <summary>
			/// Of these values, this class itself raises only StraightBetPlaced, from
			/// PlaceStraightBet, and ShowEntryDetails, from ButtonEvent_ShowHorseDetails, both
			/// through the callback passed to Initialise.
			/// </summary>
			None,
			HorseForm,
			Graph,
			StraightBetPlaced,
			Builder,
			ShowEntryDetails,
			HorseFormCell
		}
		
		[Header("Selected Toggle")]
		[SerializeField]
		private Image selectedIcon = null;
		[SerializeField]
		private Button selectedToggleButton = null;
		[SerializeField]
		private CanvasGroup silkToggleCanvasGroup = null;
		[SerializeField]
		private ToggleButtonGraphic[] topBetSlotToggles = null;

		[Header("Horse Information Elements")]
		[SerializeField]
		private HorseSilk silk = null;
		[SerializeField]
		private BritetoTextMeshProAddOn nameText = null;
		[SerializeField]
		private BritetoTextMeshProAddOn horseNumber = null;
		[SerializeField]
		private BritetoTextMeshProAddOn shortElementHorseNumber = null;
		[SerializeField]
		private BritetoTextMeshProAddOn barrierNumberText = null;
		[SerializeField]
		private BritetoTextMeshProAddOn shortElementName = null;
		[SerializeField]
		private BritetoTextMeshProAddOn subInformationText = null;
		[SerializeField]
		private WeightUnitTextArgument subInformationWeightArgument = null;
		[SerializeField]
		private Graphic[] entryBracketColorElements = null;
		[SerializeField]
		private Graphic[] entryBracketTextElements = null;
		[SerializeField]
		private Image fluctuationsImage = null;

		[Header("State Specific Elements")]
		[SerializeField]
		private GameObject[] straightBetElements = null;
		[SerializeField]
		private GameObject[] exoticBetElements = null;
		[SerializeField]
		private GameObject[] formGridElements = null;
		[SerializeField]
		private GameObject[] raceAnalysisElements = null;
		[SerializeField]
		private GameObject[] scratchedElements = null;

		[Header("Straight Bet Elements")]
		[SerializeField]
		private UIHorseSummaryBetButtonUpdated[] betButtons = null;

		[Header("Exotic Bet Elements")]
		[SerializeField]
		private HorseSummaryExoticBetButton[] exoticBetButtons = null;
		[SerializeField]
		private GameObject exoticBetsUnavaliable = null;

		[Header("Status Style and Colorable Elements")]
		[SerializeField]
		private Button horseDetailsButton = null;
		[Space]
		[Header("Position Sprites")]
		[SerializeField]
		private Image horsePositionImage = null;
		[SerializeField]
		private Image shortHorsePositionImage = null;
		[SerializeField]
		private Image silkPositionImage = null;
		[SerializeField]
		private BritetoTextMeshProAddOn silkPositionText = null;
		[SerializeField]
		private CanvasGroup silkPositionCanvasGroup = null;
		[SerializeField]
		private Sprite[] positionSprites = null;
		[SerializeField]
		private Sprite scratchedSprite = null;
		[SerializeField]
		private Sprite defaultSprite = null;

		[Space]
		[Header("Form Grid Components")]
		[SerializeField]
		private UIFormGridHorseUpdated formGridController = null;
		[SerializeField]
		private ScrollRectFreezeTransform[] scrollFreezeTransforms = null;

		[Header("Race Analysis")]
		[SerializeField]
		private PredictorChartRowUpdated predictorComponent = null;
		public PredictorChartRowUpdated PredictorComponent => predictorComponent;

		private List<BetEntrySelectionUpdated> cachedBetEntrySelections = new List<BetEntrySelectionUpdated>();
		/// <summary>
		/// Holds one flag per exotic entry group, indexed by group 0 to 3. SetExoticBetSelection
		/// writes it and ToggleExoticBetSelection reads it.
		/// </summary>
		private bool[] isExoticBetSlotSelected = new bool[4];
		/// <summary>
		/// Holds one flag per straight bet slot. Slot i corresponds to the BetType whose integer
		/// value is i + 1, so slot 0 maps to BetType value 1.
		/// </summary>
		private bool[] isStraightBetSlotSelected = new bool[3];

		/// <summary>
		/// Set by ActivateHorse and SetSingleOddsDisplayedMode, and exposed through
		/// IsTogglableOddsWin.
		/// </summary>
		private bool singleOddsShowWin = true;
		/// <summary>
		/// Set by Initialise. While it is null, PlaceStraightBet does nothing at all and the
		/// details button raises nothing.
		/// </summary>
		private Action<UIHorseSummaryUpdated, EventType> buttonClickCallback = null;

		private StateMachine stateMachine = null;
		private State stateStraightBets = null;
		private State stateExoticBets = null;
		private State stateFormGrid = null;
		private State stateRaceAnalysisPredictor = null;
		private State stateRaceAnalysisSpreadsheet = null;
		private State stateScratched = null;
		/// <summary>
		/// Kept across mode switches, so the parameterless EnterExoticBetMode re-enters with the
		/// last exotic type used.
		/// </summary>
		private BetType currentExoticBetType;
		/// <summary>
		/// Records whether the exotic pool was open when exotic mode was last entered.
		/// UpdateOddsDisplay compares it with the current pool state to decide whether to re-enter.
		/// </summary>
		private bool exoticBoolAvaliable = false;
		/// <summary>
		/// Holds the race's exotic selection for the current type and bookmaker. It stays null when
		/// the pool was closed on entry, and then RefreshExoticBetSelection does nothing.
		/// </summary>
		private BetEntrySelectionUpdated currentExoticBetEntrySelection = null;
		/// <summary>
		/// Stored by EnterFormGridState together with the next two fields, and read when the form
		/// grid state is entered.
		/// </summary>
		private RaceFormViewMode currectFormGridView = RaceFormViewMode.None;
		private RaceFormDataType currectFormGridDataType = RaceFormDataType.None;
		private bool currentFormGridAnalysedOnly = false;

		/// <summary>
		/// Holds the last value applied by SetBettingEnabled, so repeated calls with the same value
		/// skip touching every button.
		/// </summary>
		private bool isBettingEnbaled = false;

		/// <summary>
		/// Gets the name of the horse.
		/// </summary>
		/// <value>The name of the horse.</value>
		public string HorseName
		{
			get
			{
				// Most accessors below fall back to a fixed value when no horse is active: an
				// empty string for text, -1 for numbers and 0 for odds.
				if (ActiveRaceHorse != null)
				{
					return ActiveRaceHorse.Name;
				}

				return string.Empty;
			}
		}

		/// <summary>
		/// Gets the tab no.
		/// </summary>
		/// <value>The tab no - when flucs and miss info is called horse No.</value>
		public int TabNo
		{
			get
			{
				if (ActiveRaceHorse != null)
				{
					return ActiveRaceHorse.HorseNumber;
				}

				return -1;
			}
		}

		/// <summary>
		/// Gets the program number.
		/// </summary>
		/// <value>The number printed on the program.</value>
		public string ProgramNumber
		{
			get
			{
				if (ActiveRaceHorse != null)
				{
					return ActiveRaceHorse.ProgramNumber;
				}

				return string.Empty;
			}
		}

		/// <summary>
		/// Gets the barrier no.
		/// </summary>
		/// <value>The barrier no.</value>
		public float BarrierNo
		{
			get
			{
				return (ActiveRaceHorse == null) ? -1 : ActiveRaceHorse.BarrierNumber;
			}
		}

		/// <summary>
		/// Gets the weight.
		/// </summary>
		/// <value>The weight.</value>
		public float Weight
		{
			get
			{
				// Also returns -1 when the horse has no weight object, so -1 stands for either
				// case.
				if (ActiveRaceHorse != null && ActiveRaceHorse.Weight != null)
				{
					return ActiveRaceHorse.Weight.Total;
				}

				return -1;
			}
		}

		/// <summary>
		/// Gets the name of the jockey.
		/// </summary>
		/// <value>The name of the jockey.</value>
		public string JockeyName
		{
			get
			{
				if (subInformationText == null)
				{
					return ("");
				}

				if (ActiveRaceHorse.Jockey == null) { return (""); }
				return (ActiveRaceHorse.Jockey.Surname);
			}
		}

		/// <summary>
		/// Gets the odds slot1 win.
		/// </summary>
		/// <value>The odds slot1 win.</value>
		public float OddsSlot1Win
		{
			get
			{
				// The win slot reads the Top1 odds and the place slot below reads Top3. Either
				// returns 0 when the horse or its odds are missing.
				if (ActiveRaceHorse != null)
				{
					EntryOdds tryOdds = ActiveRaceHorse.EntryOdds;
					if (tryOdds != null)
					{
						return tryOdds.Top1;
					}
				}

				return 0;
			}
		}

		/// <summary>
		/// Gets the odds slot1 place.
		/// </summary>
		/// <value>The odds slot1 place.</value>
		public float OddsSlot1Place
		{
			get
			{
				if (ActiveRaceHorse != null)
				{
					EntryOdds tryOdds = ActiveRaceHorse.EntryOdds;
					if (tryOdds != null)
					{
						return tryOdds.Top3;
					}
				}

				return 0;
			}
		}

		/// <summary>
		/// Gets the odds slot2 win.
		/// </summary>
		/// <value>The odds slot2 win.</value>
		public float OddsSlot2Win => 0;

		/// <summary>
		/// Gets the odds slot2 place.
		/// </summary>
		/// <value>The odds slot2 place.</value>
		public float OddsSlot2Place => 0;

		/// <summary>
		/// Gets the active race horse.
		/// </summary>
		/// <value>The bookmaker entry.</value>
		public RaceHorse ActiveRaceHorse { get; private set; }

		/// <summary>
		/// Gets the active race data.
		/// </summary>
		/// <value>The preplay event.</value>
		public RaceData ActiveRaceData { get; private set; }

		/// <summary>
		/// Gets whether single odds buttons show the win odds.
		/// </summary>
		public bool IsTogglableOddsWin
		{
			get { return singleOddsShowWin; }
		}

		/// <summary>
		/// Awake this instance.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			// Finds the place button by its displayed bet type. Array.Find returns null when no
			// button matches, and then the visibility step is skipped.
			var appSettings = GameManager.Instance.ApplicationSettings;
			UIHorseSummaryBetButtonUpdated placeButton = Array.Find(betButtons, 
															x => x.DisplayingbetType == BetType.Place);

			// Acts only when the button's visibility disagrees with the setting. With
			// DisableTop2Bet true and the button active, activeSelf equals the flag, so the button
			// is hidden. With the flag false and the button inactive, it is shown.
			if (placeButton != null && placeButton.gameObject.activeSelf == appSettings.DisableTop2Bet)
			{
				placeButton.gameObject.SetActive(!appSettings.DisableTop2Bet);
			}

			// Hides every straight, exotic and form-grid element at start-up, so only the layout
			// of the state entered later becomes visible. Each state's enter handler switches its
			// own group back on.
			int stateStraightBetsCt = straightBetElements.Length;
			for (int i = 0; i < stateStraightBetsCt; ++i)
			{
				GameObject selectArrows = straightBetElements[i];
				if (null != selectArrows && selectArrows.activeSelf)
				{
					selectArrows.SetActive(false);
				}
			}

			int exoticStateCt = exoticBetElements.Length;
			for (int i = 0; i < exoticStateCt; ++i)
			{
				GameObject selectArrows = exoticBetElements[i];
				if (null != selectArrows && selectArrows.activeSelf)
				{
					selectArrows.SetActive(false);
				}
			}

			int formGridStateCt = formGridElements.Length;
			for (int i = 0; i < formGridStateCt; ++i)
			{
				GameObject selectArrows = formGridElements[i];
				if (null != selectArrows && selectArrows.activeSelf)
				{
					selectArrows.SetActive(false);
				}
			}

			// Builds one State per layout from its _Enter and _Exit methods. No state is entered
			// here; the first change comes from ActivateHorse or an Enter...Mode call.
			stateStraightBets = new State(StateStraightBets_Enter, null, StateStraightBets_Exit, "Straight Bet");
			stateExoticBets = new State(StateExoticBets_Enter, null, StateExoticBets_Exit, "Exotic Bet");
			stateFormGrid = new State(StateFormGrid_Enter, null, StateFormGrid_Exit, "Form Grid");
			stateRaceAnalysisPredictor = new State(StateRaceAnalysisPredictor_Enter, null, StateRaceAnalysisPredictor_Exit, "Race Analysis Predictor");
			stateRaceAnalysisSpreadsheet = new State(StateRaceAnalysisSpreadsheet_Enter, null, StateRaceAnalysisSpreadsheet_Exit, "Race Analysis Spreadsheet");
			stateScratched = new State(StateScratched_Enter, null, StateScratched_Exit, "Scratched");
			stateMachine = new StateMachine();
		}

		/// <summary>
		/// Raises the destroy event.
		/// </summary>
		protected override void OnDestroy()
		{
			// Drops the links to other rows' RefreshExoticBoxedSelection and unsubscribes from the
			// race, so no further callback reaches this row.
			exoticBoxedChangedCallbacks = null;
			DeactivateRace();
			base.OnDestroy();
		}

		/// <summary>
		/// Initialises this instance.
		/// </summary>
		/// <param name="rect">Rect.</param>
		/// <param name="onClickCallback">On click callback.</param>
		public void Initialise(ScrollRect rect, Action<UIHorseSummaryUpdated, EventType> onClickCallback)
		{
			// Hands the list's ScrollRect to every freeze transform. The callback stored below is
			// required by PlaceStraightBet and ButtonEvent_ShowHorseDetails.
			if (scrollFreezeTransforms != null)
			{
				for (int i = 0; i < scrollFreezeTransforms.Length; ++i)
				{
					scrollFreezeTransforms[i].SetScrollRect(rect);
				}
			}

			buttonClickCallback = onClickCallback;
		}

		/// <summary>
		/// A multicast delegate built from other rows' RefreshExoticBoxedSelection methods. It is
		/// invoked when this row's exotic selection switches between boxed and unboxed.
		/// </summary>
		private Action<bool, bool> exoticBoxedChangedCallbacks;
		/// <summary>
		/// Adds the boxed selection changed callback.
		/// </summary>
		/// <param name="otherSummaries">Other summaries.</param>
		public void AddBoxedSelectionChangedCallback(List<UIHorseSummaryUpdated> otherSummaries)
		{
			// Skips this row itself. Calling again with the same list adds each delegate a second
			// time, so each other row would then be notified twice per change.
			for (int i = 0; i < otherSummaries.Count; ++i)
			{
				if (otherSummaries[i] == this) { continue; }
				exoticBoxedChangedCallbacks += otherSummaries[i].RefreshExoticBoxedSelection;
			}
		}

		/// <summary>
		/// Given an entry data - sets the UI to match.
		/// </summary>
		/// <param name="entryData">Entry data.</param>
		/// <param name="displayWinOdds">If set to <c>true</c> display the win part of any odds buttons.</param>
		public void ActivateHorse(RaceData eventData, RaceHorse entryData, bool displayWinOdds)
		{
			// Unsubscribes from the previous race first, so its flagged-horse changes stop
			// refreshing this row once it shows another horse.
			if (ActiveRaceData != null)
			{
				ActiveRaceData.UnsubscribeToFlaggedHorseChanges(RefreshEntrySelection);
			}
			ActiveRaceHorse = null;

			// The predictor receives the data before validation, so it also gets null or
			// mismatched input.
			predictorComponent.SetData(entryData, eventData, 0f);

			// A horse that isn't part of the given race is treated like missing data. The row is
			// hidden, its bet buttons are reset and ActiveRaceHorse stays null.
			if (eventData == null || entryData == null || !eventData.HasHorse(entryData))
			{
				gameObject.SetActive(false);
				RefreshBetButtons();
				return;
			}

			ActiveRaceData = eventData;
			ActiveRaceHorse = entryData;
			gameObject.SetActive(true);
			// Subscribes, then refreshes once, so the selected icon matches the horse's current
			// flag without waiting for a change.
			ActiveRaceData.SubscribeToFlaggedHorseChanges(RefreshEntrySelection);
			RefreshEntrySelection();

			if (silk != null)
			{
				silk.SetSilk(entryData);
			}

			nameText.SetText(entryData.GetDisplayName());
			shortElementName.SetText(entryData.GetDisplayName(true));
			horseNumber.SetText(entryData.GetDisplayNumber());
			shortElementHorseNumber.SetText(entryData.GetDisplayNumber());
			barrierNumberText.SetText("({0})", entryData.BarrierNumber.ToString());
			// Re-expresses the weight in its own default unit and wraps it in a new Weight for the
			// text argument. With no weight, null is passed on.
			float weight = 0;
			Weight newWeightUnit = null;
			if (entryData.Weight != null)
			{
				weight = entryData.Weight.GetWeightInUnits(entryData.Weight.DefaultUnit);
				newWeightUnit = new Weight(weight, entryData.Weight.DefaultUnit);
			}
			subInformationWeightArgument.SetUnit(newWeightUnit);
			string jockeyDisplayName = (entryData.Jockey != null) ? entryData.Jockey.GetDisplayName(true) : string.Empty;
			// Replaces only format argument 1 of the sub-information text with the jockey's
			// display name, or an empty string when there is no jockey.
			subInformationText.ReplaceFormatArg(1, jockeyDisplayName);
			// At this point these flags still hold the previous horse's slots.
			// EnterStraightBetMode below re-reads the real selections from the race data.
			for (int i = 0; i < isStraightBetSlotSelected.Length; i++)
			{
				if (isStraightBetSlotSelected[i])
				{
					topBetSlotToggles[i].SetButtonActive(0);
				}
			}
			// The bracket number takes precedence over the horse number when present: horse 7 in
			// bracket 3 is coloured with ordinal 3, and without a bracket it uses 7. The text
			// colour is then derived from that background's brightness.
			int brackNumberUsedForColoring = entryData.HorseNumber;
			if (entryData.BracketNumber != null)
			{
				brackNumberUsedForColoring = entryData.BracketNumber.Value;
			}
			Color bracketColor = Singleton<StaticReferences>.Instance.GetOrdinalColorScheme(StaticReferences.OrdinalColorSchemeIdentifier.BracketColor, brackNumberUsedForColoring);
			Color bracketOverlayColor = Briteto.ContentLibrary.UtilityColor.GetForgroundColorByBackgroundBrightness(bracketColor);
			if (entryBracketColorElements != null)
			{
				Array.ForEach(entryBracketColorElements, e => { if (e != null) e.color = bracketColor; });
			}
			if (entryBracketTextElements != null)
			{
				Array.ForEach(entryBracketTextElements, e => { if (e != null) e.color = bracketOverlayColor; });
			}

			singleOddsShowWin = displayWinOdds;

			if (formGridController != null)
			{
				formGridController.SetEntryData(ActiveRaceHorse);
			}

			// Styling runs before the mode change. For a scratched horse it already switches into
			// the scratched state, and EnterStraightBetMode then records straight bets as the
			// state to return to.
			RefreshStyleAndColors();

			EnterStraightBetMode();
			RefreshBetButtons();
		}

		public void ActivateHorse(RaceData eventData, HorseSummary entryData, bool displayWinOdds)
		{
			if (ActiveRaceData != null)
			{
				ActiveRaceData.UnsubscribeToFlaggedHorseChanges(RefreshEntrySelection);
			}
			// Unlike the RaceHorse overload, this one never assigns ActiveRaceHorse, so it stays
			// null. As a result the selected icon is off and not interactable, the form grid
			// receives null, styling takes the default branch and no straight slot shows as
			// selected. No race-membership check is made either.
			ActiveRaceHorse = null;
			if (eventData == null || entryData == null)
			{
				gameObject.SetActive(false);
				RefreshBetButtons();
				return;
			}

			ActiveRaceData = eventData;
			gameObject.SetActive(true);
			ActiveRaceData.SubscribeToFlaggedHorseChanges(RefreshEntrySelection);
			RefreshEntrySelection();

			if (silk != null)
			{
				silk.SetSilkFromSummary(entryData);
			}
			
			nameText.SetText(entryData.HorseName, false);
			shortElementName.SetText(entryData.HorseName, false);
			horseNumber.SetText(entryData.DisplayedHorseNumber, false);
			shortElementHorseNumber.SetText(entryData.DisplayedHorseNumber, false);
			barrierNumberText.SetText("({0})", entryData.BarrierNo.ToString());

			float weight = 0;
			Weight newWeightUnit = null;
			if (entryData.Weight != null)
			{
				weight = entryData.Weight.GetWeightInUnits(entryData.Weight.DefaultUnit);
				newWeightUnit = new Weight(weight, entryData.Weight.DefaultUnit);
			}
			subInformationWeightArgument.SetUnit(newWeightUnit);
			string jockeyDisplayName = (entryData.JockeyName != null) ? entryData.JockeyName : string.Empty;
			subInformationText.ReplaceFormatArg(1, jockeyDisplayName);
			for (int i = 0; i < isStraightBetSlotSelected.Length; i++)
			{
				if (isStraightBetSlotSelected[i])
				{
					topBetSlotToggles[i].SetButtonActive(0);
				}
			}

			// Colours by the summary's Number directly; this path has no bracket override.
			int brackNumberUsedForColoring = entryData.Number;
			Color bracketColor = Singleton<StaticReferences>.Instance.GetOrdinalColorScheme(StaticReferences.OrdinalColorSchemeIdentifier.BracketColor, brackNumberUsedForColoring);
			Color bracketOverlayColor = Briteto.ContentLibrary.UtilityColor.GetForgroundColorByBackgroundBrightness(bracketColor);
			if (entryBracketColorElements != null)
			{
				Array.ForEach(entryBracketColorElements, e => { if (e != null) e.color = bracketColor; });
			}
			if (entryBracketTextElements != null)
			{
				Array.ForEach(entryBracketTextElements, e => { if (e != null) e.color = bracketOverlayColor; });
			}

			singleOddsShowWin = displayWinOdds;

			if (formGridController != null)
			{
				formGridController.SetEntryData(ActiveRaceHorse);
			}

			RefreshStyleAndColors();

			EnterStraightBetMode();
			RefreshBetButtons();
		}

		/// <summary>
		/// Deactivates this instance.
		/// </summary>
		public void DeactivateRace()
		{
			// Unsubscribes before clearing, so the race no longer holds this row's refresh method.
			// The row's widgets are left as they are.
			if (ActiveRaceData != null)
			{
				ActiveRaceData.UnsubscribeToFlaggedHorseChanges(RefreshEntrySelection);
			}
			ActiveRaceData = null;
			ActiveRaceHorse = null;
		}

		/// <summary>
		/// Sets the horse selected.
		/// </summary>
		/// <param name="selected">If set to <c>true</c> selected.</param>
		public void SetHorseSelected(bool selected)
		{
			// Shorthand that always asks for the selection callback to be triggered.
			SetHorseSelected(selected, true);
		}

		/// <summary>
		/// Sets the horse selected.
		/// </summary>
		/// <param name="selected">If set to <c>true</c> selected.</param>
		/// <param name="triggerCallback">If set to <c>true</c> trigger callback.</param>
		public void SetHorseSelected(bool selected, bool triggerCallback)
		{
			if (ActiveRaceHorse != null)
			{
				// Selection is stored on the horse itself. This row's icon follows it through
				// RefreshEntrySelection, which is subscribed to the race's flagged-horse changes.
				ActiveRaceHorse.SelectHorse(selected, ActiveRaceData, triggerCallback);
			}
		}
		
		public void ToggleHorseSelected()
		{
			if (ActiveRaceHorse != null)
			{
				bool selection = ActiveRaceHorse.Selected;
				SetHorseSelected(!selection);
			}
		}

		private void RefreshEntrySelection()
		{
			// A scratched horse keeps its selected icon, but its toggle can't be clicked. With no
			// horse, both the icon and the toggle are off.
			if (ActiveRaceHorse != null)
			{
				selectedIcon.enabled = ActiveRaceHorse.Selected;
				selectedToggleButton.interactable = !ActiveRaceHorse.IsScratched;
			}
			else
			{
				selectedIcon.enabled = false;
				selectedToggleButton.interactable = false;
			}
		}

		/// <summary>
		/// Set fluctuation image.
		/// </summary>
		/// <param name="fluctuations">Sprite of fluctuation image.</param>
		public void SetFluctuationImage(Sprite fluctuations)
		{
			// This is the only place in the class that enables the fluctuation image, and nothing
			// here disables it again.
			if (fluctuationsImage != null) {
				fluctuationsImage.sprite = fluctuations;
				fluctuationsImage.enabled = true;
			}
		}

		public void SetFinishPosition(int finishPosition)
		{
			// Writes the position onto the horse itself, so it stays with the horse data. Styling
			// is refreshed even with no active horse, which then resets the row to the default
			// look.
			if (ActiveRaceHorse != null)
			{
				ActiveRaceHorse.FinishPosition = finishPosition;
			}
			RefreshStyleAndColors();
		}

		public void RefreshStyleAndColors()
		{
			// Has three branches: scratched, finishes 1 to 4, and everything else, including -1
			// for no horse or no result.
			int finishPosition = (ActiveRaceHorse != null) ? ActiveRaceHorse.FinishPosition : -1;
			if (ActiveRaceHorse != null && ActiveRaceHorse.IsScratched)
			{
				// The scratched branch leaves the position sprites alone, because the scratched
				// state's enter handler sets them. SetScratched changes state only when the row is
				// not already scratched.
				SetScratched(true);
				silkToggleCanvasGroup.SetCanvasVisible(true);
				silkPositionCanvasGroup.SetCanvasVisible(false);
				silkPositionText.TextComponent.color = Color.white;
				nameText.TextComponent.color = Color.white;
				barrierNumberText.TextComponent.color = Color.white;
				shortElementName.TextComponent.color = Color.white;
				subInformationText.TextComponent.color = Color.white;
			}
			else if (finishPosition <= 4 && finishPosition > 0)
			{
				// Position sprites are indexed from zero, so finish 3 uses positionSprites[2], and
				// the array must hold at least four entries. The badge text is the ordinal of the
				// finish and its colour comes from the finish-position scheme.
				horsePositionImage.sprite = positionSprites[finishPosition - 1];
				shortHorsePositionImage.sprite = positionSprites[finishPosition - 1];
				Color newColor = Singleton<StaticReferences>.Instance.GetOrdinalColorScheme(StaticReferences.OrdinalColorSchemeIdentifier.FinishPositions, finishPosition);
				silkToggleCanvasGroup.SetCanvasVisible(false);
				silkPositionCanvasGroup.SetCanvasVisible(true);
				if (finishPosition > 0) { silkPositionText.SetText(HelperFunctions.Ordinal(finishPosition)); silkPositionImage.color = newColor; }

				// Text drawn over the badge colour becomes white or black, depending on that
				// colour's brightness against the 0.5 threshold.
				silkPositionText.TextComponent.color = Briteto.ContentLibrary.UtilityColor.GetForgroundColorByBackgroundBrightness(newColor, UnityEngine.Color.white, UnityEngine.Color.black, 0.5f);
				nameText.TextComponent.color = Briteto.ContentLibrary.UtilityColor.GetForgroundColorByBackgroundBrightness(newColor, UnityEngine.Color.white, UnityEngine.Color.black, 0.5f);
				barrierNumberText.TextComponent.color = Briteto.ContentLibrary.UtilityColor.GetForgroundColorByBackgroundBrightness(newColor, UnityEngine.Color.white, UnityEngine.Color.black, 0.5f);
				shortElementName.TextComponent.color = Briteto.ContentLibrary.UtilityColor.GetForgroundColorByBackgroundBrightness(newColor, UnityEngine.Color.white, UnityEngine.Color.black, 0.5f);
				subInformationText.TextComponent.color = Briteto.ContentLibrary.UtilityColor.GetForgroundColorByBackgroundBrightness(newColor, UnityEngine.Color.white, UnityEngine.Color.black, 0.5f);
			}
			else
			{
				// Positions 0, 5 and above, and -1 all land here, with the default sprite and
				// white text. Canvas visibility isn't touched here; SetDefaultState restores the
				// silk toggle.
				horsePositionImage.sprite = defaultSprite;
				shortHorsePositionImage.sprite = defaultSprite;
				silkPositionText.TextComponent.color = Color.white;
				nameText.TextComponent.color = Color.white;
				barrierNumberText.TextComponent.color = Color.white;
				shortElementName.TextComponent.color = Color.white;
				subInformationText.TextComponent.color = Color.white;
			}
		}

		public void SetDefaultState()
		{
			// Resets the row to its unscratched look. It is called from the scratched state's exit
			// handler and forces betting back on, even if betting had been disabled before.
			horsePositionImage.sprite = defaultSprite;
			shortHorsePositionImage.sprite = defaultSprite;
			if (selectedToggleButton != null)
			{
				selectedToggleButton.interactable = true;
			}
			if (horseDetailsButton != null)
			{
				horseDetailsButton.interactable = true;
			}
			silkToggleCanvasGroup.SetCanvasVisible(true);
			silkPositionCanvasGroup.SetCanvasVisible(false);
			for (int i = 0; i < topBetSlotToggles.Length; i++)
			{
				if (topBetSlotToggles[i] != null)
				{
					topBetSlotToggles[i].SetDefaultButtonActive();
				}
			}
			SetBettingEnabled(true, true);
			
		}

		public void SetBettingEnabled(bool bettingEnbaled, bool forceUpdate = false)
		{
			// Skips the work unless the value changes or forceUpdate is set, so calling with false
			// twice touches the buttons only once.
			if (forceUpdate || bettingEnbaled != isBettingEnbaled)
			{
				isBettingEnbaled = bettingEnbaled;
				for (int i = 0, iMax = betButtons.Length; i < iMax; ++i)
				{
					betButtons[i].SetInteractable(bettingEnbaled);
				}
				for (int i = 0; i < exoticBetButtons.Length; i++)
				{
					exoticBetButtons[i].SetInteracable(bettingEnbaled);
				}
			}
		}

		public void RefreshBetButtons()
		{
			// Clears the odds on every straight bet button. ActivateHorse calls this on both its
			// hide path and its show path.
			for (int i = 0; i < betButtons.Length; ++i)
			{
				betButtons[i].ResetOdds();
			}
		}

		/// <summary>
		/// Enter state to display and allow betting on horse - no more than one can be selected at a time for this state
		/// </summary>
		public void EnterStraightBetMode()
		{
			// Goes through ChangeToNonScratchedState, so a scratched horse stays in the scratched
			// state and straight bets only become the state to return to.
			ChangeToNonScratchedState(stateStraightBets);
		}

		/// <summary>
		/// Places the straight bet following current setting on an entry.
		/// </summary>
		public void PlaceStraightBet(BetType betType)
		{
			// Nothing happens without a callback or for a non-straight type. The callback is
			// raised before the horse and the odds manager are checked, so listeners hear of the
			// bet even when none is added.
			if (buttonClickCallback != null && BetTypeExtensions.IsStraightBet(betType))
			{
				buttonClickCallback(this, EventType.StraightBetPlaced);

				OddsManager oddManager = Singleton<OddsManager>.Instance;
				if (oddManager != null && ActiveRaceHorse != null)
				{
					int vendorId = -1;
					// Uses the first preferred odds vendor; -1 is only the initial value before
					// this call.
					vendorId = oddManager.GetPreferedOddVendorId(PreferedOddVendor.PreferedOddVendor1);

					// Builds a fresh single-horse selection with this horse in entry group 0 and
					// hands it to the race.
					BetEntrySelectionUpdated betEntrySelection = new BetEntrySelectionUpdated();
					betEntrySelection.Initialise(betType, ActiveRaceData, vendorId);
					betEntrySelection.AddEntry(ActiveRaceHorse, 0);
					ActiveRaceData.AddStraightBet(betEntrySelection);
				}
			}
		}

		/// <summary>
		/// Removes the straight bet.
		/// </summary>
		public void RemoveStraightBet(BetType betType)
		{
			// Removal goes through the race by horse and bet type, so it needs no reference to the
			// selection built when the bet was placed.
			if (ActiveRaceData != null && ActiveRaceHorse != null)
			{
				ActiveRaceData.RemoveStraightBet(ActiveRaceHorse, betType);
			}
		}

		/// <summary>
		/// Re-updates the odds display, depending on bets and current state.
		/// </summary>
		public void UpdateOddsDisplay()
		{
			// Does nothing without an active horse. Odds are redrawn first, then the scratched
			// state is synced, and the exotic layout is re-entered only when its pool state has
			// changed.
			if (ActiveRaceHorse != null)
			{
				RefreshDisplayedOdds();

				SetScratched(ActiveRaceHorse.IsScratched);

				if (stateMachine.CurrentState == stateExoticBets)
				{
					//refresh the state if bookmaker pool is no longer open
					bool bettingPoolOpen = false;
					bool refreshRequired = false;
					BookmakerRaceOdds bookmakerOdds = ActiveRaceHorse.BookmakerOdds;
					if (bookmakerOdds != null)
					{
						bettingPoolOpen = bookmakerOdds.IsBettingPoolOpen(currentExoticBetType.ToOddPool());

						// Re-entry is needed in three cases: the pool is open but no selection was
						// fetched, the pool has closed while a selection is held, or the held
						// selection's odds stream no longer matches the horse's bookmaker.
						if ((currentExoticBetEntrySelection == null && bettingPoolOpen) 
							|| (currentExoticBetEntrySelection != null && !bettingPoolOpen)
							|| (currentExoticBetEntrySelection != null && currentExoticBetEntrySelection.OddsStream.Id != bookmakerOdds.BookmakerId))
						{
							refreshRequired = true;
						}
					}
					// The cached flag also covers the case with no bookmaker odds. The pool then
					// counts as closed, so a row that last saw it open re-enters and hides its
					// exotic buttons.
					if (refreshRequired || exoticBoolAvaliable != bettingPoolOpen)
					{
						EnterExoticBetMode();
					}
				}
			}
		}

		/// <summary>
		/// Sets whether single odds buttons display 
		/// </summary>
		/// <param name="displayWinOdds">If set to <c>true</c> display the win part of any odds buttons.</param>
		public void SetSingleOddsDisplayedMode(bool displayWinOdds)
		{
			singleOddsShowWin = displayWinOdds;
			RefreshDisplayedOdds();
		}

		public void RefreshDisplayedOdds()
		{
			for (int i = 0; i < betButtons.Length; ++i)
			{
				betButtons[i].RefreshOddsDisplay();
			}
		}

		/// <summary>
		/// Holds the state to return to once the horse is no longer scratched.
		/// </summary>
		private State scratchedExitState = null;
		private void SetScratched(bool scratched)
		{
			if (scratched)
			{
				// Entering the scratched state remembers the current state. A repeat call while
				// already scratched keeps the first remembered state.
				if (stateMachine.CurrentState != stateScratched)
				{
					scratchedExitState = stateMachine.CurrentState;
					stateMachine.ChangeState(stateScratched, false);
				}
			}
			else
			{
				// Returning restores the remembered state and then clears it. If nothing was
				// remembered, null is passed on to ChangeState.
				if (stateMachine.CurrentState == stateScratched)
				{
					stateMachine.ChangeState(scratchedExitState, false);
					scratchedExitState = null;
				}
			}
		}

		/// <summary>
		/// Sets the barrier override.
		/// </summary>
		/// <param name="barrierOverride">Barrier override.</param>
		public void SetBarrierOverride(int barrierOverride)
		{
			// Writes only when the value changes, and requires an active horse.
			if (barrierOverride != ActiveRaceHorse.BarrierOverride)
			{
				ActiveRaceHorse.BarrierOverride = barrierOverride;
			}
		}

		/// <summary>
		/// Changes to Box Betting State
		/// </summary>
		public void EnterExoticBetMode()
		{
			EnterExoticBetMode(currentExoticBetType);
		}

		/// <summary>
		/// Changes into box betting state, with specified bet type
		/// </summary>
		/// <param name="betType">Bet type.</param>
		public void EnterExoticBetMode(BetType betType)
		{
			// Ignored when there is no horse. A non-exotic type is logged and leaves both the
			// state and the remembered exotic type unchanged.
			if (ActiveRaceHorse == null)
			{
				return;
			}

			if (BetTypeExtensions.IsExotic(betType))
			{
				currentExoticBetType = betType;
				ChangeToNonScratchedState(stateExoticBets);
			}
			else
			{
				FF7Debug.LogError("Tried to change to non-exotic bet type: " + betType);
			}
		}

		private void SetStraightBetSelection(int index, bool selected, bool updateEntrySelection)
		{
			// The flag and the button are always updated; updateEntrySelection decides whether the
			// race's bets change too. Refresh paths pass false, so syncing the UI from data never
			// adds or removes bets.
			isStraightBetSlotSelected[index] = selected;
			betButtons[index].SetSelected(selected);

			if (updateEntrySelection)
			{
				if (selected)
				{
					// The slot index maps to a bet type by adding one, so slot 1 places the bet
					// whose BetType value is 2. In landscape, the bet management screen is opened
					// and the active side tab is closed.
					PlaceStraightBet((BetType)(index + 1));
					if (ScreenManagerTormeTia.Instance.IsScreenLandscape())
					{
						ScreenManagerTormeTia.EnableScreen(GameConstants.ScreenBetManagementNameHash);
						ScreenSideTabs.Instance.DeactivateActiveTabScreen();
					}
				}
				else
				{
					RemoveStraightBet((BetType)(index + 1));
				}
			}
		}

		private void SetExoticBetSelection(int groupIndex, bool selected, bool updateEntrySelection)
		{
			// Reads the boxed state before and after the add or remove. Comparing the two values
			// shows whether this toggle moved the selection between boxed and unboxed.
			isExoticBetSlotSelected[groupIndex] = selected;

			bool wasBoxed = false;
			bool isBoxed = false;

			if (currentExoticBetEntrySelection != null)
			{
				wasBoxed = currentExoticBetEntrySelection.IsBoxed;
				if (updateEntrySelection)
				{
					if (selected)
					{
						currentExoticBetEntrySelection.AddEntry(ActiveRaceHorse, groupIndex);
						if (ScreenManagerTormeTia.Instance.IsScreenLandscape())
						{
							ScreenSideTabs.Instance.DeactivateActiveTabScreen();
							ScreenManagerTormeTia.EnableScreen(GameConstants.ScreenBetManagementNameHash);
						}
					}
					else
					{
						currentExoticBetEntrySelection.RemoveEntry(ActiveRaceHorse, groupIndex);
					}
				}

				isBoxed = currentExoticBetEntrySelection.IsBoxed;
			}

			// The button shows the boxed look only when it is itself selected and the selection is
			// boxed.
			exoticBetButtons[groupIndex].SetSelected(selected, (selected && isBoxed));
			RefreshExoticBoxedSelection(wasBoxed, isBoxed);

			// Other rows are told only about user-driven changes that flip the boxed state.
			// Refreshes from data pass false, so they never notify other rows.
			if (updateEntrySelection
				&& isBoxed != wasBoxed
				&& exoticBoxedChangedCallbacks != null)
			{
				exoticBoxedChangedCallbacks(wasBoxed, isBoxed);
			}
		}

		/// <summary>
		/// Refreshs the exotic boxed selection.
		/// </summary>
		/// <param name="wasBoxed">If set to <c>true</c> was boxed.</param>
		/// <param name="isBoxed">If set to <c>true</c> is boxed.</param>
		public void RefreshExoticBoxedSelection(bool wasBoxed, bool isBoxed)
		{
			// When boxed, every shown group button takes its boxed look from whether group 0's
			// button is selected. A change from boxed to unboxed runs the loop with false, which
			// clears that look; when neither is boxed, nothing changes. The loop covers only the
			// current type's group count.
			bool firstButtonSelected = isBoxed && exoticBetButtons[0].Selected;
			if (isBoxed || isBoxed != wasBoxed)
			{
				for (int i = 0; i < BetTypeExtensions.GetEntryGroupCount(currentExoticBetType); ++i)
				{
					exoticBetButtons[i].SetSelected(exoticBetButtons[i].Selected, firstButtonSelected);
				}
			}
		}

		/// <summary>
		/// Toggles the bet selection for this current bet entry.
		/// </summary>
		/// <param name="flagIndex">Bet slot index.</param>
		public void ToggleStraightBetSelection(int flagIndex)
		{
			// Flips the slot's flag and applies it with bet updates, so a selected slot removes
			// its bet and an unselected one places it.
			bool selection = !isStraightBetSlotSelected[flagIndex];
			SetStraightBetSelection(flagIndex, selection, true);
		}

		private void ToggleExoticBetSelection(int flagIndex)
		{
			bool selection = !isExoticBetSlotSelected[flagIndex];
			SetExoticBetSelection(flagIndex, selection, true);
		}

		public void RefreshStraightBetSelection()
		{
			// The list is null when there is no race, which leaves every slot unselected.
			List<BetEntrySelectionUpdated> data = ActiveRaceData?.GetStraightBetEntrySelectionDataList();

			for (int i = 0; i < isStraightBetSlotSelected.Length; ++i)
			{
				bool selected = false;

				// Scratched or missing horses show no straight selections. A selection matches
				// slot i when its BetType value minus one equals i and this horse is in its group
				// 0.
				if (ActiveRaceHorse != null && !ActiveRaceHorse.IsScratched && data != null)
				{
					selected = data.Exists(x => { return ((int)x.BetType - 1) == i && x.IsEntrySelected(ActiveRaceHorse, 0); });
				}

				SetStraightBetSelection(i, selected, false);
			}
		}

		/// <summary>
		/// Refreshs the exotic bet selection.
		/// </summary>
		/// <param name="betType">Bet type.</param>
		public void RefreshExoticBetSelection(BetType betType)
		{
			// Runs only when the held exotic selection has the requested type. It walks all four
			// group flags regardless of the type's group count, and clears each group for a
			// scratched horse.
			if (currentExoticBetEntrySelection != null && currentExoticBetEntrySelection.BetType == betType)
			{
				for (int i = 0; i < isExoticBetSlotSelected.Length; ++i)
				{
					bool groupSelection = false;
					if (!ActiveRaceHorse.IsScratched)
					{
						groupSelection = currentExoticBetEntrySelection.IsEntrySelected(ActiveRaceHorse, i);
					}
					SetExoticBetSelection(i, groupSelection, false);
				}
			}
		}

		/// <summary>
		/// Enters the state where form grid is displayed.
		/// </summary>
		/// <param name="view">View.</param>
		/// <param name="dataType">Data type.</param>
		/// <param name="analysedOnly">If set to <c>true</c> analysed only.</param>
		public void EnterFormGridState(RaceFormViewMode view, RaceFormDataType dataType, bool analysedOnly)
		{
			if (ActiveRaceHorse == null)
			{
				return;
			}
			// Stores the view settings for StateFormGrid_Enter, which reads them when the state is
			// entered.
			currectFormGridView = view;
			currectFormGridDataType = dataType;
			currentFormGridAnalysedOnly = analysedOnly;
			ChangeToNonScratchedState(stateFormGrid);
		}

		/// <summary>
		/// Enters the Race Analysis state.
		/// </summary>
		public void EnterRaceAnalysisState()
		{
			if (ActiveRaceHorse == null)
			{
				return;
			}
			ChangeToNonScratchedState(stateRaceAnalysisPredictor);
		}

		/// <summary>
		/// Updates the win chart value.
		/// </summary>
		public void UpdatePredictorPercentage(float winPercent)
		{
			predictorComponent.UpdateWinPercentageValue(winPercent);
		}

		/// <summary>
		/// Changes the state to given state, from barhvior in scatched state.
		/// </summary>
		/// <param name="newState">New state.</param>
		private void ChangeToNonScratchedState(State newState)
		{
			// For a scratched horse, the requested state is only remembered as the one to return
			// to, and the scratched state is entered instead. Otherwise the remembered state is
			// dropped and the requested state is entered.
			if (ActiveRaceHorse != null && ActiveRaceHorse.IsScratched)
			{
				scratchedExitState = newState;
				stateMachine.ChangeState(stateScratched);
			}
			else
			{
				scratchedExitState = null;
				stateMachine.ChangeState(newState, true);
			}
		}

		private void ExitScratchedState()
		{
			ChangeToNonScratchedState(scratchedExitState);
		}

		private void StateStraightBets_Enter(StateMachine stateMachine)
		{
			// Shows the straight bet elements, then syncs the slot buttons from the race's
			// straight bets.
			int stateStraightBetsCt = straightBetElements.Length;
			for (int i = 0; i < stateStraightBetsCt; ++i)
			{
				GameObject selectArrows = straightBetElements[i];
				if (null != selectArrows && !selectArrows.activeSelf)
				{
					selectArrows.SetActive(true);
				}
			}
			RefreshStraightBetSelection();
		}

		private void StateStraightBets_Exit(StateMachine stateMachine)
		{
			int stateStraightBetsCt = straightBetElements.Length;
			for (int i = 0; i < stateStraightBetsCt; ++i)
			{
				GameObject selectArrows = straightBetElements[i];
				if (null != selectArrows && selectArrows.activeSelf)
				{
					selectArrows.SetActive(false);
				}
			}
		}

		private void StateExoticBets_Enter(StateMachine stateMachine)
		{
			int exoticStateCt = exoticBetElements.Length;

			for (int i = 0; i < exoticStateCt; ++i)
			{
				GameObject selectArrows = exoticBetElements[i];
				if (null != selectArrows && !selectArrows.activeSelf)
				{
					selectArrows.SetActive(true);
				}
			}

			// The group count decides how many exotic buttons appear. With a count of 2 and an
			// open pool, buttons 0 and 1 show and the rest hide. With a closed pool all of them
			// hide and the unavailable notice shows.
			int boxCount = BetTypeExtensions.GetEntryGroupCount(currentExoticBetType);
			exoticBoolAvaliable = false;
			BookmakerRaceOdds bookmakerOdds = ActiveRaceHorse.BookmakerOdds;
			if (bookmakerOdds != null)
			{
				exoticBoolAvaliable = bookmakerOdds.IsBettingPoolOpen(currentExoticBetType.ToOddPool());
			}
			
			exoticBetsUnavaliable.SetActive(!exoticBoolAvaliable);
			for (int i = 0; i < exoticBetButtons.Length; i++)
			{
				if (exoticBetButtons != null)
				{
					exoticBetButtons[i].gameObject.SetActive(exoticBoolAvaliable && i < boxCount);
				}
			}

			// The selection is fetched by type and bookmaker only when the pool is open, so a
			// closed pool leaves it null.
			currentExoticBetEntrySelection = null;
			if (exoticBoolAvaliable)
			{
				currentExoticBetEntrySelection = ActiveRaceData.GetExoticBetEntrySelectionData(currentExoticBetType, bookmakerOdds.BookmakerId);
			}
			RefreshExoticBetSelection(currentExoticBetType);
		}

		private void StateExoticBets_Exit(StateMachine stateMachine)
		{
			int stateStraightBetsCt = exoticBetElements.Length;
			for (int i = 0; i < stateStraightBetsCt; ++i)
			{
				GameObject selectArrows = exoticBetElements[i];
				if (null != selectArrows && selectArrows.activeSelf)
				{
					selectArrows.SetActive(false);
				}
			}
		}

		private void StateFormGrid_Enter(StateMachine stateMachine)
		{
			int stateStraightBetsCt = formGridElements.Length;
			for (int i = 0; i < stateStraightBetsCt; ++i)
			{
				GameObject selectArrows = formGridElements[i];
				if (null != selectArrows && !selectArrows.activeSelf)
				{
					selectArrows.SetActive(true);
				}
			}
			// Relies on EnterFormGridState having stored the view, data type and analysed-only
			// flag beforehand.
			formGridController.UpdateDisplay(currectFormGridView, currectFormGridDataType, ActiveRaceData, currentFormGridAnalysedOnly);
		}

		private void StateFormGrid_Exit(StateMachine stateMachine)
		{
			int stateStraightBetsCt = formGridElements.Length;
			for (int i = 0; i < stateStraightBetsCt; ++i)
			{
				GameObject selectArrows = formGridElements[i];
				if (null != selectArrows && selectArrows.activeSelf)
				{
					selectArrows.SetActive(false);
				}
			}
		}

		private void StateScratched_Enter(StateMachine stateMachine)
		{
			// Shows the scratched overlay elements, swaps in the scratched sprite when one is
			// assigned, and locks the selection and details buttons.
			int scratchedStateCt = scratchedElements.Length;
			for (int i = 0; i < scratchedStateCt; ++i)
			{
				GameObject selectArrows = scratchedElements[i];
				if (null != selectArrows && !selectArrows.activeSelf)
				{
					selectArrows.SetActive(true);
				}
			}
			if (scratchedSprite != null)
			{
				horsePositionImage.sprite = scratchedSprite;
				shortHorsePositionImage.sprite = scratchedSprite;
			}
			if (selectedToggleButton != null)
			{
				selectedToggleButton.interactable = false;
			}
			if (horseDetailsButton != null)
			{
				horseDetailsButton.interactable = false;
			}
		}

		private void StateScratched_Exit(StateMachine stateMachine)
		{
			int scratchedStateCt = scratchedElements.Length;
			for (int i = 0; i < scratchedStateCt; ++i)
			{
				GameObject selectArrows = scratchedElements[i];
				if (null != selectArrows && selectArrows.activeSelf)
				{
					selectArrows.SetActive(false);
				}
			}
			// Leaving the scratched state restores the default look and re-enables betting through
			// SetDefaultState.
			SetDefaultState();
		}

		private void StateRaceAnalysisPredictor_Enter(StateMachine stateMachine)
		{
			// Only toggles the race analysis element group; the predictor already received its
			// data in ActivateHorse.
			int raceAnalysisStateCt = raceAnalysisElements.Length;
			for (int i = 0; i < raceAnalysisStateCt; ++i)
			{
				GameObject raceAnalysisElement = raceAnalysisElements[i];
				if (null != raceAnalysisElement && !raceAnalysisElement.activeSelf)
				{
					raceAnalysisElement.SetActive(true);
				}
			}
		}

		private void StateRaceAnalysisPredictor_Exit(StateMachine stateMachine)
		{
			int raceAnalysisStateCt = raceAnalysisElements.Length;
			for (int i = 0; i < raceAnalysisStateCt; ++i)
			{
				GameObject raceAnalysisElement = raceAnalysisElements[i];
				if (null != raceAnalysisElement && raceAnalysisElement.activeSelf)
				{
					raceAnalysisElement.SetActive(false);
				}
			}
		}

		private void StateRaceAnalysisSpreadsheet_Enter(StateMachine stateMachine)
		{

		}

		private void StateRaceAnalysisSpreadsheet_Exit(StateMachine stateMachine)
		{

		}

		public void ButtonEvent_ToggleExoticBetSelection(int groupIndex)
		{
			ToggleExoticBetSelection(groupIndex);
		}

		public void ButtonEvent_ShowHorseDetails()
		{
			// Raises ShowEntryDetails to the list's callback; nothing happens before Initialise.
			if (buttonClickCallback != null)
			{
				buttonClickCallback(this, EventType.ShowEntryDetails);
			}
		}

		public void ButtonEvent_ShowFullHorseForm()
		{
		}

		public void ButtonEvent_ShowGraphs()
		{
		}

		public void ButtonEvent_ShowBetBuilder()
		{
		}

		public override string ToString()
		{
			// Falls back to a fixed label when no horse is active.
			if (ActiveRaceHorse != null)
			{
				return ActiveRaceHorse.ToString();
			}
			else
			{
				return "No Active Horse";
			}
		}
	}
}
