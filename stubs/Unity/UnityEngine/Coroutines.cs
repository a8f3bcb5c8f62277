// Stand-in for Unity's coroutine scheduler and yield instructions: null, WaitForSeconds,
// WaitForSecondsRealtime, WaitForEndOfFrame, WaitForFixedUpdate,
// CustomYieldInstruction, AsyncOperation, a started Coroutine and nested IEnumerators.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingFor;
        internal float resumeTime;
        internal int yieldFrame;
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float waitUntil = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (waitUntil < 0f) waitUntil = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < waitUntil;
                if (!wait) waitUntil = -1f;
                return wait;
            }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }

    internal static class Coroutines
    {
        internal enum Phase { FixedUpdate, Update, EndOfFrame }
        static readonly List<Coroutine> running = new List<Coroutine>();

        internal static void Clear() => running.Clear();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            running.Add(c);
            Step(c);
            return c;
        }

        internal static void Stop(Coroutine c) { c.done = true; running.Remove(c); }
        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var c in running.ToArray()) if (ReferenceEquals(c.owner, owner)) Stop(c);
        }

        static Phase PhaseOf(object wait) => wait is WaitForEndOfFrame ? Phase.EndOfFrame : wait is WaitForFixedUpdate ? Phase.FixedUpdate : Phase.Update;

        internal static void Resume(Phase phase)
        {
            foreach (var c in running.ToArray())
            {
                if (c.done || PhaseOf(c.waitingFor) != phase) continue;
                if (phase != Phase.EndOfFrame && Time.frameCount <= c.yieldFrame) continue;
                if (!IsReady(c)) continue;
                c.waitingFor = null;
                Step(c);
            }
        }

        static bool IsReady(Coroutine c)
        {
            switch (c.waitingFor)
            {
                case WaitForSeconds _: return Time.time >= c.resumeTime;
                case Coroutine other: return other.done;
                case AsyncOperation op: return op.isDone;
                case CustomYieldInstruction cy: return !cy.keepWaiting;
                // Yielding a Task waits here until it completes, whereas Unity has no special case
                // for Task and resumes on the next frame, as it does for any other object.
                case System.Threading.Tasks.Task task: return task.IsCompleted;
                default: return true;
            }
        }

        static void Step(Coroutine c)
        {
            while (!c.done)
            {
                var current = c.stack.Peek();
                bool moved;
                try { moved = current.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop(c);
                    return;
                }
                if (c.done) return;
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) { Stop(c); return; }
                    continue;
                }
                var y = current.Current;
                if (y is CustomYieldInstruction cy)
                {
                    if (!cy.keepWaiting) continue;
                    c.waitingFor = cy;
                    c.yieldFrame = Time.frameCount;
                    return;
                }
                if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
                if (y is WaitForSeconds w) c.resumeTime = Time.time + w.seconds;
                if (y is Coroutine other && other.done) continue;
                c.waitingFor = y ?? new object();
                c.yieldFrame = Time.frameCount;
                return;
            }
        }
    }
}
