// Stand-in for Unity: Graphic and MaskableGraphic, UI elements that keep their colour (nothing is drawn), and the raycaster and mask beside them.
using UnityEngine.EventSystems;
namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        [SerializeField] protected Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;

        public virtual Color color { get => m_Color; set { m_Color = value; SetAllDirty(); } }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public RectTransform rectTransform => transform as RectTransform;
        public virtual void SetAllDirty() { }
    }

    public class MaskableGraphic : Graphic { }

    public class GraphicRaycaster : UIBehaviour { }

    public class RectMask2D : UIBehaviour { }
}
