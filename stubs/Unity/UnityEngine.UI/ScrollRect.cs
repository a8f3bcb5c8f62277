// Stand-in for uGUI's ScrollRect and Scrollbar: the scroll position is the content's place in
// the viewport (normalized positions read and move the content, as Unity computes them), and
// onValueChanged fires in LateUpdate when the content moved; no dragging or inertia runs.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : EventSystems.UIBehaviour
    {
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        public RectTransform content;
        public RectTransform viewport;
        public Scrollbar horizontalScrollbar;
        public Scrollbar verticalScrollbar;
        [SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        Vector2 prevPosition;

        public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public Vector2 velocity { get; set; }

        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
        }
        public float horizontalNormalizedPosition { get => GetNormalizedPosition(0); set => SetNormalizedPosition(value, 0); }
        public float verticalNormalizedPosition { get => GetNormalizedPosition(1); set => SetNormalizedPosition(value, 1); }

        RectTransform ViewRect => viewport != null ? viewport : (RectTransform)transform;

        // The content's extent along the axis, in the view's local space.
        void ContentBounds(int axis, out float min, out float max)
        {
            var corners = new Vector3[4];
            content.GetWorldCorners(corners);
            min = float.MaxValue; max = float.MinValue;
            foreach (var c in corners)
            {
                float v = ViewRect.InverseTransformPoint(c)[axis];
                min = Math.Min(min, v); max = Math.Max(max, v);
            }
        }

        float GetNormalizedPosition(int axis)
        {
            if (content == null) return 0f;
            ContentBounds(axis, out var cMin, out var cMax);
            var view = ViewRect.rect;
            float viewMin = axis == 0 ? view.xMin : view.yMin, viewSize = axis == 0 ? view.width : view.height;
            float hidden = cMax - cMin - viewSize;
            if (hidden <= 0f) return viewMin > cMin ? 1f : 0f;
            return (viewMin - cMin) / hidden;
        }

        void SetNormalizedPosition(float value, int axis)
        {
            if (content == null) return;
            ContentBounds(axis, out var cMin, out var cMax);
            var view = ViewRect.rect;
            float viewMin = axis == 0 ? view.xMin : view.yMin, viewSize = axis == 0 ? view.width : view.height;
            float hidden = cMax - cMin - viewSize;
            float newMin = viewMin - value * hidden;
            var p = content.localPosition;
            float moved = newMin - cMin;
            // Moving one axis zeroes both parts of the velocity here, while Unity's ScrollRect
            // clears only the moved axis.
            if (Mathf.Abs(moved) > 0.01f) { p[axis] += moved; content.localPosition = p; velocity = Vector2.zero; }
        }

        protected virtual void LateUpdate()
        {
            if (content == null) return;
            var position = content.anchoredPosition;
            if (position == prevPosition) return;
            prevPosition = position;
            var n = normalizedPosition;
            if (horizontalScrollbar != null) horizontalScrollbar.SetValueWithoutNotify(n.x);
            if (verticalScrollbar != null) verticalScrollbar.SetValueWithoutNotify(n.y);
            m_OnValueChanged.Invoke(n);
        }
    }

    /// <summary>
    /// This Scrollbar only stores a clamped value: it has no handle, value property or
    /// onValueChanged, so it never moves the ScrollRect's content as Unity's scrollbar does.
    /// </summary>
    public class Scrollbar : Selectable
    {
        [SerializeField] float m_Value;
        public void SetValueWithoutNotify(float input) => m_Value = Mathf.Clamp01(input);
    }
}
