/*
 * Only holds a serialised RectTransform reference and adds no behaviour of its own.
 */
using UnityEngine;

namespace Briteto.VELNETIX
{
    public class CanvasContent : BritetoBehaviour
    {
        #region serialised fields
        [SerializeField]
        private RectTransform CanvasContentTranform;

        #endregion
    }
}
