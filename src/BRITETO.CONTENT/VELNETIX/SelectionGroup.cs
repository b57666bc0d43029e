using UnityEngine;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
    /// <summary>
    /// A group of buttons of which the last clicked one is shown selected (through a ToggleButtonGraphic holding one
    /// element a button); ResetToDefault selects the graphic's default button again.
    /// </summary>
    public class SelectionGroup : MonoBehaviour
    {
        [SerializeField]
        private ToggleButtonGraphic buttonGraphic = null;

        [SerializeField]
        private Button[] buttons = null;

        private void Awake()
        {
            for (int i = 0; i < buttons.Length; i++)
            {
                int index = i;
                buttons[i].onClick.AddListener(() => buttonGraphic.SetButtonActive(index));
            }
        }

        public void ResetToDefault()
        {
            buttonGraphic.SetDefaultButtonActive();
        }
    }
}
