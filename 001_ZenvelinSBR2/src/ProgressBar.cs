/*
 * Shows one 0..1 value both ways it can: as an Image's fill amount and as a Transform's x scale.
 * Either target may be left unset.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// A 0..1 bar: fills an Image and/or stretches a Transform along x.
    /// </summary>
    public class ProgressBar : MonoBehaviour
    {
        public Image FillImage;
        public Transform FillTransform;

        protected float progress = 1f;

        public float Progress
        {
            get => progress;
            set
            {
                // Out-of-range input is clamped, so 1.4 gives 1 and -0.2 gives 0; the getter
                // returns the clamped value.
                progress = Mathf.Clamp01(value);
                if (FillImage != null)
                    FillImage.fillAmount = progress;
                if (FillTransform != null)
                {
                    var s = FillTransform.localScale;
                    FillTransform.localScale = new Vector3(progress, s.y, s.z);
                }
            }
        }
    }
}
