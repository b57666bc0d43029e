/*
 * Builds a toggle for each spreadsheet column whose visibility can change. Each toggle's on-state
 * and shown-state are kept in step with the column data. When the user flips a toggle, the change
 * is written to the column and the spreadsheet refreshes its columns. Initialise rebuilds the
 * toggles only for a new spreadsheet or when none exist; otherwise it just syncs them.
 */
using System.Collections.Generic;
using Briteto.ContentLibrary.UIModule;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto.Spreadsheet
{
    /// <summary>
    /// The column list of a spreadsheet's configuration: one toggle a column whose visibility the user may change.
    /// </summary>
    public class ListViewCategories : MonoBehaviour
    {
        [SerializeField]
        private Toggle categoryTogglePrefab = null;

        [SerializeField]
        private Transform categoryParent = null;

        /// <summary>
        /// Pairs each column with its toggle, so refreshes and callbacks reach both without
        /// searching.
        /// </summary>
        private readonly List<KeyValuePair<SpreadsheetItemData, Toggle>> categories = new List<KeyValuePair<SpreadsheetItemData, Toggle>>();
        private Spreadsheet spreadsheet;

        public void Initialise(Spreadsheet spreadsheet)
        {
            // Reopening for the same spreadsheet keeps the existing toggles and only syncs their
            // state.
            if (this.spreadsheet == spreadsheet && categories.Count > 0)
            {
                RefreshCategoryVisibility();
                return;
            }

            this.spreadsheet = spreadsheet;
            for (int i = 0; i < categories.Count; i++)
            {
                Destroy(categories[i].Value.gameObject);
            }
            categories.Clear();

            SpreadsheetItemData[] itemData = spreadsheet.ItemData;
            for (int i = 0; itemData != null && i < itemData.Length; i++)
            {
                SpreadsheetItemData item = itemData[i];
                // A column that can't change visibility gets no toggle at all, not a hidden one.
                if (!item.CanChangeVisibility)
                {
                    continue;
                }

                Toggle toggle = categoryTogglePrefab.InstantiatePrefab(categoryParent);
                toggle.name = item.FullName;
                BritetoTextMeshProAddOn label = toggle.GetComponentInChildren<BritetoTextMeshProAddOn>(true);
                if (label != null)
                {
                    label.SetText(item.LongName, true);
                }

                // Setting without notify keeps SetCategoryVisible from running while the state is
                // loaded from the data.
                toggle.SetIsOnWithoutNotify(item.VisibleData);
                toggle.onValueChanged.AddListener(visible => SetCategoryVisible(item, visible));
                categories.Add(new KeyValuePair<SpreadsheetItemData, Toggle>(item, toggle));
            }

            RefreshCategoryVisibility();
        }

        /// <summary>
        /// Shows the toggles of the columns the current race has data for, each on when its column is shown.
        /// </summary>
        public void RefreshCategoryVisibility()
        {
            for (int i = 0; i < categories.Count; i++)
            {
                SpreadsheetItemData item = categories[i].Key;
                Toggle toggle = categories[i].Value;
                // A toggle shows only if its column's VisibleCategory is set and the column is not
                // Excluded by the race's data flags.
                toggle.gameObject.SetActive(item.VisibleCategory && !item.Excluded);
                toggle.SetIsOnWithoutNotify(item.VisibleData);
            }
        }

        private void SetCategoryVisible(SpreadsheetItemData item, bool visible)
        {
            item.VisibleData = visible;
            if (spreadsheet != null)
            {
                spreadsheet.RefreshCategoryVisibility();
            }
        }
    }
}
