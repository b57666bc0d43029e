/*
 * Drives one summary row for an upcoming race. SetRace fills in the flag, race number, meeting
 * name, countdown and race button from a RaceData, and hides the row when it is given null.
 * Initialise must run first: it stores the parent layout that ExpandSummary marks dirty, caches
 * the row's preferred height, collapses the row instantly and subscribes to active-bet
 * notifications. ExpandSummary tweens the height and alpha between zero and that cached height,
 * and cancels any tween already running. Event status updates and bet callbacks come from shared
 * managers and are filtered by event id before they touch the row. OnDestroy removes both
 * subscriptions.
 */
using System;
using Briteto.ContentLibrary;
using Briteto.ContentLibrary.UIModule;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
	public class UIUpcomingSummaryUpdated : BritetoBehaviour
	{
		[SerializeField]
		private Image countryFlag;
		[SerializeField]
		private BritetoTextMeshProAddOn raceNumberText;
		[SerializeField]
		private BritetoTextMeshProAddOn meetingNameText;
		[SerializeField]
		private EventJumpsInText timeTillRaceText;
		[SerializeField]
		private UIMeetingSummaryRaceButtonUpdated raceButton;
		[SerializeField]
		private LayoutElement layoutSizeElement;
		[SerializeField]
		private CanvasGroup summaryCanvasGroup;
		[SerializeField]
		private Canvas summaryCanvas;
		[SerializeField]
		private Button activeBetsButton;

		[Header("Panel Images")]
		[SerializeField]
		private Image backgroundPanel;
		[SerializeField]
		private Sprite leftJumpedPanel;
		/// <summary>
		/// Holds float.MinValue until Initialise copies the layout element's preferred height;
		/// ExpandSummary(true) uses it as the target height.
		/// </summary>
		private float cachedHeight = float.MinValue;

		/// <summary>
		/// Handle of the running tween, cleared on stop or on completion, so StopTransition only
		/// stops a live tween.
		/// </summary>
		private Coroutine expandTransition;
		private MeetingsView meetingsList;
		private RectTransform rectTransform;
		private EasyLayoutHelper parentLayout;

		public RaceData EventData { get; private set; }

		protected override void Awake()
		{
			base.Awake();

			rectTransform = transform as RectTransform;

			EventDataManager.SubscribeToEventStatusUpdate(EventStatusUpdated);
		}

		protected override void OnDestroy()
		{
			EventDataManager.UnsubscribeToEventStatusUpdate(EventStatusUpdated);

			ScreenManagerTormeTia instance = ScreenManagerTormeTia.Instance;
			if (instance != null)
			{
				ScreenBetManagement screen = instance.GetScreen<ScreenBetManagement>(GameConstants.ScreenBetManagementNameHash);
				if (screen != null)
				{
					screen.UnsubscribeToDoesEventHaveBetsCallback(SetActiveBetButtonInteractable);
				}
			}

			base.OnDestroy();
		}

		private void EventStatusUpdated(RaceData raceData, RaceResultData results)
		{
			// Every row receives every status update, so results are forwarded only when this
			// row's button shows the same event id.
			if (raceButton != null && raceButton.RaceData != null && raceButton.RaceData.Id == raceData.Id)
			{
				raceButton.SetResults(raceData.Status, results, false);
			}
		}

        public void Start()
        {
            // Looks up the screen by name; if it is not found, meetingsList stays null and
            // ButtonEvent_SelectRace does nothing.
            ScreenHorseRacing screenHorseRacing = Singleton<BritetoScreenManager>.Instance.GetScreen("PF_ScreenHorseRacing") as ScreenHorseRacing;
            if (meetingsList == null && screenHorseRacing != null)
            {
                meetingsList = screenHorseRacing.MeetingsView;
            }
        }

        public void Initialise(EasyLayoutHelper layoutController)
        {
	        parentLayout = layoutController;

			// Captured before the instant collapse below, so later expands have a height to return
			// to.
			cachedHeight = layoutSizeElement.preferredHeight;
			ExpandSummary(false, true);
			// Clearing EventData lets the first SetRace call with any non-null race get past the
			// equality guard.
			EventData = null;
			gameObject.SetActive(false);

			ScreenManagerTormeTia instance = ScreenManagerTormeTia.Instance;
			if (instance != null)
			{
				ScreenBetManagement screen = instance.GetScreen<ScreenBetManagement>(GameConstants.ScreenBetManagementNameHash);
				if (screen != null)
				{
					screen.SubscribeToDoesEventHaveBetsCallback(SetActiveBetButtonInteractable);
				}
			}
        }

        public void SetRace(RaceData eventData)
		{
			// Compares references, so passing the same object again changes nothing, while a
			// different object for the same race still rebuilds the row.
			if (EventData == eventData)
			{
				return;
			}

			EventData = eventData;
			if (EventData == null)
			{
				gameObject.SetActive(false);
				return;
			}
			else
			{
				gameObject.SetActive(true);
			}

			if (raceButton != null)
            {
                raceButton.SetData(eventData);
				raceButton.ToggleDetailedText(true);
            }

            timeTillRaceText.SetRace(EventData);
			meetingNameText.SetText(eventData.TrackData.Name);

			if (raceNumberText != null)
			{
				// For example, event number 5 is shown as "R5".
				raceNumberText.SetText(string.Format("R{0}", eventData.Id.EventNumber));
			}

			CountryInfo countryInfo = CountryInfo.GetCountryByCode(eventData.TrackData.Country);
			countryFlag.sprite = Singleton<StaticReferences>.Instance.GetCountryFlag(countryInfo.Country);

			// Sets the active-bets button for the new race right away instead of waiting for a
			// callback.
			ScreenManagerTormeTia.ExecuteScreenFunction<ScreenBetManagement>(GameConstants.ScreenBetManagementNameHash, screen =>
			{
				SetActiveBetButtonInteractable(EventData.Id, screen.DoActiveBetsExistForEvent(eventData.Id));
			});
		}

		private void SetActiveBetButtonInteractable(EventIdentifier id, bool interactable)
		{
			// The callback fires for any event, and only the displayed event's id changes the
			// button.
			if (EventData != null && EventData.Id == id)
			{
				activeBetsButton.interactable = interactable;
			}
		}

		public void SetAsPreviousRace()
		{
			if (backgroundPanel != null)
			{
				backgroundPanel.sprite = leftJumpedPanel;
			}
		}

		#region Expanding
		private void StopTransition()
		{
			if (expandTransition != null)
			{
				TransitionManager.StopTransition(expandTransition);
			}
			expandTransition = null;
		}

		public void ExpandSummary(bool expand, bool instant = false)
		{
			StopTransition();
			if (rectTransform != null)
			{
				float desiredHeight = expand ? cachedHeight : 0.0f;
				float desiredAlpha = expand ? 1.0f : 0.0f;

				// When collapsing, disabling the canvas is appended here, so the canvas stays
				// visible while it fades and turns off only when the tween ends. The instant path
				// returns without calling onComplete, so it leaves the canvas enabled state
				// unchanged.
				Action onComplete = () => expandTransition = null;
				if (summaryCanvasGroup != null)
				{
					// Raycasts stop as soon as a collapse starts, so a shrinking row no longer
					// takes clicks.
					summaryCanvasGroup.blocksRaycasts = expand;
				}

				if (timeTillRaceText != null)
                {
					timeTillRaceText.isMeetingExpanded = expand;
				}

				if (summaryCanvas != null)
				{
					if (expand)
					{
						summaryCanvas.enabled = true;
					}
					else
					{
						onComplete += () => summaryCanvas.enabled = false;
					}
				}

				if (instant)
				{
					if (summaryCanvasGroup != null)
					{
						summaryCanvasGroup.alpha = desiredAlpha;
					}
					rectTransform.SetHeight(desiredHeight);
					parentLayout.SetLayoutDirty();
					return;
				}

				float transitionTime = 0.5f;
				float currentHeight = rectTransform.GetHeight();
				// With no canvas group, currentAlpha equals desiredAlpha, so only the height is
				// animated.
				float currentAlpha = summaryCanvasGroup != null ? summaryCanvasGroup.alpha : desiredAlpha;
				// Lerp runs from 0 to 1 over 0.5 s, and each step interpolates from the height and
				// alpha captured at the start, so a reversal mid-tween continues smoothly. For
				// example, collapsing from 120 gives a height of 90 at lerp 0.25.
				expandTransition = TransitionManager.StartTransition
				(
					(object lerp) =>
					{
						rectTransform.SetHeight(Mathf.Lerp(currentHeight, desiredHeight, (float)lerp));
						if (summaryCanvasGroup != null)
						{
							summaryCanvasGroup.alpha = Mathf.Lerp(currentAlpha, desiredAlpha, (float)lerp);
						}
						// The parent layout is marked dirty on every step so that sibling rows
						// reflow as the height changes.
						parentLayout.SetLayoutDirty();
					},
					new object[] { 0f, 1f },
					transitionTime,
					TransitionManager.TransitionSmooth,
					1, 0f,
					onComplete
				);
			}
		}
		#endregion

		#region Button Events

		public void ButtonEvent_SelectRace()
        {
			if (meetingsList != null)
            {
				meetingsList.SelectedUpcomingRace(EventData);
			}

        }

		public void ButtonEvent_SelectRaceBets()
		{
			ScreenManagerTormeTia.ExecuteScreenFunction<ScreenBetManagement>(GameConstants.ScreenBetManagementNameHash, screen =>
			{
				screen.EnableAndShowBetsForEvent(EventData.Id, false);
				ScreenSideTabs.Instance.DeactivateActiveTabScreen();
			});
		}

		#endregion Button Events
	}
}
