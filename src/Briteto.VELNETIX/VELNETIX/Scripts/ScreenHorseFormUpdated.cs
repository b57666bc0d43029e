/*
 * Shows one horse's past race forms in a spreadsheet for the race given to ActivateRace,
 * optionally limited to the forms that pass the race's form filter. ActivateRace subscribes to the
 * race's filter updates and turns every horse's form entries into spreadsheet rows. EnableView or
 * the horse selector then picks the horse, and RefreshSpreadSheetContent runs the filter over that
 * horse's forms and pushes the kept rows to the spreadsheet. A filter update from the race
 * switches filtering on and redraws. The spreadsheet itself is set up by a coroutine started in
 * Start.
 */
using System.Collections;
using System.Collections.Generic;
using Briteto.ContentLibrary;
using Briteto.ContentLibrary.LocalisationModule;
using Briteto.ContentLibrary.UIModule;
using Briteto.Spreadsheet;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
    /// <summary>
    /// Shows the form for a horse
    /// Select a different horse
    /// applies the race filter
    /// </summary>
    public class ScreenHorseFormUpdated : BritetoBehaviour
    {
        /// <summary>
        /// Screen Data
        /// - Race to load
        /// - Horse selected
        /// </summary>
        public class OpenData
        {
            /// <summary>
            /// Race we are viewing
            /// </summary>
            public RaceData Race { get; private set; }
            /// <summary>
            /// the default horse we want to view
            /// </summary>
            public string? SelectedHorseDisplayNo { get; private set; }

            public OpenData(RaceData newRace, string? newSelectedHorseDisplayNo = null)
            {
                Race = newRace;
                SelectedHorseDisplayNo = newSelectedHorseDisplayNo;
            }
        }

        /// <summary>
        /// Horse Container
        /// - Raw Horse Data
        /// - Spreadsheet list (filtering, sorting) 
        /// </summary>
        protected struct HorseData
        {
            public RaceHorse Horse;
            /// <summary>
            /// Rows for every form of Horse, built once per race by ChangeData and filtered again
            /// on each refresh.
            /// </summary>
            public HorseFormSpreadsheetDataUpdated[] Forms;
            public string HorseName => Horse.Name;
            public HorseData(RaceHorse horse, HorseFormSpreadsheetDataUpdated[] forms)
            {
                Horse = horse;
                Forms = forms;
            }
        }

        //Screen Object links
        [Header("ScreenHorseForm")]
        [SerializeField] private CanvasGroup? horseFormCanvasGroup;
        [SerializeField] private Spreadsheet.Spreadsheet? spreadsheet;
        [SerializeField] private BritetoTextMeshProAddOn? emptyFilterText;
        [SerializeField] private ToggleButtonGraphic? filterButtonGraphic;
        [SerializeField] private Toggle? analysedOnlyToggle;


        [SerializeField] private Transform? list;

        [Header("Horse Selection")]
        [SerializeField] private HorseSelectorUpdated? horseSelector;

        // Logic local variables
        private List<HorseData> horses = new List<HorseData>();

        private int activeHorseInformation;
        private RaceData? activeRace;
        private RaceHorse? activeHorse;
        /// <summary>
        /// The view counts as active whenever a horse is set; DisableView clears the horse, so
        /// selector picks are then ignored.
        /// </summary>
        private bool IsViewActive => activeHorse != null;

        private ScrollRect[]? childScrollRects;
        /// <summary>
        /// When true, only forms whose passesFilter flag is set are shown; the filter toggle button
        /// flips it.
        /// </summary>
        bool applyFilter = false;

        #region UNITY LIFECYCLE
        protected void Start()
        {
            // The selector reports a horse index, which is mapped into activeRace.Horses.
            horseSelector!.InitialiseCallbacks(HorseSelecedByIndex);
            childScrollRects = GetComponentsInChildren<ScrollRect>();

            // The coroutine does not set the spreadsheet up until its GameObject is active in the
            // hierarchy.
            StartCoroutine(Initialise());
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (activeRace != null)
            {
                // Unsubscribing stops the race from calling FilterUpdated on this destroyed
                // component.
                activeRace.UnregisterOnFilterUpdatedCallback(FilterUpdated);
            }
            activeRace = null;
        }
        #endregion

        #region PUBLIC INTERFACE
        public void ActivateRace(RaceData? newRace)
        {
            // The old race's subscription is removed before switching, so filter changes on a
            // previous race no longer redraw this screen. With a null race, the rows from the
            // previous race are kept but no horse is active.
            if (activeRace != null)
            {
                activeRace.UnregisterOnFilterUpdatedCallback(FilterUpdated);
            }                   
            activeRace = null;
            activeHorse = null;

            activeRace = newRace;
            if(activeRace != null)
            {
                activeRace.RegisterOnFilterUpdatedCallback(FilterUpdated);
                // Row exclusion is set from the race's data flags before the rows are rebuilt.
                spreadsheet!.RefreshItemExclusion(activeRace.DataFlags);
                ChangeData(activeRace);
            }
        }

        /// <summary>
        /// Opening the view resets sorting to the default column before filling the grid with this
        /// horse's forms.
        /// </summary>
        public void EnableView(RaceHorse raceHorse)
        {
            spreadsheet!.SetSpreadsheetActive();
            horseFormCanvasGroup!.SetCanvasActive(true);
            activeHorse = raceHorse;

            spreadsheet.SortByDefaultColumn();
            RefreshSpreadSheetContent();
        }

        public void DisableView()
        {
            horseFormCanvasGroup!.SetCanvasActive(false);
            activeHorse = null;
        }
        #endregion

        #region LOGIC
        private void HorseSelecedByIndex(int horseIndex)
        {
            if (activeRace != null && IsViewActive)
            {
                // An out-of-range index leaves the current horse unchanged and logs the race's
                // event id.
                if (horseIndex.IsInRange(0, activeRace!.Horses!.Length))
                {
                    activeHorse = activeRace.Horses![horseIndex];
                    RefreshSpreadSheetContent();
                }
                else
                {
                    Debug.LogError("Horse Index: " + horseIndex + " Does not exist in race: " + activeRace.Id!.EventId);
                }
            }
        }

        private void FilterUpdated(FilterFormData formFilter)
        {
            // The incoming argument is replaced by the race's own FormFilter. Any update turns
            // filtering on and clears the analysed-only toggle, even if filtering was off before.
            formFilter = activeRace!.FormFilter!;
            analysedOnlyToggle!.isOn = false;
            ApplyFilterToForm(true);
        }

        #region DATA HANDLING
        /// <summary>
        /// Builds each horse's spreadsheet rows once per race, tagging every form with the race's
        /// user date and the horse name. A horse with no Form array gets an empty row set.
        /// </summary>
        void ChangeData(RaceData raceData)
        {
            var raceHorses = raceData.Horses!;
            horses.Clear();

            for (int loop = 0; loop < raceHorses.Length; loop++)
            {
                var horse = raceHorses[loop];
                var name = horse.Name;

                var allForms = new List<HorseFormSpreadsheetDataUpdated>();

                if (horse != null)
                {
                    allForms.Clear();
                    var formCount = horse.Form == null ? 0 : horse.Form.Length;
                    for (int formLoop = 0; formLoop < formCount; formLoop++)
                    {
                        var form = horse.Form![formLoop];
                        allForms.Add(new HorseFormSpreadsheetDataUpdated(raceData.UserTime.Date, name, form));
                    }

                    horses.Add(new HorseData(horse, allForms.ToArray()));
                }
            }
        }
        #endregion

        #region REFRESH CONTENT

        void RefreshSpreadSheetContent()
        {
            // With no horse active the grid is emptied, and the method returns early without
            // touching the empty-filter text.
            if (horses == null || activeHorse == null)
            {
                ChangeFormData(null, "");
                return;
            }

            // Locate the active horse
            var horseData = horses.Find((x) => x.Horse == activeHorse);
            // lastFormDate starts at today and then trails one form behind. Each ApplyFilter call
            // gets the meeting date of the form before it in array order, and the first form gets
            // today.
            var lastFormDate = System.DateTime.Today;
            var length = horseData.Forms.Length;

            // Counts the forms for which ApplyFilter returned true; each call receives the count
            // so far, so the third form sees 2 when both earlier calls returned true.
            var numberOfDaysBetween = 0;

            var newHorseForms = new List<HorseFormSpreadsheetDataUpdated>();
            for (int loop = 0; loop < length; loop++)
            {
                var formData = horseData.Forms[loop];
                // ApplyFilter is called for every form even when filtering is off. Inclusion is
                // decided afterwards by the form's passesFilter flag, not by this return value.
                if (activeRace!.FormFilter!.ApplyFilter(activeRace, horseData.Horse, formData.HorseForm, lastFormDate, numberOfDaysBetween))
                {
                    numberOfDaysBetween++;
                }

                // Three forms with passesFilter true, false, true give three rows when applyFilter
                // is false and two rows when it is true.
                if (!applyFilter || formData.HorseForm.passesFilter)
                {
                    newHorseForms.Add(formData);
                }

                lastFormDate = horseData.Forms[loop].HorseForm!.MeetingDate;
            }

            ChangeFormData(newHorseForms.ToArray(), horseData.HorseName);

            // The empty-state text appears when no row survives, such as for a horse with no forms
            // or a filter that rejects every form.
            if(spreadsheet!.DataSource.Count == 0)
            {
                emptyFilterText!.gameObject.SetActive(true);
            }
            else
            {
                emptyFilterText!.gameObject.SetActive(false);
            }
        }
        #endregion

        #endregion

        #region FORM LOAD
        private IEnumerator Initialise()
        {
            // Waits frame by frame for the spreadsheet to become active, then configures it for
            // horse forms and waits again until it reports Initialised.
            while (!spreadsheet!.gameObject.activeInHierarchy)
            {
                yield return null;
            }

            spreadsheet.Initialise<HorseFormSpreadsheetDataUpdated>(SpreadsheetConfigurationType.HorseForm);
            // Wait until the spreadsheet has been fully initialised to continue

            while (!spreadsheet.Initialised)
            {
                yield return null;
            }
        }
        #endregion


        #region GRID REFRESH
        /// <summary>
        /// Replaces the spreadsheet's rows and redraws; a null array is passed when no horse is
        /// active.
        /// </summary>
        private void ChangeFormData(HorseFormSpreadsheetDataUpdated[] horseForms, string horseName)
        {
            spreadsheet!.ChangeData(horseForms, true);
            spreadsheet.RefreshContent();
        }

        #endregion

        #region FILTER
        /// <summary>
        /// Stores the flag, switches the filter button graphic to match, and redraws the grid.
        /// </summary>
        private void ApplyFilterToForm(bool applyFilter)
        {
            this.applyFilter = applyFilter;
            if (applyFilter)
            {
                filterButtonGraphic!.SetButtonActive(0);
            }
            else
            {
                filterButtonGraphic!.SetButtonInactive(0);
            }
            RefreshSpreadSheetContent();
        }
        #endregion

        #region Button Events


        public void ButtonEvent_ToggleFilterApplied()
        {
            ApplyFilterToForm(!applyFilter);
        }
        #endregion
    }
}
