/*
 * A Unity UI component that shows one race meeting as a collapsible summary row, with one button
 * per race. Initialise builds or reuses the race buttons, fills in the track name, flag and
 * next-jump text, applies any results already known, and selects this meeting in the parent list.
 * Status updates from EventDataManager are subscribed in Awake, unsubscribed in OnDestroy, and
 * routed to the matching race button. UpdateScript runs through the behaviour manager: it moves
 * the next-jump text on and, after a countdown, re-expands the active button. ActivateRace and
 * DeactivateMeeting toggle masking and scroll snapping, and ExpandSummary animates the row's
 * height and alpha.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Briteto.ContentLibrary;
using Briteto.ContentLibrary.UIModule;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Action = System.Action;

namespace Briteto.VELNETIX
{
	public class UIMeetingSummaryUpdated : BritetoBehaviour
	{
		[Header("Scene Objects")]
		[SerializeField] private RectTransform detailsViewRectTransform = null;
		[SerializeField] private GameObject nonTABIndicatorComponent = null;
		[SerializeField] private BritetoTextMeshProAddOn locationNameText = null;
		[SerializeField] private EventJumpsInText eventJumpsInText = null;
		[SerializeField] private Image countryFlag = null;

		[SerializeField] private NestedScrollRect nestedScrollRect = null;
		[SerializeField] private RaceButtonScrollSnap raceButtonScrollSnap = null;

		[SerializeField] private RectTransform rectTransform = null;
		[SerializeField] private RectTransform raceContentTransform = null;
		[SerializeField] private LayoutElement layoutSizeElement = null;
		[SerializeField] private CanvasGroup summaryCanvasGroup = null;
		[SerializeField] private Canvas summaryCanvas = null;

		[SerializeField] private UnityEngine.UI.RectMask2D summaryButtonsMask = null;

		[Header("Race Buttons")]
		[SerializeField] private UIMeetingSummaryRaceButtonUpdated raceButtonPrefab = null;
		[SerializeField] private ScrollRect raceButtonsScrollRect = null;
		[SerializeField] private CanvasGroup raceButtonGroup = null;

		[Header("Meeting Panels")]
		[SerializeField] private Image backgroundPanel = null;
		[SerializeField] private Sprite jumpedBackgroundPanel = null;

		public RectTransform ContainerTransform => rectTransform;
		public RectTransform RaceContentTransform => raceContentTransform;

		/// <summary>
		/// Index i holds the button for race i of the current meeting. Initialise reuses existing
		/// entries before creating new ones.
		/// </summary>
		private List<UIMeetingSummaryRaceButtonUpdated> meetingRaceButtons = new List<UIMeetingSummaryRaceButtonUpdated>();
		private EasyLayoutHelper parentLayout;

		private const float SNAP_RACE_BUTTON_TIMER = 3.0f;
		/// <summary>
		/// Seconds left before UpdateScript re-expands the active button. It counts down only while
		/// snapRaceButtonsToSelected is set.
		/// </summary>
		private float snapRaceButtonTimer = SNAP_RACE_BUTTON_TIMER;

		public MeetingData MeetingData { get; private set; }
		private MeetingsView parentMeetingList;
		private UIMeetingSummaryRaceButtonUpdated activeRaceButton;

		[Obsolete]
		private ScreenHorseRacing screenHorseRacing;

		public float DetailsViewWidth { get; private set; }
		/// <summary>
		/// The expanded height, read from the layout element's preferred height in Initialise.
		/// ExpandSummary animates towards it when expanding.
		/// </summary>
		private float cachedHeight = float.MinValue;
		private Coroutine expandTransition = null;

		private bool snapRaceButtonsToSelected = false;

		public Action RaceDeactivatedCallback;

		protected override void Awake()
		{
			base.Awake();
			EventDataManager.SubscribeToEventStatusUpdate(EventStatusUpdated);
			// The button mask stays off until a race is activated. ActivateRace and
			// DeactivateMeeting toggle it.
			summaryButtonsMask.enabled = false;
			// Registers this behaviour so the manager calls UpdateScript.
			BritetoBehaviourManager.AddUpdate(this, 1000);
		}

		protected override void OnDestroy()
		{
			EventDataManager.UnsubscribeToEventStatusUpdate(EventStatusUpdated);

			base.OnDestroy();
		}

		public override void UpdateScript()
		{
			// Once the race shown in the text has jumped, the text moves on to the meeting's next
			// event within SoonMinutes.
			if (eventJumpsInText.HasRaceData && eventJumpsInText.EventListedAsJumped)
			{
				eventJumpsInText.SetRace(MeetingData.GetNextEvent(eventJumpsInText.SoonMinutes));
			}

			if (snapRaceButtonsToSelected)
			{
				// The countdown runs once per arming. After 3 seconds it clears the flag and calls
				// SelectAndExpand a single time.
				if (snapRaceButtonTimer >= 0.0f)
				{
					snapRaceButtonTimer -= Time.deltaTime;
				}
				else
				{
					snapRaceButtonsToSelected = false;

					if (null != activeRaceButton)
					{
						activeRaceButton.SelectAndExpand();
					}
				}
			}
		}

		public void CheckSnapRaceButtonPosition()
		{
			// Each call restarts the full 3 seconds. If it is called every second, the snap fires
			// only after the calls stop for more than 3 seconds.
			if (snapRaceButtonTimer < SNAP_RACE_BUTTON_TIMER)
			{
				snapRaceButtonTimer = SNAP_RACE_BUTTON_TIMER;
			}

			if (!snapRaceButtonsToSelected)
			{
				snapRaceButtonsToSelected = true;
			}
		}

		private void EventStatusUpdated(RaceData raceData, RaceResultData results)
		{
			// Ignores updates for races of other meetings.
			if (MeetingData != null && raceData.Id.IsOfMeeting(MeetingData.Id))
			{
				for (int raceIteration = 0; raceIteration < meetingRaceButtons.Count; raceIteration++)
				{
					if (meetingRaceButtons[raceIteration].RaceData.Id == raceData.Id)
					{
						// The active button receives SetResults with a third argument of false.
						// All other buttons use that parameter's default.
						if (activeRaceButton != null && activeRaceButton.RaceData.Id == raceData.Id)
						{
							meetingRaceButtons[raceIteration].SetResults(raceData.Status, results,false);
						}
						else
						{
							meetingRaceButtons[raceIteration].SetResults(raceData.Status, results);
						}
					}
				}
			}
		}

		public bool Initialise(MeetingData meetingData, MeetingsView parentMeetingList, EasyLayoutHelper layoutController, ScrollRect parentScrollRect, bool showUpdatingIcon = false)
		{
			this.parentMeetingList = parentMeetingList;
			parentLayout = layoutController;
			cachedHeight = layoutSizeElement.preferredHeight;
			MeetingData = meetingData;

			// The method returns true only when GetNextEvent finds an event.
			RaceData nextEvent = MeetingData.GetNextEvent(eventJumpsInText.SoonMinutes);
			bool hasJumps = nextEvent != null;

			eventJumpsInText.SetRace(nextEvent);

			// Meetings with no next event get the jumped background sprite.
			if (nextEvent == null && backgroundPanel != null)
			{
				backgroundPanel.sprite = jumpedBackgroundPanel;
			}

			name = "MeetingSummary " + MeetingData.Id.MeetingId;

			// Create race buttons
			List<string> eventIdsToWatch = new List<string>();
			int raceCount;
			for (raceCount = 0; raceCount < MeetingData.RaceCount; raceCount++)
			{
				UIMeetingSummaryRaceButtonUpdated raceButton;
				// New buttons are instantiated under raceButtonGroup only when the list is shorter
				// than the race count.
				if (meetingRaceButtons.Count <= raceCount)
				{
					raceButton = UtilityGameObject.InstantiatePrefab(raceButtonPrefab,raceButtonGroup.transform);
					meetingRaceButtons.Add(raceButton);
				}
				else
				{
					raceButton = meetingRaceButtons[raceCount];
				}

				string eventId = MeetingData.Races[raceCount].Id.EventId;
				eventIdsToWatch.Add(eventId);

				raceButton.name = "Race" + (raceCount + 1) + "Button";
				raceButton.Initialise(MeetingData.Races[raceCount], this);
			}

			TimeManager.Instance.ForceUpdateStartTime(eventIdsToWatch);

			// Delete unused buttons
			while (raceCount < meetingRaceButtons.Count)
			{
				// Unity's Destroy takes effect at the end of the frame, so the button is also
				// deactivated now to hide it at once.
				meetingRaceButtons[raceCount].gameObject.SetActive(false);
				Destroy(meetingRaceButtons[raceCount].gameObject);
				meetingRaceButtons.RemoveAt(raceCount);
			}

			// Update location text and logo
			string trackName = MeetingData.Track.Name;
			if (!MeetingData.HasOddsProvider)
			{
				trackName += " (Has No Odds)";
			}

			locationNameText.SetText(trackName);

			nonTABIndicatorComponent.SetActive(meetingData.TabIndicator == TABIndicator.NonTAB);
			CountryInfo countryInfo = CountryInfo.GetCountryByCode(MeetingData.Track.Country);
			countryFlag.sprite = Singleton<StaticReferences>.Instance.GetCountryFlag(countryInfo.Country);

			// Results that WatchRace already holds are applied immediately through the same path
			// as live updates. A null result is skipped.
			for (int raceIteration = 0; raceIteration < MeetingData.RaceCount; raceIteration++)
			{
				RaceResultData raceResultData = RaceResultsManager.WatchRace(MeetingData.Races[raceIteration].Id.EventId);
				if (raceResultData != null)
				{
					EventStatusUpdated(MeetingData.Races[raceIteration], raceResultData);
				}
			}

			if (parentScrollRect != null && nestedScrollRect != null)
			{
				nestedScrollRect.SetParentScrollRect(parentScrollRect);
			}

			// Selects this meeting in the parent list as part of initialisation.
			ButtonEvent_MeetingClicked();

			// Waits for the end of the frame so the scroll happens after the buttons from this
			// frame have been laid out.
			StartCoroutine(DelayedRecentering());

			return hasJumps;
		}

		public void ActivateRace(UIMeetingSummaryRaceButtonUpdated selectedRaceButton)
		{
			summaryButtonsMask.enabled = true;
			raceButtonScrollSnap.CheckScroll = true;

			if (activeRaceButton != null)
			{
				activeRaceButton.ResetButtonSize();
			}

			activeRaceButton = selectedRaceButton;
			// The details view width is stored in the public property before the new button
			// expands.
			DetailsViewWidth = detailsViewRectTransform.GetWidth();

			selectedRaceButton.SelectAndExpand();
		}

		public void DeactivateMeeting()
		{
			summaryButtonsMask.enabled = false;
			raceButtonScrollSnap.CheckScroll = false;

			if (activeRaceButton != null)
			{
				activeRaceButton.ResetButtonSize(true);
			}

			activeRaceButton = null;

			StartCoroutine(DelayedRecentering());
		}

		private IEnumerator DelayedRecentering()
		{
			yield return new WaitForEndOfFrame();
			CenterOnNextToJump();
		}

		private void CenterOnNextToJump()
		{
			// If no button matches the next event to jump, the scroll position is left unchanged.
			RaceData nextToJump = MeetingData.Races.GetNextEventToJump();
			UIMeetingSummaryRaceButtonUpdated nextToJumpButton = meetingRaceButtons.Find(x => x.RaceData == nextToJump);
			if (nextToJumpButton != null)
			{
				raceButtonsScrollRect.ScrollToObject(nextToJumpButton.transform as RectTransform);
			}
		}

		public void SelectRace(UIMeetingSummaryRaceButtonUpdated selectedRaceButton)
		{
			if (selectedRaceButton != null)
			{
				ScreenManagerTormeTia screenManager = ScreenManagerTormeTia.Instance;

				if (screenManager != null)
				{
					// Hands this meeting and the button to the horse racing screen. Nothing
					// happens when the button is null or there is no screen manager.
					screenManager.GetScreen<ScreenHorseRacing>(GameConstants.ScreenHorseRacingNameHash).ActivateRace(this,selectedRaceButton);
				}
			}
		}

		private void RefreshSelectedRaceButtonSize()
		{
			if (activeRaceButton != null)
			{
				// Falls back to a width of 0 when the details view is not assigned.
				DetailsViewWidth = detailsViewRectTransform != null ? detailsViewRectTransform.GetWidth() : 0;
				activeRaceButton.SelectAndExpand();
			}
		}

		public UIMeetingSummaryRaceButtonUpdated GetRaceButton(int eventNumber)
		{
			// Event numbers are 1-based, so event 1 maps to index 0. An out-of-range number makes
			// the List indexer throw ArgumentOutOfRangeException.
			int eventIndex = eventNumber - 1;
			return meetingRaceButtons[eventIndex];
		}

		public void ResetActiveRaceButton()
		{
			int raceCount = meetingRaceButtons.Count;
			// Resets every button's size, not only the active one.
			for (int raceIt = 0; raceIt < raceCount; raceIt++)
			{
				meetingRaceButtons[raceIt].ResetButtonSize();
			}

			activeRaceButton = null;
		}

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
			// Any running animation is stopped first so two transitions never write the height and
			// alpha at the same time.
			StopTransition();

			if (rectTransform != null)
			{
				float desiredHeight = expand ? cachedHeight : 0.0f;
				float desiredAlpha = expand ? 1 : 0;
				// On completion the stored coroutine is cleared. When collapsing, disabling the
				// canvas is added here so the content hides only after the fade finishes.
				Action OnExpandEnd = () => expandTransition = null;

				summaryCanvasGroup.blocksRaycasts = expand;
				eventJumpsInText.isMeetingExpanded = expand;

				if(expand)
				{
					summaryCanvas.enabled = true;
				}
				else
				{
					OnExpandEnd += () => summaryCanvas.enabled = false;
				}

				if (instant)
				{
					summaryCanvasGroup.alpha = desiredAlpha;
					rectTransform.SetHeight(desiredHeight);
					parentLayout.SetLayoutDirty();
				}
				else
				{
					float time = 0.5f;
					// The start values are captured so the animation continues from the current
					// state. Example: collapsing from a height of 60 animates 60 to 0 over 0.5
					// seconds.
					float currentHeight = rectTransform.GetHeight();
					float currentAlpha = summaryCanvasGroup.alpha;

					expandTransition = TransitionManager.StartTransition(
						(lerp) =>
						{
							rectTransform.SetHeight(Mathf.Lerp(currentHeight, desiredHeight, (float)lerp));
							summaryCanvasGroup.alpha = Mathf.Lerp(currentAlpha, desiredAlpha, (float)lerp);
							// Marking the parent layout dirty on every step lets sibling rows
							// follow the changing height.
							parentLayout.SetLayoutDirty();
						}, 0.0f, 1.0f,
						time, TransitionManager.TransitionSmooth,
						onTransitionEnd: OnExpandEnd
					);
				}
			}
		}

		public void ButtonEvent_MeetingClicked()
		{
			parentMeetingList.SelectMeeting(this);
		}
	}
}
