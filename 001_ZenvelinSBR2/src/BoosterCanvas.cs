using UnityEngine;
using UnityEngine.UI;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// The fuel gauge of the booster (also used for the jetpack): fill, side of the screen, a
    /// lowered place when another gauge sits above it, and dimmed while not in use.
    /// </summary>
    public class BoosterCanvas : MonoBehaviour
    {
        public RectTransform Gauge;
        public Image Fill;
        public CanvasGroup CanvasGroup;
        public float LoweredOffset = -120f;
        public float UnusedAlpha = 0.4f;

        protected Vector2 defaultAnchoredPosition;
        protected Vector2 defaultAnchorMin, defaultAnchorMax, defaultPivot;
        protected bool lowered, left;

        protected void Awake()
        {
            defaultAnchoredPosition = Gauge.anchoredPosition;
            defaultAnchorMin = Gauge.anchorMin;
            defaultAnchorMax = Gauge.anchorMax;
            defaultPivot = Gauge.pivot;
        }

        public void SetActive(bool active)
        {
            if (gameObject.activeSelf != active)
                gameObject.SetActive(active);
        }

        public void SetProgress(float progress)
        {
            Fill.fillAmount = Mathf.Clamp01(progress);
        }

        public void SetIsBeingUsed(bool used)
        {
            CanvasGroup.alpha = used ? 1f : UnusedAlpha;
        }

        public void SetLoweredPosition(bool lowered)
        {
            this.lowered = lowered;
            place();
        }

        /// <summary>
        /// The gauge is laid out for the right side; left mirrors its anchors and x.
        /// </summary>
        public void SetLeftOrRight(bool left)
        {
            this.left = left;
            place();
        }

        protected void place()
        {
            var pos = defaultAnchoredPosition;
            if (lowered)
                pos.y += LoweredOffset;
            if (left)
            {
                pos.x = -pos.x;
                Gauge.anchorMin = new Vector2(1f - defaultAnchorMax.x, defaultAnchorMin.y);
                Gauge.anchorMax = new Vector2(1f - defaultAnchorMin.x, defaultAnchorMax.y);
                Gauge.pivot = new Vector2(1f - defaultPivot.x, defaultPivot.y);
            }
            else
            {
                Gauge.anchorMin = defaultAnchorMin;
                Gauge.anchorMax = defaultAnchorMax;
                Gauge.pivot = defaultPivot;
            }
            Gauge.anchoredPosition = pos;
        }
    }
}
