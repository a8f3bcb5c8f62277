using System;

namespace Zenvelin.Helpers.Tweening
{
    /// <summary>
    /// An animation that can be started, paused and killed from outside and reports its end, so
    /// ControllableAnimationSequence can chain tweens and coroutines alike.
    /// </summary>
    public interface IControllableAnimation
    {
        /// <summary>
        /// Starts the animation; onComplete runs once when it ends (not when it is killed).
        /// </summary>
        void Play(Action onComplete);
        void SetPaused(bool paused);
        /// <summary>
        /// Stops it; with complete it first jumps to its end state.
        /// </summary>
        void Kill(bool complete);
    }
}
