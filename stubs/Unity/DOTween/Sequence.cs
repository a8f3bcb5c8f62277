// Stand-in for DOTween (Demigiant): Sequence, a tween that drives nested tweens placed at time
// positions (Insert).
// Nested tweens lose their own playing and are moved by the sequence; each reads its start value
// when the sequence first reaches it. The duration is the end of the last element.
using System.Collections.Generic;
using System.Linq;
using DG.Tweening.Core;
using DG.Tweening.Core.Enums;

namespace DG.Tweening
{
    public sealed class Sequence : Tween
    {
        internal List<ABSSequentiable> sequencedObjs = new List<ABSSequentiable>();

        internal Sequence()
        {
            easeType = Ease.Linear;
        }

        internal static bool CanAdd(Sequence s, Tween t)
        {
            return s.active && !s.creationLocked && t != null && t.active && !t.isSequenced && !ReferenceEquals(s, t);
        }

        internal static Sequence DoInsert(Sequence s, Tween t, float atPosition)
        {
            if (!CanAdd(s, t)) return s;
            TweenEngine.RemoveFromUpdates(t);
            atPosition += t.delay;
            t.isSequenced = t.creationLocked = true;
            if (t.loops < 0) t.loops = 1;
            t.autoKill = false;
            t.delay = t.elapsedDelay = 0f;
            t.delayComplete = true;
            t.sequencedPosition = atPosition;
            t.sequencedEndPosition = atPosition + t.FullDuration;
            if (t.sequencedEndPosition > s.duration) s.duration = t.sequencedEndPosition;
            s.sequencedObjs.Add(t);
            return s;
        }

        internal override bool DoStartup()
        {
            // An empty sequence without callbacks has nothing to do and is killed, as in DOTween.
            if (sequencedObjs.Count == 0 && !HasAnyCallback()) return false;
            startupDone = true;
            creationLocked = true;
            sequencedObjs = sequencedObjs.OrderBy(o => o.sequencedPosition).ToList(); // stable
            return true;
        }

        internal override bool ApplyValues(float from, float to, UpdateMode mode)
        {
            float d = duration;
            if (d <= 0f)
            {
                Cycle(0f, 0f, mode, false);
                return true;
            }

            if (to >= from)
            {
                Split(from, out int fromLoop, out float fromLocal);
                Split(to, out int toLoop, out float toLocal);
                for (int k = fromLoop; k <= toLoop && active; k++)
                {
                    float a = k == fromLoop ? fromLocal : 0f;
                    float b = k == toLoop ? toLocal : d;
                    bool inverse = loopType == LoopType.Yoyo && k % 2 == 1;
                    // A new Restart loop first puts the nested tweens back at the start, silently.
                    if (k != fromLoop && loopType != LoopType.Yoyo) Cycle(Eased(d), Eased(0f), mode, true);
                    if (inverse) Cycle(Eased(d - a), Eased(d - b), mode, false);
                    else Cycle(Eased(a), Eased(b), mode, false);
                }
            }
            else
            {
                Split(from, out int fromLoop, out float fromLocal);
                Split(to, out int toLoop, out float toLocal);
                for (int k = fromLoop; k >= toLoop && active; k--)
                {
                    float a = k == fromLoop ? fromLocal : d;
                    float b = k == toLoop ? toLocal : 0f;
                    bool inverse = loopType == LoopType.Yoyo && k % 2 == 1;
                    if (k != fromLoop && loopType != LoopType.Yoyo) Cycle(Eased(0f), Eased(d), mode, true);
                    if (inverse) Cycle(Eased(d - a), Eased(d - b), mode, false);
                    else Cycle(Eased(a), Eased(b), mode, false);
                }
            }
            return true;
        }

        // Loop and local position of a full position; an exact loop boundary counts as the end of
        // the previous loop.
        void Split(float full, out int loop, out float local)
        {
            if (full <= 0f)
            {
                loop = 0;
                local = 0f;
                return;
            }
            loop = CompletedLoopsAt(full);
            local = full - loop * duration;
            if (local <= 0f && loop > 0)
            {
                loop--;
                local = duration;
            }
            if (local > duration) local = duration;
        }

        float Eased(float local)
        {
            if (easeType == Ease.Linear || duration <= 0f) return local;
            return duration * EaseManager.Evaluate(easeType, local, duration);
        }

        // Moves the nested elements from local position a to b (as a jump when silent).
        void Cycle(float a, float b, UpdateMode mode, bool silent)
        {
            UpdateMode childMode = silent ? UpdateMode.Goto : mode;
            List<ABSSequentiable> objs = sequencedObjs;
            if (b >= a)
            {
                for (int i = 0; i < objs.Count && active; i++)
                {
                    ABSSequentiable o = objs[i];
                    if (o.sequencedPosition > b || o.sequencedEndPosition < a) continue;
                    MoveNested((Tween)o, b, childMode);
                }
            }
            else
            {
                for (int i = objs.Count - 1; i >= 0 && active; i--)
                {
                    ABSSequentiable o = objs[i];
                    if (o.sequencedPosition > a || o.sequencedEndPosition < b) continue;
                    MoveNested((Tween)o, b, childMode);
                }
            }
        }

        static void MoveNested(Tween t, float sequenceLocal, UpdateMode mode)
        {
            if (!t.active) return;
            float to = sequenceLocal - t.sequencedPosition;
            float total = t.FullDuration;
            if (to < 0f) to = 0f;
            if (to > total) to = total;
            TweenEngine.Goto(t, to, mode);
        }
    }
}
