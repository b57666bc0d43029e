/*
 * Side tab screen that switches between two spreadsheet configuration panels, race analysis and
 * horse form, each made of a canvas group and a category list. Callers give each panel its
 * spreadsheet through SetConfigData and choose the visible panel with SetActiveSpreadsheet. The
 * choice is kept in currentView and applied at once while the tab is enabled, or otherwise on the
 * next Enable. Activating a race refreshes category visibility in both lists.
 */
using UnityEngine;

namespace Briteto.Spreadsheet
{
    public class ScreenSpreadsheetConfiguration : VELNETIX.TormeTiaSideTabScreen
    {
        [Header("Race Analysis Objects")]
        [SerializeField]
        private CanvasGroup raceAnalysisSpreadsheetCanvasGroup;

        [SerializeField]
        private ListViewCategories raceAnalysisCategories;

        [Header("Horse Form Objects")]
        [SerializeField]
        private CanvasGroup horseFormSpreadsheetCanvasGroup;

        [SerializeField]
        private ListViewCategories horseFormCategories;

        private Spreadsheet raceAnalysisSpreadsheet;
        private Spreadsheet horseFormSpreadsheet;

        /// <summary>
        /// Panel to show. SetActiveSpreadsheet writes it even while the tab is disabled, so Enable
        /// can apply it later.
        /// </summary>
        private SpreadsheetConfigurationType currentView;

        protected override VELNETIX.GameConstants.SideTabFlag SideTabFlag
        {
            get
            {
                return VELNETIX.GameConstants.SideTabFlag.SpreadsheetConfiguration;
            }
        }

        public override void Enable(bool instant = false)
        {
            base.Enable(instant);
            // Applies any view chosen while the tab was hidden. Without this call the panels would
            // keep whatever was active when the tab was last shown.
            ShowSpreadsheetConfig();
        }

        public override void ActivateRace(VELNETIX.MeetingData meetingData, VELNETIX.RaceData race)
        {
            base.ActivateRace(meetingData, race);
            // Both lists are refreshed, not just the visible one, so switching panels after a race
            // change still shows up-to-date categories.
            raceAnalysisCategories.RefreshCategoryVisibility();
            horseFormCategories.RefreshCategoryVisibility();
        }

        public void SetActiveSpreadsheet(SpreadsheetConfigurationType spreadsheetView)
        {
            currentView = spreadsheetView;
            if (Enabled)
            {
                ShowSpreadsheetConfig();
            }
        }

        private void ShowSpreadsheetConfig()
        {
            // There is no default case, so any value other than the two handled ones leaves both
            // canvas groups as they were.
            switch (currentView)
            {
                case SpreadsheetConfigurationType.RaceAnalysis:
                    ShowRaceAnalysisSpreadsheetConfiguration();
                    break;
                case SpreadsheetConfigurationType.HorseForm:
                    ShowHorseFormSpreadsheetConfiguration();
                    break;
            }
        }

        public void SetConfigData(Spreadsheet spreadsheet, SpreadsheetConfigurationType config)
        {
            // Stores the spreadsheet and initialises only the matching category list, so each
            // panel needs its own call.
            switch (config)
            {
                case SpreadsheetConfigurationType.RaceAnalysis:
                    SetRaceAnalysisSpreadsheetData(spreadsheet);
                    break;
                case SpreadsheetConfigurationType.HorseForm:
                    SetHorseFormSpreadsheetData(spreadsheet);
                    break;
            }
        }

        private void SetRaceAnalysisSpreadsheetData(Spreadsheet spreadsheet)
        {
            raceAnalysisSpreadsheet = spreadsheet;

            raceAnalysisCategories.Initialise(spreadsheet);
        }

        private void SetHorseFormSpreadsheetData(Spreadsheet spreadsheet)
        {
            horseFormSpreadsheet = spreadsheet;
            horseFormCategories.Initialise(spreadsheet);
        }

        private void ShowRaceAnalysisSpreadsheetConfiguration()
        {
            // After either Show method exactly one panel is active, so the two groups never show
            // together.
            horseFormSpreadsheetCanvasGroup.SetCanvasActive(false);
            raceAnalysisSpreadsheetCanvasGroup.SetCanvasActive(true);
        }

        private void ShowHorseFormSpreadsheetConfiguration()
        {
            horseFormSpreadsheetCanvasGroup.SetCanvasActive(true);
            raceAnalysisSpreadsheetCanvasGroup.SetCanvasActive(false);
        }
    }
}
