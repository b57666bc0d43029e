using System;
using Briteto.ContentLibrary;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
    [Serializable]
    public class ColorBlockScheme
    {
        public bool Open; // drawer state control in UI
        public string Name;

        // color block details
        public Color Normal = Color.white;
        public Color Highlighted = Color.white;
        public Color Pressed = new Color(200f / 255f, 200f / 255f, 200f / 255f, 1f);
        public Color Disabled = new Color(200f / 255f, 200f / 255f, 200f / 255f, 0.5f);

        // color block instance that is being built up in the inspector
        // if accessed via ColorBlock property, it will be updated with the current inspector values
        private ColorBlock colorBlock;

        public ColorBlock ColorBlock
        {
            get
            {
                colorBlock.normalColor = Normal;
                // highlighted is used for Default state
                colorBlock.highlightedColor = Highlighted;
                colorBlock.pressedColor = Pressed;
                colorBlock.disabledColor = Disabled;

                return colorBlock;
            }
        }

        public ColorBlockScheme(string name = "")
        {
            this.Open = true;
            this.Name = name;
        }
    }

}
