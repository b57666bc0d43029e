/*
 * Shared base for the collapsible filter sections of a form-filter screen.
 * InitialiseWithFilterData binds a section to the current race and a FilterFormData object. It
 * decides whether the section applies, from the race's data flags or the subclass's
 * ApplyFilterPreset, and hides the section if not. It then lets the subclass load its values and
 * collapses the section. After that, UI changes in a subclass call FilterUpdateCallback, which has
 * the subclass write its values into the filter unless a preset load or mass update is in
 * progress. A header button toggles whether this section's data type is active in the filter; that
 * state also drives the icon, the colours and whether the section may expand.
 */
namespace Briteto.VELNETIX
{
    using ContentLibrary;
    using ContentLibrary.UIModule;
    using System;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;

    public abstract class FormFilterComponentUpdated : BritetoBehaviour
    {
        /// <summary>
        /// The header height: a collapsed section is exactly this tall, and an expanded one adds
        /// the content height to it.
        /// </summary>
        private const Single COMPONENT_HEADER_SIZE = 128f;

        [Header("Toogle use of filter Data")]
        [SerializeField]
        private FilterFormData.FilterDataTypes filterDataType = FilterFormData.FilterDataTypes.NotApplicable;

        [SerializeField]
        private Color excludedColor = Color.white;

        [SerializeField]
        private Color includedColor = Color.white;

        [Header("Visibility of Filter component")]
        [SerializeField]
        private RaceData.RaceDataFlags requiredRaceDataFlag;

        [SerializeField]
        private Button FilterComponentActiveToggle;

        [Header("Updated Objects")]
        [SerializeField]
        private RectTransform rectTransform;

        [SerializeField]
        private RectTransform contentRectTransform;

        [SerializeField]
        private Button expandButton;

        [SerializeField]
        private Image filterButtonIcon;

        [SerializeField]
        private Sprite addFilterSprite;

        [SerializeField]
        private Sprite removeFilterSprite;

        [SerializeField]
        private BritetoTextMeshProAddOn componentHeader;

        [SerializeField]
        private Image expandArrow;

        /// <summary>
        /// massUpdate blocks filter writes between StartMassUpdate and EndMassUpdate.
        /// updatingFromFilterData blocks them while InitialiseWithFilterData loads values, so
        /// setting controls there does not echo back into the filter.
        /// </summary>
        private Boolean massUpdate;
        private Boolean updatingFromFilterData;
        private Boolean viewComponentExpanded;
        /// <summary>
        /// Whether this section's data type is active. It is read from the filter on initialisation
        /// and flipped on each header press.
        /// </summary>
        private Boolean applyToFilter;

        private Single cachedContentHeight = Single.MinValue;

        /// <summary>
        /// The running expand/collapse animation. It is stopped before a new one starts, so two
        /// transitions never drive the height at once.
        /// </summary>
        private Coroutine panelTransition;
        private EasyLayoutHelper parentLayout;

        protected FilterFormData SelectedFilterData { get; private set; }
        protected RaceData SelectedRaceData { get; private set; }
        protected Boolean AppliesToRace { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            // Starts true, so the first initialisation calls SetActive only when a section turns
            // out not to apply.
            AppliesToRace = true;
            if (FilterComponentActiveToggle != null)
            {
                FilterComponentActiveToggle.onClick.AddEvent(OnDataActiveStateChanged);
            }
            cachedContentHeight = contentRectTransform.GetHeight();
        }

        public void InitialiseWithFilterData(RaceData currentRaceData, FilterFormData filter, EasyLayoutHelper contentLayout)
        {
            SelectedFilterData = filter;
            SelectedRaceData = currentRaceData;
            // The guard stays set until the end of this method, so FilterUpdateCallback ignores
            // every change the subclass makes while loading.
            updatingFromFilterData = true;

            applyToFilter = filter.IsFilterDataTypeActive(filterDataType);

            Boolean doesFilterComponentApplyToRace;
            // A missing required flag skips ApplyFilterPreset entirely and also turns this data
            // type off in the filter.
            if (requiredRaceDataFlag != RaceData.RaceDataFlags.None && !currentRaceData.HasDataFlag(requiredRaceDataFlag))
            {
                doesFilterComponentApplyToRace = false;
                SelectedFilterData.SetFilterDataTypeActive(filterDataType, doesFilterComponentApplyToRace);
            }
            else
            {
                ApplyFilterPreset(currentRaceData, filter, out doesFilterComponentApplyToRace);
            }

            // SetActive is called only when applicability changes; e.g. a section hidden for one
            // race is re-enabled here for the next race that qualifies.
            if (doesFilterComponentApplyToRace != AppliesToRace)
            {
                gameObject.SetActive(doesFilterComponentApplyToRace);
                AppliesToRace = doesFilterComponentApplyToRace;
            }
            
            // A null layout keeps the one stored earlier. The collapse below calls
            // parentLayout.SetLayoutDirty, so the first call needs a non-null layout whenever
            // rectTransform is set.
            if(contentLayout != null)
            {
                parentLayout = contentLayout;
            }
            // Every initialisation snaps the section closed with no animation.
            ExpandComponent(false, 0f);
            RefreshDisplay();
            updatingFromFilterData = false;
        }

        private void OnDataActiveStateChanged()
        {
            // The local flag flips even during loading, but the filter itself is updated only
            // outside initialisation.
            applyToFilter = !applyToFilter;
            if (SelectedFilterData != null && !updatingFromFilterData)
            {
                SelectedFilterData.SetFilterDataTypeActive(filterDataType, applyToFilter);
            }
            RefreshDisplay();
        }

        public void RefreshDisplay()
        {
            if (filterButtonIcon != null)
            {
                filterButtonIcon.sprite = applyToFilter ? removeFilterSprite : addFilterSprite;
            }

            if (expandArrow != null)
            {
                expandArrow.color = applyToFilter ? includedColor : excludedColor;
            }
            componentHeader.TextComponent.color = applyToFilter ? includedColor : excludedColor;
            // An active section can expand. An inactive one cannot, and it is collapsed with the
            // default animation if it is open.
            if (applyToFilter)
            {
                expandButton.interactable = true;
            }
            else
            {
                expandButton.interactable = false;
                if (viewComponentExpanded)
                {
                    ExpandComponent(false);
                }
            }
        }

        protected void StartMassUpdate()
        {
            massUpdate = true;
        }

        /// <summary>
        /// Passing false ends the batch without writing, so the filter keeps its earlier state.
        /// </summary>
        protected void EndMassUpdate(bool updateFilter = true)
        {
            massUpdate = false;
            if (updateFilter)
            {
                FilterUpdateCallback();
            }
        }

        public void FilterUpdateCallback()
        {
            // Writes the whole section's state each time, not just the control that changed.
            if (!updatingFromFilterData && !massUpdate && SelectedFilterData != null)
            {
                ApplyToFormFilterData(SelectedFilterData);
            }
        }

        /// <summary>
        /// These overloads let UnityEvents with a bool, float or int argument reach the callback;
        /// the value is ignored.
        /// </summary>
        public void FilterUpdateCallback(Boolean boolValue) { FilterUpdateCallback(); }
        public void FilterUpdateCallback(Single floatValue) { FilterUpdateCallback(); }
        public void FilterUpdateCallback(Int32 intValue) { FilterUpdateCallback(); }

        private void ExpandComponent(Boolean expand, Single duration = 0.5f)
        {
            if (panelTransition != null)
            {
                TransitionManager.StopTransition(panelTransition);
                panelTransition = null;
            }

            if (expand)
            {
                ShowPanel();
            }
            else
            {
                HidePanel();
            }

            if (rectTransform != null)
            {
                var currentHeight = rectTransform.GetHeight();
                var desiredHeight = 0f;
                if (expand)
                {
                    // The expanded height uses the content's current height; e.g. content 300 tall
                    // gives 300 + 128 = 428.
                    desiredHeight = contentRectTransform.GetHeight() + COMPONENT_HEADER_SIZE;
                }
                else
                {
                    desiredHeight = COMPONENT_HEADER_SIZE;
                }

                viewComponentExpanded = expand;

                // A zero or negative duration sets the height at once.
                if (duration <= 0)
                {
                    rectTransform.SetHeight(desiredHeight);
                    parentLayout.SetLayoutDirty();
                }
                else
                {
                    // Animates from the height at call time to the target with smooth easing,
                    // marking the parent layout dirty on each step so sibling sections reflow.
                    // panelTransition is cleared when the animation completes.
                    panelTransition = TransitionManager.StartTransition((lerp) =>
                   {
                       rectTransform.SetHeight(Mathf.Lerp(currentHeight, desiredHeight, (Single)lerp));
                       parentLayout.SetLayoutDirty();
                   },
                    new object[] { 0f, 1f },
                    duration, TransitionManager.TransitionSmooth, 1, 0f, () =>
                    {
                        panelTransition = null;
                    });
                }
            }
        }

        /// <summary>
        /// Subclass hooks, called before the height changes; both do nothing in this class.
        /// </summary>
        protected virtual void ShowPanel()
        {

        }

        protected virtual void HidePanel()
        {

        }

        public void ButtonEvent_ToggleComponentExpanded()
        {
            // Uses the default 0.5-second animation.
            ExpandComponent(!viewComponentExpanded);
        }

        /// <summary>
        /// Subclasses load their controls from the filter and set the out flag; false makes the
        /// base class hide the section.
        /// </summary>
        protected abstract void ApplyFilterPreset(RaceData currentRaceData, FilterFormData filter, out Boolean doesFilterComponentApplyToRace);

        /// <summary>
        /// Subclasses write their current values into the filter. Only FilterUpdateCallback calls
        /// this.
        /// </summary>
        protected abstract void ApplyToFormFilterData(FilterFormData filterData);
    }
}
