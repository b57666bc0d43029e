/*
 * Builds a name-to-ColorBlock lookup from the inspector list of schemes each time the component is
 * enabled, and serves it to buttons and graphics. Unknown or empty names fall back to the scheme
 * named "Default".
 */
using System;
using System.Collections.Generic;
using Briteto.ContentLibrary;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
    public class ColorBlockSchemes : MonoBehaviour
    {
        public enum SelectionState
        {
            Normal,
            Disabled = 3
        }

        public List<ColorBlockScheme> ColorSchemes;

        private Dictionary<string, ColorBlock> colorBlocks;


#region Unity Functions
        void OnEnable()
        {
            if(colorBlocks == null)
            {
                colorBlocks = new Dictionary<string, ColorBlock>();
            }
            else
            {
                colorBlocks.Clear();
            }

            // Each ColorBlock is read at enable time. Inspector edits made afterwards take effect
            // only once the component is disabled and enabled again.
            int schemesCount = ColorSchemes.Count;
            for(int i = 0; i < schemesCount; ++i)
            {
                // Dictionary.Add throws on a repeated Name, so each scheme name must be unique.
                colorBlocks.Add(ColorSchemes[i].Name, ColorSchemes[i].ColorBlock);
            }
        }

#endregion

        public ColorBlock GetColorScheme(string name)
        {
            if(colorBlocks != null)
            {
                if(!String.IsNullOrEmpty(name) && colorBlocks.ContainsKey(name))
                {
                    return colorBlocks[name];
                }
                else
                {
                    // Throws KeyNotFoundException if no scheme is named "Default".
                    return colorBlocks["Default"];
                }
            }

            // Before the first OnEnable there is no lookup, so a default ColorBlock with all-zero
            // colours is returned.
            return new ColorBlock();
        }

        /// <summary>
        /// Picks the normal or disabled colour from the named scheme. A duration of zero or less
        /// sets the colour at once and returns null; otherwise the method returns the running
        /// transition so the caller can stop it.
        /// </summary>
        public Coroutine SetGraphicColor(Graphic graphic, bool interactable, float transitionDuration = 0.1f, string colorSchemeName = null)
        {
            if(null != graphic)
            {
                ColorBlock colorBlock = GetColorScheme(colorSchemeName);
                Color newColor = interactable ? colorBlock.normalColor : colorBlock.disabledColor;

                // NOTE: transitionDuration being greater than zero will be used to trigger the color
                // transition.
                if(transitionDuration <= 0f)
                {
                    // change color instantly
                    graphic.color = newColor;
                }
                else
                {
                    // change color over duration
                    return TransitionManager.StartTransition(
                        (value) => { graphic.color = (Color)value; },
                        new object[] { graphic.color, newColor },
                        transitionDuration, TransitionManager.TransitionSmooth);
                }
            }
            return null;
        }

    }

}
