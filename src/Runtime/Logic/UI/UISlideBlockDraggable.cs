using UnityEngine;
using UnityEngine.EventSystems;

namespace Briteto.VELNETIX
{
    /// <summary>
    /// A slide block the user can drag back down: let go past the close fraction it closes (as its close button would), else it slides open again.
    /// </summary>
    public class UISlideBlockDraggable : UISlideBlock, IDragHandler, IEndDragHandler
    {
        [Header( "Dragging" )]
        [SerializeField, Range( 0f, 1f )]
        private float closeDragFraction = 0.25f;

        public void OnDrag( PointerEventData eventData )
        {
            if ( IsOpen )
            {
                StopSlide();

                float height = Mathf.Max( content.rect.height > 0f ? content.rect.height : Screen.height, 1f );
                SetSlide( Mathf.Clamp01( SlideAmount + eventData.delta.y / height ) );
            }
        }

        public void OnEndDrag( PointerEventData eventData )
        {
            if ( IsOpen )
            {
                if ( SlideAmount < 1f - closeDragFraction )
                {
                    OnCloseButtonClicked();
                }
                else
                {
                    Slide( 1f );
                }
            }
        }
    }
}
