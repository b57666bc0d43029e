/*
 * A single race button in a meeting summary, showing the race number and start time until results
 * arrive and then showing the results in place of the time. Initialise binds the button to its
 * race and parent meeting. SetResults and RefreshColor recolour the background as the race jumps
 * or is abandoned. Select fades the selection outline. A click switches the racing screen's view
 * mode and hands the button to the parent meeting.
 */
using Briteto.ContentLibrary.UIModule;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
	public class UIMeetingSummaryRaceButton : MonoBehaviour
	{
		//--------------------------------------------------------------------
		// Button Color
		//--------------------------------------------------------------------
		[Header("Button Color")]
		[SerializeField] private Color defaultColor = Color.white;
		[SerializeField] private Color jumpedColor = Color.white;
		[SerializeField] private Color abandonedColor = Color.white;

		//--------------------------------------------------------------------
		// Scene Objects
		//--------------------------------------------------------------------
		[Header("Scene Objects")]
		[SerializeField] private Image background = null;
		[SerializeField] private CanvasGroup selectionOutline = null;
		[SerializeField] private BritetoTextMeshProAddOn raceNumber = null;
		[SerializeField] private BritetoTextMeshProAddOn time = null;
		[SerializeField] private BritetoTextMeshProAddOn results = null;

		/// <summary>
		/// Set only by Initialise, so clicking before Initialise has run has no meeting to report
		/// to.
		/// </summary>
		private UIMeetingSummary parentMeeting = null;

		/// <summary>
		/// Last status passed to SetResults; it counts toward the abandoned colour only once
		/// results data is also held.
		/// </summary>
		private EventStatus eventStatus;
		private RaceResultData raceResults;

		public MeetingData MeetingData { get; private set; }
		public RaceData RaceData { get; private set; }

		public void Initialise(RaceData raceData, UIMeetingSummary parentMeeting)
		{
			this.parentMeeting = parentMeeting;
			this.RaceData = raceData;
			// Cleared so that a reused button doesn't keep showing the abandoned colour from its
			// previous race.
			this.raceResults = null; // Reset any results

			// Event number 5 gives "R5".
			raceNumber.SetText(string.Concat(@"R", raceData.Id.EventNumber), false);
			// A 14:05 start shows as "2:05 PM" under an English culture.
			time.SetText(raceData.UserTime.ToString(@"h:mm tt"), false);
			time.gameObject.SetActive(true);
			results.gameObject.SetActive(false);

			RefreshColor();
		}

		public void RefreshColor()
		{
			// Don't use the local copy of the event status, as it could be an old value
			bool hasEventJumped = RaceData.HasEventJumped(serverConfirmed: false);

			// Abandoned wins over jumped, but only when SetResults has supplied non-null results
			// and the status is ordered at or after NO_PLACINGS_ABANDONED; an abandoned status
			// with null results falls through to the jumped or default colour.
			if ((raceResults != null) && (eventStatus >= EventStatus.NO_PLACINGS_ABANDONED))
			{
				background.color = abandonedColor;
			}
			else if (hasEventJumped)
			{
				background.color = jumpedColor;
			}
			else
			{
				background.color = defaultColor;
			}
		}

		public void SetResults(EventStatus status, RaceResultData resultData)
		{
			if (resultData != null)
			{
				raceResults = resultData;

				results.SetText(resultData.GetResultsString(4, out bool isTranslated, @" ", false, false), false);
				// The results text is localised only when GetResultsString reports that it
				// produced a translated string.
				results.ShouldLocalise = isTranslated;

				results.gameObject.SetActive(true);
				time.gameObject.SetActive(false);
			}

			// Stored even when resultData is null, so a later call carrying results is judged
			// against this status.
			eventStatus = status;

			RefreshColor();
		}

		public void Select(bool select)
		{
			// Stops any outline fade still running on this component, which is passed as the
			// transition's owner, so a quick select and deselect don't fight.
			StopAllCoroutines();

			// The fade starts from the outline's current alpha, so reversing halfway through
			// continues from the partial value over 0.1 seconds.
			float destination = (select ? 1.0f : 0.0f);
			TransitionManager.StartTransition(this,
				(alpha) =>
				{
					selectionOutline.alpha = (float)alpha;
				},
				new object[] { selectionOutline.alpha, destination }, 0.1f,
				TransitionManager.TransitionSmooth);
		}

		public void ButtonEvent_SelectRace()
		{
			var scrRacing = ScreenRacing.Instance;
			if (scrRacing != null)
			{
				// When no race is active the screen enters race view; when one is already active
				// it keeps its canvas instead.
				scrRacing.SetVeiwMode(ScreenRacing.RaceViewMode.MeetingsByDate, enteringRace: (!scrRacing.raceActive), keepCanvas: scrRacing.raceActive);
				scrRacing.SetViewModeButtonVisiblility(false);
			}

			parentMeeting.SelectRace(this);
		}
	}
}
