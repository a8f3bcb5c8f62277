// Stand-in for DOTween (Demigiant): the tween manager. The engine loop calls Update every frame
// after LateUpdate (tweens set to independent update use the unscaled delta) and Reset on a full
// reset. It keeps the standalone tweens and sequences, handles delays, loops, easing, completion,
// auto-kill and the callbacks (OnPlay, OnUpdate, OnStepComplete, OnComplete, then OnKill),
// and kills tweens whose target is a destroyed UnityEngine.Object.
using System;
using System.Collections.Generic;
using DG.Tweening.Core.Enums;

namespace DG.Tweening
{
    internal static class TweenEngine
    {
        // Standalone tweens and sequences; nested tweens are moved by their sequence.
        internal static readonly List<Tween> tweens = new List<Tween>();

        internal static void Add(Tween t)
        {
            tweens.Add(t);
        }

        internal static void RemoveFromUpdates(Tween t)
        {
            tweens.Remove(t);
        }

        internal static void Update(float deltaTime, float unscaledDeltaTime)
        {
            if (tweens.Count == 0) return;
            // A copy, since callbacks may create or kill tweens; new tweens start next frame.
            Tween[] current = tweens.ToArray();
            foreach (Tween t in current)
            {
                if (!t.active || t.isSequenced) continue;
                if (IsDestroyed(t.target))
                {
                    Kill(t, false);
                    continue;
                }
                if (!t.isPlaying || t.updateType == UpdateType.Manual) continue;
                t.creationLocked = true;

                float dt = (t.isIndependentUpdate ? unscaledDeltaTime : deltaTime) * t.timeScale;
                if (!t.delayComplete)
                {
                    t.elapsedDelay += dt;
                    if (t.elapsedDelay < t.delay) continue;
                    dt = t.elapsedDelay - t.delay;
                    t.elapsedDelay = t.delay;
                    t.delayComplete = true;
                }
                float to = t.isBackwards ? t.fullPosition - dt : t.fullPosition + dt;
                if (Goto(t, to, UpdateMode.Update)) Kill(t, true);
            }
        }

        internal static void Reset()
        {
            foreach (Tween t in tweens.ToArray()) Kill(t, false);
            tweens.Clear();
            DOTween.defaultAutoKill = true;
            DOTween.defaultEaseType = Ease.OutQuad;
            DOTween.logBehaviour = LogBehaviour.ErrorsOnly;
        }

        internal static bool IsDestroyed(object target)
        {
            return target is UnityEngine.Object o && o == null;
        }

        // Moves t to full position `to` (loops included) and fires its callbacks; true when the
        // tween must now be killed (auto-kill on completion, or a failed getter/setter).
        internal static bool Goto(Tween t, float to, UpdateMode mode, bool rewinding = false)
        {
            if (!t.startupDone && !t.DoStartup()) return true;
            if (!t.playedOnce && mode == UpdateMode.Update)
            {
                t.playedOnce = true;
                Fire(t, t.onPlay);
                if (!t.active) return false;
            }

            float total = t.FullDuration;
            if (to < 0f) to = 0f;
            if (to > total) to = total;
            float from = t.fullPosition;
            int stepsDone = t.CompletedLoopsAt(to) - t.CompletedLoopsAt(from);
            bool wasComplete = t.isComplete;
            t.fullPosition = to;
            t.isComplete = !rewinding && t.loops >= 0 && to >= total && (total > 0f || !t.isBackwards);
            if (t.duration <= 0f && t.isComplete && !wasComplete) stepsDone = Math.Max(1, t.loops);

            if (!t.ApplyValues(from, to, mode)) return true;
            if (!t.active) return false;

            Fire(t, t.onUpdate);
            if (!t.active) return false;
            if (mode == UpdateMode.Update)
            {
                for (int i = 0; i < stepsDone && t.onStepComplete != null; i++)
                {
                    Fire(t, t.onStepComplete);
                    if (!t.active) return false;
                }
            }
            if (t.isComplete)
            {
                t.isPlaying = false;
                if (!wasComplete)
                {
                    Fire(t, t.onComplete);
                    if (!t.active) return false;
                }
            }
            else if (mode == UpdateMode.Update && t.isBackwards && to <= 0f && from > 0f)
            {
                // Playing backwards reached the start: the tween stops there (it is not killed).
                t.isPlaying = false;
                Fire(t, t.onRewind);
                if (!t.active) return false;
            }
            return t.autoKill && t.isComplete;
        }

        // Kills t (and the tweens nested in it); OnKill fires only with callbacks.
        internal static void Kill(Tween t, bool withCallbacks)
        {
            if (!t.active) return;
            t.active = false;
            t.isPlaying = false;
            tweens.Remove(t);
            if (withCallbacks) Fire(t, t.onKill);
            if (t is Sequence s)
            {
                foreach (Core.ABSSequentiable o in s.sequencedObjs)
                {
                    if (o is Tween nested) Kill(nested, withCallbacks);
                }
            }
        }

        internal static void Play(Tween t)
        {
            if (t.isPlaying) return;
            bool canMove = t.isBackwards ? t.fullPosition > 0f : !t.isComplete;
            if (!canMove) return;
            t.isPlaying = true;
            if (t.playedOnce && t.delayComplete) Fire(t, t.onPlay);
        }

        internal static void Pause(Tween t)
        {
            if (!t.isPlaying) return;
            t.isPlaying = false;
            Fire(t, t.onPause);
        }

        internal static void Rewind(Tween t, bool includeDelay)
        {
            t.isPlaying = false;
            bool rewound = false;
            if (t.delay > 0f)
            {
                if (includeDelay)
                {
                    rewound = t.elapsedDelay > 0f;
                    t.elapsedDelay = 0f;
                    t.delayComplete = false;
                }
                else
                {
                    rewound = t.elapsedDelay < t.delay;
                    t.elapsedDelay = t.delay;
                    t.delayComplete = true;
                }
            }
            if (t.fullPosition > 0f || t.isComplete || !t.startupDone)
            {
                rewound = true;
                if (Goto(t, 0f, UpdateMode.Goto, true))
                {
                    Kill(t, true);
                    return;
                }
            }
            t.isComplete = false;
            if (rewound && t.active) Fire(t, t.onRewind);
        }

        internal static void Restart(Tween t, bool includeDelay, float changeDelayTo)
        {
            bool wasPaused = !t.isPlaying;
            t.isBackwards = false;
            if (changeDelayTo >= 0f && t is Tweener) t.delay = changeDelayTo;
            Rewind(t, includeDelay);
            if (!t.active) return;
            t.isPlaying = true;
            if (wasPaused && t.playedOnce && t.delayComplete) Fire(t, t.onPlay);
        }

        internal static void Complete(Tween t, bool withCallbacks)
        {
            if (t.loops < 0 || t.isComplete) return;
            t.isPlaying = false;
            t.delayComplete = true;
            t.elapsedDelay = t.delay;
            if (Goto(t, t.FullDuration, withCallbacks ? UpdateMode.Update : UpdateMode.Goto)) Kill(t, true);
        }

        // Runs a callback; an exception in it is logged and the tweens go on.
        internal static void Fire(Tween t, TweenCallback callback)
        {
            if (callback == null) return;
            try
            {
                callback();
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("DOTween: an error inside a tween callback > " + e);
            }
        }
    }
}
