/*
 * Drives a collapsible day header in a meetings list: it picks a background sprite from the date,
 * builds the header text, counts the meetings under it and toggles expansion.
 * InitialiseAndCreateSortingInfo must run first, since it creates the SortingInfo that
 * SetHeaderString and SortDate read and wires the expand button to either the per-day or the
 * upcoming toggle. Both toggles flip Selected, swap the arrow sprite, update headerToggle and pass
 * the new state to the cached MeetingsView, which is the only link back to the list.
 */
using System;
using Briteto.ContentLibrary;
using Briteto.ContentLibrary.LocalisationModule;
using Briteto.ContentLibrary.UIModule;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
	public class UIMeetingSeparatorUpdated : BritetoBehaviour
	{
		private const float UNSELECTED_X_POS = 0f;
		private const float SELECTED_X_POS = 18f;

		[SerializeField] private Button expandButton = null;
		[SerializeField] private Image arrowImage = null;
		[SerializeField] private Sprite expandSprite = null;
		[SerializeField] private Sprite collapseSprite = null;

		[SerializeField] private Image backgroundImage = null;
		[SerializeField] private Sprite pastSprite = null;
		[SerializeField] private Sprite todaySprite = null;
		[SerializeField] private Sprite futureSprite = null;
		[SerializeField] private Sprite upcomingSprite = null;

		[SerializeField] private BritetoTextMeshProAddOn SeparatorText = null;

		[SerializeField]
		private ToggleButtonGraphic headerToggle = null;

		private MeetingsView cachedMeetingsList = null;

		public MeetingDataSortingInfo SortingInfo { get; private set; }
		public DateTime SortDate => SortingInfo.SortDate;
		public bool Selected { get; private set; }
		/// <summary>
		/// Counts AddMeetingRef calls minus RemMeetingRef calls.
		/// </summary>
		public int MeetingCount { get; private set; }

		public UIMeetingSeparatorUpdated()
		{
			MeetingCount = 0;
		}

		public MeetingDataSortingInfo InitialiseAndCreateSortingInfo(DateTime date, MeetingsView meetingsList = null, string customHeader = "", bool startExpanded = false, bool isUpcoming = false)
		{
			// Runs before cachedMeetingsList and SortingInfo are assigned, so on a first call it
			// only sets the arrow and headerToggle state and the list is not told.
			Select(startExpanded, true);

			if (backgroundImage != null)
			{
				if (isUpcoming)
				{
					backgroundImage.sprite = upcomingSprite;
					expandButton.onClick.AddListener(ButtonEvent_SelectUpcoming);
				}
				else
				{
					// The date is compared with its time of day included against midnight today,
					// so today at 14:00 counts as future and only a date at exactly 00:00 today
					// gets todaySprite.
					if (date < DateTime.Today)
					{
						backgroundImage.sprite = pastSprite;
					}
					else if (date > DateTime.Today)
					{
						backgroundImage.sprite = futureSprite;
					}
					else
					{
						backgroundImage.sprite = todaySprite;
					}

					expandButton.onClick.AddListener(ButtonEvent_SelectDay);
				}
			}

			if (meetingsList != null)
			{
				cachedMeetingsList = meetingsList;
			}

			SortingInfo = new MeetingDataSortingInfo(true, date, string.Empty, string.Empty);
			// An empty customHeader becomes null so SetHeaderString builds the weekday and date
			// text; any other string is shown as given.
			SetHeaderString(customHeader != string.Empty ? customHeader : null);

			return SortingInfo;
		}

		public void SetHeaderString(string customHeader = "")
		{
			if (SortingInfo == null)
			{
				TDebug.LogError("UIMeetingsListSeparator Not initialise. Can not set header text", gameObject);
				return;
			}

			DateTime raceDate = SortingInfo.SortDate.Date;
			DateTime today = DateTime.Today.Date;

			// Only null falls through to the date text, so a call with the default empty string
			// shows empty text.
			if (customHeader != null)
			{
				SeparatorText.SetText(customHeader);
				return;
			}

			string raceDateString = raceDate.ToString("ui_Date");
			string meetingDescriptionString = "";
			if (meetingDescriptionString == "")
			{
				// The weekday becomes a ui_ prefixed key, e.g. Monday gives ui_Monday, and the
				// date uses the pattern LocalisationManager.Parse returns for ui_Date.
				SeparatorText.SetText("{0}, {1}",
					"ui_" + raceDate.ToString("dddd"),
					raceDate.ToString(LocalisationManager.Parse("ui_Date")));
			}
			else
			{
				SeparatorText.SetText("{0} - {1}, {2}",
				meetingDescriptionString,
				"ui_" + raceDate.ToString("dddd"),
				raceDate.ToString(LocalisationManager.Parse("ui_Date")));
			}
		}

		public void AddMeetingRef(bool hasNextRace)
		{
			MeetingCount++;

			// A past day that still holds a meeting with a next race is restyled as upcoming;
			// other sprites are left alone.
			if (hasNextRace && backgroundImage.sprite == pastSprite)
			{
				backgroundImage.sprite = upcomingSprite;
			}
		}

		public void RemMeetingRef()
		{
			MeetingCount--;
		}

		public void Select(bool select, bool instant = false)
		{
			StopAllCoroutines();

			Selected = select;
			headerToggle.SetDefaultButtonActive(!select);

			if (cachedMeetingsList != null)
			{
				cachedMeetingsList.ToggleExpandedMeetings(SortDate.Date, select);
			}

			if (select)
			{
				if (arrowImage != null && collapseSprite != null)
				{
					arrowImage.sprite = collapseSprite;
				}
				headerToggle.SetButtonActive(0);

			}
			else
			{
				if (arrowImage != null && expandSprite != null)
				{
					arrowImage.sprite = expandSprite;
				}

				headerToggle.SetButtonInactive(0);
			}
		}

		public void ButtonEvent_SelectDay()
		{
			Select(!Selected);
		}

		public void ButtonEvent_SelectUpcoming()
		{
			// Does nothing until a MeetingsView is cached; it then repeats the arrow and
			// headerToggle changes of Select but asks the list to toggle upcoming meetings instead
			// of one day, without stopping coroutines or calling SetDefaultButtonActive.
			if (null != cachedMeetingsList)
			{
				Selected = !Selected;

				if (cachedMeetingsList != null)
				{
					cachedMeetingsList.ToggleUpcomingMeetings(Selected);
				}

				if (Selected)
				{
					if (arrowImage != null && collapseSprite != null)
					{
						arrowImage.sprite = collapseSprite;
					}

					headerToggle.SetButtonActive(0);
				}
				else
				{
					if (arrowImage != null && expandSprite != null)
					{
						arrowImage.sprite = expandSprite;
					}

					headerToggle.SetButtonInactive(0);
				}
			}
		}
	}
}
