// Stand-in for Unity: the data passed to UI event handlers.
using System.Collections.Generic;
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Only hovered, pointerPress and delta remain of Unity's pointer fields.
    /// </summary>
    public class BaseEventData
    {
        protected readonly EventSystem eventSystem;
        public BaseEventData(EventSystem eventSystem) { this.eventSystem = eventSystem; }
    }

    public class PointerEventData : BaseEventData
    {
        public List<GameObject> hovered = new List<GameObject>();
        public GameObject pointerPress { get; set; }
        public Vector2 delta { get; set; }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }
}
