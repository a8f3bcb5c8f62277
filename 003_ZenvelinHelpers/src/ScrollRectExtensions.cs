using UnityEngine;
using UnityEngine.UI;

namespace Zenvelin.Helpers
{
    public static class ScrollRectExtensions
    {
        /// <summary>
        /// The normalized scroll position (0..1) on the axis that puts the centre of target in the
        /// centre of the viewport (clamped to the scrollable range).
        /// </summary>
        public static float CalcScrollToCenterNormalizedPosition(this ScrollRect scrollRect, RectTransform target, RectTransform.Axis axis)
        {
            int i = (int)axis;
            var content = scrollRect.content;
            var viewport = scrollRect.viewport != null ? scrollRect.viewport : (RectTransform)scrollRect.transform;

            Vector3 targetCenter = content.InverseTransformPoint(target.TransformPoint(target.rect.center));
            float fromContentMin = targetCenter[i] - content.rect.min[i];
            float scrollable = content.rect.size[i] - viewport.rect.size[i];
            if (scrollable <= 0f)
                return 0f;
            return Mathf.Clamp01((fromContentMin - viewport.rect.size[i] * 0.5f) / scrollable);
        }

        /// <summary>Brings the scroll position up to date with a content size that just changed (clamped to the new bounds).</summary>
        public static void ForceUpdate(this ScrollRect scrollRect)
        {
            Canvas.ForceUpdateCanvases();
            scrollRect.normalizedPosition = scrollRect.normalizedPosition;
        }

        /// <summary>Scrolls immediately so that target is centred on the axis.</summary>
        public static void ScrollToCenter(this ScrollRect scrollRect, RectTransform target, RectTransform.Axis axis)
        {
            float pos = scrollRect.CalcScrollToCenterNormalizedPosition(target, axis);
            if (axis == RectTransform.Axis.Horizontal)
                scrollRect.horizontalNormalizedPosition = pos;
            else
                scrollRect.verticalNormalizedPosition = pos;
        }
    }
}
