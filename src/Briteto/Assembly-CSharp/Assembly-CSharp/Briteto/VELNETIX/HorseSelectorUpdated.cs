using System;
using System.Collections.Generic;
using Briteto.ContentLibrary;
using Briteto.ContentLibrary.UIModule;
using UnityEngine;
using UnityEngine.UI;


namespace Briteto.VELNETIX
{
    /// <summary>
    /// UI class that selects a horse from a Racing Bets RaceData
    /// </summary>
    public class HorseSelectorUpdated : BritetoBehaviour
    {
        [Header("Prefabs")]
        [SerializeField]
        UIFormHorseButtonUpdated horseSelectorButtonPrefab;

        [Header("Initialisation")]
        [SerializeField]
        bool showOdds;

        [SerializeField]
        bool navigationOnly;

        [SerializeField]
        bool selectScratchedHorses;

        [SerializeField]
        bool deselectOtherHorses;

        [Header("Scene Objects")]
        [SerializeField]
        Transform horseButtonParent;
        [SerializeField]
        BritetoTextMeshProAddOn horseDetails;
        [SerializeField]
        ScrollRect scrollRect;
        [SerializeField]
        Button SelectPrevHorseButton;
        [SerializeField]
        Button SelectNextHorseButton;

        /// <summary>
        /// Index of which horse is currently selected, will be -1 if no horse selected.
        /// </summary>
        int selectedHorseIndex = -1;

        int activeHorses = 0;


        List<UIFormHorseButtonUpdated> horseButtons = new List<UIFormHorseButtonUpdated>();

        /// <summary>
        /// Active racedata for us to select horses from.
        /// </summary>
        RaceData activeRaceData = null;

        /// <summary>
        /// Delegate for when a horse is selected
        /// Parmaeter is the new selected index
        /// </summary>
        Action<int> horseSelectedCallback;

        #region Setup
        /// <summary>
        /// Listeners are attached before base.Awake and the button pool is built after it.
        /// </summary>
        protected override void Awake()
        {
            // Set Up Button ListerNers
            if(null != SelectPrevHorseButton)
            {
                SelectPrevHorseButton.onClick.AddListener(SelectPreviousHorse);
            }

            if (null != SelectNextHorseButton)
            {
                SelectNextHorseButton.onClick.AddListener(SelectNextHorse);
            }


            base.Awake();

            if (horseSelectorButtonPrefab != null)
            {
                // A fixed pool of 24 buttons is built once. Races with more horses log an error in
                // ActivateRace, and the extra horses get no button.
                for (int i = 0, iMax = 24; i < iMax; i++)
                {
                    UIFormHorseButtonUpdated horseSelectorButton = UtilityGameObject.InstantiatePrefab(horseSelectorButtonPrefab, horseButtonParent);
                    horseButtons.Add(horseSelectorButton);
                }

            }
            else
            {
                Debug.Log("Object has no horse selector button prefab set", this);
            }

           
        }

        protected override void OnDestroy()
        {

            // Stops the odds subscription before the buttons drop their callbacks. DeactivateRace
            // returns at once when no race is active.
            DeactivateRace(activeRaceData);

            for (int i = 0, iMax = horseButtons.Count; i < iMax; i++)
            {
                horseButtons[i].ClearFlaggingCallback();
            }

            base.OnDestroy();
        }

        #endregion Setup




        /// <summary>
        /// Define a delegate that will be called when any horse is selected.
        /// </summary>
        /// <param name="horseSelectedCallback"></param>
        public void InitialiseCallbacks(Action<int> horseSelectedCallback)
        {
            // Subscriptions accumulate. Passing the same delegate twice makes it fire twice per
            // selection.
            this.horseSelectedCallback += horseSelectedCallback;
        }

        /// <summary>
        /// Clears all callback subscriptions from this UI
        /// </summary>
        public void ClearCallbacks()
        {
            if(horseSelectedCallback != null)
            {
                // Removes every subscriber, including those added by other callers.
                horseSelectedCallback = null;
            }
        }

        /// <summary>
        /// Sets up the View with the provided horses, all of which will be visible.
        /// </summary>
        /// <param name="raceData"></param>
        public void ActivateRace(RaceData raceData, string initialSelectedDisplayNo)
        {
            if(raceData != null && raceData.Horses != null)
            {

                // FindIndex yields -1 when no program number matches. The int overload then skips
                // selection, because SelectHorseByIndex ignores indices out of range.
                int index = Array.FindIndex(raceData.Horses, x => string.Equals(x.ProgramNumber, initialSelectedDisplayNo, StringComparison.OrdinalIgnoreCase));
                ActivateRace(raceData, index);
            }
          
        }

        /// <summary>
        /// Sets up the View with the provided horses, all of which will be visible.
        /// </summary>
        /// <param name="raceData"></param>
        public void ActivateRace(RaceData raceData)
        {
            // Passing the already active race does nothing, so its buttons are not re-initialised.
            if(raceData == activeRaceData)
            {
                return;
            }

            // The previous race's odds watch is stopped before the new race is checked, so it
            // stays stopped even if the new race is rejected.
            DeactivateRace(activeRaceData);

            if (raceData.Horses == null)
            {
                Debug.LogError(string.Format("Race: {0} has no horses", raceData.Id.EventId));
                return;
            }

            //set the active member variable
            int horseCount = raceData.Horses.Length;
            activeRaceData = raceData;

            if(horseCount > horseButtons.Count)
            {
                Debug.LogError(string.Format("Race: {0} has more horses than are supported", raceData.Id.EventId));
            }

            // Now go through all our Buttons, enabling the ones that contain a horse and disabling the rest.
            for (int i = 0; i < horseButtons.Count; i++)
            {
                UIFormHorseButtonUpdated button = horseButtons[i];

                bool butttonNeedsToBeActive = false;

                // If i is in range of the horse count then this button needs to be enabled, so check for null horses first
                if (i < horseCount)
                {
                    RaceHorse raceRunner = raceData.Horses[i];

                    //First check for null and make sure this row is valid.
                    if (raceRunner != null)
                    {
                        // The index passed here is the horse's array index. Sorting never changes
                        // it, so button clicks report the horse and not the display slot.
                        button.Initialise(raceRunner, activeRaceData, showOdds, selectScratchedHorses, i, SelectHorseByButton);

                        butttonNeedsToBeActive = true;

                        //Increment total number of horses.
                        activeHorses += 1;
                    }

                }

                button.gameObject.SetActive(butttonNeedsToBeActive);

            }

            // Reset the current horse  to the selected horse when updating the buttons
            {
                // Keeps the previous selection index if it is still valid for the new race.
                // Otherwise selection and highlight are left as they were.
                int count = raceData.Horses.Length;
                if (selectedHorseIndex >= 0 && selectedHorseIndex < count)
                {
                    SelectHorseByIndex(selectedHorseIndex);
                }
            }
            // Runs after selection because it only reorders siblings. horseButtons keeps horse
            // order, so selection by index is unaffected.
            SortHorseButtons();
            if (showOdds && activeRaceData != null)
            {
                OddsManager.Instance.WatchRaceForOdds(raceData.Id, OddsUpdated);
            }
        }

        /// <summary>
        /// Sets up the View with the provided horses from the passed race data, all of which will be visible.
        /// </summary>
        /// <param name="raceData"></param>
        public void ActivateRace(RaceData raceData, int initialSelectedIndex = 0)
        {
            if (raceData == activeRaceData)
            {
                return;
            }

            DeactivateRace(activeRaceData);

            if (raceData.Horses == null)
            {
                Debug.LogError(string.Format("Race: {0} has no horses", raceData.Id.EventId));
                return;
            }

            //set the active member variable
            int horseCount = raceData.Horses.Length;
            activeRaceData = raceData;

            if (horseCount > horseButtons.Count)
            {
                Debug.LogError(string.Format("Race: {0} has more horses than are supported", raceData.Id.EventId));
            }

            // Now go through all our Buttons, enabling the ones that contain a horse and disabling the rest.
            for (int i = 0; i < horseButtons.Count; i++)
            {
                UIFormHorseButtonUpdated button = horseButtons[i];

                bool butttonNeedsToBeActive = false;

                // If i is in range of the horse count then this button needs to be enabled, so check for null horses first
                if (i < horseCount)
                {
                    RaceHorse raceRunner = raceData.Horses[i];

                    //First check for null and make sure this row is valid.
                    if (raceRunner != null)
                    {
                        button.Initialise(raceRunner, activeRaceData, showOdds, selectScratchedHorses, i, SelectHorseByButton);

                        butttonNeedsToBeActive = true;

                        //Increment total number of horses.
                        activeHorses += 1;
                    }

                }

                button.gameObject.SetActive(butttonNeedsToBeActive);

            }

            // An index of -1 or past the last horse leaves the selection unchanged.
            SelectHorseByIndex(initialSelectedIndex, true);

            SortHorseButtons();
            if (showOdds && activeRaceData != null)
            {
                OddsManager.Instance.WatchRaceForOdds(raceData.Id, OddsUpdated);
            }
        }




        /// <summary>
        /// DeActivates a race, cleaning up any scene objects and associations to a race data object
        /// </summary>
        public void DeactivateRace(RaceData race)
        {
            //exit if null
            if (null == race)
            {
                return;
            }

            //Deactivate Odds and callbacks if this was an active race
            if (race == activeRaceData)
            {
                if (showOdds && activeRaceData != null)
                {
                    OddsManager.Instance.StopWatchingRaceForOdds(activeRaceData.Id, OddsUpdated);
                }

                activeRaceData = null;
            }


        }


        #region Odds

        void OddsUpdated(EventOdds raceOdds, int[] preferedOddVendorIds)
        {

            bool updated = false;

            // Only the first preferred vendor is used. An empty array changes nothing and does not
            // resort.
            if (preferedOddVendorIds.Length >= 1)
            {
                int selectedVendor = preferedOddVendorIds[0];
                if (activeRaceData != null)
                {
                    if (string.Equals(raceOdds.EventId, activeRaceData.Id.EventId))
                    {

                        for (int i = 0; i < activeRaceData.HorseCount; ++i)
                        {
                            // Horse numbers are 1-based and the vendor's odds array is 0-based;
                            // horse number 3 reads odds[2]. Numbers outside the array leave that
                            // button's odds untouched.
                            int runner = horseButtons[i].CurrentHorseNumber - 1;

                            bool scratched = false;

                            if (raceOdds.Scratchings != null)
                            {
                                scratched = raceOdds.Scratchings.Contains(horseButtons[i].activeRaceHorse.ProgramNumber);
                            }

                            if (raceOdds.Odds.ContainsKey(selectedVendor))
                            {
                                if (runner.IsInRange(0, raceOdds.Odds[selectedVendor].Length))
                                {
                                    EntryOdds odds = raceOdds.Odds[selectedVendor][runner];
                                    updated |= horseButtons[i].SetOdds(odds, scratched);

                                }

                            }
                            else
                            {
                                // When the vendor has no odds for this event, the odds are cleared
                                // but the scratched state is still applied.
                                updated |= horseButtons[i].SetOdds(null, scratched);
                            }
                        }
                    }
                }
            }

            // Resorts only when at least one button reported a change.
            if (updated)
            {
                SortHorseButtons();
            }
        }
        #endregion Odds


        /// <summary>
        /// Update the underlying UI so that the list of horse ratings and selections is in order
        /// of the ratings and selections currently stored.  Does not resort the actual stored ratings
        /// or selections.
        /// </summary>
        private void SortHorseButtons()
        {
            List<UIFormHorseButtonUpdated> unscratchedHorseButtons = new List<UIFormHorseButtonUpdated>(horseButtons);
            int index = 0;

            // index advances only past unscratched horses. RemoveAt shifts the next button into
            // the same slot, so that slot is read again. With horses A, B (scratched), C the list
            // becomes A, C, the unused buttons, then B.
            for (int i = 0; i < activeRaceData.Horses.Length; i++)
            {
                UIFormHorseButtonUpdated horseButton = unscratchedHorseButtons[index];
                if (activeRaceData.Horses[i].IsScratched)
                {
                    unscratchedHorseButtons.RemoveAt(index);
                    unscratchedHorseButtons.Add(horseButton);

                    int siblingIndex = unscratchedHorseButtons.FindIndex(x => x == horseButton);

                    horseButton.transform.SetSiblingIndex(siblingIndex);
                }
                else
                {
                    index++;
                }
            }

            int k = 0;

            // The final order comes from this pass. Scratched buttons sit after the inactive pool
            // buttons, so they show last.
            for (int i = 0; i < unscratchedHorseButtons.Count; i++)
            {
                unscratchedHorseButtons[i].transform.SetSiblingIndex(k++);
            }
        }

        #region Horse Selection

        void SelectHorseByButton(int buttonIndex)
        {
            SelectHorseByIndex(buttonIndex);
        }

        private void SelectHorseByDisplayNumber(string displayNumber, bool centerOnButton = false)
        {
            if(activeRaceData != null)
            {
                int index = activeRaceData.GetIndexOfHorseByDisplayNumber(displayNumber);
                if(index > -1)
                {
                    SelectHorseByIndex(index, centerOnButton);

                }
            }
        }

        private void SelectHorseByIndex(int index, bool centerOnButton = false)
        {
            // Can't display a horse when there is no race
            if (activeRaceData != null &&
                index >= 0 && index < activeRaceData.Horses.Length)
            {
                selectedHorseIndex = index;
                RaceHorse currentRaceHorse = activeRaceData.Horses[selectedHorseIndex];
               
                UIFormHorseButtonUpdated horseButton = horseButtons[selectedHorseIndex];

                // A scratched horse that may not be selected is only marked scratched. The
                // highlight is unchanged, but the index, details text and callback are still
                // updated.
                if (!selectScratchedHorses && currentRaceHorse.IsScratched)
                {
                    horseButton.SetScratched();
                }
                else if(deselectOtherHorses)
                {
                    // Highlight the currently selected button, and unhighlight the rest.
                    for (int i = 0, iMax = horseButtons.Count; i < iMax; i++)
                    {
                        UIFormHorseButtonUpdated currentButton = horseButtons[i];

                        if (i == selectedHorseIndex)
                        {
                            if (currentButton != null)
                            {
                                currentButton.SetSelected(true);
                            }
                        }
                        else
                        {
                            if(currentButton != null)
                            {
                                currentButton.SetSelected(false);

                            }
                        }
                    }
                }
            
                //Update Text
                if (null != horseDetails)
                {
                    WeightUnits units;
                    float weight = currentRaceHorse.Weight.GetWeight(out units);

                    // Horses without a program number get the format without the "N." prefix.
                    // Weight is shown to one decimal place.
                    if(string.IsNullOrEmpty(currentRaceHorse.ProgramNumber))
                    {
                        horseDetails.SetText("{0} - ui_SortBy_BarrierNo {1} - {2}{3}", currentRaceHorse.Name, currentRaceHorse.BarrierNumber.ToString(), weight.Round(1).ToString(), units.GetLocalisationCode(true));
                    }
                    else
                    {
                        horseDetails.SetText("{0}. {1} - ui_SortBy_BarrierNo {2} - {3}{4}", currentRaceHorse.ProgramNumber, currentRaceHorse.Name, currentRaceHorse.BarrierNumber.ToString(), weight.Round(1).ToString(), units.GetLocalisationCode(true));
                    }
                }

                if(centerOnButton)
                {
                    // Maps horse index to a 0..1 scroll position; index 3 of 7 horses gives 3/6 =
                    // 0.5.
                    scrollRect.horizontalNormalizedPosition = ((float)selectedHorseIndex) / (activeRaceData.Horses.Length - 1);
                }

                horseSelectedCallback?.Invoke(selectedHorseIndex);
            }            
        }
        #endregion Horse Selection

        #region Horse Cycling
        private void SelectPreviousHorse()
        {
            int newRunner = selectedHorseIndex - 1;

            // Wraps from the first horse to the last. With no selection (-1) the index becomes -2
            // and also wraps to the last.
            if(newRunner < 0)
            {
                newRunner = activeRaceData.Horses.Length - 1;
            }

            // Navigation-only mode moves the index and the scroll but does not highlight, update
            // the text or invoke the callback.
            if(navigationOnly)
            {
                // Jsut set the currently selected horse and scroll to it
                selectedHorseIndex = newRunner;
                scrollRect.horizontalNormalizedPosition = ((float)selectedHorseIndex) / (activeRaceData.Horses.Length - 1);
            }
            else
            {
                // Full select horse
                SelectHorseByIndex(newRunner, true);
            }
            
        }

        private void SelectNextHorse()
        {
            int newRunner = selectedHorseIndex + 1;

            // Wraps past the last horse to the first. With no selection (-1) the index becomes 0.
            if (newRunner >= activeRaceData.Horses.Length)
            {
                newRunner = 0;
            }

            if (navigationOnly)
            {
                // Jsut set the currently selected horse and scroll to it
                selectedHorseIndex = newRunner;
                scrollRect.horizontalNormalizedPosition = ((float)selectedHorseIndex) / (activeRaceData.Horses.Length - 1);
            }
            else
            {
                // Full select horse
                SelectHorseByIndex(newRunner, true);
            }
        }

        #endregion Horse Cycling

        /// <summary>
        /// Deselects all horses in the race.
        /// </summary>
        public void DeselectAllHorses()
        {
            // Only highlights are cleared. selectedHorseIndex keeps its value, so cycling
            // continues from the last selected horse.
            for (int i = 0, iMax = horseButtons.Count; i < iMax; i++)
            {
                horseButtons[i].SetSelected(false);
            }
        }

        /// <summary>
        /// Deselects the current wager row's horse.
        /// </summary>
        public void DeselectHorse()
        {
            // Assumes a horse has been selected, so selectedHorseIndex is not -1.
            horseButtons[selectedHorseIndex].SetSelected(false);
        }
    }
}
