// Stand-in for UnityEngine.UI.ScrollRect and Scrollbar (Unity UI package). The scroll position is
// held as a normalized position and moves the content by the part of it the viewport hides (taken
// from the RectTransforms' current rects; there is no layout pass). Scroll and drag events move it;
// an auto-hidden scrollbar shows only while the content is taller than the viewport.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler, IScrollHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public enum ScrollbarVisibility { Permanent, AutoHide }

        public class ScrollRectEvent : UnityEvent<Vector2> { }

        private Vector2 m_NormalizedPosition = new Vector2(0f, 1f);
        private Scrollbar m_VerticalScrollbar;
        private bool m_Dragging;

        public RectTransform content;
        public RectTransform viewport;
        public bool horizontal = true;
        public bool vertical = true;
        public MovementType movementType = MovementType.Elastic;
        public float elasticity = 0.1f;
        public float scrollSensitivity = 1f;
        public ScrollbarVisibility verticalScrollbarVisibility;
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();

        public Scrollbar verticalScrollbar
        {
            get { return m_VerticalScrollbar; }
            set { Hook(ref m_VerticalScrollbar, value, SetVerticalNormalizedPosition); }
        }

        /// <summary>
        /// Returns the stored value; Unity's ScrollRect works it out from the current content and
        /// viewport bounds, so here it does not follow a change in their sizes.
        /// </summary>
        public float verticalNormalizedPosition { get { return m_NormalizedPosition.y; } set { SetNormalizedPosition(value, 1); } }

        private RectTransform viewRect { get { return viewport != null ? viewport : transform as RectTransform; } }

        private void Hook(ref Scrollbar field, Scrollbar value, UnityAction<float> listener)
        {
            if (field != null)
                field.onValueChanged.RemoveListener(listener);
            field = value;
            if (field != null)
                field.onValueChanged.AddListener(listener);
        }

        private void SetVerticalNormalizedPosition(float value) { SetNormalizedPosition(value, 1); }

        /// <summary>Length of the content on the axis that the viewport does not show.</summary>
        private float HiddenLength(int axis)
        {
            if (content == null || viewRect == null)
                return 0f;
            return Mathf.Max(0f, content.rect.size[axis] - viewRect.rect.size[axis]);
        }

        private void SetNormalizedPosition(float value, int axis)
        {
            // Elastic clamps just like Clamped and elasticity is never read; Unity lets elastic
            // content run past its ends and spring back.
            if (movementType != MovementType.Unrestricted)
                value = Mathf.Clamp01(value);
            if (m_NormalizedPosition[axis] == value)
                return;
            Vector2 position = m_NormalizedPosition;
            position[axis] = value;
            m_NormalizedPosition = position;
            if (content != null)
            {
                Vector2 anchored = content.anchoredPosition;
                // Content 500 high in a 200-high viewport hides 300, so value 0.25 sets anchored y
                // to 0.75 × 300 = 225, outright and without reading the content's pivot or
                // anchors; Unity instead shifts the content by the gap between its current and
                // target bounds.
                anchored[axis] = axis == 0 ? -value * HiddenLength(0) : (1f - value) * HiddenLength(1);
                content.anchoredPosition = anchored;
            }
            Scrollbar bar = axis == 1 ? m_VerticalScrollbar : null;
            if (bar != null)
                bar.SetValueWithoutNotify(value);
            onValueChanged.Invoke(m_NormalizedPosition);
        }

        /// <summary>Moves the content by a pixel offset (positive moves it up/right).</summary>
        private void MoveContent(Vector2 offset)
        {
            if (horizontal && HiddenLength(0) > 0f)
                SetNormalizedPosition(m_NormalizedPosition.x - offset.x / HiddenLength(0), 0);
            if (vertical && HiddenLength(1) > 0f)
                SetNormalizedPosition(m_NormalizedPosition.y - offset.y / HiddenLength(1), 1);
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive())
                m_Dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (m_Dragging && eventData.button == PointerEventData.InputButton.Left && IsActive())
                MoveContent(eventData.delta);
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
                m_Dragging = false;
        }

        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive())
                return;
            Vector2 delta = data.scrollDelta;
            delta.y *= -1;
            if (vertical && !horizontal && Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
                delta.y = delta.x;
            if (horizontal && !vertical && Mathf.Abs(delta.y) > Mathf.Abs(delta.x))
                delta.x = delta.y;
            MoveContent(delta * scrollSensitivity);
        }

        protected virtual void LateUpdate()
        {
            UpdateVisibility(m_VerticalScrollbar, verticalScrollbarVisibility, 1);
        }

        private void UpdateVisibility(Scrollbar bar, ScrollbarVisibility visibility, int axis)
        {
            if (bar == null || visibility == ScrollbarVisibility.Permanent)
                return;
            bool show = HiddenLength(axis) > 0.001f;
            if (bar.gameObject.activeSelf != show)
                bar.gameObject.SetActive(show);
        }
    }

    public class Scrollbar : Selectable, IDragHandler
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }

        public class ScrollEvent : UnityEvent<float> { }

        private float m_Value;
        /// <summary>
        /// Stays 0.2; Unity's ScrollRect sets its scrollbar's size to the visible fraction of the
        /// content.
        /// </summary>
        private float m_Size = 0.2f;

        public Direction direction;
        public ScrollEvent onValueChanged = new ScrollEvent();

        public float value { get { return m_Value; } set { Set(value, true); } }

        public virtual void SetValueWithoutNotify(float input) { Set(input, false); }

        private void Set(float input, bool sendCallback)
        {
            input = Mathf.Clamp01(input);
            if (m_Value == input)
                return;
            m_Value = input;
            if (sendCallback)
                onValueChanged.Invoke(input);
        }

        /// <summary>Moves the value by the pointer's movement over the bar's free length.</summary>
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable())
                return;
            RectTransform rt = transform as RectTransform;
            bool vertical = direction == Direction.BottomToTop || direction == Direction.TopToBottom;
            float length = rt != null ? rt.rect.size[vertical ? 1 : 0] * (1f - m_Size) : 0f;
            if (length <= 0f)
                return;
            float move = (vertical ? eventData.delta.y : eventData.delta.x) / length;
            if (direction == Direction.RightToLeft || direction == Direction.TopToBottom)
                move = -move;
            value = m_Value + move;
        }
    }
}
