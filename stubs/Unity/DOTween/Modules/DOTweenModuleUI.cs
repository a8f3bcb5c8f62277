// Stand-in for DOTween (Demigiant): the UI module shortcuts (CanvasGroup.DOFade, Graphic.DOColor
// and DOFade, Image.DOFillAmount, RectTransform.DOAnchorPos/X/Y). Each tween targets the
// component it animates.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class DOTweenModuleUI
    {
        public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return DOTween.ApplyTo(() => target.alpha, x => target.alpha = x, endValue, duration, PluginsManager.FloatPlugin).SetTarget(target);
        }

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Graphic target, Color endValue, float duration)
        {
            return DOTween.ApplyTo(() => target.color, x => target.color = x, endValue, duration, PluginsManager.ColorPlugin).SetTarget(target);
        }

        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Graphic target, float endValue, float duration)
        {
            TweenerCore<Color, Color, ColorOptions> t = DOTween.ApplyTo(() => target.color, x => target.color = x, new Color(0f, 0f, 0f, endValue), duration, PluginsManager.ColorPlugin);
            t.plugOptions.alphaOnly = true;
            return t.SetTarget(target);
        }

        public static TweenerCore<float, float, FloatOptions> DOFillAmount(this Image target, float endValue, float duration)
        {
            if (endValue > 1f) endValue = 1f;
            else if (endValue < 0f) endValue = 0f;
            return DOTween.ApplyTo(() => target.fillAmount, x => target.fillAmount = x, endValue, duration, PluginsManager.FloatPlugin).SetTarget(target);
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            TweenerCore<Vector2, Vector2, VectorOptions> t = DOTween.ApplyTo(() => target.anchoredPosition, x => target.anchoredPosition = x, endValue, duration, PluginsManager.Vector2Plugin);
            t.plugOptions.snapping = snapping;
            return t.SetTarget(target);
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            TweenerCore<Vector2, Vector2, VectorOptions> t = DOTween.ApplyTo(() => target.anchoredPosition, x => target.anchoredPosition = x, new Vector2(endValue, 0f), duration, PluginsManager.Vector2Plugin);
            t.plugOptions.axisConstraint = AxisConstraint.X;
            t.plugOptions.snapping = snapping;
            return t.SetTarget(target);
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            TweenerCore<Vector2, Vector2, VectorOptions> t = DOTween.ApplyTo(() => target.anchoredPosition, x => target.anchoredPosition = x, new Vector2(0f, endValue), duration, PluginsManager.Vector2Plugin);
            t.plugOptions.axisConstraint = AxisConstraint.Y;
            t.plugOptions.snapping = snapping;
            return t.SetTarget(target);
        }
    }
}
