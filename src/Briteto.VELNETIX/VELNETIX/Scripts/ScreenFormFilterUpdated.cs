/*
 * Form filter tab screen that edits a cloned filter for the active race. ActivateRace records the
 * race and loads the race's own filter into the panels without applying it. LoadFilter also serves
 * reset and preset loading: it clones the given filter, hands that clone to every panel and marks
 * the layout for resizing. Only ApplyFilter writes the clone back to the race. DeactivateRace
 * clears this state only when it names the recorded race.
 */
using Briteto.ContentLibrary;
using Briteto.ContentLibrary.UIModule;
using UnityEngine;

namespace Briteto.VELNETIX
{
    /// <summary>
    /// Form filter side tab: its FormFilterComponent panels edit a copy of the active race's form filter (or of a loaded
    /// preset), which becomes the race's filter when applied.
    /// </summary>
    public class ScreenFormFilterUpdated : TormeTiaSideTabScreen
    {
        [Header("Scene Objects")]
        [SerializeField] private EasyLayoutHelper contentLayout = null;
        [SerializeField] private BritetoTextMeshProAddOn filterDetailsText = null;
        [SerializeField] private BritetoTextLocalisedArgument filterDetailsLocalisedParams = null;

        /// <summary>
        /// Gathered in Awake, including panels on inactive children.
        /// </summary>
        private FormFilterComponentUpdated[] filterComponents;
        private RaceData activeRace;

        /// <summary>
        /// The clone the panels write into. It is null until a filter is loaded and again after the
        /// active race is deactivated.
        /// </summary>
        public FilterFormData EditedFilter { get; private set; }

        protected override GameConstants.SideTabFlag SideTabFlag
        {
            get
            {
                return GameConstants.SideTabFlag.FormFilter;
            }
        }

        protected override void Awake()
        {
            filterComponents = GetComponentsInChildren<FormFilterComponentUpdated>(true);

            base.Awake();
        }

        public override void ActivateRace(MeetingData meetingData, RaceData race)
        {
            base.ActivateRace(meetingData, race);

            // Assigned before loading because LoadFilter returns early while no race is recorded.
            activeRace = race;
            if (race != null)
            {
                LoadFilter(race.FormFilter, false);
            }
        }

        public override void DeactivateRace(RaceData race)
        {
            base.DeactivateRace(race);

            // Every tab receives DeactivateRace for any race, so the state is cleared only when
            // the race being deactivated is the one shown here.
            if (activeRace == race)
            {
                activeRace = null;
                EditedFilter = null;
            }
        }

        /// <summary>
        /// Loads a copy of the filter into the panels; applied, it also becomes the active race's filter.
        /// </summary>
        public void LoadFilter(FilterFormData filter, bool apply)
        {
            if (activeRace == null || filter == null)
            {
                return;
            }

            // The race's filter and any preset passed in stay untouched until ApplyFilter. The
            // panels edit only this copy.
            EditedFilter = filter.Clone();
            for (int i = 0; i < filterComponents.Length; i++)
            {
                filterComponents[i].InitialiseWithFilterData(activeRace, EditedFilter, contentLayout);
            }
            // Panel contents may have changed height, so the layout resizes itself at the end of
            // the frame.
            contentLayout.SetLayoutDirty();

            // ApplyFilter refreshes the details text itself, which is why only the unapplied path
            // refreshes here.
            if (apply)
            {
                ApplyFilter();
            }
            else
            {
                RefreshFilterDetails();
            }
        }

        public void ApplyFilter()
        {
            if (activeRace != null && EditedFilter != null)
            {
                // From here on, the race's filter and EditedFilter are the same object until the
                // next LoadFilter, so panel edits reach the race directly.
                activeRace.FormFilter = EditedFilter;
                RefreshFilterDetails();
            }
        }

        private void RefreshFilterDetails()
        {
            if (filterDetailsText != null)
            {
                EditedFilter.UpdateDetailsTextElement(filterDetailsText, filterDetailsLocalisedParams, showName: true);
            }
        }

        #region Button Events

        public void ButtonEvent_ApplyFilter()
        {
            ApplyFilter();
        }

        public void ButtonEvent_ResetFilter()
        {
            if (activeRace != null)
            {
                // Loads a new filter built from the race into the panels, without applying it.
                LoadFilter(new FilterFormData(activeRace), false);
            }
        }

        public void ButtonEvent_ShowFilterPresets()
        {
            var presetsScreen = Singleton<BritetoScreenManager>.Instance.GetScreen<ScreenFilterPresetsUpdated>(GameConstants.ScreenFormFilterPresets);
            if (presetsScreen != null && EditedFilter != null)
            {
                // The presets screen receives the edited copy, so it sees unapplied changes.
                presetsScreen.SetData(EditedFilter, activeRace);
                presetsScreen.Enable();
            }
        }

        #endregion
    }
}
