// Stand-in for Unity: Selectable, the base of interactive UI elements: interactable, pointer and selection state, colours.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
        public Color pressedColor;
        public Color disabledColor;
        public float fadeDuration;
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        protected enum SelectionState { Normal, Highlighted, Pressed, Disabled }

        static readonly List<Selectable> enabledSelectables = new List<Selectable>();

        [SerializeField] bool m_Interactable = true;
        [SerializeField] Transition m_Transition = Transition.ColorTint;
        [SerializeField] ColorBlock m_Colors = new ColorBlock { normalColor = Color.white, highlightedColor = Color.white, pressedColor = Color.white, disabledColor = Color.white, fadeDuration = 0.1f };
        [SerializeField] Graphic m_TargetGraphic;

        bool isPointerInside, isPointerDown, hasSelection;

        public bool interactable { get => m_Interactable; set { if (m_Interactable == value) return; m_Interactable = value; UpdateState(false); } }
        public Transition transition { get => m_Transition; set => m_Transition = value; }
        public ColorBlock colors { get => m_Colors; set { m_Colors = value; UpdateState(false); } }
        public Graphic targetGraphic { get => m_TargetGraphic; set => m_TargetGraphic = value; }
        public Image image { get => m_TargetGraphic as Image; set => m_TargetGraphic = value; }
        public Animator animator => GetComponent<Animator>();

        protected SelectionState currentSelectionState =>
            !IsInteractable() ? SelectionState.Disabled : isPointerDown ? SelectionState.Pressed : hasSelection || isPointerInside ? SelectionState.Highlighted : SelectionState.Normal;

        // Interactable unless switched off here or on a CanvasGroup above it.
        public bool IsInteractable()
        {
            if (!m_Interactable) return false;
            // Every CanvasGroup above counts here; Unity stops at the first group that ignores
            // parent groups.
            foreach (var group in GetComponentsInParent<CanvasGroup>())
                if (!group.interactable) return false;
            return true;
        }

        protected override void OnEnable() { base.OnEnable(); enabledSelectables.Add(this); UpdateState(true); }
        protected override void OnDisable() { enabledSelectables.Remove(this); isPointerInside = isPointerDown = hasSelection = false; base.OnDisable(); }

        /// <summary>
        /// Empty here, so no tint, sprite or animation follows the state; Unity applies the
        /// transition chosen in transition.
        /// </summary>
        protected virtual void DoStateTransition(SelectionState state, bool instant) { }

        void UpdateState(bool instant) { if (gameObject.activeInHierarchy) DoStateTransition(currentSelectionState, instant); }

        public virtual void Select()
        {
            var system = EventSystem.current;
            if (system != null && !system.alreadySelecting) system.SetSelectedGameObject(gameObject);
        }

        // The nearest interactable selectable below this one (automatic navigation).
        public Selectable FindSelectableOnDown()
        {
            Vector3 position = transform.position;
            Selectable best = null;
            float bestScore = 0f;
            foreach (var s in enabledSelectables)
            {
                if (s == this || !s.IsInteractable()) continue;
                Vector3 offset = s.transform.position - position;
                float along = -offset.y;
                if (along <= 0f) continue;
                // Scores each candidate by distance downward over squared distance, centre to
                // centre: 2 below and 0 across gives 0.5, 2 below and 2 across 0.25; Unity starts
                // from this rect's edge and follows explicit navigation.
                float score = along / offset.sqrMagnitude;
                if (score > bestScore) { best = s; bestScore = score; }
            }
            return best;
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (IsInteractable()) Select();
            isPointerDown = true;
            UpdateState(false);
        }
        public virtual void OnPointerUp(PointerEventData eventData) { isPointerDown = false; UpdateState(false); }
        public virtual void OnPointerEnter(PointerEventData eventData) { isPointerInside = true; UpdateState(false); }
        public virtual void OnPointerExit(PointerEventData eventData) { isPointerInside = false; UpdateState(false); }
        public virtual void OnSelect(BaseEventData eventData) { hasSelection = true; UpdateState(false); }
        public virtual void OnDeselect(BaseEventData eventData) { hasSelection = false; UpdateState(false); }
    }
}
