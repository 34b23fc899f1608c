// Stand-in for UnityEngine.UI.Selectable and Button (Unity UI package). Pointer events come through
// ExecuteEvents; a left click on an active, interactable Button invokes onClick. The colour tint of
// a state goes to the target graphic's CrossFadeColor, as in Unity (Graphic.color is left alone).
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler,
        ISelectHandler, IDeselectHandler
    {
        /// <summary>
        /// Only None and ColorTint exist here; Unity's Selectable also offers SpriteSwap and
        /// Animation transitions.
        /// </summary>
        public enum Transition { None, ColorTint }
        protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }

        private bool m_Interactable = true;
        private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        private Graphic m_TargetGraphic;
        private bool isPointerInside, isPointerDown, hasSelection;

        public Navigation navigation = Navigation.defaultNavigation;
        public Transition transition = Transition.ColorTint;

        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; DoStateTransition(); } }
        public ColorBlock colors { get { return m_Colors; } set { m_Colors = value; DoStateTransition(); } }
        public Graphic targetGraphic { get { return m_TargetGraphic; } set { m_TargetGraphic = value; DoStateTransition(); } }

        /// <summary>Interactable unless switched off here or by a CanvasGroup above.</summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable)
                return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                {
                    // A CanvasGroup that is not enabled still blocks interaction here, whereas
                    // Unity skips groups that are not enabled.
                    if (!g.interactable)
                        return false;
                    if (g.ignoreParentGroups)
                        return true;
                }
            }
            return true;
        }

        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable()) return SelectionState.Disabled;
                if (isPointerDown) return SelectionState.Pressed;
                if (hasSelection) return SelectionState.Selected;
                if (isPointerInside) return SelectionState.Highlighted;
                return SelectionState.Normal;
            }
        }

        protected virtual void DoStateTransition()
        {
            if (transition != Transition.ColorTint || m_TargetGraphic == null)
                return;
            Color tint;
            switch (currentSelectionState)
            {
                case SelectionState.Highlighted: tint = m_Colors.highlightedColor; break;
                case SelectionState.Pressed: tint = m_Colors.pressedColor; break;
                case SelectionState.Selected: tint = m_Colors.selectedColor; break;
                case SelectionState.Disabled: tint = m_Colors.disabledColor; break;
                default: tint = m_Colors.normalColor; break;
            }
            m_TargetGraphic.CrossFadeColor(tint * m_Colors.colorMultiplier, m_Colors.fadeDuration, true, true);
        }

        protected override void OnEnable() { DoStateTransition(); }

        protected override void OnDisable()
        {
            // Clears the pointer and selection flags, then tints by the resulting state with a
            // fade, whereas Unity resets the target graphic to white at once on disable.
            isPointerInside = isPointerDown = hasSelection = false;
            DoStateTransition();
        }

        public virtual void Select()
        {
            if (EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            isPointerDown = true;
            DoStateTransition();
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            isPointerDown = false;
            DoStateTransition();
        }

        public virtual void OnPointerEnter(PointerEventData eventData) { isPointerInside = true; DoStateTransition(); }
        public virtual void OnPointerExit(PointerEventData eventData) { isPointerInside = false; DoStateTransition(); }
        public virtual void OnSelect(BaseEventData eventData) { hasSelection = true; DoStateTransition(); }
        public virtual void OnDeselect(BaseEventData eventData) { hasSelection = false; DoStateTransition(); }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        private void Press()
        {
            if (!IsActive() || !IsInteractable())
                return;
            m_OnClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            Press();
        }

        /// <summary>
        /// Only invokes onClick, whereas Unity's Button also shows the pressed tint for the fade
        /// duration after a submit.
        /// </summary>
        public virtual void OnSubmit(BaseEventData eventData) { Press(); }
    }
}
