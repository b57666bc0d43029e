/*
 * Header button that passes the element's ItemData to listeners through OnClick and shows this
 * column's sort state. SetActiveSortColumn colours the background and label and shows at most one
 * of the ascending and descending arrows. SetButtonColor lets subclasses replace the background
 * colours, then reapplies the stored active flag.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Briteto.Spreadsheet
{
    /// <summary>
    /// Simple component that handles sending information back to the Spreadsheet when user input event on the button is received.
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class SpreadsheetComponentElementButton : SpreadsheetComponentElement
    {
        [System.Serializable]
        public class ItemDataUnityEvent : UnityEvent<SpreadsheetItemData> { }

        public Button Button { get; private set; }

        public ItemDataUnityEvent OnClick = new ItemDataUnityEvent();

        [SerializeField]
        private Color textActiveColor = Color.white;
        [SerializeField]
        private Color textInactiveColor = Color.black;
        [SerializeField]
        private Color activeColor;

        [SerializeField]
        private Image sortAscendingImage;
        [SerializeField]
        private Image sortDescendingImage;
        private Color defaultColor;

        private bool isActive;

        protected override void Awake()
        {
            base.Awake();

            Button = GetComponent<Button>();
            // The lambda reads ItemData at click time, not at registration, so listeners receive
            // whatever data was assigned after Awake.
            Button.onClick.AddListener(() => OnClick.Invoke(ItemData));
			
			// Both arrows start hidden until SetActiveSortColumn marks this column as sorted.
			if (sortAscendingImage != null) 
			{
				sortAscendingImage.enabled = false;
			}
			
			if (sortDescendingImage != null) 
			{
				sortDescendingImage.enabled = false;
			}

            if (null != Button.targetGraphic)
            {
                // The inspector colour of the target graphic becomes the inactive background
                // colour.
                defaultColor = Button.targetGraphic.color;
            }
        }

        protected void SetButtonColor(Color defaultColor, Color activeColor)
        {
            this.defaultColor = defaultColor;
            this.activeColor = activeColor;

            // Only the active flag is stored, not the direction, so this call uses the default asc
            // = true and an active column shows the ascending arrow.
            SetActiveSortColumn(isActive);
        }

        public void SetActiveSortColumn(bool isActive, bool asc = true)
        {
            this.isActive = isActive;

            if (null != Button.targetGraphic)
            {
                Button.targetGraphic.color = isActive ? activeColor : defaultColor;
            }

            if (sortAscendingImage != null)
            {
                // Example: isActive true and asc false shows only the descending arrow, while
                // isActive false hides both arrows.
                sortAscendingImage.enabled = isActive && asc;
            }

            if (sortDescendingImage != null)
            {
                sortDescendingImage.enabled = isActive && !asc;
            }

            if (Text != null)
            {
                Text.TextComponent.color = isActive ? textActiveColor : textInactiveColor;
            }
        }
    }
}
