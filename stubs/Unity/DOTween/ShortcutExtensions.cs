// Stand-in for DOTween (Demigiant): the Transform shortcuts (DOMove, DOLocalMove, DOLocalMoveY,
// DORotate, DOLocalRotate, DOScale) and DOKill on a component. Each tween targets the transform,
// so transform.DOKill() kills it.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            TweenerCore<Vector3, Vector3, VectorOptions> t = DOTween.ApplyTo(() => target.position, x => target.position = x, endValue, duration, PluginsManager.Vector3Plugin);
            t.plugOptions.snapping = snapping;
            return t.SetTarget(target);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            TweenerCore<Vector3, Vector3, VectorOptions> t = DOTween.ApplyTo(() => target.localPosition, x => target.localPosition = x, endValue, duration, PluginsManager.Vector3Plugin);
            t.plugOptions.snapping = snapping;
            return t.SetTarget(target);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            TweenerCore<Vector3, Vector3, VectorOptions> t = DOTween.ApplyTo(() => target.localPosition, x => target.localPosition = x, new Vector3(0f, endValue, 0f), duration, PluginsManager.Vector3Plugin);
            t.plugOptions.axisConstraint = AxisConstraint.Y;
            t.plugOptions.snapping = snapping;
            return t.SetTarget(target);
        }

        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            TweenerCore<Quaternion, Vector3, QuaternionOptions> t = DOTween.ApplyTo(() => target.rotation, x => target.rotation = x, endValue, duration, PluginsManager.QuaternionPlugin);
            t.plugOptions.rotateMode = mode;
            return t.SetTarget(target);
        }

        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            TweenerCore<Quaternion, Vector3, QuaternionOptions> t = DOTween.ApplyTo(() => target.localRotation, x => target.localRotation = x, endValue, duration, PluginsManager.QuaternionPlugin);
            t.plugOptions.rotateMode = mode;
            return t.SetTarget(target);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.ApplyTo(() => target.localScale, x => target.localScale = x, endValue, duration, PluginsManager.Vector3Plugin).SetTarget(target);
        }

        // Kills the tweens whose target (or id) is this component; returns how many.
        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }
    }
}
