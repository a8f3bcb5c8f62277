// Stand-in for DOTween (Demigiant): the value plugin of a TweenerCore (the part of DOTween's
// ABSTweenPlugin that the stand-in needs): converts the target's value to the tweened value,
// adds, subtracts and interpolates tweened values and writes them back with the options applied.
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;

namespace DG.Tweening.Plugins.Core
{
    internal sealed class TweenPlugin<T1, T2, TPlugOptions> where TPlugOptions : struct, IPlugOptions
    {
        internal Func<T1, T2> toTweenValue;
        internal Func<T2, T2, T2> add;
        internal Func<T2, T2, T2> subtract;
        // start + change * factor (factor may leave 0..1 for overshooting eases and loops)
        internal Func<T2, T2, float, T2> lerp;
        // The value to hand to the setter (axis constraint, snapping, alpha only, euler to rotation).
        internal Func<TweenerCore<T1, T2, TPlugOptions>, T2, T1> toTargetValue;
        // Optional: the change from start to end (e.g. the shortest rotation); default end - start.
        internal Func<TweenerCore<T1, T2, TPlugOptions>, T2> changeValue;

        internal void SetChangeValue(TweenerCore<T1, T2, TPlugOptions> t)
        {
            t.changeValue = changeValue != null ? changeValue(t) : subtract(t.endValue, t.startValue);
        }

        internal void SetFrom(TweenerCore<T1, T2, TPlugOptions> t, bool isRelative)
        {
            T2 previousEnd = t.endValue;
            t.endValue = toTweenValue(t.getter());
            t.startValue = isRelative ? add(t.endValue, previousEnd) : previousEnd;
            t.setter(toTargetValue(t, t.startValue));
        }

        internal void SetFrom(TweenerCore<T1, T2, TPlugOptions> t, T2 fromValue, bool setImmediately, bool isRelative)
        {
            if (isRelative)
            {
                T2 current = toTweenValue(t.getter());
                t.endValue = add(t.endValue, current);
                fromValue = add(fromValue, t.endValue);
            }
            t.startValue = fromValue;
            if (setImmediately) t.setter(toTargetValue(t, fromValue));
        }
    }
}
