/*
 * A Unity screen that switches between a list of race meetings and a view of one race, driving the
 * switch with a five-state machine ticked from ScreenUpdate. Load builds the states, and the
 * initialise state sets up the event view before moving straight on to the meetings view.
 * Activating a race moves the chosen meeting's race content under activatedMeetingTransform and
 * slides it to zero, then enters the race view, which registers a back-navigation handler.
 * Deactivating slides the content left by its container's width, returns it to the container and
 * clears the active meeting and race. These two fields are the shared state behind
 * ActiveMeetingData and ActiveRaceData.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using TMPro;

using Briteto.ContentLibrary;
using Rewired;


namespace Briteto.VELNETIX
{
	/// <summary>
	/// Public actions only request state changes, so the views switch once each transition's
	/// callback finishes rather than at once.
	/// </summary>
	public class ScreenHorseRacing : BritetoScreen
	{
        [Header("Meetings View")]
		[SerializeField] private MeetingsView meetingsView = null;
        [SerializeField] private CanvasGroup gradientMask = null;

        [Header("Event View")]
		[SerializeField] private EventView eventView = null;

        /// <summary>
        /// Parent for the active meeting's race content while a race is shown; the content goes
        /// back under the meeting's ContainerTransform on deactivation.
        /// </summary>
        [SerializeField] private RectTransform activatedMeetingTransform = null;

        /// <summary>
        /// Created in InitialiseStates during Load; every CurrentState check and ScreenUpdate needs
        /// Load to have run first.
        /// </summary>
        private StateMachine stateMachine = null;
		private State stateInitialise = null;
		private State stateMeetingsView = null;
        private State stateActivatingRace = null;
		private State stateDeactivatingMeeting = null;
		private State stateEventView = null;

        /// <summary>
        /// Set by ActivateRace and cleared only at the end of the deactivation transition; null
        /// means no meeting is open.
        /// </summary>
        private UIMeetingSummaryUpdated activatedMeetingSummary = null;
        private UIMeetingSummaryRaceButtonUpdated activatedRaceButton = null;

        /// <summary>
        /// List.Add does not reject duplicates, and Remove drops only the first matching entry.
        /// </summary>
        private List<RaceFlagCheck> raceFlagCheckObjects = new List<RaceFlagCheck>();

        private Transform cachedActivatedMeetingSummaryTransform = null;


        public MeetingsView MeetingsView { get { return meetingsView; } }
        public EventView EventView { get { return eventView; } }


        /// <summary>
        /// Null while no meeting is active, e.g. in the meetings view.
        /// </summary>
        public MeetingData ActiveMeetingData
        {
            get
            {
                if (null != activatedMeetingSummary)
                    return activatedMeetingSummary.MeetingData;
                else
                    return null;
            }
        }


        public RaceData ActiveRaceData
        {
            get
            {
                if (null != activatedRaceButton)
                    return activatedRaceButton.RaceData;
                else
                    return null;
            }
        }


        //========== Unity Methods ==========//


        protected override void Awake()
        {
            base.Awake();

            // Meeting-list download changes re-run the subscription panel check; the handler is
            // unsubscribed again in OnDestroy.
            EventDataManager.SubscribeToMeetingListDownloadingChanged(MeetingListDownloading);
        }


        protected override void OnDestroy()
        {
            base.OnDestroy();

            //Remove object from back navigation loop.
            ScreenManagerTormeTia screenManager = ScreenManagerTormeTia.Instance;
            // Covers destruction during the race view, where the item added on entering that state
            // would otherwise stay registered.
            if (screenManager != null) screenManager.RemoveBackNavigationItem(this);

            EventDataManager.UnsubscribeToMeetingListDownloadingChanged(MeetingListDownloading);
        }


        //========== Override Methods ==========//


        protected override void Load()
        {
            base.Load();
            Initialise();
        }


        private void Initialise()
        {
            InitialiseStates();
            // States are built first so the machine exists before the screen is registered for
            // updates.
            BritetoBehaviourManager.AddUpdate(this, 1000);
		}


        //========== Methods ==========//


		public override void Enable(bool instant = false)
        {
            base.Enable(instant);

            RefreshSideTabs();

            RefreshSubscriptionManagement();
        }


		public override void ScreenUpdate()
		{
			base.ScreenUpdate();

			stateMachine.Update();
        }


        //========== States ==========//


        private void InitialiseStates()
        {
			stateInitialise = new State(new EnterState(StateInitialise_OnEnter), null, null,  "Initialise");
            stateMeetingsView = new State(new EnterState(StateMeetingsView_OnEnter), null, new ExitState(StateMeetingsView_OnExit), "Meetings View");
            stateEventView = new State(new EnterState(StateRaceView_OnEnter), null, new ExitState(StateRaceView_OnExit), "Race View");

            stateActivatingRace = new State(new EnterState(StateActivatingRace_OnEnter), null, new ExitState(StateActivatingRace_OnExit), "Activating Race");
            stateDeactivatingMeeting = new State(new EnterState(StateDeactivatingMeeting_OnEnter), null, new ExitState(StateDeactivatingMeeting_OnExit), "Deactivating Race");

            // Starting state; its enter callback initialises the event view and changes at once to
            // the meetings view.
            stateMachine = new StateMachine(stateInitialise);
        }


        /// <summary>
        /// Delegate to call when a back navigation stack has been popped.
        /// </summary>
        private bool BackNavigationStackPopped(ScreenManagerTormeTia screenManager)
        {
            // Handles the pop only while the race view is showing on the HorseRacing thread,
            // starting deactivation and returning true; otherwise returns false.
            if(stateMachine.CurrentState == stateEventView && screenManager.CurrentStackThread == ScreenManagerTormeTia.NavigationStackThread.HorseRacing)
            {
                DeactivateMeeting();

                return true;
            }

            return false;
        }


        public void EnterMeetingsView()
        {
            // Ignored in every other state, including mid-transition, so repeated requests do not
            // restart the slide.
            if (stateMachine.CurrentState == stateEventView)
                stateMachine.ChangeState(stateDeactivatingMeeting, true);
        }

        
        public void ActivateRace(EventIdentifier eventId)
        {
            // Resolves the summary by event identifier and the button by event number, then uses
            // the overload below.
            UIMeetingSummaryUpdated meetingSummary = meetingsView.FindMeetingSummary(eventId);
            UIMeetingSummaryRaceButtonUpdated raceButton = meetingSummary.GetRaceButton(eventId.EventNumber);
            ActivateRace(meetingSummary, raceButton);
        }

        public void ActivateRace(UIMeetingSummaryUpdated meetingSummary, UIMeetingSummaryRaceButtonUpdated raceButton)
        {
            if (meetingSummary == null || raceButton == null)
                return;

            // Inside the race view a same-meeting pick only swaps the button; a different meeting
            // returns the old content to its container instantly, with no transition.
            if (stateMachine.CurrentState == stateEventView)
            {
                if (activatedMeetingSummary != meetingSummary)
                {
                    //Ensure any current active meeting is auto deactivated
                    if (activatedMeetingSummary != null)
                    {
                        activatedMeetingSummary.RaceContentTransform.SetParent(activatedMeetingSummary.ContainerTransform);
                        activatedMeetingSummary.RaceContentTransform.anchoredPosition = Vector2.zero;
                        activatedMeetingSummary.DeactivateMeeting();
                    }

                    activatedMeetingSummary = meetingSummary;
                    activatedMeetingSummary.RaceContentTransform.SetParent(activatedMeetingTransform);
                    activatedMeetingSummary.RaceContentTransform.anchoredPosition = Vector2.zero;
                }

                activatedRaceButton = raceButton;
                activatedMeetingSummary.ActivateRace(activatedRaceButton);
            }
			else if (stateMachine.CurrentState == stateMeetingsView)
			{
				// The content keeps its current anchored position when reparented, so the
				// activating transition slides it from there to zero.
				activatedMeetingSummary = meetingSummary;
				activatedMeetingSummary.RaceContentTransform.SetParent(activatedMeetingTransform);

                activatedRaceButton = raceButton;
                activatedMeetingSummary.ActivateRace(activatedRaceButton);

				stateMachine.ChangeState(stateActivatingRace, true);
            }

            // Runs in any state once the null check passes; in a transition state it passes the
            // meeting and race already active, not necessarily the arguments.
            eventView.ActivateRace(activatedMeetingSummary.MeetingData, activatedRaceButton.RaceData);
        }


        public void DeactivateMeeting()
		{
			if (stateMachine.CurrentState == stateEventView)
				stateMachine.ChangeState(stateDeactivatingMeeting, true);
        }


        public void AddRaceFlagCheckObject(RaceFlagCheck raceFlagCheck)
        {
            raceFlagCheckObjects.Add(raceFlagCheck);
        }


        public void RemoveRaceFlagCheckObject(RaceFlagCheck raceFlagCheck)
        {
            raceFlagCheckObjects.Remove(raceFlagCheck);
        }


        public void RefreshSideTabs()
        {
            // In the race view the event view sets the flags; in every other state both flags are
            // cleared.
            if (stateMachine.CurrentState == stateEventView)
            {
                EventView.RefreshSideTabFlags();
                return;
            }

            ScreenSideTabs.Instance.SetSideTabFlags(GameConstants.SideTabFlag.None, GameConstants.SideTabFlag.None);
        }


        private void RefreshSubscriptionManagement()
        {
            // Shown only when the app offers premium subscriptions and an active profile lacks an
            // active one; with no profile it stays hidden.
            bool show = GameManager.Instance.ApplicationSettings.HasPremiumSubscription;
            if (show)
            {
                Profile profile = ProfileManager.Active;
                show = profile != null && !profile.UserAccountDetails.IsPremiumSubscriptionActive;
            }

            
            //Assign the correct scale to the panel.
            meetingsView.noSubscriptionPanel.SetCanvasActive(show);
            // Scale goes to zero as well, so the hidden panel takes no visible space.
            meetingsView.noSubscriptionPanel.GetComponent<RectTransform>().localScale = (show ? new Vector3(1,1,1) : new Vector3(0,0,0));
        }


        private void MeetingListDownloading(bool isRequestingList)
        {
            // The flag is ignored; both the start and end of a download refresh the panel.
            RefreshSubscriptionManagement();
        }


        //========== Callbacks ==========//


        public void ButtonEvent_DeactivateMeeting()
        {
            DeactivateMeeting();
        }


        private void StateInitialise_OnEnter(StateMachine stateMachine)
        {
            eventView.Initialise();
            // Changes state from inside the enter callback, so the initialise state is passed
            // through immediately.
            stateMachine.ChangeState(stateMeetingsView, true);
        }


        private void StateMeetingsView_OnEnter(StateMachine stateMachine)
        {
            MeetingsView.EnableView(false);
        }


        private void StateMeetingsView_OnExit(StateMachine stateMachine)
        {
            MeetingsView.DisableView(false);
        }


        private void ChangeStateToRaceView()
        {
        }


        private void StateActivatingRace_OnEnter(StateMachine stateMachine)
        {
            //Move from left-side in
            RectTransform contentRect = activatedMeetingSummary.RaceContentTransform;

            // Eases from the current position to zero over 0.25 s after a 0.25 s delay; content at
            // (-300, 0) arrives at (0, 0) about 0.5 s after entry.
            Vector2 startRectPosition = contentRect.anchoredPosition;
            Vector2 endRectPosition = Vector2.zero;

            float transitionDuration = 0.25f;
            float transitionDelay = 0.25f;

            TransitionManager.StartTransition(value => { contentRect.anchoredPosition = (Vector2)value; }, new object[] { startRectPosition, endRectPosition }, transitionDuration, TransitionManager.TransitionSmooth, 1, transitionDelay, () =>
            {
                // The race view, its back-navigation item and the enabled event view only appear
                // once the slide completes.
                stateMachine.ChangeState(stateEventView, true);
            });
        }


        private void StateActivatingRace_OnExit(StateMachine stateMachine)
        {
        }


        private void StateDeactivatingMeeting_OnEnter(StateMachine stateMachine)
        {
            // Called after the state has left the race view, so this clears the side-tab flags.
            RefreshSideTabs();

            //Move to the left
            RectTransform contentRect = activatedMeetingSummary.RaceContentTransform;

            Vector2 startRectPosition = contentRect.anchoredPosition;
            Vector2 endRectPosition = startRectPosition;
            // With a container 400 wide and content at (0, 0), the slide ends at (-400, 0), just
            // outside the container to the left.
            endRectPosition.x -= activatedMeetingSummary.ContainerTransform.GetWidth();

            float transitionDuration = 0.25f;
            float transitionDelay = 0.25f;

            TransitionManager.StartTransition(value => { contentRect.anchoredPosition = (Vector2)value; }, new object[] { startRectPosition, endRectPosition }, transitionDuration, TransitionManager.TransitionSquareRoot, 1, transitionDelay, () =>
            {
                // Returns the content and clears the active meeting and race before changing
                // state, so the meetings view is entered with nothing active.
                contentRect.SetParent(activatedMeetingSummary.ContainerTransform);
                activatedMeetingSummary.DeactivateMeeting();
                activatedMeetingSummary = null;
                activatedRaceButton = null;

                contentRect.anchoredPosition = Vector2.zero;


                stateMachine.ChangeState(stateMeetingsView, true);
            });
        }


        private void StateDeactivatingMeeting_OnExit(StateMachine stateMachine)
        {

        }


        private void StateRaceView_OnEnter(StateMachine stateMachine)
        {
            //Set the use of the back navigation stack.
            ScreenManagerTormeTia screenManager = ScreenManagerTormeTia.Instance;
            if (screenManager != null)
            {
                // Added on each entry and removed on exit, so the handler is registered only while
                // the race view is current.
                screenManager.AddBackNavigationItem(ScreenManagerTormeTia.NavigationStackOrder.BelowSideTabs, BackNavigationStackPopped, this);
            }

            RefreshSideTabs();

            EventView.EnableView(false);
        }


        private void StateRaceView_OnExit(StateMachine stateMachine)
        {
            //Remove use of the back navigation stack.
            ScreenManagerTormeTia screenManager = ScreenManagerTormeTia.Instance;
            if (screenManager != null)
            {
                screenManager.RemoveBackNavigationItem(this);
            }

            EventView.DisableView(false);
        }


        public void ButtonEvent_OpenSubscriptionManager()
        {
            // Opens the subscription management screen by its name hash.
            ScreenManagerTormeTia.EnableScreen(GameConstants.ScreenSubscriptionManagementNameHash);
        }
	}
}
