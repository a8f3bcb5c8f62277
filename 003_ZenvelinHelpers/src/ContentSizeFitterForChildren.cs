using UnityEngine;

namespace Zenvelin.Helpers
{
    /// <summary>
    /// Resizes this RectTransform (on the chosen axes) so that it encloses all its active child
    /// rects, keeping the pivot and the children where they are. Call Refresh after the children changed.
    /// </summary>
    public class ContentSizeFitterForChildren : MonoBehaviour
    {
        public bool Horizontal = true;
        public bool Vertical = true;
        public Vector2 Padding;

        protected readonly Vector3[] corners = new Vector3[4];

        public void Refresh()
        {
            var rect = (RectTransform)transform;
            var min = new Vector2(float.MaxValue, float.MaxValue);
            var max = new Vector2(float.MinValue, float.MinValue);
            bool any = false;
            foreach (Transform child in transform)
            {
                var childRect = child as RectTransform;
                if (childRect == null || !child.gameObject.activeSelf)
                    continue;
                any = true;
                childRect.GetWorldCorners(corners);
                foreach (var corner in corners)
                {
                    Vector2 local = rect.InverseTransformPoint(corner);
                    min = Vector2.Min(min, local);
                    max = Vector2.Max(max, local);
                }
            }
            if (!any)
                return;

            var size = rect.sizeDelta;
            if (Horizontal)
                size.x = sizeToEnclose(min.x, max.x, rect.pivot.x) + Padding.x;
            if (Vertical)
                size.y = sizeToEnclose(min.y, max.y, rect.pivot.y) + Padding.y;
            rect.sizeDelta = size;
        }

        /// <summary>The smallest size whose span [-pivot*size, (1-pivot)*size] holds [min, max].</summary>
        protected static float sizeToEnclose(float min, float max, float pivot)
        {
            float size = 0f;
            if (pivot < 1f)
                size = Mathf.Max(size, max / (1f - pivot));
            if (pivot > 0f)
                size = Mathf.Max(size, -min / pivot);
            return size;
        }
    }
}
