using UnityEngine;
using UnityEngine.EventSystems;

namespace Zenvelin.Helpers
{
    /// <summary>
    /// A rect that the player can drag around inside its parent. Its layout is stored as rect data
    /// (x, y = size, z, w = anchored position).
    /// </summary>
    public class UiDragable : MonoBehaviour, IBeginDragHandler, IDragHandler
    {
        protected RectTransform rectTransform => (RectTransform)transform;

        public void OnBeginDrag(PointerEventData eventData)
        {
        }

        public void OnDrag(PointerEventData eventData)
        {
            // Screen pixels into the parent's local units (accounts for canvas scaling).
            Vector3 delta = eventData.delta;
            if (transform.parent != null)
                delta = transform.parent.InverseTransformVector(delta);
            rectTransform.anchoredPosition += (Vector2)delta;
        }

        public Vector4 GetRectData()
        {
            var size = rectTransform.sizeDelta;
            var pos = rectTransform.anchoredPosition;
            return new Vector4(size.x, size.y, pos.x, pos.y);
        }

        public void SetRectData(Vector4 data)
        {
            rectTransform.sizeDelta = new Vector2(data.x, data.y);
            rectTransform.anchoredPosition = new Vector2(data.z, data.w);
        }
    }
}
