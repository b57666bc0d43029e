/*
 * A Unity component that keeps one text element showing how long until, or how long since, a race
 * jumps, colours it by time band, and can replace that countdown with the race results. SetRace
 * chooses the race and resets state. When overrideTextWithResults is set, it also watches the race
 * and subscribes EventStatusUpdated, which stores the results and writes them into the text. Awake
 * registers the component with BritetoBehaviourManager so UpdateScript runs, and UpdateScript
 * redraws the countdown only while the meeting is expanded. CalculateJumpInTimeText stops drawing
 * once results exist or once it has shown a final text, until SetRace is called again.
 */
using System;
using UnityEngine;
using Briteto.ContentLibrary.UIModule;
using Briteto.ContentLibrary;

namespace Briteto.VELNETIX
{
    public class EventJumpsInText : BritetoBehaviour
    {
        [SerializeField] private BritetoTextMeshProAddOn textElement;
        /// <summary>
        /// When true, SetRace watches results and subscribes to status updates, and countdown
        /// updates keep running after JumpedOverrideText is shown so that incoming results can
        /// replace it.
        /// </summary>
        [SerializeField] private bool overrideTextWithResults = false;
        public bool HasRaceData { get { return (activeRaceData != null); } }
        public bool HasResults { get { return (activeResultsData != null); } }
        public bool isMeetingExpanded = false;
        public bool UseUnitAbbreviations = true;
        [Header("Text Coloring")]
        [SerializeField] private Color defaultColor = Color.clear;
        public bool ColourTextFromJumpTime = true;
        public bool ColourResults = true;
        [Tooltip("Sets the text as 'Soon' once the minutes since jumping is less than this. If 0 or less, 'Soon' will never show")]
        public int SoonMinutes = 3;
        public string JumpsInPrefixString = "ui_jumpsIn_prefix ";
        public string JumpsInsuffixString = " ui_jumpsIn_suffix";
        public string JumpedPrefixString = "ui_jumped_prefix ";
        public string JumpedSuffixString = " ui_jumped_suffix";
        [Tooltip("Overrides the prefix time suffix component if set")]
        public string JumpedOverrideText;
        public string NoDataOverrideText;
        /// <summary>
        /// Set true for jumped results, abandoned races, the jumped override text and missing race
        /// data; only SetRace resets it to false.
        /// </summary>
        public bool EventListedAsJumped { get; private set; }
		RaceData activeRaceData;
        RaceResultData activeResultsData;
        /// <summary>
        /// Cleared by branches that show a final text, so later ticks leave that text alone;
        /// SetRace turns it back on.
        /// </summary>
        bool updatesEnabled = false;
        protected override void Awake()
        {
            base.Awake();
            // Runs before any code here changes the colour, so the captured value is the element's
            // authored colour.
            if (defaultColor == Color.clear)
            {
                defaultColor = textElement.TextComponent.color;
            }
            BritetoBehaviourManager.AddUpdate(this, 999);
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            // SetRace(null) stops watching the race and removes the status subscription, so no
            // update arrives after destruction.
            ClearData();
        }
        public override void UpdateScript()
        {
            if (textElement != null && isMeetingExpanded)
            {
                CalculateJumpInTimeText();
            }
        }
        
        public void SetRace(RaceData raceData)
        {
            // The old race is unwatched before activeRaceData is replaced, because its event id is
            // read from that field.
            if(activeRaceData != null && overrideTextWithResults)
            {
                RaceResultsManager.StopWatchingRace(activeRaceData.Id.EventId);
                EventDataManager.UnsubscribeToEventStatusUpdate(EventStatusUpdated);
            }
            activeRaceData = null;
            // Clearing the results makes HasResults false, so the countdown resumes for the new
            // race.
            activeResultsData = null;
            activeRaceData = raceData;
            EventListedAsJumped = false;
            updatesEnabled = true;
            textElement.TextComponent.color = defaultColor;
            if(raceData != null && overrideTextWithResults)
            {
                RaceResultsManager.WatchRace(raceData.Id.EventId);
                EventDataManager.SubscribeToEventStatusUpdate(EventStatusUpdated);
                // Pushes the results the race already has; if CurrentResults is null,
                // EventStatusUpdated ignores it and the countdown shows instead.
                EventStatusUpdated(activeRaceData, activeRaceData.CurrentResults);
            }
        }
        public void ClearData()
        {
            SetRace(null);
        }
        public void EventStatusUpdated(RaceData raceData, RaceResultData resultsData)
        {
            // Updates for any race other than the active one are dropped by reference comparison,
            // as are null results.
            if (raceData == activeRaceData && resultsData != null)
            {
                activeResultsData = resultsData;
                if(activeResultsData.EventStatus.HasJumped(false))
                {
                    EventListedAsJumped = true;
                }
                bool displayLocalisedValue;
                textElement.SetText(resultsData.GetResultsString(ResultType.Full, out displayLocalisedValue, ",", ColourResults, false), false);
                // The out flag from GetResultsString decides whether the text element localises
                // the results string it was given.
                textElement.ShouldLocalise = displayLocalisedValue;
                textElement.TextComponent.color = Color.white;
            }
        }

        

        /// <summary>
        /// Once results exist this does nothing, so the results text set by EventStatusUpdated
        /// stays in place.
        /// </summary>
        private void CalculateJumpInTimeText()
        {
            if (updatesEnabled)
            {
                if(!HasResults)
                {
                    if (HasRaceData)
                    {
                        // Positive before the jump and negative after it, measured against the
                        // local clock.
                        TimeSpan timeUntilJump = (activeRaceData.UserTime - DateTime.Now);

                        // Abandoned is checked before colouring and formatting, and it freezes the
                        // text until the next SetRace.
                        if (activeRaceData.Status == EventStatus.Abandoned)
                        {
                            textElement.SetText(EventStatus.Abandoned.GetLocalisedCode(false), false);
                            EventListedAsJumped = true;
                            updatesEnabled = false;
                            if (ColourTextFromJumpTime)
                            {
                                StaticReferences staticReferences = Singleton<StaticReferences>.Instance;
                                if(staticReferences != null)
                                {
                                    textElement.TextComponent.color = staticReferences.EventTimeColors.Abandoned;
                                }
                            }
                            return;
                        }
                        if (ColourTextFromJumpTime)
                        {
                            Color textColour = defaultColor;
                            StaticReferences staticReferences = Singleton<StaticReferences>.Instance;
                            if (staticReferences != null)
                            {
                                // For example, -2 minutes gives JustJumped, -5 gives Jumped, 10
                                // minutes gives Within15m, 45 minutes gives Within1h and 90
                                // minutes gives Within2h. Beyond two hours the default colour
                                // stays.
                                if (timeUntilJump.TotalMinutes < -3)
                                {
                                    textColour = staticReferences.EventTimeColors.Jumped;
                                }
                                else if (timeUntilJump.TotalMinutes <= 0)
                                {
                                    textColour = staticReferences.EventTimeColors.JustJumped;
                                }
                                else if (timeUntilJump.TotalMinutes <= 15)
                                {
                                   textColour = staticReferences.EventTimeColors.Within15m;
                                }
                                else if (timeUntilJump.TotalHours <= 1)
                                {
                                    textColour = staticReferences.EventTimeColors.Within1h;
                                }
                                else if (timeUntilJump.TotalHours <= 2)
                                {
                                    textColour = staticReferences.EventTimeColors.Within2h;
                                }
                            }
                            textElement.TextComponent.color = textColour;
                        }
                        bool isJumped = (timeUntilJump.TotalSeconds < 0);
                        // For example, jumped 2 minutes ago with SoonMinutes 3 shows
                        // "ui_justJumped". Updates continue, so the text switches after 3 minutes.
                        if (isJumped && Math.Abs(timeUntilJump.TotalMinutes) < SoonMinutes)
                        {
                            textElement.SetText("ui_justJumped", false);
                        }
                        else if (isJumped && !string.IsNullOrEmpty(JumpedOverrideText))
                        {
                            textElement.SetText(JumpedOverrideText, false);
                            EventListedAsJumped = true;
                            if (!overrideTextWithResults)
                            {
                                // With results override on, updates keep running so the text can
                                // still change while waiting for results.
                                updatesEnabled = false;
                            }
                        }
                        else
                        {
                            // TimeSpan components share the span's sign, so taking absolute values
                            // lets time since the jump use the same formatting as time until it.
                            int days = Math.Abs(timeUntilJump.Days);
                            int hours = Math.Abs(timeUntilJump.Hours);
                            int minutes = Math.Abs(timeUntilJump.Minutes);
                            int seconds = Math.Abs(timeUntilJump.Seconds);

                            bool displayDays = false; 
                            bool displayHours = false;
                            bool displayMinutes = false;
                            bool displaySeconds = false;

                            if (days >= 1)
                            {
                                displayDays = true;
                            }
                            // Hours are hidden from two days on, so 2 days 5 hours shows as days
                            // only.
                            if (hours >= 1 && days <= 1)
                            {
                                displayHours = true;
                            }

                            // For example, 8h30m with no days displays as 9 hours.
                            if (days == 0 && 2 < hours && minutes > 0)
                            {
                                hours = hours + 1; //Slightly misleading but +1 at 8.5/9 hours is a way to make sure people don't miss their jumps.
                            }

                            // Uses the possibly rounded hours, so minutes appear only below two
                            // hours.
                            if (days == 0 && 2 > hours && 0 < minutes)
                            {
                                displayMinutes = true;
                            }
                            // Under 15 minutes, seconds are shown and minutes stay exact, as in 10
                            // min 30 sec. Otherwise minutes round up: 20m10s shows 21 min and
                            // 1h20m shows 1h 21m.
                            if (days == 0 && hours == 0 && 15f >= minutes)
                            {
                                displaySeconds = true;
                            }
                            else
                            {
                                minutes++;
                            }

                            // Slot i holds placeholder {i}, matching position i of the argument
                            // arrays below; slots for hidden units stay null.
                            string[] outputEntries = new string[4];
                            
                            if (displayDays)
                            {
                                if (UseUnitAbbreviations)
                                { outputEntries[0] = "{0}" + "timeUnit_day_short"; }
                                else if (days > 1)
                                { outputEntries[0] = "{0} " + "timeUnit_day_pl"; }
                                else
                                { outputEntries[0] = "{0} " + "timeUnit_day"; }
                            }
                            if (displayHours)
                            {
                                if (UseUnitAbbreviations)
                                { outputEntries[1] = "{1}" + "timeUnit_hour_short"; }
                                else if (hours > 1)
                                { outputEntries[1] = "{1} " + "timeUnit_hour_pl"; }
                                else
                                { outputEntries[1] = "{1} " + "timeUnit_hour"; }
                            }
                            if (displayMinutes)
                            {
                                if (UseUnitAbbreviations)
                                { outputEntries[2] = "{2}" + "timeUnit_minute_short"; }
                                else if (minutes > 1)
                                { outputEntries[2] = "{2} " + "timeUnit_minute_pl"; }
                                else
                                { outputEntries[2] = "{2} " + "timeUnit_minute"; }
                            }
                            if (displaySeconds)
                            {
                                if (UseUnitAbbreviations)
                                { outputEntries[3] = "{3}" + "timeUnit_second_short"; }
                                else if (seconds > 1)
                                { outputEntries[3] = "{3} " + "timeUnit_second_pl"; }
                                else
                                {outputEntries[3] = "{3} " + "timeUnit_second"; }
                            }

                            string timeString = outputEntries.JoinToString(" ", true);
                            if (isJumped)
                            {
                                // Time since the jump uses JumpedPrefixString and a literal " Ago"
                                // after the time.
                                textElement.SetText(JumpedPrefixString + timeString + " Ago",
                                new string[] { days.ToString(), hours.ToString(), minutes.ToString(), seconds.ToString() });
                            }
                            else
                            {
                                textElement.SetText(JumpsInPrefixString + timeString,
                                    new string[] { days.ToString(), hours.ToString(), minutes.ToString(), seconds.ToString() });
                            }
                        }
                        
                    }
                    else
                    {
                        // Without race data the no-data text is shown in the Jumped colour and
                        // updates stop until SetRace is called.
                        textElement.SetText(NoDataOverrideText, false);
                        EventListedAsJumped = true;
                        updatesEnabled = false;
                        if (ColourTextFromJumpTime)
                        {
                            StaticReferences staticReferences = Singleton<StaticReferences>.Instance;
                            if (staticReferences != null)
                            {
                                textElement.TextComponent.color = staticReferences.EventTimeColors.Jumped;
                            }
                        }
                    }
                }
            }
            
        }
    }
}
