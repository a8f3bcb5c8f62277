// Stand-in for DOTween (Demigiant): Tween, the base of every tweener and sequence. Holds the
// settings (ease, delay, loops, auto-kill, update mode, target, id), the callbacks and the play
// state; TweenEngine moves it along with the loop's time.
using System;
using DG.Tweening.Core;
using DG.Tweening.Core.Enums;
using UnityEngine;

namespace DG.Tweening
{
    public abstract class Tween : ABSSequentiable
    {
        public float timeScale = 1f;
        public bool isBackwards;
        public object id;
        public object target;

        public TweenCallback onPlay;
        public TweenCallback onPause;
        public TweenCallback onRewind;
        public TweenCallback onUpdate;
        public TweenCallback onStepComplete;
        public TweenCallback onComplete;
        public TweenCallback onKill;

        internal UpdateType updateType = UpdateType.Normal;
        internal bool isIndependentUpdate;

        // False once killed; a killed tween is out of the engine for good.
        internal bool active = true;
        internal bool isPlaying = true;
        internal bool isComplete;
        internal bool autoKill = DOTween.defaultAutoKill;
        internal bool startupDone;
        internal bool playedOnce;
        // Set once the tween has run or was nested: the creation settings (loops, delay,
        // relative, from) no longer apply.
        internal bool creationLocked;
        internal bool isSequenced;
        internal bool isRelative;
        internal bool isFrom;

        internal float duration;
        internal float delay;
        internal float elapsedDelay;
        internal bool delayComplete = true;
        // Position including the completed loops, from 0 to FullDuration.
        internal float fullPosition;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease easeType = DOTween.defaultEaseType;

        internal float FullDuration
        {
            get
            {
                if (loops < 0) return duration > 0f ? float.PositiveInfinity : 0f;
                return duration * loops;
            }
        }

        internal int CompletedLoopsAt(float position)
        {
            if (duration <= 0f) return 0;
            double done = Math.Floor(position / duration);
            if (loops >= 0 && done > loops) done = loops;
            return done > int.MaxValue ? int.MaxValue : (int)done;
        }

        internal bool HasAnyCallback()
        {
            return onPlay != null || onPause != null || onRewind != null || onUpdate != null
                || onStepComplete != null || onComplete != null || onKill != null;
        }

        // Reads start values and prepares the run; false means the tween can't run and is killed.
        internal abstract bool DoStartup();

        // Shows the tween at full position `to`, coming from `from`; false on a failed getter or
        // setter (the tween is then killed).
        internal abstract bool ApplyValues(float from, float to, UpdateMode mode);
    }
}
