// Stand-in for DOTween (Demigiant): TweenerCore, the concrete tweener of a value of type T1 read
// and written through getter/setter and tweened as T2 from startValue to endValue (changeValue =
// end - start), with per-tween plugin options.
using System;
using DG.Tweening.Core.Enums;
using DG.Tweening.Plugins.Core;
using DG.Tweening.Plugins.Options;

namespace DG.Tweening.Core
{
    /// <summary>
    /// Tweens a value through its getter and setter. DoStartup reads the start value, adds it to
    /// the end value for relative tweens, and has the plugin compute the change value. ApplyValues
    /// then turns a position into a loop index and an eased factor and writes the interpolated
    /// value through the setter. A getter or setter exception logs a warning and returns false.
    /// </summary>
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct, IPlugOptions
    {
        public T2 startValue;
        public T2 endValue;
        public T2 changeValue;
        public TPlugOptions plugOptions;
        public DOGetter<T1> getter;
        public DOSetter<T1> setter;

        internal readonly TweenPlugin<T1, T2, TPlugOptions> tweenPlugin;

        internal TweenerCore(DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration, TweenPlugin<T1, T2, TPlugOptions> plugin)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration < 0f ? 0f : duration;
            tweenPlugin = plugin;
        }

        internal override void SetFrom(bool relative)
        {
            isFrom = true;
            tweenPlugin.SetFrom(this, relative);
            hasManuallySetStartValue = true;
        }

        internal void SetFrom(T2 fromValue, bool setImmediately, bool relative)
        {
            isFrom = true;
            tweenPlugin.SetFrom(this, fromValue, setImmediately, relative);
            hasManuallySetStartValue = true;
        }

        internal override bool DoStartup()
        {
            startupDone = true;
            creationLocked = true;
            try
            {
                // The start value is read now, after the delay, unless From already set it.
                if (!hasManuallySetStartValue) startValue = tweenPlugin.toTweenValue(getter());
                if (isRelative && !isFrom) endValue = tweenPlugin.add(startValue, endValue);
                tweenPlugin.SetChangeValue(this);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("DOTween: a tween's getter failed and the tween was killed > " + e.Message);
                return false;
            }
            return true;
        }

        internal override bool ApplyValues(float from, float to, UpdateMode mode)
        {
            // A nested tween whose target is gone is left alone (its sequence may still run).
            if (TweenEngine.IsDestroyed(target)) return true;

            float factor;
            int loopIndex = 0;
            if (duration <= 0f)
            {
                factor = isComplete ? 1f : 0f;
            }
            else
            {
                float position;
                if (loops >= 0 && to >= FullDuration)
                {
                    loopIndex = loops - 1;
                    position = duration;
                }
                else
                {
                    loopIndex = CompletedLoopsAt(to);
                    position = Math.Min(duration, Math.Max(0f, to - loopIndex * duration));
                }
                if (loopType == LoopType.Yoyo && loopIndex % 2 == 1) position = duration - position;
                factor = EaseManager.Evaluate(easeType, position, duration);
            }
            if (loopType == LoopType.Incremental) factor += loopIndex;

            try
            {
                setter(tweenPlugin.toTargetValue(this, tweenPlugin.lerp(startValue, changeValue, factor)));
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("DOTween: a tween's setter failed and the tween was killed > " + e.Message);
                return false;
            }
            return true;
        }
    }
}
