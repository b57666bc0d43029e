/*
 * Defines one cell of a SpreadsheetComponent row: a LayoutElement that keeps its column's item
 * data and sets its own size, text and image. Sizes follow the LayoutElement convention, where a
 * negative min or preferred size means unset, so the setters skip negative input. A background
 * flash runs through TransitionManager and can be stopped at any time.
 */
using Briteto;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Networking;
using Briteto.ContentLibrary;

namespace Briteto.Spreadsheet {
    public class SpreadsheetComponentElement : LayoutElement {
        [SerializeField]
        private SpreadsheetComponent mySpreadsheetComponent = null;

        /// <summary>
        /// Assigned by the owning component during population and again on each content update.
        /// </summary>
        public SpreadsheetItemData ItemData { get; set; }

        public bool Initialised { get; set; }

        [SerializeField]
        private float defaultFontSize = 36;

        [SerializeField]
        private Image Image = null;

        [SerializeField]
        private CanvasGroup flashCanvasGroup = null;

        [SerializeField]
        private Image flashColorImage = null;

        /// <summary>
        /// Set by the owning component when this element came from its precreated pool instead of
        /// the prefab.
        /// </summary>
        public bool CustomElement = false;

        [HideInInspector]
        public Briteto.ContentLibrary.UIModule.BritetoTextMeshProAddOn Text;

        public Color DefaultTextColor { get; private set; }
        /// <summary>
        /// Stores the text's starting colour as DefaultTextColor and hides the flash overlay.
        /// </summary>
        protected override void Awake() {
            base.Awake();

            if (null != Text) {
                Color textColour = Text.TextComponent.color;
                DefaultTextColor = textColour;
            }

            if (flashCanvasGroup != null) flashCanvasGroup.alpha = 0.0f;
        }

        /// <summary>
        /// Set the parent spreadsheet component.
        /// </summary>
        /// <param name="newSpreadsheetComponent"></param>
        public void SetSpreadsheetComponent(SpreadsheetComponent newSpreadsheetComponent) { mySpreadsheetComponent = newSpreadsheetComponent; }

        /// <summary>
        /// Get the parent spreadsheet component.
        /// </summary>
        public SpreadsheetComponent GetSpreadsheetComponent() { return (mySpreadsheetComponent); }

        /// <summary>
        /// Get a vector2 of the minWidth and minHeight.  (-1, -1) is returned if the LayoutElement has no minWidth/minHeight.
        /// </summary>
        /// <returns>Returns a vector2 containing the result.</returns>
        public Vector2 GetMinSize() {
            Vector2 returnValue = -Vector2.one;

            if (0f <= minWidth) { returnValue.x = minWidth; }
            if (0f <= minHeight) { returnValue.y = minHeight; }

            return (returnValue);
        }

        /// <summary>
        /// Resize this component to its minimum size, falling back to the provided default size.
        /// </summary>
        /// <param name="defaultMinSize"></param>
        public void Resize(Vector2 defaultMinSize) {
            RectTransform rectTransform = (transform as RectTransform);
            Vector2 sizeDelta = rectTransform.sizeDelta;

            if (0f <= minWidth) {
                sizeDelta.x = minWidth;
            }
            else if (0f <= defaultMinSize.x) {
                sizeDelta.x = defaultMinSize.x;
            }

            if (0f <= minHeight) {
                sizeDelta.y = minHeight;
            }
            else if (0f <= defaultMinSize.y) {
                sizeDelta.y = defaultMinSize.y;
            }

            rectTransform.sizeDelta = sizeDelta;
        }

        public void SetMinimumSize(Vector2 size) {
            // Negative input leaves the current value, so a (-1, 50) size changes only the height.
            if (0f <= size.x) { minWidth = size.x; }
            if (0f <= size.y) { minHeight = size.y; }
        }

        public void SetPreferredSize(Vector2 size) {
            if (0f <= size.x) { preferredWidth = size.x; }
            if (0f <= size.y) { preferredHeight = size.y; }
        }

        /// <summary>
        /// ShouldLocalise is written only when it differs, and the font size is reset to
        /// defaultFontSize on every call.
        /// </summary>
        public void SetText(string text, bool shouldLocalise) {
            if (null != Text) {
                if (shouldLocalise != Text.ShouldLocalise) Text.ShouldLocalise = shouldLocalise;
                Text.SetText(text, false);
                Text.TextComponent.fontSize = defaultFontSize;
            }
        }

        public void SetImage(Sprite sprite) {
            if (null != Image) {
                Image.sprite = sprite;
                // The Image is disabled when the sprite is null; an enabled Image with no sprite
                // would draw a solid rectangle.
                Image.enabled = (null != sprite);
            }
        }

        public void SetTextHorizonalAlignment(DataTypes.UI.HorizontalAlignment alignment) {
        }

        private Coroutine flashRoutine = null;

        /// <summary>
        /// The overlay is reset to transparent only when a flash is still running.
        /// </summary>
        public void StopBackgroundFlash() {
            if (null != flashRoutine) {
                TransitionManager.StopTransition(flashRoutine);
                if (flashCanvasGroup) flashCanvasGroup.alpha = 0.0f;
            }
        }

        /// <summary>
        /// Restarts the flash from the beginning. The transition sets the overlay alpha through the
        /// values 1, 1, 0 over 1.5 seconds, and its completion callback clears flashRoutine.
        /// </summary>
        public void StartBackgroundFlash(Color flashColor) {
            StopBackgroundFlash();

            // Make sure the text is displayed full alpha
            GraphicExtensions.SetAlpha(Text.TextComponent, 1.0f);
            flashColorImage.color = flashColor;

            if (flashCanvasGroup) {
                flashRoutine = TransitionManager.StartTransition((alpha) => { flashCanvasGroup.alpha = (float)alpha; }, new object[] { 1f, 1f, 0f }, 1.5f,
                    TransitionManager.TransitionSmooth, 1, 0f, () => { flashRoutine = null; });
            }
        }
    }
}
