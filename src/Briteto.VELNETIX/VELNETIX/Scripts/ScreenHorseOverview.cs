/*
 * Side screen for one runner, switching between an information view and a form view.
 * EnableWithData takes an EnableData payload, records the race and horse, refreshes the
 * information view and the optional horse selector, and opens on the information view. Choosing a
 * horse in the selector replaces only the active horse.
 */
using UnityEngine;

namespace Briteto.VELNETIX
{
    /// <summary>
    /// Side screen of one runner of a race: its information view and its form view (spreadsheet of past runs).
    /// </summary>
    public class ScreenHorseOverview : ALVATIAScreen
    {
        /// <summary>
        /// The payload that EnableWithData expects. Data of any other type skips the update but
        /// still reaches the base call.
        /// </summary>
        public class EnableData
        {
            public RaceData Race { get; private set; }
            public RaceHorse Horse { get; private set; }

            public EnableData(RaceData race, RaceHorse horse)
            {
                Race = race;
                Horse = horse;
            }
        }

        [Header("Views")]
        [SerializeField] private ScreenHorseInformationUpdated horseInformation = null;
        [SerializeField] private ScreenHorseFormUpdated horseForm = null;
        [SerializeField] private HorseSelectorUpdated horseSelector = null;

        private RaceData activeRace;
        private RaceHorse activeHorse;

        protected override void Awake()
        {
            base.Awake();
            if (horseSelector != null)
            {
                horseSelector.InitialiseCallbacks(HorseSelectedByIndex);
            }
        }

        private void HorseSelectedByIndex(int index)
        {
            // The selector's index is used as a position in the race's Horses list.
            activeHorse = activeRace.Horses[index];
        }

        public override void EnableWithData(object data, bool instant = false)
        {
            var enableData = data as EnableData;
            if (enableData != null && enableData.Race != null && enableData.Horse != null)
            {
                // The form view is re-activated only when the race changes, not for another horse
                // of the same race.
                if (activeRace != enableData.Race)
                {
                    activeRace = enableData.Race;
                    horseForm.ActivateRace(activeRace);
                }

                activeHorse = enableData.Horse;
                horseInformation.SetData(activeHorse, activeRace);
                if (horseSelector != null)
                {
                    // Deactivating first lets the selector be re-activated on the given program
                    // number even when the race is unchanged.
                    horseSelector.DeactivateRace(activeRace);
                    horseSelector.ActivateRace(activeRace, activeHorse.ProgramNumber);
                }
                ShowInformation();
            }

            // Runs for invalid data as well, so the screen then opens with whatever it showed
            // last.
            base.EnableWithData(data, instant);
        }

        private void ShowInformation()
        {
            // The other view is hidden before the requested one is shown, so only one view is
            // visible at a time.
            horseForm.DisableView();
            horseInformation.EnableView();
        }

        private void ShowForm()
        {
            horseInformation.DisableView();
            horseForm.EnableView(activeHorse);
        }

        #region Button Events

        public void ButtonEvent_ShowInformation()
        {
            ShowInformation();
        }

        public void ButtonEvent_ShowForm()
        {
            // The form view needs a horse, so the button does nothing until one has been set.
            if (activeHorse != null)
            {
                ShowForm();
            }
        }

        public void ButtonEvent_Close()
        {
            Disable();
        }

        #endregion
    }
}
