/*
 * Draws a nested Canvas just above its nearest parent Canvas by copying that parent's sorting
 * layer and offsetting its sorting order, and lets callers switch its UI input on or off. Start
 * fills unset references from this GameObject, finds the parent, then applies the order.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
  /// <summary>
  /// Helper class to make it easier to add prefabbed content to any
  /// screen.
  /// </summary>
  [ExecuteInEditMode]
  [RequireComponent( typeof( Canvas ) )]
  [RequireComponent( typeof( GraphicRaycaster ) )]
  public class CanvasPopup : BritetoBehaviour
  {
    #region Implementation

    [SerializeField]
    Canvas canvas;

    [SerializeField]
    GraphicRaycaster raycaster;

    [SerializeField]
    int sortOrderAdjustment = 1;

    Canvas parentCanvas;

    private void Start()
    {
      if (canvas == null)
      {
        canvas = GetComponent<Canvas>();
      }

      if (raycaster == null )
      {
        raycaster = GetComponent<GraphicRaycaster>();
      }

      FindParentCanvas();
      UpdateSortOrder();
    }

    [ContextMenu("Refresh Parent Canvas")]
    void FindParentCanvas()
    {
      // Searching from the parent skips this object's own Canvas.
      if( !canvas.isRootCanvas )
        parentCanvas = transform.parent.GetComponentInParent<Canvas>();
    }

    [ContextMenu("Refresh Canvas Sort Order")]
    void UpdateSortOrder()
    {
      if (!canvas.isRootCanvas && parentCanvas != null)
      {
        canvas.overrideSorting = true;
        canvas.sortingLayerID = parentCanvas.sortingLayerID;
        // For example, a parent order of 5 with the default adjustment of 1 gives 6.
        canvas.sortingOrder = parentCanvas.sortingOrder + sortOrderAdjustment;
      }
    }


    public void Enable()
    {
      // Only input is toggled; the canvas stays visible.
      raycaster.enabled = true;
    }

    public void Disable()
    {
      raycaster.enabled = false;
    }


    #endregion

  }
}
