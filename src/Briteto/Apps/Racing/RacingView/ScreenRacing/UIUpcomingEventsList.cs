/*
 * Shows a list with one row for the last race that has jumped, followed by up to ten upcoming
 * races, all filled from EventDataManager. The list refills when the view is enabled, when a new
 * meeting arrives, or when a race moves into or out of the closed state. Rows are created lazily
 * and kept in raceHeaderList, where row 0 is the previous-race row made in Awake. Each time a row
 * gets a race, RaceResultsManager stops watching the row's old race and starts watching the new
 * one. TransitionContent slides the content in or out by animating its anchors, and
 * panelTransition blocks overlapping slides.
 */
using System;
using System.Collections.Generic;
using Briteto.ContentLibrary;
using UnityEngine;

namespace Briteto.VELNETIX
{
	public class UIUpcomingEventsList : RacingView
	{
		private const int MaximumUpcomingEventCount = 10;

		//--------------------------------------------------------------------
		// Prefabs
		//--------------------------------------------------------------------
		[Header("Prefabs")]
		[SerializeField] private UIUpcomingSummaryUpdated raceHeaderPrefab = null;
		[SerializeField] private UIMeetingSeparatorUpdated meetingSeparatorPrefab = null;

		//--------------------------------------------------------------------
		// Scene Objects
		//--------------------------------------------------------------------
		[Header("Scene Objects")]
		[SerializeField] private EasyLayoutHelper layout = null;
		[SerializeField] private RectTransform contentRect = null;

		private RectTransform raceParentTransform => layout.transform as RectTransform;

		private Coroutine panelTransition;

		private List<UIUpcomingSummaryUpdated> raceHeaderList = new List<UIUpcomingSummaryUpdated>();
		/// <summary>
		/// PopulateUpcomingRacesArray fills this fixed-length array by ref, so slots past the
		/// available races can be null.
		/// </summary>
		private RaceData[] upcomingEvents = new RaceData[MaximumUpcomingEventCount];
		private RaceData lastJumpedEvent;

		protected override void Awake()
		{
			base.Awake();

			UIMeetingSeparatorUpdated previousSeparator = UtilityGameObject.InstantiatePrefab<UIMeetingSeparatorUpdated>(meetingSeparatorPrefab, raceParentTransform);
			previousSeparator.InitialiseAndCreateSortingInfo(DateTime.Now, null, "ui_next10Races_Separator_Previous", true, false);
			// Row 0 is created between the two separators, so it sits under the previous-race
			// heading, and the upcoming rows follow the title.
			SetRaceDisplay(null, 0);   // Make below this header the previous jumped race for format sake
			UIMeetingSeparatorUpdated titleSeparator = UtilityGameObject.InstantiatePrefab<UIMeetingSeparatorUpdated>(meetingSeparatorPrefab, raceParentTransform);
			titleSeparator.InitialiseAndCreateSortingInfo(DateTime.Now, null, "ui_next10Races_title", true, false);
		}

		private void Start()
		{
			// Hide the panel instantly so we can transition it in
			TransitionContent(true, 0f);
		}

		protected override void OnDestroy()
		{
			// Unsubscribing here as well means handlers are removed even if the object is
			// destroyed while still enabled.
			EventDataManager.UnsubscribeToNewMeetingAvaliable(NewMeetingAvaliable);
			EventDataManager.UnsubscribeToEventStatusUpdate(EventStatusUpdated);
			base.OnDestroy();
		}

		private void NewMeetingAvaliable(MeetingData meeting)
		{
			RefreshDisplay();
		}

		private void EventStatusUpdated(RaceData race, RaceResultData results)
		{
			// PreviousStatus against Status: the list refreshes only when closed-ness flips, for
			// example open to closed when a race jumps. Changes between two open states do
			// nothing.
			bool raceClosed = race.PreviousStatus.IsClosed();
			bool raceHasClosed = race.Status.IsClosed();

			if (raceClosed != raceHasClosed)
			{
				RefreshDisplay();
			}
		}

		public override void EnableView(bool instant = false)
		{
			base.EnableView(instant);

			// The list is filled before subscribing, so it is already current when the first event
			// arrives.
			RefreshDisplay();

			EventDataManager.SubscribeToNewMeetingAvaliable(NewMeetingAvaliable);
			EventDataManager.SubscribeToEventStatusUpdate(EventStatusUpdated);
		}

		public override void DisableView(bool instant = false)
		{
			EventDataManager.UnsubscribeToNewMeetingAvaliable(NewMeetingAvaliable);
			EventDataManager.UnsubscribeToEventStatusUpdate(EventStatusUpdated);

			base.DisableView(instant);
		}

		private void RefreshDisplay()
		{
			EventDataManager eventDataManager = EventDataManager.Instance;
			if (eventDataManager != null)
			{
				eventDataManager.PopulateUpcomingRacesArray(ref upcomingEvents, ref lastJumpedEvent);

				SetRaceDisplay(lastJumpedEvent, 0);

				for (int i = 0; i < upcomingEvents.Length; i++)
				{
					int headerIndex = i + 1;     // Account for prevous jumped header row
					// Empty slots create no new rows, but rows that already exist are always
					// reassigned. Example: 10 races earlier gives 11 rows; now 7 races leaves i =
					// 7 to 9 null with headerIndex 8 to 10 < 11, so those rows are set to null.
					if (upcomingEvents[i] != null || headerIndex < raceHeaderList.Count)
					{
						SetRaceDisplay(upcomingEvents[i], headerIndex);
					}
				}
			}
		}

		private void SetRaceDisplay(RaceData raceData, int index)
		{
			// Create all race headers dynamically - will create when needed
			while (raceHeaderList.Count <= index)
			{
				UIUpcomingSummaryUpdated tempHeader = UtilityGameObject.InstantiatePrefab<UIUpcomingSummaryUpdated>(raceHeaderPrefab, raceParentTransform);
				raceHeaderList.Add(tempHeader);

				// Set up previous race race styling
				if (index <= 0)
				{
					tempHeader.SetAsPreviousRace();
				}
			}

			UIUpcomingSummaryUpdated header = raceHeaderList[index];
			if (header != null)
			{
				// Unsubscribe from old race
				if (header.EventData != null)
				{
					// If the same race is assigned again, it is stopped and then watched again, so
					// watch calls stay paired per row.
					RaceResultsManager.StopWatchingRace(header.EventData.Id.EventId);
				}

				// Subscribe to new race
				if (raceData != null)
				{
					RaceResultsManager.WatchRace(raceData.Id.EventId);
				}

				header.SetRace(raceData);
			}
		}

		public void TransitionContent(bool transitionOffScreen, float duration = 0f, Action finishedCallback = null)
		{
			// A call made while a slide is still running is ignored, including its callback.
			if (panelTransition == null)
			{
				StopPanelTransition();

				Vector2 startMinAnchor = contentRect.anchorMin;
				Vector2 startMaxAnchor = contentRect.anchorMax;

				Vector2 desiredMinAnchor = Vector2.zero;
				Vector2 desiredMaxAnchor = Vector2.zero;

				Action callback = finishedCallback;

				// Anchors x -1 to 0 place the rect one full parent width to the left, and 0 to 1
				// fill the parent.
				if (transitionOffScreen)
				{
					// Transition off screen
					desiredMinAnchor = new Vector2(-1.0f, 0);
					desiredMaxAnchor = new Vector2(0.0f, 1);
					// Both branches clear panelTransition on finish, which lets the next
					// TransitionContent call run.
					callback += DisableCanvasGroup;
				}
				else
				{
					// Transition on screen
					desiredMinAnchor = new Vector2(0.0f, 0);
					desiredMaxAnchor = new Vector2(1.0f, 1);
					SetCanvasActive(true);
					callback += () => { panelTransition = null; };
				}

				// The lerp value animates from 0 to 1 over the given duration with square-root
				// easing.
				panelTransition = TransitionManager.StartTransition(
					(lerp) =>
					{
						contentRect.anchorMin = Vector2.Lerp(startMinAnchor, desiredMinAnchor, (float)lerp);
						contentRect.anchorMax = Vector2.Lerp(startMaxAnchor, desiredMaxAnchor, (float)lerp);
					},
					new object[] { 0f, 1f },
					duration,
					TransitionManager.TransitionSquareRoot,
					1, 0,
					callback
				);
			}
		}

		private void DisableCanvasGroup()
		{
			SetCanvasActive(false);
			panelTransition = null;
		}

		private void StopPanelTransition()
		{
			if (panelTransition != null)
			{
				TransitionManager.StopTransition(panelTransition);
			}
			panelTransition = null;
		}
	}
}
