/*
 * Lists a profile's filter presets, one row per preset, and lets the user do four things: save the
 * current filter as a new preset, delete a preset after confirming, load one into the filter form,
 * or mark one as the profile's default. ScreenFilterPresetsUpdated builds FilterSavePresets rows
 * from the active profile, user presets first and built-in presets after. It keeps filterPanels in
 * the same order as the rows under filterPanelContainer. Each row holds a reference back to the
 * screen and calls it to delete, to load, and to redraw the row that lost default status. SetData
 * must run before a new preset is saved, since saving reads currentFilter.
 */
using System.Collections.Generic;
using Briteto.ContentLibrary;
using Briteto.ContentLibrary.LocalisationModule;
using Briteto.ContentLibrary.UIModule;
using UnityEngine;
using UnityEngine.UI;

#nullable enable
namespace Briteto.VELNETIX
{
    /// <summary>
    /// Filter Save Preset
    /// </summary>
    public class FilterSavePresets : BritetoBehaviour
    {
        [SerializeField] private BritetoTextMeshProAddOn? TitleText;
        [SerializeField] public BritetoTextMeshProAddOn? filterDetails;
        [SerializeField] public BritetoTextLocalisedArgument? filterDetailsLocalisedParams;
        [SerializeField] public GameObject? isDefaultIndicator;
        [SerializeField] public GameObject? setDefaultButton;
        [SerializeField] public GameObject? clearDefaultButton;
        [SerializeField] public Button? deleteButton;

        public FilterPreset? FilterPreset { get; private set; }

        private ScreenFilterPresetsUpdated? parentScreen;

        /// <summary>
        /// Binds this row to one preset. The title is set with localisation off so the preset name
        /// shows as stored, and the delete button is disabled for built-in presets. With a null
        /// preset only an error is logged, FilterPreset keeps its previous value, and the default
        /// display is still refreshed.
        /// </summary>
        public void Initialise(ScreenFilterPresetsUpdated parentScreen, FilterPreset filterPreset)
        {
            if (filterPreset != null)
            {
                this.parentScreen = parentScreen;
                FilterPreset = filterPreset;
                TitleText!.ShouldLocalise = false;
                TitleText.SetText(filterPreset.Name, clearFormatArgs: false);
                filterPreset.Filter.UpdateDetailsTextElement(filterDetails!, filterDetailsLocalisedParams, showName: false);
                deleteButton!.interactable = !filterPreset.BuiltIn;
            }
            else
            {
                Debug.LogError("PanelFilterPreset:Initialise filter preset is null");
            }

            RefreshDefaultDisplay();
        }

        /// <summary>
        /// The three objects switch together, so exactly one of the set and clear buttons is
        /// visible. The check compares the profile's default with this row's preset using ==, so a
        /// row whose FilterPreset is null counts as default when the profile has no default.
        /// </summary>
        public void RefreshDefaultDisplay()
        {
            var isDefault = ProfileManager.Active!.DefaultFilterPreset == FilterPreset;
            isDefaultIndicator!.SetActive(isDefault);
            clearDefaultButton!.SetActive(isDefault);
            setDefaultButton!.SetActive(!isDefault);
        }

        public void ButtonEvent_DeletePreset()
        {
            // Deletion is two-step: the screen remembers this row and opens its confirmation
            // panel, and the preset is removed only when that panel is confirmed.
            parentScreen!.ShowDeleteConfirmationPanel(this);
        }

        public void ButtonEvent_SetAsDefaultPreset()
        {
            var profile = ProfileManager.Active;
            if (profile != null && FilterPreset != null)
            {
                // The previous default is captured before reassignment so the screen can redraw
                // that other row, which would otherwise keep its default indicator; only the old
                // row and this one are redrawn.
                var oldDefault = profile.DefaultFilterPreset;
                profile.DefaultFilterPreset = FilterPreset;
                
                parentScreen!.ResetDefaultDisplayForFilter(oldDefault);
                RefreshDefaultDisplay();
            }
        }

        public void ButtonEvent_ClearDefaultPreset()
        {
            // The default is cleared only while it is this row's preset; otherwise the call just
            // redraws this row.
            if (ProfileManager.Active!.DefaultFilterPreset == FilterPreset)
            {
                ProfileManager.Active.DefaultFilterPreset = null;
            }
            RefreshDefaultDisplay();
        }

        public void ButtonEvent_LoadPreset()
        {
            // Hands the preset's filter to the screen, which pushes it into the filter form screen
            // and then closes itself.
            parentScreen!.LoadPreset(FilterPreset!.Filter);
        }
    }

    public class ScreenFilterPresetsUpdated : ALVATIAScreen
    {
        [Header("Prefabs")]
        [SerializeField] private FilterSavePresets? panelFilterPreset;

        [Header("Scene Objects")] [SerializeField] private RectTransform? screenRectTransform;
        [SerializeField] private CanvasGroup? blackFadeCanvasGroup;
        [SerializeField] private BritetoTextMeshProAddOn? currentFilterDetails;
        [SerializeField] private BritetoTextLocalisedArgument? currentFilterDetailsLocalisedParams;
        [SerializeField] private Transform? filterPanelContainer;

        [Header("Create New Preset Panel")]
        [SerializeField] private CanvasGroup? createNewPresetPanel;
        [SerializeField] private TMPro.TMP_InputField? presentNameInputField;

        [Header("Delete Preset Panel")]
        [SerializeField] private CanvasGroup? confirmPresetDeletePanel;


        /// <summary>
        /// Filter currently on the form, supplied by SetData; CreateNewFilterPreset names it and
        /// stores a clone of it in the new preset.
        /// </summary>
        FilterFormData? currentFilter;
        RaceData? selectedRace;
        /// <summary>
        /// Rows in display order; a list index is also used as the row's sibling index on insert,
        /// so the list and the container order must stay in step.
        /// </summary>
        List<FilterSavePresets> filterPanels = new List<FilterSavePresets>();
        /// <summary>
        /// Row chosen for deletion, held between opening the confirmation panel and confirming or
        /// cancelling it.
        /// </summary>
        FilterSavePresets? panelPendingDeletion;

        protected override void Awake()
        {
            base.Awake();

            // Rows are built once here, from whichever profile is active when the screen wakes.
            ProfileSelectedCallback(ProfileManager.Active);
        }

        public void SetData(FilterFormData formFilterData, RaceData? raceData)
        {
            currentFilter = formFilterData;
            selectedRace = raceData;

            // Shows the current filter's details with its name, unlike the rows, which leave the
            // name out.
            currentFilter.UpdateDetailsTextElement(currentFilterDetails!, currentFilterDetailsLocalisedParams, showName: true);
        }

        /// <summary>
        /// Called after the default moves to another preset; it redraws only the first row holding
        /// the old default. A null old default matches only a row whose FilterPreset is null.
        /// </summary>
        public void ResetDefaultDisplayForFilter(FilterPreset? oldDefaultFilter)
        {
            for (var i = 0; i < filterPanels.Count; i++)
            {
                if (filterPanels[i].FilterPreset == oldDefaultFilter)
                {
                    filterPanels[i].RefreshDefaultDisplay();
                    break;
                }
            }
        }


        public override void Enable(bool instant = false)
        {
            base.Enable(instant);

            // Both sub-panels are hidden each time the screen opens, so one left open on a
            // previous visit does not reappear.
            createNewPresetPanel!.SetCanvasActive(false);
            confirmPresetDeletePanel!.SetCanvasActive(false);
        }

        private void ProfileSelectedCallback(Profile newProfile)
        {
            var count = 0;
            // A null profile gives a count of zero, so only the built-in rows are created.
            if (newProfile != null)
            {
                count = newProfile.GetFilterPresetCount();
            }

            filterPanels.Clear();
            // User presets are added in profile index order before the built-in presets, the
            // ordering FindUserInsertPos relies on.
            for (int i = 0; i < count; i++)
            {
                CreateFilterPresetPanel(newProfile!.GetFilterPreset(i));
            }

            foreach (var filterPreset in Singleton<FilterManager>.Instance!.builtInPresets)
            {
                CreateFilterPresetPanel(filterPreset);
            }
        }

        private int FindUserInsertPos()
        {
            // get the last user filter / or 0
            int lastUserFilter = 0;
            // Scanning from the end, the first user preset found gives the slot right after it.
            // For rows [user, user, built-in, built-in] the scan stops at index 1 and returns 2.
            // With only built-in rows nothing is found, and 0 puts the new preset at the top.
            for (int i = filterPanels.Count - 1; i >= 0; i--)
            {
                if (!filterPanels[i].FilterPreset!.BuiltIn)
                {
                    lastUserFilter = i + 1;
                    break;
                }
            }

            return lastUserFilter;
        }

        private void CreateNewFilterPreset(string name)
        {
            var profile = ProfileManager.Active;

            if (profile != null)
            {
                // create new filter from the current filter
                currentFilter.SetFilterName(name);

                // The name is first written into the screen's current filter, and the preset then
                // stores currentFilter.Clone() rather than the filter object the screen keeps
                // using.
                var filterPreset = new FilterPreset(name, currentFilter.Clone());

                profile.AddNewFilterPreset(filterPreset);

                // The profile adds the preset, while the row goes after the last user row so
                // built-in presets stay at the bottom.
                CreateFilterPresetPanel(filterPreset, FindUserInsertPos());
            }
        }

        /// <summary>
        /// An insertAt of -1 appends to the list only. Any other value is applied to both the
        /// sibling index and the list so they keep matching. A null preset creates nothing.
        /// </summary>
        private void CreateFilterPresetPanel(FilterPreset? filterPreset, int insertAt = -1)
        {
            if (filterPreset != null)
            {
                var panel = UtilityGameObject.InstantiatePrefab(panelFilterPreset!, filterPanelContainer);
                panel.Initialise(this, filterPreset);

                if (insertAt != -1)
                {
                    panel.transform.SetSiblingIndex(insertAt);
                    filterPanels.Insert(insertAt, panel);
                }
                else
                {
                    filterPanels.Add(panel);
                }
            }
        }

        public void ShowNewPresetNameInput()
        {
            // The field is emptied so a name typed on an earlier visit is not offered again.
            presentNameInputField!.text = string.Empty;
            createNewPresetPanel!.SetCanvasActive(true);
        }

        public void ShowDeleteConfirmationPanel(FilterSavePresets panelPendingDeletion)
        {
            this.panelPendingDeletion = panelPendingDeletion;
            confirmPresetDeletePanel!.SetCanvasActive(true);
        }

        /// <summary>
        /// Removes the preset from the active profile first, then from the list, then destroys the
        /// row. A null row, as when confirm runs with nothing pending, does nothing.
        /// </summary>
        private void DeletePreset(FilterSavePresets panelFilterPreset)
        {
            if(panelFilterPreset != null)
            {
                ProfileManager.Active!.RemoveFilterPreset(panelFilterPreset.FilterPreset!);

                filterPanels.Remove(panelFilterPreset);

                Destroy(panelFilterPreset.gameObject);
            }
        }

        public void LoadPreset(FilterFormData filterFormData)
        {
            // The filter form screen is looked up by its name hash; if it is not found, nothing is
            // loaded and this screen stays open.
            var filterForm = Singleton<BritetoScreenManager>.Instance!.GetScreen<ScreenFormFilterUpdated>(GameConstants.ScreenFormFilterNameHash);
            if (filterForm != null)
            {
                filterForm!.LoadFilter(filterFormData, true);
                Disable();
            }
        }

        #region Button Events

        public void ButtonEvent_ShowNewPresetNameInput()
        {
            ShowNewPresetNameInput();
        }

        public void ButtonEvent_CancelNewPreset()
        {
            createNewPresetPanel!.SetCanvasActive(false);
        }

        public void ButtonEvent_ConfirmNewPreset()
        {
            createNewPresetPanel!.SetCanvasActive(false);

            var name = presentNameInputField!.text;

            CreateNewFilterPreset(name);
        }

        public void ButtonEvent_CancelDeletePreset()
        {
            confirmPresetDeletePanel!.SetCanvasActive(false);
            panelPendingDeletion = null;
        }

        public void ButtonEvent_ConfirmDeletePreset()
        {
            confirmPresetDeletePanel!.SetCanvasActive(false);

            // The pending row is cleared after use, so a later confirm without a new selection
            // deletes nothing.
            DeletePreset(panelPendingDeletion!);
            panelPendingDeletion = null;
        }

        public void ButtonEvent_ButtonClose()
        {
            Disable();
        }
        #endregion
    }
}
