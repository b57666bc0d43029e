namespace Briteto.VELNETIX
{
    using UnityEngine;

    /// <summary>
    /// An item of an AccordionGroup: a header that stays shown and a content object that expands and collapses.
    /// </summary>
    public class AccordionContent : BritetoBehaviour
    {
        [SerializeField, Header("Accordion")]
        private GameObject contentObject;

        /// <summary>
        /// The group currently holding this item, null when it is in none.
        /// </summary>
        public AccordionGroup AccordianGroup { get; set; }

        public void ExpandContentInstant()
        {
            this.contentObject.SetActive(true);
        }

        public void CollapseContentInstant()
        {
            this.contentObject.SetActive(false);
        }

        /// <summary>
        /// The value the group orders its items by (strings, numbers and dates compare as themselves).
        /// </summary>
        public virtual object GetSortingValue()
        {
            return base.name;
        }
    }
}
