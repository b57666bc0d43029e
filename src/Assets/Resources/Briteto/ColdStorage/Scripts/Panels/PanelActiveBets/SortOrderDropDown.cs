/*
 * Turns a sort-mode drop down and an order toggle into one event that carries the selected option
 * index and the ascending or descending order. The event is raised whenever either of them
 * changes, and the order starts ascending.
 */
namespace Briteto.VELNETIX
{
    using System;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;

    /// <summary>
    /// Sort mode drop down of a list; its sort order is passed to the list's sort callback (see PanelActiveBets).
    /// </summary>
    public class SortOrderDropDown : MonoBehaviour
    {
        public enum SortOrder
        {
            Asc,
            Desc
        }

        [Serializable]
        public class SortModeChangedEvent : UnityEvent<int, SortOrder> { }

        [SerializeField]
        private Dropdown sortModeDropdown;

        [SerializeField]
        private SortModeChangedEvent onSortModeChanged = new SortModeChangedEvent();

        private SortOrder sortOrder = SortOrder.Asc;

        private void Awake()
        {
            // The order passed is the one current at the time of the change, so changing the mode
            // keeps the direction.
            this.sortModeDropdown.onValueChanged.AddListener(sortMode => this.onSortModeChanged.Invoke(sortMode, this.sortOrder));
        }

        public void ToggleSortOrder_OnClick()
        {
            this.sortOrder = this.sortOrder == SortOrder.Asc ? SortOrder.Desc : SortOrder.Asc;
            // Raised with the current drop down index so listeners re-sort by the same mode in the
            // new direction.
            this.onSortModeChanged.Invoke(this.sortModeDropdown.value, this.sortOrder);
        }
    }
}
