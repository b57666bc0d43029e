using Briteto.ContentLibrary;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
    public class ColorBlockSchemeButton : Button
    {
        // a Unity UI Image component, where the color of this
        // component is manipulated to change appearance based on selectable state
        [SerializeField]
        protected Image targetGraphicColor;

        // if empty, will look in this game object,
        // to be used by this ui graphic
        public ColorBlockSchemes ColorSchemes;

        private string colorSchemeName = "Default";

        private Coroutine transitionCoroutine;

        protected override void Start()
        {
            base.Start();

            if(null == targetGraphicColor)
            {
                targetGraphicColor = image;
            }

            if(null == targetGraphicColor)
            {
                Debug.LogWarning(string.Format("UIButton {0} has no target graphic for color scheme.", name), gameObject);
            }

            if(null == ColorSchemes)
            {
                // should find the component in this gameobject, because many prefabs
                // were set up with this behaviour assuming color schemes will be presented
                ColorSchemes = GetComponent<ColorBlockSchemes>();
            }

            if(null == ColorSchemes)
            {
                Debug.LogWarning(string.Format("UIButton {0} has no Color Schemes.", name), gameObject);
            }
        }

        public void SetColorScheme(string name, bool instant = false)
        {
            colorSchemeName = name;

            // get the new set of color for this color scheme
            colors = ColorSchemes.GetColorScheme(colorSchemeName);

            // apply the color for the current state
            ApplyColorScheme(interactable ? currentSelectionState : SelectionState.Disabled, instant);
        }

        #region Selectable overrides
        protected override void DoStateTransition(SelectionState state, bool instant)
        {
            ApplyColorScheme(state, instant);

            base.DoStateTransition(state, instant);
        }
        #endregion

        private void ApplyColorScheme(SelectionState state, bool instant)
        {
            if(null != targetGraphicColor && null != ColorSchemes)
            {
                Color newColor = targetGraphicColor.color;
                switch(state)
                {
                    case SelectionState.Normal: newColor = colors.normalColor; break;
                    case SelectionState.Highlighted: newColor = colors.highlightedColor; break;
                    case SelectionState.Pressed: newColor = colors.pressedColor; break;
                    case SelectionState.Disabled: newColor = colors.disabledColor; break;
                }

                // stop any colour transition taking place
                if(transitionCoroutine != null)
                {
                    TransitionManager.StopTransition(transitionCoroutine);
                    transitionCoroutine = null;
                }

                // NOTE: fadeDuration being greater than zero will be used to trigger the color
                // transition for the selection state.
                if(instant || 0f >= colors.fadeDuration)
                {
                    // change color instantly
                    targetGraphicColor.color = newColor;
                }
                else
                {
                    // change color over duration
                    transitionCoroutine = TransitionManager.StartTransition(
                        (value) => { targetGraphicColor.color = (Color)value; },
                        new object[] { targetGraphicColor.color, newColor },
                        colors.fadeDuration, TransitionManager.TransitionSmooth);
                }
            }
        }
    }

}
