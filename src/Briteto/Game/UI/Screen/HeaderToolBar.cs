/*
 * A top navigation bar with three buttons whose clicks are forwarded, each tagged with an event
 * type, to the one callback stored by RegisterButtonEvents.
 */
using Briteto.ContentLibrary;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
    //--------------------------------------------------------------------
    // Toolbar used for main navigation at the top of the page
    //--------------------------------------------------------------------
    public class HeaderToolBar : BritetoBehaviour
    {
        //--------------------------------------------------------------------
        // Toolbar States
        //--------------------------------------------------------------------
        public enum ToolbarScreenState
        {
            OneButton,
            TwoButtons,
            ThreeButtons,

            /// <summary>
            /// As the last member, Count equals 3, the number of states before it.
            /// </summary>
            Count
        }

        //--------------------------------------------------------------------
        // Toolbar buttons
        //--------------------------------------------------------------------
        [Header("Toolbar Buttons")]
        public Button meetingsButton;
        public Button raceButton;
        public Button helpButton;

        public enum EventType
        {
            Meetings,
            Race,
            Help,
        }
        public System.Action<HeaderToolBar, EventType> onClickCallback = null;

        /// <summary>
        /// Replaces any earlier callback, so only the latest registration receives clicks.
        /// </summary>
        public void RegisterButtonEvents(System.Action<HeaderToolBar, EventType> onClickCallback)
        {
            this.onClickCallback = onClickCallback;
        }

        /// <summary>
        /// Clicks are dropped when no callback has been registered.
        /// </summary>
        public void ButtonMeetingsClicked()
        {
            if (onClickCallback != null)
            {
                onClickCallback(this, EventType.Meetings);
            }
        }

        public void ButtonRaceClicked()
        {
            if (onClickCallback != null)
            {
                onClickCallback(this, EventType.Race);
            }
        }

        public void ButtonHelpClicked()
        {
            if (onClickCallback != null)
            {
                onClickCallback(this, EventType.Help);
            }
        }
    }
}
