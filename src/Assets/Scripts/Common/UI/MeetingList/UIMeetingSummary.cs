/*
 * Shows one meeting as a row in the meetings list that expands to reveal a button for each race.
 * Awake picks a vertical or horizontally scrolling race layout and subscribes to event status
 * updates, which are routed to the matching race buttons. Initialise binds the meeting data and
 * resizes the pooled button list to the race count. Select animates the row open or closed,
 * watching the meeting's races only while it is open, and on closing asks the parent list to
 * reload pending data. SelectRace keeps at most one race button selected and hands the choice to
 * the racing screen.
 */
using EasyLayout;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using Briteto.ContentLibrary;
using Briteto.ContentLibrary.UIModule;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
    public class UIMeetingSummary : BritetoBehaviour
    {
        /// <summary>
        /// Horizontal offsets of selectedTransform for the collapsed and expanded states.
        /// </summary>
        private const float UNSELECTED_X_POS = 0.0F;
        private const float SELECTED_X_POS = 18.0F;

        [Header("Prefabs")]
        [SerializeField]
        private GameObject raceButtonPrefab;

        [Header("Scene Objects")]
        [SerializeField]
        private RectTransform panelBackground;
        [SerializeField]
        private RectTransform selectedTransform;
        [SerializeField]
        private BritetoTextMeshProAddOn locationNameText;
        [SerializeField]
        private EventJumpsInText eventJumpsInText;
        [SerializeField]
        private Image countryFlag;
        [SerializeField]
        private Animation updatingAnimation;

        [Header("Race Buttons Layout")]
        [SerializeField]
        private ScrollRect raceButtonsScrollRect;
        [SerializeField]
        public CanvasGroup raceButtonGroup;
        [SerializeField]
        private EasyLayout.EasyLayout raceButtonLayout;
        [SerializeField]
        private ContentSizeFitter raceContentFitter;

        /// <summary>
        /// Marked dirty on every height or offset change so that the parent list reflows around
        /// this row.
        /// </summary>
        private EasyLayoutHelper parentLayout;
        /// <summary>
        /// Pooled buttons reused across Initialise calls; entry i always shows
        /// MeetingData.Races[i].
        /// </summary>
        private List<UIMeetingSummaryRaceButton> meetingRaces = new List<UIMeetingSummaryRaceButton>();
        /// <summary>
        /// Null when no race is selected.
        /// </summary>
        private UIMeetingSummaryRaceButton selectedRace;
        private UIMeetingsList parentMeetingList;

        public RectTransform RectTransform { get; private set; }

        public MeetingData MeetingData { get; private set; }
        public DateTime MeetingDate { get; private set; }

        protected override void Awake()
        {
            RectTransform = transform as RectTransform;

            // The vertical list is the default; only the small portrait layout switches to a
            // horizontal scroller.
            bool asList = true;
            // Horrible Hack
            // I don't want to have a component attached to this game object just to determine the current layout setup
            // Probably should get away from this pattern but for time we will leave it
            if (Singleton<ScreenManager>.Instance != null &&
                Singleton<ScreenManager>.Instance.UILayout == UILayout.SmallPortrait)
            {
                asList = false;
            }

            // In list mode, scrolling is off, buttons stack downward and width is unconstrained;
            // otherwise buttons stack left and the content is sized to its preferred width so the
            // scroll rect has something to scroll.
            raceButtonsScrollRect.enabled = !asList;
            raceButtonLayout.Stacking = asList ? Stackings.Down : Stackings.Left;
            raceContentFitter.horizontalFit = asList ? ContentSizeFitter.FitMode.Unconstrained : ContentSizeFitter.FitMode.PreferredSize;

            base.Awake();
            BritetoBehaviourManager.AddUpdate(this, 1000);
            // Paired with the unsubscribe in OnDestroy so that a destroyed summary stops receiving
            // status callbacks.
            EventDataManager.SubscribeToEventStatusUpdate(EventStatusUpdated);
        }

        protected override void OnDestroy()
        {
            EventDataManager.UnsubscribeToEventStatusUpdate(EventStatusUpdated);
            base.OnDestroy();
        }

        private void EventStatusUpdated(RaceData raceData, RaceResultData results)
        {
            // MeetingData is null before Initialise, and updates for other meetings are ignored.
            if (MeetingData != null && raceData.Id.IsOfMeeting(MeetingData.Id))
            {
                // No early exit, so every button whose race id matches receives the results.
                for (int i = 0; i < meetingRaces.Count; i++)
                {
                    if (meetingRaces[i].RaceData.Id == raceData.Id)
                    {
                        meetingRaces[i].SetResults(raceData.Status, results);
                    }
                }
            }
        }

        public void Initialise(MeetingData meetingData, UIMeetingsList parentMeetingList, EasyLayoutHelper layoutController, bool showUpdatingIcon = false)
        {
            this.parentMeetingList = parentMeetingList;
            parentLayout = layoutController;
            MeetingData = meetingData;

            eventJumpsInText.SetRace(MeetingData.GetNextEvent(eventJumpsInText.SoonMinutes));

            name = "MeetingSummary " + MeetingData.Id.MeetingId;
            // The instant path has no yield, so this collapse finishes at once and clears any
            // selected race before the buttons are rebuilt.
            Select(false, true);

            MeetingDate = MeetingData.MeetingDate;
            // Resets the race scroller to its start for the new meeting.
            raceButtonsScrollRect.normalizedPosition = Vector2.zero;

            // Instantiate the correct number of child entries
            int i = 0;
            // Buttons are created only when the pool is short; with a pool of 8 and a meeting of 5
            // races, buttons 0 to 4 are reused and the loop below removes the other 3.
            for (; i < MeetingData.RaceCount; i++)
            {
                UIMeetingSummaryRaceButton entryButton;

                if (meetingRaces.Count <= i)
                {
                    entryButton = UtilityGameObject.InstantiatePrefab<UIMeetingSummaryRaceButton>(raceButtonPrefab, raceButtonGroup.transform);
                    meetingRaces.Add(entryButton);
                }
                else
                {
                    entryButton = meetingRaces[i];
                }

                entryButton.name = "Race" + (i + 1) + "Button";
                entryButton.Initialise(MeetingData.Races[i], this);
            }

            // i is not advanced because RemoveAt shifts the next surplus button into slot i.
            while (i < meetingRaces.Count)
            {
                // Deactivating first hides the button straight away, since Destroy takes effect
                // later in the frame.
                meetingRaces[i].gameObject.SetActive(false);
                Destroy(meetingRaces[i].gameObject);
                meetingRaces.RemoveAt(i);
            }

            string trackName = MeetingData.Track.Name;
            if (!MeetingData.HasOddsProvider)
                trackName += " (Has No Odds)";
            locationNameText.SetText(trackName);

            // Maps the track's country code to the info used for the flag sprite.
            CountryInfo countryInfo = CountryInfo.GetCountryByCode(MeetingData.Track.Country);
            countryFlag.sprite = Singleton<StaticReferences>.Instance.GetCountryFlag(countryInfo.Country);

            if (showUpdatingIcon)
            {
                updatingAnimation.Play();
            }
        }

        public void Select(bool select, bool instant = false)
        {
            // Cancels an unfinished open or close animation so two runs don't drive the same
            // transforms.
            StopAllCoroutines();
            StartCoroutine(SelectMeetingCoroutine(select, instant));
        }

        private IEnumerator SelectMeetingCoroutine(bool select, bool instant)
        {
            RectTransform rectTransform = transform as RectTransform;

            float newXPos = UNSELECTED_X_POS;
            float newSize = panelBackground.GetHeight(); //use the panel background instead of the trasnform because we want to have the spacing from the bottom of the submit button rather than next summary

            // Add on the Entry list if we need to
            if (select)
            {
                // The expanded height is the panel plus the race group, e.g. 80 + 240 = 320.
                newSize += (raceButtonGroup.transform as RectTransform).GetHeight();
                newXPos = SELECTED_X_POS;
                raceButtonGroup.alpha = 1.0F;

                // when selecting set up notifications to update information
                for (int i = 0; i < MeetingData.RaceCount; i++)
                {
                    // While expanded, each race's event is watched so that results keep arriving.
                    RaceResultsManager.WatchRace(MeetingData.Races[i].Id.EventId);
                }
            }
            else
            {
                // Interaction is cut at once on close, and SelectRace(null) deselects the current
                // button without activating a race.
                raceButtonGroup.interactable = false;
                SelectRace(null);

                // when deselecting get rid of notifications, we don't care anymore.
                if (meetingRaces != null && meetingRaces.Count > 0)
                    for (int i = 0; i < MeetingData.RaceCount; i++)
                    {
                        RaceResultsManager.StopWatchingRace(MeetingData.Races[i].Id.EventId);
                    }
            }

            if (instant)
            {
                selectedTransform.anchoredPosition = new Vector2(newXPos, 0.0F);
                rectTransform.SetHeight(newSize);
                parentLayout.SetLayoutDirty();
            }
            else
            {
                // Starting values are captured so an animation interrupted partway continues from
                // where it stopped.
                float currentXPos = selectedTransform.anchoredPosition.x;
                float currentSize = rectTransform.GetHeight();

                // The offset and height transitions get their final argument in opposite orders by
                // direction (0 and 0.1 when opening, 0.175 and 0 when closing), staggering the
                // slide against the resize.
                Coroutine useXPosTransition = TransitionManager.StartTransition(this,
                (System.Object lerp) =>
                {
                    selectedTransform.anchoredPosition = new Vector2(Mathf.Lerp(currentXPos, newXPos, (float)lerp), 0.0F);
                    parentLayout.SetLayoutDirty();
                }, TransitionManager.Range(0.0f, 1.0f), 0.15f, TransitionManager.TransitionSmooth, 1, select ? 0.0f : 0.175f);

                Coroutine racesTransition = TransitionManager.StartTransition(this,
                (System.Object lerp) =>
                {
                    rectTransform.SetHeight(Mathf.Lerp(currentSize, newSize, (float)lerp));
                    parentLayout.SetLayoutDirty();
                }, TransitionManager.Range(0.0f, 1.0f), 0.2f, TransitionManager.TransitionSquared, 1, select ? 0.1f : 0.0f);

                // Yielding the two coroutines waits for both before the canvas state is changed.
                yield return useXPosTransition;
                yield return racesTransition;
            }
            // Applied only after the animation, so a closing row keeps its race buttons visible
            // while it shrinks.
            raceButtonGroup.SetCanvasActive(select);

            // We updated a summary information when we close it because of the refesh weirdness that might happen when opening and closing
            if (!select && MeetingData != null && MeetingData.HasUpdate == true)
            {
                TDebug.Log("Deactivated Meeting {0}. Now trying to re-initialising it's new data", this, Color.cyan, MeetingData.Id.MeetingId);
                parentMeetingList.UpdateMeetingDataForSummary(this);
            }
        }

        public void SelectRace(UIMeetingSummaryRaceButton selectedRace)
        {
            // Picking the already selected race, or null when none is selected, does nothing.
            if (selectedRace != this.selectedRace)
            {
                // Deselect current
                if (this.selectedRace != null)
                    this.selectedRace.Select(false);

                // Select new
                if (selectedRace != null)
                    selectedRace.Select(true);

                this.selectedRace = selectedRace;
                if (selectedRace != null)
                {
                    // The racing screen is told only about a real selection, not about clearing
                    // one.
                    ScreenManager.GetScreen<ScreenRacing>().ActivateRace(this, selectedRace);
                }
            }
        }

        public float GetRaceListHeightAdjustment()
        {
            // This is zero when collapsed and minus the race group's height when expanded, e.g. 80
            // - 320 = -240.
            return panelBackground.GetHeight() - RectTransform.GetHeight();
        }

        public float GetActivatedMeetingOffset()
        {
            return panelBackground.GetHeight();
        }

        /// <summary>
        /// Empty overrides stop the base enable and disable handling from running for this
        /// component.
        /// </summary>
        protected override void OnEnable()
        {
        }

        protected override void OnDisable()
        {
        }

        public override void UpdateScript()
        {
            // The countdown moves to the next event only once the one shown is listed as jumped.
            if (eventJumpsInText.HasRaceData)
            {
                if (eventJumpsInText.EventListedAsJumped)
                {
                    eventJumpsInText.SetRace(MeetingData.GetNextEvent(eventJumpsInText.SoonMinutes));
                }
            }
        }

        public void ButtonEvent_MeetingClicked()
        {
            // The parent list decides which summary opens, so the click goes through it rather
            // than calling Select directly.
            parentMeetingList.SelectMeeting(this);
        }
    }
}
