/*
 * Shows one race as a button inside a meeting summary: number, name, class and weight description,
 * distance, start time or results, and a left-edge sprite for cancelled, jumped or normal state.
 * Initialise must run first, since it stores the parent summary, the RectTransform and the
 * collapsed width that the resize and scroll code rely on, and subscribes to start-time updates.
 * SetData fills the texts and SetResults swaps the time for a results string; SelectAndExpand
 * widens the button and slides the parent content, while ResetButtonSize shrinks it back. Clicks
 * go to the parent summary.
 */
using System;
using Briteto.ContentLibrary;
using Briteto.ContentLibrary.LocalisationModule;
using Briteto.ContentLibrary.UIModule;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
	public class UIMeetingSummaryRaceButtonUpdated : BritetoBehaviour
	{
		[Header("Scene Objects")]
		[SerializeField] private Image leftBackground = null;
		[SerializeField] private BritetoTextMeshProAddOn raceNumber = null;
		[SerializeField] private BritetoTextMeshProAddOn raceName = null;
		[SerializeField] private BritetoTextMeshProAddOn raceDescription = null;
		[SerializeField] private DistanceUnitTextArgument raceDescriptionDistance = null;

		[SerializeField] private BritetoTextMeshProAddOn time = null;
		[SerializeField] private BritetoTextMeshProAddOn results = null;

		[Header("Left Button Sprites")]
		[SerializeField] private Sprite leftJumpedSprite = null;
		[SerializeField] private Sprite leftAbandonedSprite = null;
		[SerializeField] private Sprite leftDefaultSprite = null;

		private UIMeetingSummaryUpdated parentMeetingsList;
		private RaceResultData raceResults;
		private RectTransform rectTransform;
		private DateTime raceStartTime = DateTime.MinValue;
		/// <summary>
		/// Collapsed button width, captured at the end of Initialise; float.MinValue until then.
		/// </summary>
		private float cachedWidth = float.MinValue;
		private EventStatus eventStatus;

		public MeetingData MeetingData { get; private set; }
		public RaceData RaceData { get; private set; }

		public void Initialise(RaceData raceData, UIMeetingSummaryUpdated parentMeeting)
		{
			parentMeetingsList = parentMeeting;
			rectTransform = transform as RectTransform;

			// Start-time changes for any race arrive through UpdateStartTime, which filters by
			// event id.
			EventDataManager.SubscribeToEventTimeUpdate(UpdateStartTime);
			TimeManager.Instance.SubscribeToRaceStartTime(raceData);

			SetData(raceData);
			ToggleDetailedText(false);

			time.TextComponent.alignment = TextAlignmentOptions.Center;
			time.TextComponent.margin = Vector4.zero;
			results.TextComponent.alignment = TextAlignmentOptions.Center;
			results.TextComponent.margin = Vector4.zero;

			// Read after the collapsed layout is applied, so ResetButtonSize and the scroll offset
			// in SelectAndExpand use the narrow width.
			cachedWidth = rectTransform.GetWidth();
		}

		public void SetData(RaceData raceData)
		{
			RaceData = raceData;
			// Clearing old results makes ToggleDetailedText and ResetButtonSize treat the race as
			// having none.
			raceResults = null;

			if (raceNumber != null)
			{
				raceNumber.SetText(string.Format("R{0}", raceData.Id.EventNumber));
			}

			if (raceName != null)
			{
				raceName.SetText("ui_race {0}", raceData.Id.EventNumber.ToString());
			}

			// The first entry is the literal {0} placeholder and the distance goes to
			// raceDescriptionDistance next; a missing class description falls back to the
			// ui_RaceInfo_ClassRestriction_None key.
			raceDescription.SetText(UtilityString.Join(", ", true, new string[]
			{
				"{0}",
				RaceClassRestrictions.GetClassRestrictionDescription(raceData.Classes) ?? "ui_RaceInfo_ClassRestriction_None",
				raceData.WeightType
			}));
			raceDescriptionDistance.SetUnit(raceData.Distance);

			if (time != null)
			{
				raceStartTime = RaceData.UserTime;
				// e.g. a 14:05 start shows as 2:05 PM, with the AM/PM marker from the current
				// culture.
				time.SetText(raceStartTime.ToString("h:mm tt"));
				time.gameObject.SetActive(true);
			}

			if (results != null)
			{
				results.gameObject.SetActive(false);
			}

			RefreshColor();
		}

		public void RefreshColor()
		{
			// Cancelled wins over jumped, which wins over default; if the matched state's sprite
			// is unassigned the background keeps its current sprite rather than falling to a later
			// branch.
			if (RaceData.IsEventCancelled())
			{
				if (leftAbandonedSprite != null)
				{
					leftBackground.sprite = leftAbandonedSprite;
				}
			}
			else if (RaceData.HasEventJumped(false))
			{
				if (leftJumpedSprite != null)
				{
					leftBackground.sprite = leftJumpedSprite;
				}
			}
			else if (leftDefaultSprite != null)
			{
				leftBackground.sprite = leftDefaultSprite;
			}
		}

		private void UpdateStartTime(RaceData raceData, DateTime newTime)
		{
			DateTime raceTime = newTime.ToLocalTime();

			// Acts only for this race's event id and only while RaceData.UserTime differs from the
			// displayed time; the new text then comes from newTime in local time.
			if (RaceData.Id.EventId == raceData.Id.EventId && RaceData.UserTime != raceStartTime)
			{
				Debug.LogError($"Race {RaceData.Id.EventId} start time has been updated from: {raceStartTime} to:{raceTime}");
				raceStartTime = raceTime;

				if (time != null)
				{
					time.SetText(raceStartTime.ToString("h:mm tt"));
					time.gameObject.SetActive(true);
				}
			}
		}

		public void SetResults(EventStatus status, RaceResultData resultData, bool shortString = true)
		{
			// A null resultData leaves the time showing but still records the status and refreshes
			// the sprite.
			if (resultData != null)
			{
				raceResults = resultData;
				results.SetText(raceResults.GetResultsString(4, out bool shouldLocalise, " ", true, shortString));
				results.ShouldLocalise = shouldLocalise;
				results.gameObject.SetActive(true);
				time.gameObject.SetActive(false);
			}

			eventStatus = status;
			RefreshColor();
		}

		public void SelectAndExpand()
		{
			StopAllCoroutines();
			if (rectTransform != null)
			{
				RectTransform contentRectTransform = transform.parent as RectTransform;
				float currButtonWidth = rectTransform.GetWidth();
				float desiredButtonWidth = parentMeetingsList.DetailsViewWidth - 200f;
				float transitionTime = 0.5f;
				Vector3 contentPosition = contentRectTransform.anchoredPosition;
				float startPos = contentPosition.x;
				float desiredPos = 0f;
				int siblingIndex = transform.GetSiblingIndex();

				// Assumes every earlier sibling is at the collapsed width: with cachedWidth 150
				// and sibling index 3 the content slides to x = -450 + 100 = -350.
				desiredPos = (-cachedWidth * siblingIndex) + 100f;

				rectTransform.SetWidth(desiredButtonWidth);
				ToggleDetailedText(true);

				time.TextComponent.alignment = TextAlignmentOptions.Right;
				time.TextComponent.margin = new Vector4(16, 16, 16, 16);
				results.TextComponent.alignment = TextAlignmentOptions.Right;
				results.TextComponent.margin = new Vector4(16, 16, 16, 16);

				if (raceResults != null)
				{
					results.SetText(raceResults.GetResultsString(4, out bool shouldLocalise, " ", true, false));
					results.ShouldLocalise = shouldLocalise;
				}

				// contentPosition is a copy captured by the lambda; each step rewrites its x and
				// assigns it back, because anchoredPosition is a value-type property.
				TransitionManager.StartTransition(this,
					(lerp) =>
					{
						contentPosition.x = (float) lerp;
						contentRectTransform.anchoredPosition = contentPosition;
					}, startPos, desiredPos,
					transitionTime, TransitionManager.TransitionSmooth
				);
			}
		}

		public void ResetButtonSize(bool instant = false)
		{
			time.TextComponent.alignment = TextAlignmentOptions.Center;
			time.TextComponent.margin = Vector4.zero;
			results.TextComponent.alignment = TextAlignmentOptions.Center;
			results.TextComponent.margin = Vector4.zero;

			if (raceResults != null)
			{
				results.SetText(raceResults.GetResultsString(4, out bool shouldLocalise, " ", true, true));
				results.ShouldLocalise = shouldLocalise;
			}

			// instant hides the details at once; otherwise they stay visible until the shrink
			// ends.
			if (instant)
			{
				rectTransform.SetWidth(cachedWidth);
				ToggleDetailedText(false);
			}
			else
			{
				TransitionManager.StartTransition(this,
					(lerp) =>
					{
						// Lerps from the current width each step, so the steps compound; e.g. 800
						// toward 150 at factor 0.5 gives 475, and factor 1 lands exactly on
						// cachedWidth.
						rectTransform.SetWidth(Mathf.Lerp(rectTransform.rect.width, cachedWidth, (float)lerp));
					}, 0.0f, 1.0f, 1f, TransitionManager.TransitionSmooth, onTransitionEnd: () =>
					{
						ToggleDetailedText(false);
					}
				);
			}
		}

		public void ToggleDetailedText(bool showDetailedText)
		{
			if (showDetailedText)
			{
				if (raceName != null)
				{
					raceName.gameObject.SetActive(true);
				}

				if (raceDescription != null)
				{
					raceDescription.gameObject.SetActive(true);
				}

				if (time != null)
				{
					time.TextComponent.alignment = TextAlignmentOptions.Right;
				}
			}
			else
			{
				if (raceName != null)
				{
					raceName.gameObject.SetActive(false);
				}

				if (raceDescription != null)
				{
					raceDescription.gameObject.SetActive(false);
				}

				if (time != null)
				{
					time.TextComponent.alignment = TextAlignmentOptions.Center;
				}
			}

			// Independent of showDetailedText: once results are set they replace the time, and
			// without them the time is shown.
			if (raceResults != null)
			{
				if (time != null)
				{
					time.gameObject.SetActive(false);
				}

				if (results != null)
				{
					results.gameObject.SetActive(true);
				}
			}
			else
			{
				if (time != null)
				{
					time.gameObject.SetActive(true);
				}

				if (results != null)
				{
					results.gameObject.SetActive(false);
				}
			}
		}

		public void ButtonEvent_SelectRace()
		{
			// Does nothing before Initialise has set the parent.
			if (parentMeetingsList != null)
			{
				parentMeetingsList.SelectRace(this);
			}
		}
	}
}
