/*
 * Keeps a list of AccordionContent items, parents each one under this transform and, when asked,
 * sorts the list and copies that order onto the sibling order so the layout shows it. An item
 * belongs to at most one group: adding it here takes it out of its previous group first. Sorting
 * uses each item's GetSortingValue and the direction last given to ToggleSortOrder, which is
 * ascending until then.
 */
namespace Briteto.VELNETIX
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Holds AccordionContent items as its children, ordered by their sorting value.
    /// </summary>
    public class AccordionGroup : BritetoBehaviour
    {
        private List<AccordionContent> items = new List<AccordionContent>();

        private bool sortAscending = true;

        public void AddAccordionItem(AccordionContent item, bool sortItems)
        {
            // Leaving the old group with hideItem false keeps the item active, since it is shown
            // again here right after.
            if (item.AccordianGroup != null && item.AccordianGroup != this)
            {
                item.AccordianGroup.RemoveAccordionItem(item, false);
            }

            // Adding an item twice does not duplicate it. It is still reparented and, if asked,
            // resorted.
            if (!this.items.Contains(item))
            {
                this.items.Add(item);
            }

            item.AccordianGroup = this;
            // With worldPositionStays false the item keeps its local position, rotation and scale
            // under this group.
            item.transform.SetParent(base.transform, false);
            item.gameObject.SetActive(true);

            if (sortItems)
            {
                this.SortItems();
            }
        }

        public void RemoveAccordionItem(AccordionContent item, bool hideItem = true)
        {
            // Only an item that is in this group is detached, so removing an item from the wrong
            // group does not clear the group it does belong to.
            if (this.items.Remove(item))
            {
                item.AccordianGroup = null;
                if (hideItem)
                {
                    item.gameObject.SetActive(false);
                }
            }
        }

        public void ToggleSortOrder(bool ascending)
        {
            this.sortAscending = ascending;
            this.SortItems();
        }

        public void OpenAllContent()
        {
            for (int i = 0; i < this.items.Count; i++)
            {
                this.items[i].ExpandContentInstant();
            }
        }

        public void CloseAllContent()
        {
            for (int i = 0; i < this.items.Count; i++)
            {
                this.items[i].CollapseContentInstant();
            }
        }

        private void SortItems()
        {
            int direction = this.sortAscending ? 1 : -1;
            // direction flips the comparer's sign. With values "A" and "B", ascending gives A then
            // B and descending gives B then A. Comparer.Default needs both values to be comparable
            // with each other.
            this.items.Sort((a, b) => direction * Comparer.Default.Compare(a.GetSortingValue(), b.GetSortingValue()));

            for (int i = 0; i < this.items.Count; i++)
            {
                // Moving each item to last place, in list order, leaves the children in sorted
                // order.
                this.items[i].transform.SetAsLastSibling();
            }
        }
    }
}
