// Stand-in for Unity: EventSystem, which keeps the selected GameObject and tells it when it is selected or deselected.
using System.Collections.Generic;
namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        public static EventSystem current => systems.Count > 0 ? systems[0] : null;

        GameObject selected;
        bool selecting;

        public GameObject currentSelectedGameObject => selected;
        public bool alreadySelecting => selecting;

        protected override void OnEnable() { base.OnEnable(); systems.Add(this); }
        protected override void OnDisable() { systems.Remove(this); base.OnDisable(); }

        public void SetSelectedGameObject(GameObject selectedObject)
        {
            // A nested call while selecting returns silently here; Unity logs an error for it
            // before returning.
            if (selecting || selectedObject == selected) return;
            selecting = true;
            try
            {
                var data = new BaseEventData(this);
                if (selected != null)
                    foreach (var c in selected.GetComponents<Component>())
                        if (c is IDeselectHandler h) h.OnDeselect(data);
                selected = selectedObject;
                if (selected != null)
                    foreach (var c in selected.GetComponents<Component>())
                        if (c is ISelectHandler h) h.OnSelect(data);
            }
            finally { selecting = false; }
        }
    }
}
