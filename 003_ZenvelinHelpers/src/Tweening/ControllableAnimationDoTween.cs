using System;
using DG.Tweening;

namespace Zenvelin.Helpers.Tweening
{
    /// <summary>
    /// Wraps a (paused) DOTween tween or sequence as an IControllableAnimation.
    /// </summary>
    public class ControllableAnimationDoTween : IControllableAnimation
    {
        protected Tween tween;
        protected Action onComplete;
        protected bool playing;

        public ControllableAnimationDoTween(Tween tween)
        {
            this.tween = tween;
        }

        public void Play(Action onComplete)
        {
            this.onComplete = onComplete;
            playing = true;
            // With a null, killed or completed tween, onComplete runs at once, inside Play.
            if (tween == null || !tween.IsActive() || tween.IsComplete())
            {
                // Nothing left to play.
                finish();
                return;
            }
            // Removing finish before adding it keeps repeated Play calls from registering it
            // twice.
            tween.onComplete -= finish;
            tween.onComplete += finish;
            tween.Play();
        }

        protected void finish()
        {
            playing = false;
            if (tween != null)
                tween.onComplete -= finish;
            // The callback is cleared before it is invoked, so a Play started from inside the
            // callback keeps its new onComplete.
            var callback = onComplete;
            onComplete = null;
            callback?.Invoke();
        }

        public void SetPaused(bool paused)
        {
            if (tween == null || !tween.IsActive())
                return;
            if (paused)
                tween.Pause();
            else if (playing)
                tween.Play();
        }

        public void Kill(bool complete)
        {
            // The callback is cleared first, so Kill(true) completes the tween without running the
            // Play callback.
            onComplete = null;
            playing = false;
            if (tween != null && tween.IsActive())
                tween.Kill(complete);
        }
    }
}
