// Stand-in for DOTween (Demigiant): the DOTween entry class: Init, the defaults, To (generic float
// tween), Sequence and the kill-by-target/id operations.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Core;
using DG.Tweening.Plugins.Options;

namespace DG.Tweening
{
    public class DOTween
    {
        public static bool defaultAutoKill = true;
        public static Ease defaultEaseType = Ease.OutQuad;
        public static LogBehaviour logBehaviour = LogBehaviour.ErrorsOnly;

        // Recycling and safe mode are not modelled (tweens are never recycled; errors in getters,
        // setters and callbacks are always caught and logged).
        public static void Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null)
        {
            if (logBehaviour.HasValue) DOTween.logBehaviour = logBehaviour.Value;
        }

        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return ApplyTo(getter, setter, endValue, duration, PluginsManager.FloatPlugin);
        }

        public static DG.Tweening.Sequence Sequence()
        {
            DG.Tweening.Sequence s = new DG.Tweening.Sequence();
            TweenEngine.Add(s);
            return s;
        }

        // Kills the standalone tweens and sequences whose target or id is targetOrId; returns how
        // many were killed.
        public static int Kill(object targetOrId, bool complete = false)
        {
            if (targetOrId == null) return 0;
            int killed = 0;
            foreach (Tween t in TweenEngine.tweens.ToArray())
            {
                if (!t.active) continue;
                if (ReferenceEquals(t.target, targetOrId) || (t.id != null && t.id.Equals(targetOrId)))
                {
                    t.Kill(complete);
                    killed++;
                }
            }
            return killed;
        }

        internal static TweenerCore<T1, T2, TPlugOptions> ApplyTo<T1, T2, TPlugOptions>(
            DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration, TweenPlugin<T1, T2, TPlugOptions> plugin)
            where TPlugOptions : struct, IPlugOptions
        {
            TweenerCore<T1, T2, TPlugOptions> t = new TweenerCore<T1, T2, TPlugOptions>(getter, setter, endValue, duration, plugin);
            TweenEngine.Add(t);
            return t;
        }
    }
}
