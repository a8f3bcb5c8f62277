using System;
using System.Collections;
using UnityEngine;

namespace Zenvelin.Helpers.Tweening
{
    /// <summary>
    /// Runs a coroutine on a host MonoBehaviour as an IControllableAnimation. The routine gets this
    /// wrapper. onStart runs when it starts, onComplete when it has run to its end.
    /// </summary>
    public class ControllableAnimationCoroutine : IControllableAnimation
    {
        protected Func<ControllableAnimationCoroutine, IEnumerator> routine;
        protected MonoBehaviour host;
        protected Action onComplete;
        protected Action onStart;

        protected IEnumerator enumerator;
        protected Coroutine coroutine;
        protected Action onPlayComplete;
        protected bool finished;
        protected bool paused;

        public ControllableAnimationCoroutine(Func<ControllableAnimationCoroutine, IEnumerator> routine, MonoBehaviour host, Action onComplete = null, Action onStart = null)
        {
            this.routine = routine;
            this.host = host;
            this.onComplete = onComplete;
            this.onStart = onStart;
        }

        public void Play(Action onComplete)
        {
            onPlayComplete = onComplete;
            paused = false;
            if (host == null || !host.gameObject.activeInHierarchy)
            {
                // A coroutine can't start on an inactive host, so the routine is run to its end now.
                onStart?.Invoke();
                runToEnd();
                return;
            }
            coroutine = host.StartCoroutine(run());
        }

        protected IEnumerator run()
        {
            onStart?.Invoke();
            enumerator = routine(this);
            while (true)
            {
                if (paused)
                {
                    yield return null;
                    continue;
                }
                if (!enumerator.MoveNext())
                    break;
                yield return enumerator.Current;
            }
            coroutine = null;
            finish();
        }

        protected void finish()
        {
            finished = true;
            onComplete?.Invoke();
            var callback = onPlayComplete;
            onPlayComplete = null;
            callback?.Invoke();
        }

        /// <summary>
        /// Runs the rest of the routine at once, ignoring what it waits for.
        /// </summary>
        protected void runToEnd()
        {
            if (enumerator == null)
                enumerator = routine(this);
            drain(enumerator);
            finish();
        }

        static void drain(IEnumerator e)
        {
            while (e.MoveNext())
            {
                if (e.Current is IEnumerator inner && !(inner is CustomYieldInstruction))
                    drain(inner);
            }
        }

        public void SetPaused(bool paused)
        {
            this.paused = paused;
        }

        public void Kill(bool complete)
        {
            if (coroutine != null && host != null)
                host.StopCoroutine(coroutine);
            coroutine = null;
            onPlayComplete = null;
            if (complete && !finished)
                runToEnd();
        }
    }
}
