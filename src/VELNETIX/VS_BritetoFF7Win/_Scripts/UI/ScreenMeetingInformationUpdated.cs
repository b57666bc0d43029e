/*
 * Fills a side-tab screen with a meeting's track name, date and location, starts an asynchronous
 * track-map request, and passes the chosen race on to the weather and race-information panels.
 * ActivateRace redoes the meeting header and map request only when the meeting object changes,
 * while the race part runs on every valid call. SetMeetingImage is the callback for the map
 * request and ignores replies for a meeting that is no longer active.
 */
using System;


using UnityEngine;
using UnityEngine.UI;
using TMPro;

using Briteto.ContentLibrary.UIModule;


namespace Briteto.VELNETIX
{
	public class ScreenMeetingInformationUpdated : TormeTiaSideTabScreen
	{
        [SerializeField]
        private Sprite LoadingImageSprite = null;

        [Header("Scene Objects")]
        [SerializeField] private BritetoTextMeshProAddOn meetingNameText = null;
        [SerializeField] private BritetoTextMeshProAddOn meetingDateText = null;
        [SerializeField] private BritetoTextMeshProAddOn trackLocationText = null;

        [Header("Track Panel")]
        [SerializeField] private Image trackMapSprite = null;
        [SerializeField] private BritetoTextMeshProAddOn noTrackImageText = null;
        [SerializeField] private Image mapLoadingIcon = null;

        [SerializeField] private EventWeatherUI weatherUI = null;
        [SerializeField] private PanelRaceInformation raceInfoPanel = null;

        /// <summary>
        /// Last meeting shown, compared by reference in ActivateRace to skip the header and map
        /// refresh when only the race changes, and checked by SetMeetingImage to drop late image
        /// replies; cleared in OnDestroy so a reply after teardown is ignored.
        /// </summary>
        private MeetingData activatedMeeting = null;
        private RaceData activatedEvent = null;

        protected override GameConstants.SideTabFlag SideTabFlag { get { return GameConstants.SideTabFlag.MeetingInformation; } }


        public override void ActivateRace(MeetingData meetingData, RaceData raceData)
        {
            // A null meeting or race leaves the screen showing whatever it showed before.
            if (meetingData == null || raceData == null)
                return;

            if (activatedMeeting != meetingData)
            {
                activatedMeeting = meetingData;

                meetingNameText.SetText(activatedMeeting.Track.Name);
                meetingDateText.SetText(" - " + activatedMeeting.MeetingDate.ToStringReadableDate());

                // Suffix placed after the country, e.g. state "NSW" gives ", NSW"; a null or empty
                // state gives no suffix.
                string state = (String.IsNullOrEmpty(activatedMeeting.Track.State) ? string.Empty : ", " + activatedMeeting.Track.State);
                CountryInfo countryInfo = CountryInfo.GetCountryByCode(activatedMeeting.Track.Country);
                // An unrecognised country code is shown raw with the suffix; otherwise the
                // country's localised name code starts the format string and the suffix fills {0}.
                if (countryInfo == null || countryInfo.Country == CountryInfo.CountryEnum.Unknown)
                    trackLocationText.SetText("{0}{1}", activatedMeeting.Track.Country, state);
                else
                    trackLocationText.SetText(countryInfo.CountryNameLocalisedCode + "{0}", state);

                // Hides the previous map and shows the loading icon until SetMeetingImage answers
                // for this track.
                trackMapSprite.gameObject.SetActive(false);
                mapLoadingIcon.gameObject.SetActive(true);
                noTrackImageText.gameObject.SetActive(false);

				// The request is keyed by the track's location ID string, and the callback
				// receives that same key so it can be matched to the active meeting.
				DatabaseManager.Instance.RequestTrackImage(activatedMeeting.Track.GetLocationIDString(), SetMeetingImage);
            }
            
            // Runs on every valid call, even when the meeting is unchanged.
            activatedEvent = raceData;

            weatherUI.SetWeatherForEvent(activatedEvent.Id.EventId);

            raceInfoPanel.ShowInformation(activatedEvent);
        }

        protected override void OnDestroy()
		{
            base.OnDestroy();
            
            activatedMeeting = null;
        }
        
        
        private void SetMeetingImage(string trackAbbrev3, Sprite sprite)
        {
            //Ensures the image still belongs to the active meeting.
            if (activatedMeeting != null && activatedMeeting.Track.GetLocationIDString() == trackAbbrev3)
            {
                // A missing sprite puts LoadingImageSprite into the image, but the image is then
                // hidden and the no-track text shown instead.
                if (sprite)
                    trackMapSprite.sprite = sprite;
                else
                    trackMapSprite.sprite = LoadingImageSprite;
                mapLoadingIcon.gameObject.SetActive(false);
                noTrackImageText.gameObject.SetActive(sprite == null);
                trackMapSprite.gameObject.SetActive(sprite != null);
            }
        }
    }
}
