/*
 * Drives a single grid cell that carries RaceHorse data: callers set its text, background color
 * and widths, toggle its button, and can hide it when its text is empty. The serialized scene
 * references must be assigned in the editor, since each method uses one of them without a null
 * check.
 */
namespace Briteto.VELNETIX
{
    using Briteto.ContentLibrary;
    using Briteto.ContentLibrary.UIModule;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    public class UIFormGridRace : MonoBehaviour
    {
        public RaceHorse Horse { get; set; }
        public int FormIndex { get; set; }
        public bool isRest { get; set; }
        public int daysSinceLastRun { get; set; }

        [HeaderAttribute("Scene Objects")]
        [SerializeField]
        private Button buttonBG = null;

        [SerializeField]
        private Image imageBG = null;

        [SerializeField]
        private LayoutElement layoutElement = null;

        [SerializeField]
        private BritetoTextMeshProAddOn text = null;

        public void UpdateText(string text)
        {
            this.text.SetText(text, false);
        }

        public void UpdateBGColor(Color color)
        {
            imageBG.color = color;
            // The text color follows the new background through the brightness helper, with 0.5
            // passed in, so changing color through this method keeps text and background in step.
            this.text.TextComponent.color = color.GetForgroundColorByBackgroundBrightness(0.5f);
        }

        public void UpdateLayout(float minWidth, float preferredWidth)
        {
            layoutElement.minWidth = minWidth;
            layoutElement.preferredWidth = preferredWidth;
        }

        public void SetButtonInteractable(bool interactable)
        {
            buttonBG.interactable = interactable;
        }

        public bool IsShortBreak()
        {
            // A cell given an empty string through UpdateText reports true here.
            return this.text.TextComponent.text == "";
        }

        public void ChangeToSummary()
        {
            // Uses the same empty-text test as IsShortBreak; cells with any text stay visible, and
            // nothing in this class reactivates a hidden cell.
            if(this.text.TextComponent.text == "")
            {
                this.gameObject.SetActive(false);
            }
        }
    }
}
