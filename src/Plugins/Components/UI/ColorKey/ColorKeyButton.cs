/*
 * A legend entry that pairs a colour swatch with a text label. SetKeyData sets both, passing the
 * format arguments on to the label's SetText.
 */
using Briteto.ContentLibrary;
using Briteto.ContentLibrary.UIModule;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
    public class ColorKeyButton : BritetoBehaviour
    {
        #region scene objects

        [SerializeField]
        private BritetoTextMeshProAddOn keyText; // the string for the text object

        [SerializeField]
        private Image colorKey; // the colour of the key object

        #endregion

        #region public methods


        /// <summary>
        /// Both serialised references must be assigned before this is called.
        /// </summary>
        public void SetKeyData(string keyString, Color keyColor, params string[] keyStringArgs)
        {
            colorKey.color = keyColor;

            keyText.SetText(keyString, keyStringArgs);
        }

        #endregion
    }
}
