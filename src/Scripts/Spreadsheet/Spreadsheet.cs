/*
 * Keeps an observable list of row items and one reusable row component per item, and re-sorts and
 * redraws the rows when the data, the sort column or visibility changes. Initialise builds the
 * columns from the data type's template plus any extras. A coroutine then builds the header, hooks
 * up its sort buttons and discards old rows before marking the sheet initialised. Any DataSource
 * change marks the rows dirty and LateUpdate redraws them, so many edits in one frame cost one
 * refresh. RefreshContent waits while the sheet is uninitialised or inactive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UIWidgets;
using UnityEngine;

namespace Briteto.Spreadsheet
{
    /// <summary>
    /// A grid of ISpreadsheetData rows: a header component shows the columns (the data type's [ItemName] properties) and
    /// sorts the rows when a column button is clicked; each item of the DataSource is shown by one SpreadsheetComponent row.
    /// </summary>
    public class Spreadsheet : MonoBehaviour
    {
        [SerializeField]
        private SpreadsheetComponent headerComponent = null;

        [SerializeField]
        private SpreadsheetComponent componentPrefab = null;

        [SerializeField]
        private Transform componentParent = null;

        /// <summary>
        /// Row components are pooled: RefreshContent reuses them by index and only deactivates the
        /// extras, so the pool is emptied only by reinitialisation.
        /// </summary>
        private readonly List<SpreadsheetComponent> components = new List<SpreadsheetComponent>();
        private SpreadsheetConfigurationType configurationType;
        private SpreadsheetItemData sortColumn;
        private bool sortAscending = true;
        private bool showAllComponents = true;
        /// <summary>
        /// Set by any DataSource change or by a deferred RefreshContent; cleared once
        /// RefreshContent runs while initialised and active.
        /// </summary>
        private bool componentsDirty;
        /// <summary>
        /// Stored so that columns built by a later Initialise get the flags last passed to
        /// RefreshItemExclusion.
        /// </summary>
        private int exclusionFlags;

        public ObservableList<SpreadsheetItem> DataSource { get; private set; }

        public SpreadsheetItemData[] ItemData { get; private set; }

        public bool Initialised { get; private set; }

        /// <summary>
        /// DataSource exists from construction, so data can be added before Initialise; its change
        /// handler only marks the rows dirty.
        /// </summary>
        public Spreadsheet()
        {
            DataSource = new ObservableList<SpreadsheetItem>();
            DataSource.OnCollectionChange += () => componentsDirty = true;
        }

        /// <summary>
        /// Makes the columns of the data type T; the header is built over the next frames (Initialised then turns true).
        /// </summary>
        public void Initialise<T>(SpreadsheetConfigurationType configurationType, SpreadsheetItemData[] extraItemData = null) where T : ISpreadsheetData
        {
            this.configurationType = configurationType;
            // Template columns come first, then the extras in array order; a null extras array
            // adds nothing.
            ItemData = SpreadsheetItemDataTemplate.GetDataTemplate<T>().Concat(extraItemData ?? new SpreadsheetItemData[0]).ToArray();
            for (int i = 0; i < ItemData.Length; i++)
            {
                ItemData[i].CheckExclusionFlags(exclusionFlags);
            }
            Initialised = false;
            // The old sort column belonged to the old column set, so no sort applies until a
            // column is chosen.
            sortColumn = null;

            StartCoroutine(InitialiseCoroutine());

            var configurationScreen = ConfigurationScreen;
            if (configurationScreen != null)
            {
                configurationScreen.SetConfigData(this, configurationType);
            }
        }

        private IEnumerator InitialiseCoroutine()
        {
            headerComponent.SetSpreadsheet(this);
            // Waits for the header to finish initialising before its elements are searched for
            // sort buttons.
            yield return headerComponent.Initialise(this, ItemData);

            foreach (SpreadsheetComponentElement element in headerComponent.ComponentElements)
            {
                var button = element as SpreadsheetComponentElementButton;
                if (button != null)
                {
                    button.OnClick.AddListener(SortByColumn);
                }
            }

            // Old rows were built for the previous columns, so they are destroyed and
            // RefreshContent creates new ones.
            for (int i = 0; i < components.Count; i++)
            {
                Destroy(components[i].gameObject);
            }
            components.Clear();

            Initialised = true;
            RefreshSortHeader();
            RefreshContent();
        }

        public void ChangeData(ISpreadsheetData[] data, bool sortItems = false)
        {
            // Between BeginUpdate and EndUpdate the list holds back its change events, so the
            // clear and refill count as one change.
            DataSource.BeginUpdate();
            DataSource.Clear();
            if (data != null)
            {
                for (int i = 0; i < data.Length; i++)
                {
                    // Null entries are skipped, so there can be fewer rows than input items.
                    if (data[i] != null)
                    {
                        DataSource.Add(new SpreadsheetItem(data[i]));
                    }
                }
            }
            DataSource.EndUpdate();

            if (sortItems)
            {
                // Sorts only on request; otherwise the rows keep the input order.
                SortItems();
            }
        }

        public void AddData(ISpreadsheetData data)
        {
            DataSource.Add(new SpreadsheetItem(data));
        }

        public void RemoveData(SpreadsheetItem item)
        {
            if (item != null)
            {
                DataSource.Remove(item);
            }
        }

        public void RemoveData(ISpreadsheetData data)
        {
            RemoveData(DataSource.Find(x => x.Data == data));
        }

        public void Clear()
        {
            DataSource.Clear();
        }

        /// <summary>
        /// Sorts the rows again by the sort column (their values may have changed) and refreshes them.
        /// </summary>
        public void UpdateItems()
        {
            SortItems();
            RefreshContent();
        }

        /// <summary>
        /// Shows each item of the DataSource in its row, with the current values of its data.
        /// </summary>
        public void RefreshContent()
        {
            // If the header isn't ready or the object is inactive, the dirty flag stays set and
            // LateUpdate tries again on a later frame.
            componentsDirty = !Initialised || !gameObject.activeInHierarchy;
            if (componentsDirty)
            {
                return;
            }

            int count = DataSource.Count;
            for (int i = 0; i < count; i++)
            {
                // A row component is created only when the item count first goes past the pool
                // size.
                if (components.Count == i)
                {
                    SpreadsheetComponent newComponent = componentPrefab.InstantiatePrefab(componentParent);
                    newComponent.SetSpreadsheet(this);
                    newComponent.Initialise(this, ItemData);
                    components.Add(newComponent);
                }

                SpreadsheetComponent component = components[i];
                ISpreadsheetData data = DataSource[i].Data;
                // With showAllComponents off, only rows whose data is Selected stay active.
                component.gameObject.SetActive(showAllComponents || data.Selected);
                // Sibling order follows DataSource order, so a re-sort moves rows without
                // recreating them.
                component.transform.SetSiblingIndex(i);
                // The last argument is true only when this row now shows different data than
                // before, e.g. after a sort moved another item onto it.
                component.SetData(data, showAllComponents, component.ContentData != data);
            }

            // Pooled rows past the item count are hidden, not destroyed.
            for (int i = count; i < components.Count; i++)
            {
                components[i].gameObject.SetActive(false);
            }
        }

        public void RefreshCategoryVisibility()
        {
            if (!Initialised)
            {
                return;
            }

            headerComponent.RefreshCategoryVisibility();
            for (int i = 0; i < components.Count; i++)
            {
                components[i].RefreshCategoryVisibility();
            }
        }

        /// <summary>
        /// Hides the columns whose data the race does not have (RaceData.DataFlags).
        /// </summary>
        public void RefreshItemExclusion(int exclusionFlags)
        {
            this.exclusionFlags = exclusionFlags;
            if (ItemData == null)
            {
                return;
            }

            for (int i = 0; i < ItemData.Length; i++)
            {
                ItemData[i].CheckExclusionFlags(exclusionFlags);
            }
            RefreshCategoryVisibility();
        }

        /// <summary>
        /// Shows every row, or only the rows whose data is selected.
        /// </summary>
        public void ShowAllComponents(bool showAll)
        {
            showAllComponents = showAll;
            RefreshContent();
        }

        /// <summary>
        /// Makes this spreadsheet's columns the ones the spreadsheet configuration side tab shows.
        /// </summary>
        public void SetSpreadsheetActive()
        {
            var configurationScreen = ConfigurationScreen;
            if (configurationScreen != null)
            {
                configurationScreen.SetConfigData(this, configurationType);
                configurationScreen.SetActiveSpreadsheet(configurationType);
            }
        }

        public void SortByDefaultColumn()
        {
            // Picks the first column in ItemData order that can sort, is shown and is not
            // excluded. With none, sortColumn becomes null and SortItems does nothing.
            sortColumn = ItemData == null ? null : Array.Find(ItemData, x => x.CanSort && x.VisibleData && !x.Excluded);
            if (sortColumn != null)
            {
                sortAscending = sortColumn.SortAscendingDefault;
            }

            SortItems();
            RefreshSortHeader();
        }

        private void SortByColumn(SpreadsheetItemData column)
        {
            if (column == null || !column.CanSort)
            {
                return;
            }

            // Clicking the current column again flips the direction; a new column starts in its
            // own default direction.
            sortAscending = column == sortColumn ? !sortAscending : column.SortAscendingDefault;
            sortColumn = column;

            SortItems();
            RefreshSortHeader();
        }

        /// <summary>
        /// Orders the items by their sort priority, then by the sort column's value (items without one last).
        /// </summary>
        private void SortItems()
        {
            if (sortColumn == null || DataSource.Count < 2)
            {
                return;
            }

            SpreadsheetItemData column = sortColumn;
            int direction = sortAscending ? 1 : -1;
            // OrderBy and ThenBy sort stably, so items with equal priority and value keep their
            // current order. Priority always sorts ascending, whatever the direction.
            List<SpreadsheetItem> sorted = DataSource.OrderBy(x => x.Data.SortPriority).ThenBy(x => x.Data, Comparer<ISpreadsheetData>.Create((x, y) =>
            {
                object valueX = column.GetSortValue(x);
                object valueY = column.GetSortValue(y);
                if (valueX == null || valueY == null)
                {
                    // Missing values go last in both directions because direction isn't applied
                    // here: null against a value gives 1 - 0 = 1, and two nulls give 0.
                    return (valueX == null ? 1 : 0) - (valueY == null ? 1 : 0);
                }
                return direction * Comparer<object>.Default.Compare(valueX, valueY);
            })).ToList();

            // The new order is written back to DataSource as one batched change, which marks the
            // rows dirty for the next LateUpdate.
            DataSource.BeginUpdate();
            DataSource.Clear();
            for (int i = 0; i < sorted.Count; i++)
            {
                DataSource.Add(sorted[i]);
            }
            DataSource.EndUpdate();
        }

        private void RefreshSortHeader()
        {
            if (!Initialised)
            {
                return;
            }

            foreach (SpreadsheetComponentElement element in headerComponent.ComponentElements)
            {
                var button = element as SpreadsheetComponentElementButton;
                if (button != null)
                {
                    // Only the current sort column's button shows the active state and direction;
                    // every other button is cleared.
                    button.SetActiveSortColumn(element.ItemData == sortColumn, sortAscending);
                }
            }
        }

        private ScreenSpreadsheetConfiguration ConfigurationScreen
        {
            get
            {
                var screenManager = Singleton<BritetoScreenManager>.Instance;
                // Gives null when there is no screen manager, and callers then skip the
                // configuration step.
                return screenManager == null ? null : screenManager.GetScreen<ScreenSpreadsheetConfiguration>(VELNETIX.GameConstants.ScreenSpreadsheetConfiguration);
            }
        }

        private void LateUpdate()
        {
            if (componentsDirty)
            {
                // Runs once per frame at most, so several DataSource changes in one frame lead to
                // one redraw.
                RefreshContent();
            }
        }
    }
}
