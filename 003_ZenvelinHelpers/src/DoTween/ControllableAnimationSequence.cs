using System;
using System.Collections.Generic;
using Zenvelin.Helpers.Tweening;

namespace Zenvelin.Helpers.DoTween
{
    /// <summary>
    /// Plays groups of animations one after another: all animations of a group start together and
    /// the next group starts when the last of them has completed. When the last group is done the
    /// on-complete listeners run. Kill stops it without running them.
    /// </summary>
    [Serializable]
    public class ControllableAnimationSequence
    {
        protected List<List<IControllableAnimation>> groups = new List<List<IControllableAnimation>>();
        protected List<Action> onCompleteListeners = new List<Action>();
        protected int current = -1;
        protected int pending;
        protected bool playing;
        protected bool paused;
        // Bumped by every Play and Kill so completions of an older run are ignored.
        protected int run;

        /// <summary>
        /// Kills the animations and removes them (the listeners stay).
        /// </summary>
        public void Clear()
        {
            Kill(false);
            groups.Clear();
        }

        /// <summary>
        /// Adds the animation as a new group at the end.
        /// </summary>
        public void PushAnimation(IControllableAnimation animation)
        {
            groups.Add(new List<IControllableAnimation> { animation });
        }

        /// <summary>
        /// The index of the group AddAnimation would create next.
        /// </summary>
        public int NextIndex()
        {
            return groups.Count;
        }

        public void AddAnimation(int index, IControllableAnimation animation)
        {
            while (groups.Count <= index)
                groups.Add(new List<IControllableAnimation>());
            groups[index].Add(animation);
        }

        public void Play()
        {
            run++;
            playing = true;
            paused = false;
            current = -1;
            playNext(run);
        }

        protected void playNext(int run)
        {
            current++;
            if (current >= groups.Count)
            {
                playing = false;
                foreach (var listener in onCompleteListeners.ToArray())
                    listener();
                return;
            }

            var group = groups[current];
            pending = group.Count;
            if (pending == 0)
            {
                playNext(run);
                return;
            }
            foreach (var animation in group.ToArray())
            {
                animation.Play(() => onAnimationComplete(run));
                // A group that starts while the sequence is paused is held at once.
                if (paused && run == this.run)
                    animation.SetPaused(true);
            }
        }

        protected void onAnimationComplete(int run)
        {
            if (run != this.run || !playing)
                return;
            pending--;
            if (pending == 0)
                playNext(run);
        }

        public void SetPaused(bool paused)
        {
            this.paused = paused;
            if (playing && current >= 0 && current < groups.Count)
            {
                foreach (var animation in groups[current])
                    animation.SetPaused(paused);
            }
        }

        /// <summary>
        /// Stops every animation; with complete each first jumps to its end state.
        /// </summary>
        public void Kill(bool complete)
        {
            run++;
            playing = false;
            current = -1;
            foreach (var group in groups)
            {
                foreach (var animation in group)
                    animation.Kill(complete);
            }
        }

        public void AddOnCompleteListener(Action listener)
        {
            if (!onCompleteListeners.Contains(listener))
                onCompleteListeners.Add(listener);
        }

        public void RemoveOnCompleteListener(Action listener)
        {
            onCompleteListeners.Remove(listener);
        }
    }
}
