// Stand-in for DOTween (Demigiant): the chained settings of tweens and sequences (SetEase,
// SetLoops, SetDelay, SetAutoKill, SetRelative, SetUpdate, SetId, SetTarget, From, OnComplete,
// OnKill) and Sequence.Insert.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null && t.active) t.easeType = ease;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            return t == null ? t : SetLoops(t, loops, t.loopType);
        }

        // -1 loops forever; ignored once the tween has started or was nested.
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t == null || !t.active || t.creationLocked) return t;
            if (loops < -1) loops = -1;
            else if (loops == 0) loops = 1;
            t.loops = loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t == null || !t.active || t.creationLocked) return t;
            t.delay = delay;
            t.delayComplete = delay <= 0f;
            return t;
        }

        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween
        {
            if (t == null || !t.active || t.creationLocked) return t;
            t.autoKill = autoKillOnCompletion;
            return t;
        }

        // The end value becomes an offset from the start value; ignored after From or start.
        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween
        {
            if (t == null || !t.active || t.creationLocked || t.isFrom) return t;
            t.isRelative = isRelative;
            return t;
        }

        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            return t == null ? t : SetUpdate(t, t.updateType, isIndependentUpdate);
        }

        public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate = false) where T : Tween
        {
            if (t == null || !t.active) return t;
            t.updateType = updateType;
            t.isIndependentUpdate = isIndependentUpdate;
            return t;
        }

        public static T SetId<T>(this T t, object id) where T : Tween
        {
            if (t != null && t.active) t.id = id;
            return t;
        }

        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            if (t != null && t.active) t.target = target;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active) t.onComplete = action;
            return t;
        }

        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active) t.onKill = action;
            return t;
        }

        // From(): the tween runs from the given end value to the current one, and the target jumps
        // to the given value at once.
        public static T From<T>(this T t) where T : Tweener
        {
            return From(t, false);
        }

        // From(isRelative): as From(), with the given value taken as an offset from the current one.
        public static T From<T>(this T t, bool isRelative) where T : Tweener
        {
            if (t == null || !t.active || t.creationLocked) return t;
            t.SetFrom(isRelative);
            return t;
        }

        // From(fromValue): runs from fromValue to the end value (both offset by the current value
        // when relative); the target jumps to fromValue at once if setImmediately.
        public static TweenerCore<float, float, FloatOptions> From(this TweenerCore<float, float, FloatOptions> t, float fromValue, bool setImmediately = true, bool isRelative = false)
        {
            if (t == null || !t.active || t.creationLocked) return t;
            t.SetFrom(fromValue, setImmediately, isRelative);
            return t;
        }

        public static Sequence Insert(this Sequence s, float atPosition, Tween t)
        {
            return Sequence.DoInsert(s, t, atPosition);
        }
    }
}
