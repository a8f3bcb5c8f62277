// Stand-in for DOTween (Demigiant): EaseManager, Robert Penner's ease equations as DOTween writes
// them (default overshoot 1.70158, automatic elastic period). Flash eases and custom curves fall
// back to Linear.
using System;

namespace DG.Tweening.Core
{
    /// <summary>
    /// Maps a tween's elapsed time to an eased factor with Penner's equations, switching on the
    /// ease type; unlike DOTween, whose Evaluate takes each tween's overshoot or amplitude and
    /// period, this stub always uses an overshoot and elastic amplitude of 1.70158 and an elastic
    /// period of 0.3 of the duration (0.45 for InOutElastic), so per-tween overshoot or period
    /// values never reach it.
    /// </summary>
    internal static class EaseManager
    {
        const float PiOver2 = (float)(Math.PI * 0.5);
        const float TwoPi = (float)(Math.PI * 2.0);
        const float DefaultOvershoot = 1.70158f;

        // Eased 0..1 progress (it may overshoot) of `time` within `duration`.
        internal static float Evaluate(Ease ease, float time, float duration)
        {
            if (duration <= 0f) return 1f;
            float t = time / duration;
            if (t < 0f) t = 0f;
            else if (t > 1f) t = 1f;
            float s = DefaultOvershoot;
            float t2 = t * 2f;
            switch (ease)
            {
                case Ease.InSine: return 1f - (float)Math.Cos(t * PiOver2);
                case Ease.OutSine: return (float)Math.Sin(t * PiOver2);
                case Ease.InOutSine: return -0.5f * ((float)Math.Cos(Math.PI * t) - 1f);
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return -t * (t - 2f);
                case Ease.InOutQuad: return t2 < 1f ? 0.5f * t2 * t2 : -0.5f * ((t2 - 1f) * (t2 - 3f) - 1f);
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: { float u = t - 1f; return u * u * u + 1f; }
                case Ease.InOutCubic: { if (t2 < 1f) return 0.5f * t2 * t2 * t2; float u = t2 - 2f; return 0.5f * (u * u * u + 2f); }
                case Ease.InQuart: return t * t * t * t;
                case Ease.OutQuart: { float u = t - 1f; return -(u * u * u * u - 1f); }
                case Ease.InOutQuart: { if (t2 < 1f) return 0.5f * t2 * t2 * t2 * t2; float u = t2 - 2f; return -0.5f * (u * u * u * u - 2f); }
                case Ease.InQuint: return t * t * t * t * t;
                case Ease.OutQuint: { float u = t - 1f; return u * u * u * u * u + 1f; }
                case Ease.InOutQuint: { if (t2 < 1f) return 0.5f * t2 * t2 * t2 * t2 * t2; float u = t2 - 2f; return 0.5f * (u * u * u * u * u + 2f); }
                case Ease.InExpo: return t == 0f ? 0f : (float)Math.Pow(2, 10 * (t - 1f));
                case Ease.OutExpo: return t == 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
                case Ease.InOutExpo:
                    if (t == 0f) return 0f;
                    if (t == 1f) return 1f;
                    if (t2 < 1f) return 0.5f * (float)Math.Pow(2, 10 * (t2 - 1f));
                    return 0.5f * (2f - (float)Math.Pow(2, -10 * (t2 - 1f)));
                case Ease.InCirc: return -((float)Math.Sqrt(1f - t * t) - 1f);
                case Ease.OutCirc: { float u = t - 1f; return (float)Math.Sqrt(1f - u * u); }
                case Ease.InOutCirc:
                {
                    if (t2 < 1f) return -0.5f * ((float)Math.Sqrt(1f - t2 * t2) - 1f);
                    float u = t2 - 2f;
                    return 0.5f * ((float)Math.Sqrt(1f - u * u) + 1f);
                }
                case Ease.InElastic:
                {
                    if (t == 0f) return 0f;
                    if (t == 1f) return 1f;
                    float period = 0.3f;
                    float s0 = period / TwoPi * (float)Math.Asin(1f / s);
                    float u = t - 1f;
                    return -(s * (float)Math.Pow(2, 10 * u) * (float)Math.Sin((u - s0) * TwoPi / period));
                }
                case Ease.OutElastic:
                {
                    if (t == 0f) return 0f;
                    if (t == 1f) return 1f;
                    float period = 0.3f;
                    float s1 = period / TwoPi * (float)Math.Asin(1f / s);
                    return s * (float)Math.Pow(2, -10 * t) * (float)Math.Sin((t - s1) * TwoPi / period) + 1f;
                }
                case Ease.InOutElastic:
                {
                    if (t == 0f) return 0f;
                    if (t == 1f) return 1f;
                    float period = 0.3f * 1.5f;
                    float s2 = period / TwoPi * (float)Math.Asin(1f / s);
                    float u = t2 - 1f;
                    if (t2 < 1f) return -0.5f * (s * (float)Math.Pow(2, 10 * u) * (float)Math.Sin((u - s2) * TwoPi / period));
                    return s * (float)Math.Pow(2, -10 * u) * (float)Math.Sin((u - s2) * TwoPi / period) * 0.5f + 1f;
                }
                case Ease.InBack: return t * t * ((s + 1f) * t - s);
                case Ease.OutBack: { float u = t - 1f; return u * u * ((s + 1f) * u + s) + 1f; }
                case Ease.InOutBack:
                {
                    float s2 = s * 1.525f;
                    if (t2 < 1f) return 0.5f * (t2 * t2 * ((s2 + 1f) * t2 - s2));
                    float u = t2 - 2f;
                    return 0.5f * (u * u * ((s2 + 1f) * u + s2) + 2f);
                }
                case Ease.InBounce: return 1f - OutBounce(1f - t);
                case Ease.OutBounce: return OutBounce(t);
                case Ease.InOutBounce: return t < 0.5f ? (1f - OutBounce(1f - t2)) * 0.5f : OutBounce(t2 - 1f) * 0.5f + 0.5f;
                case Ease.INTERNAL_Zero: return 1f;
                default: return t;
            }
        }

        static float OutBounce(float t)
        {
            if (t < 1f / 2.75f) return 7.5625f * t * t;
            if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
            if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
            t -= 2.625f / 2.75f;
            return 7.5625f * t * t + 0.984375f;
        }
    }
}
