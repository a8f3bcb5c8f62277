// Stand-in for DOTween (Demigiant): the control and query calls of tweens and sequences (Play,
// Pause, PlayForward, Restart, Rewind, Kill, IsActive, IsPlaying, IsComplete, Duration). Like DOTween, control calls on a tween nested in a sequence are
// ignored.
namespace DG.Tweening
{
    public static class TweenExtensions
    {
        static bool CanControl(Tween t)
        {
            return t != null && t.active && !t.isSequenced;
        }

        public static T Play<T>(this T t) where T : Tween
        {
            if (CanControl(t)) TweenEngine.Play(t);
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (CanControl(t)) TweenEngine.Pause(t);
            return t;
        }

        public static void PlayForward(this Tween t)
        {
            if (!CanControl(t)) return;
            t.isBackwards = false;
            TweenEngine.Play(t);
        }

        public static void Restart(this Tween t, bool includeDelay = true, float changeDelayTo = -1f)
        {
            if (CanControl(t)) TweenEngine.Restart(t, includeDelay, changeDelayTo);
        }

        public static void Rewind(this Tween t, bool includeDelay = true)
        {
            if (CanControl(t)) TweenEngine.Rewind(t, includeDelay);
        }

        // Kill(true) first completes the tween (OnComplete), then OnKill fires.
        public static void Kill(this Tween t, bool complete = false)
        {
            if (!CanControl(t)) return;
            if (complete)
            {
                TweenEngine.Complete(t, false);
                if (!t.active) return;
            }
            TweenEngine.Kill(t, true);
        }

        public static bool IsActive(this Tween t)
        {
            return t != null && t.active;
        }

        public static bool IsPlaying(this Tween t)
        {
            return t != null && t.active && t.isPlaying;
        }

        public static bool IsComplete(this Tween t)
        {
            return t != null && t.active && t.isComplete;
        }

        public static float Duration(this Tween t, bool includeLoops = true)
        {
            if (t == null || !t.active) return 0f;
            if (!includeLoops) return t.duration;
            return t.loops < 0 ? float.PositiveInfinity : t.duration * t.loops;
        }
    }
}
