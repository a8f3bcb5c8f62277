using UnityEngine;

namespace Zenvelin.Helpers.ColorVolume
{
    /// <summary>
    /// Follows the colour volume its object is in: when it enters, leaves or changes volume, Color
    /// blends from the old colour to the new one (DefaultColor outside any volume) over
    /// AnimationDurationInSec, and OnColorChanged reports every step of the blend.
    /// </summary>
    public class ColorVolumeReceiver : MonoBehaviour
    {
        /// <summary>
        /// (colour at the start of the blend, current colour, blend progress 0..1, inside any volume)
        /// </summary>
        public event System.Action<Color, Color, float, bool> OnColorChanged;

        public Color DefaultColor = Color.white;

        [SerializeField]
        protected float animationDurationInSec = 1f;
        public float AnimationDurationInSec
        {
            get { return animationDurationInSec; }
            set { animationDurationInSec = value; }
        }

        protected Color color = Color.white;
        public Color Color => color;

        protected Color fromColor;
        protected Color targetColor;
        protected float progress = 1f;
        protected bool inAnyVolume;

        public void Awake()
        {
            color = fromColor = targetColor = DefaultColor;
        }

        public void Update()
        {
            var volume = ColorVolume.Find(transform.position);
            var target = volume != null ? volume.Color : DefaultColor;
            inAnyVolume = volume != null;
            if (target != targetColor)
            {
                fromColor = color;
                targetColor = target;
                progress = 0f;
            }

            if (progress < 1f)
            {
                progress = animationDurationInSec > 0f ? Mathf.Min(1f, progress + Time.deltaTime / animationDurationInSec) : 1f;
                color = Color.Lerp(fromColor, targetColor, progress);
                OnColorChanged?.Invoke(fromColor, color, progress, inAnyVolume);
            }
        }
    }
}
