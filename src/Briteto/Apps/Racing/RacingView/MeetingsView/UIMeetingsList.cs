/*
 * Keeps a vertical list of meeting summaries sorted and split by date separators, builds and
 * updates it from meeting downloads, and animates a selected meeting into and out of its race
 * view. Download callbacks go through NewMeetingDownloaded, which creates or re-sorts summaries
 * and reference-counts one separator per date. SelectMeeting tracks the selected summary.
 * ActivateMeeting and DeactivateMeeting are meant to be called in that order on that selection:
 * the first slides the list away and lifts the meeting out, and the second puts it back at its
 * sorted position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Briteto.ContentLibrary;
using UnityEngine;

namespace Briteto.VELNETIX
{
	[RequireComponent(typeof(CanvasGroup))]
	public class UIMeetingsList : BritetoBehaviour
	{
		private const float SecondsBetweenMeetingChecks = 3600; // 1 hour (60s * 60m)

		//--------------------------------------------------------------------
		// Prefabs
		//--------------------------------------------------------------------
		[Header("Prefabs")]
		[SerializeField] private UIMeetingSummary meetingSummaryPrefab = null;
		[SerializeField] private UIMeetingSeparator meetingSeparatorPrefab = null;

		//--------------------------------------------------------------------
		// Scene Objects
		//--------------------------------------------------------------------
		[Header("Scene Objects")]
		[SerializeField] private EasyLayoutHelper layout = null;

		private RectTransform meetingsParentTransform => layout.transform as RectTransform;
		private RectTransform myRectTransform;
		public CanvasGroup canvasGroup;

		[HideInInspector] public UIMeetingSummary selectedMeeting;
		private Vector2 originalMeetingPosition;

		/// <summary>
		/// Holds both summaries and separators under the layout parent, so a value's index here is
		/// the sibling index it is given; the comparer must never rank two keys equal, since
		/// SortedList.Add throws on a duplicate key.
		/// </summary>
		private SortedList<MeetingDataSortingInfo, UnityEngine.Object> sortedMeetingList = new SortedList<MeetingDataSortingInfo, UnityEngine.Object>(new MeetingDataSortingComparer());
		/// <summary>
		/// At most one separator per sort date, each counting the meetings that refer to it.
		/// </summary>
		private List<UIMeetingSeparator> meetingSeparators = new List<UIMeetingSeparator>();
		[HideInInspector] public List<UIMeetingSummary> meetingSummaries = new List<UIMeetingSummary>();

		/// <summary>
		/// Makes the automatic scroll to today happen at most once.
		/// </summary>
		private bool initialMeetingsDownloaded = false;

		/// <summary>
		/// Handle of the running scroll to today, kept so a new scroll can stop it first.
		/// </summary>
		private Coroutine meetingTransitionRoutine;

		protected override void Awake()
		{
			base.Awake();

			myRectTransform = myTransform as RectTransform;

			canvasGroup = GetComponent<CanvasGroup>();

			// Subscribed in Awake so the handler is in place before Start requests meetings;
			// OnDestroy removes it.
			EventDataManager.SubscribeToNewMeetingAvaliable(NewMeetingDownloaded);
		}

		private void Start()
		{
			EventDataManager eventDataManager = EventDataManager.Instance;
			if (eventDataManager != null)
			{
				eventDataManager.RequestCurrentMeetings();
			}
		}

		protected override void OnDestroy()
		{
			EventDataManager.UnsubscribeToNewMeetingAvaliable(NewMeetingDownloaded);
			base.OnDestroy();
		}

		private UIMeetingSeparator FindSeparatorForMeeting(MeetingDataSortingInfo meetingSortInfo)
		{
			return meetingSeparators.Find(x => x.SortDate == meetingSortInfo.SortDate);
		}

		/// <summary>
		/// The first meeting on a date creates and inserts that date's separator, leaving its count
		/// at 1; a second meeting on the same date only raises the count to 2.
		/// </summary>
		private void CheckMeetingSeparatorsForMeeting(MeetingDataSortingInfo meetingSortInfo)
		{
			UIMeetingSeparator meetingSeparator = FindSeparatorForMeeting(meetingSortInfo);
			if (meetingSeparator == null)
			{
				meetingSeparator = UtilityGameObject.InstantiatePrefab<UIMeetingSeparator>(meetingSeparatorPrefab, meetingsParentTransform);
				MeetingDataSortingInfo sortInfo = meetingSeparator.InitialiseAndCreateSortingInfo(meetingSortInfo.SortDate, "");

				meetingSeparators.Add(meetingSeparator);
				sortedMeetingList.Add(sortInfo, meetingSeparator);

				// Placed at its sorted position so the separator lands among the meetings of its
				// date in the hierarchy.
				int index = sortedMeetingList.IndexOfValue(meetingSeparator);
				meetingSeparator.transform.SetSiblingIndex(index);
				layout.SetLayoutDirty();
			}
			meetingSeparator.AddMeetingRef();
		}

		/// <summary>
		/// Decrements the separator's meeting count; when it reaches zero, the separator is dropped
		/// from both collections so the list indexes stay aligned with the hierarchy.
		/// </summary>
		private void RemoveMeetingFromSeparator(UIMeetingSeparator separator)
		{
			separator.RemMeetingRef();

			if (separator.MeetingCount == 0)
			{
				meetingSeparators.Remove(separator);
				sortedMeetingList.Remove(separator.SortingInfo);

				// Unparented before being hidden so it no longer counts among the siblings whose
				// indexes mirror the sorted list.
				separator.transform.SetParent(null);
				separator.gameObject.SetActive(false);
				Destroy(separator);

				layout.SetLayoutDirty();
			}
		}

		/// <summary>
		/// Does nothing unless the summary's data is flagged as updated; otherwise refetches the
		/// meeting by id and runs it through the download path as if it had just arrived.
		/// </summary>
		public void UpdateMeetingDataForSummary(UIMeetingSummary meetingSummary)
		{
			if (meetingSummary.MeetingData.HasUpdate)
			{
				MeetingData meeting = DatabaseManager.Instance.GetMeetingData(meetingSummary.MeetingData.Id.MeetingId);
				NewMeetingDownloaded(meeting);
			}
		}

		/// <summary>
		/// Null input is ignored. An unknown id creates a summary, a known id with a different data
		/// object updates it, and the same object already held changes nothing.
		/// </summary>
		private void NewMeetingDownloaded(MeetingData meetingData)
		{
			if (meetingData != null)
			{
				UIMeetingSummary meetingSummary = meetingSummaries.Find(x => x.MeetingData.Id == meetingData.Id);

				MeetingDataSortingInfo sortInfo = null;
				bool needSort = false;

				if (meetingSummary == null)
				{
					// New meeting instance greneral 
					meetingSummary = UtilityGameObject.InstantiatePrefab<UIMeetingSummary>(meetingSummaryPrefab, meetingsParentTransform);

					meetingSummary.Initialise(meetingData, this, layout, false);
					meetingSummaries.Add(meetingSummary);

					sortInfo = meetingData.CreateMeetingDataSortingInfo();
					sortedMeetingList.Add(sortInfo, meetingSummary);
					needSort = true;
				}
				else if (meetingSummary.MeetingData != meetingData)
				{
					TDebug.Log("Meeting {0} has new data.", this, Color.cyan, meetingData.Id.MeetingId);
					// The selected meeting keeps its old data so the open view isn't rebuilt under
					// the user; a later download or UpdateMeetingDataForSummary can apply the
					// update.
					if (selectedMeeting == meetingSummary)
					{
						TDebug.Log("...Meeting currently activated. Don't reinitialise yet", this, Color.cyan);
					}
					else
					{
						// Only a date change moves the summary: its old key and separator
						// reference are removed, and it is reinserted under a key built from the
						// new data.
						if (meetingData.MeetingDate != meetingSummary.MeetingData.MeetingDate)
						{
							// Update the location of the objects in the sorted list
							int oldIndex = sortedMeetingList.IndexOfValue(meetingSummary);
							// The old key is read before RemoveAt because the old separator is
							// found by that key's date.
							MeetingDataSortingInfo key = sortedMeetingList.Keys[oldIndex];

							UIMeetingSeparator oldSeparator = FindSeparatorForMeeting(key);

							sortedMeetingList.RemoveAt(oldIndex);
							RemoveMeetingFromSeparator(oldSeparator);

							sortInfo = meetingData.CreateMeetingDataSortingInfo();
							sortedMeetingList.Add(sortInfo, meetingSummary);
							needSort = true;
						}
						meetingSummary.Initialise(meetingData, this, layout, true);
					}
				}

				// If we have a new meeting summary we need to position it and check if we need to add a separator
				if (needSort)
				{
					// The summary goes to its list index first; if a separator is then inserted
					// ahead of it, both the list and the hierarchy shift it down together, so they
					// stay aligned.
					int index = sortedMeetingList.IndexOfValue(meetingSummary);
					meetingSummary.transform.SetSiblingIndex(index);

				    CheckMeetingSeparatorsForMeeting(sortInfo);
					layout.SetLayoutDirty();
				}
			}
		}

		/// <summary>
		/// Schedules RequestNewMeetings by name one hour later, so each completed download sets up
		/// the next check.
		/// </summary>
		private void AllMeetingsDownloaded()
		{
			// Request new meetings after a time interval has passed
			Invoke("RequestNewMeetings", SecondsBetweenMeetingChecks);

			// Initlaise meeting list to todays date at the very start of the game
			// but only if no meeting has been selected
			if (initialMeetingsDownloaded == false && selectedMeeting == null)
			{
				initialMeetingsDownloaded = true;
				ScrollToMeetingsToday(true);
			}
		}

		/// <summary>
		/// Does nothing when no separator has today's date. A separator at y -800 moves the parent
		/// to y 800, bringing that separator to the top of the view.
		/// </summary>
		private void ScrollToMeetingsToday(bool instant = false)
		{
			UIMeetingSeparator separator = meetingSeparators.Find(x => x.SortDate == DateTime.Today.Date);
			if (null != separator)
			{
				// Stop meeting transition ficialy
				if (meetingTransitionRoutine != null)
				{
					TransitionManager.StopTransition(meetingTransitionRoutine);
					meetingTransitionRoutine = null;
				}

				float originalPosition = (separator.transform as RectTransform).anchoredPosition.y;
				Vector2 desiredPosition = new Vector2(0, 0 - originalPosition);

				if (instant)
				{
					meetingsParentTransform.anchoredPosition = desiredPosition;
				}
				else
				{
					Vector2 startPos = meetingsParentTransform.anchoredPosition;
					meetingTransitionRoutine = TransitionManager.StartTransition(
						(position) => { meetingsParentTransform.anchoredPosition = (Vector2)position; },
						new object[] { startPos, desiredPosition }, 0.5f,
						TransitionManager.TransitionSmooth,
						1, 0f, 
						() => 
						{
							meetingTransitionRoutine = null;
						});
				}
			}
		}

		/// <summary>
		/// Acts as a toggle: passing the selected summary again clears the selection, passing
		/// another summary selects it and then deselects the old one, and null only deselects.
		/// </summary>
		public void SelectMeeting(UIMeetingSummary meetingSummary, bool instant = false)
		{
			UIMeetingSummary oldSelectedMeeting = selectedMeeting;

			if (selectedMeeting != meetingSummary)
			{
				if (meetingSummary != null)
				{
					meetingSummary.Select(true, instant);
				}

				selectedMeeting = meetingSummary;
				TDebug.Log("Selected Meeting", meetingSummary);
			}
			else
			{
				selectedMeeting = null;
			}

			if (oldSelectedMeeting != null)
			{
				oldSelectedMeeting.Select(false, instant);
			}
		}

		public void ActivateMeeting(RectTransform activatedMeetingTransform, Action meetingActivatedCallback = null)
		{
			StartCoroutine(ActivatingCoroutine(activatedMeetingTransform, meetingActivatedCallback));
		}

		/// <summary>
		/// Needs a selected meeting. It reparents that meeting and disables automatic layout so the
		/// layout can't pull it back while it moves. The list then slides left by 1.05 widths, just
		/// off screen, and the meeting moves to its activated offset. The list is hidden before the
		/// callback runs.
		/// </summary>
		private IEnumerator ActivatingCoroutine(RectTransform activatedMeetingTransform, Action meetingActivatedCallback)
		{
			canvasGroup.interactable = false;

			RectTransform activatedMeeting = selectedMeeting.transform as RectTransform;
			selectedMeeting.Select(true, instant: true);

			Vector2 destinationPos = Vector2.zero;
			float offset = selectedMeeting.GetActivatedMeetingOffset();
			destinationPos.y += offset;

			// Saved so that DeactivatingCoroutine can put the meeting back exactly where the
			// layout had it.
			originalMeetingPosition = activatedMeeting.anchoredPosition;

			// This keeps the header from the list visible for the duration
			// of the transition to the new list view
			layout.SetEasyLayoutEnabled(false);

			activatedMeeting.SetParent(activatedMeetingTransform);
			yield return TransitionManager.StartTransition(
				(anchorAdjustment) =>
				{
					myRectTransform.anchorMin = new Vector2(0 - (float)anchorAdjustment, 0);
					myRectTransform.anchorMax = new Vector2(1 - (float)anchorAdjustment, 1);
				},
				new object[] { 0f, 1.05f },
				0.2f,
				TransitionManager.TransitionSmooth);

			Vector2 startPos = activatedMeeting.anchoredPosition;

			// The distances we need to check depend on the slected meeting
			float duration = Mathf.Max(Mathf.Abs(destinationPos.y - startPos.y) / 1536f, 0.2f);
			yield return TransitionManager.StartTransition(
				(position) =>
				{
					activatedMeeting.anchoredPosition = (Vector2)position;
				},
				new object[] { startPos, destinationPos },
				duration,
				TransitionManager.TransitionSmooth);

			// Doing the below ensures we don't turn off the main canvas
			canvasGroup.interactable = false;
			canvasGroup.blocksRaycasts = false;

			// Disable the screen so that we can seamlessly animate to the new one
			canvasGroup.alpha = 0f;

			if (meetingActivatedCallback != null)
			{
				meetingActivatedCallback();
			}
		}

		public void DeactivateMeeting(Action meetingDeactivatedCallback = null)
		{
			StartCoroutine(DeactivatingCoroutine(meetingDeactivatedCallback));
		}

		/// <summary>
		/// The meeting is moved, deselected and returned to its sorted sibling index and saved
		/// position. The list then slides back in from 1.05 widths, taking clicks only once it has
		/// finished.
		/// </summary>
		private IEnumerator DeactivatingCoroutine(Action meetingDeactivatedCallback)
		{
			// Read from the sorted list while the selection still exists, because
			// SelectMeeting(null) below clears it.
			int SiblingIndex = sortedMeetingList.IndexOfValue(selectedMeeting);

			// Held in a local because selectedMeeting is null after the deselect below.
			RectTransform meetingTransform = selectedMeeting.RectTransform;
			Vector2 startPos = meetingTransform.anchoredPosition;
			Vector2 endPos = startPos;
			endPos.y += selectedMeeting.GetRaceListHeightAdjustment();

			yield return TransitionManager.StartTransition(
				 (position) =>
				 {
					 meetingTransform.anchoredPosition = (Vector2)position;
				 },
				 new object[] { startPos, endPos },
				 0.1f,
				 TransitionManager.TransitionSmooth);

			// Deselect any race when we leave this screen
			SelectMeeting(null, true);

			layout.SetEasyLayoutEnabled(true);

			// Make it the old size size
			meetingTransform.SetParent(meetingsParentTransform);
			meetingTransform.SetSiblingIndex(SiblingIndex);
			meetingTransform.anchoredPosition = originalMeetingPosition;
			layout.SetLayoutDirty();

			float destinationAnchorPos = 1.05f;
			canvasGroup.alpha = 1f;

			canvasGroup.interactable = false;
			// Raycasts are blocked again but interaction stays off until the slide-in ends.
			canvasGroup.blocksRaycasts = true;

			yield return TransitionManager.StartTransition(
				 (anchorAdjustment) =>
				 {
					 myRectTransform.anchorMin = new Vector2(0 - (float)anchorAdjustment, 0);
					 myRectTransform.anchorMax = new Vector2(1 - (float)anchorAdjustment, 1);
				 },
				new object[] { destinationAnchorPos, 0f },
				0.1f,
				TransitionManager.TransitionExponential);

			canvasGroup.interactable = true;

			if (meetingDeactivatedCallback != null)
			{
				meetingDeactivatedCallback();
			}
		}
	}
}
