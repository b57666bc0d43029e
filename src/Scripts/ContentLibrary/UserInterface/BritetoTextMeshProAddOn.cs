/*
 * Declares a serializable TMP sprite asset type in the UI namespace.
 */
using TMPro;

namespace Briteto.ContentLibrary.UIModule
{
    [System.Serializable]
    public class BritetoTextMeshProSpriteAsset : TMP_SpriteAsset { }
}
