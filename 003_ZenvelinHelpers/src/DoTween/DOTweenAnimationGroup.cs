/*
 * Drives a set of DOTweenAnimation components as one unit. Play restarts each one, Kill stops
 * those still playing, and OnDisable rewinds them. The set comes from the cached Animations
 * property. Play waits while the first animation's tween is still null, and LateUpdate repeats
 * that request once the tween exists. While playing, LateUpdate polls HasCompleted every frame and
 * fires OnComplete once it returns true.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using System.Linq;
using UnityEngine;

namespace Zenvelin.Helpers.DoTween
{
    /// <summary>
    /// This allows you to start and stop multiple DOTweenAnimation components from one central point.
    /// </summary>
    public class DOTweenAnimationGroup : MonoBehaviour
    {
        /// <summary>
        /// Raised from LateUpdate when HasCompleted turns true, or from Kill when asked to. It is
        /// not serialized, so it must be assigned from code.
        /// </summary>
        [NonSerialized]
        public System.Action OnComplete;

        [Tooltip("Automatically use all the DOTweenAnimation components of this object and its children.")]
        public bool AllAnimationsInChildren = true;

        [Tooltip("An explicit list of DOTweenAnimation components.\n If AllAnimationsInChildren is true then these will be added to the total list.")]
        public List<DOTweenAnimation> ExplicitAnimations;

        /// <summary>
        /// Built on the first read of Animations and never rebuilt, so children added later are not
        /// picked up.
        /// </summary>
        protected List<DOTweenAnimation> allAnimationsInChildren;
        public List<DOTweenAnimation> Animations
        {
            get
            {
                if (AllAnimationsInChildren)
                {
                    if (allAnimationsInChildren == null)
                    {
                        // Passing true includes inactive children. Explicit entries are appended
                        // only when absent, so a child that is also listed explicitly appears
                        // once.
                        allAnimationsInChildren = GetComponentsInChildren<DOTweenAnimation>(true).ToList();
                        if (ExplicitAnimations != null)
                        {
                            foreach (var entry in ExplicitAnimations)
                            {
                                if (!allAnimationsInChildren.Contains(entry))
                                    allAnimationsInChildren.Add(entry);
                            }
                        }
                    }
                    return allAnimationsInChildren;
                }

                // This may be null if the explicit list was never assigned, which is why every
                // caller checks for null.
                return ExplicitAnimations;
            }
        }

        protected bool firstFrameDone;
        protected bool playRequestedBeforeFirstFrameEnd;
        
        protected bool isPlaying;
        /// <summary>
        /// Keeps the argument given to Play, so HasCompleted counts the same animations that Play
        /// restarted.
        /// </summary>
        protected bool playingIfDisabled;
        public void LateUpdate()
        {
            if(isPlaying && HasCompleted())
            {
                isPlaying = false;
                OnComplete?.Invoke();
            }

            if (!firstFrameDone && Animations != null && Animations.Count > 0)
            {
                // Only the first entry's tween is tested before the deferred Play runs.
                var firstTween = Animations[0].tween;
                if (firstTween != null)
                {
                    firstFrameDone = true;
                    
                    // play now
                    if (playRequestedBeforeFirstFrameEnd)
                    {
                        playRequestedBeforeFirstFrameEnd = false;
                        Play();
                    }
                }
            }
        }

        public void OnDisable()
        {
            if (Animations != null && Animations.Count > 0)
            {
                foreach (var anim in Animations)
                {
                    if (anim != null)
                    {
                        anim.DORewind();
                    }
                }
            }
        }

        public void Play(bool playIfDisabled = false)
        {
            if (Animations != null && Animations.Count > 0)
            {
                // Make sure the first tween has started
                var firstTween = Animations[0].tween;
                // The request is stored and replayed from LateUpdate by a call with no argument,
                // so that replay uses playIfDisabled false.
                if (firstTween == null)
                {
                    playRequestedBeforeFirstFrameEnd = true;
                    return;
                }

                isPlaying = true;
                playingIfDisabled = playIfDisabled;
                
                foreach (var anim in Animations)
                {
                    if (anim != null)
                    {
                        // Inactive objects are skipped unless forced, and HasCompleted skips them
                        // too.
                        if (playIfDisabled || anim.gameObject.activeInHierarchy)
                        {
                            // DORestart rewinds the tween and plays it from the start, whether it
                            // was running or finished.
                            anim.DORestart();
                        }
                    }
                }
            }
        }

        public void Kill(bool triggerOnCompleteIfPlaying = false)
        {
            // The group is stopped before OnComplete is invoked, so a handler that calls Play
            // again keeps running.
            var complete = isPlaying & triggerOnCompleteIfPlaying;
            isPlaying = false;

            if (Animations != null && Animations.Count > 0)
            {
                foreach (var anim in Animations)
                {
                    // Only tweens on active objects that are currently playing are killed; paused
                    // or finished ones are left untouched.
                    if (anim != null && anim.gameObject.activeInHierarchy && anim.tween != null && anim.tween.IsPlaying())
                    {
                        anim.DOKill();
                    }
                }
            }

            if (complete)
            {
                OnComplete?.Invoke();
            }
        }

        public bool HasCompleted()
        {
            if (Animations != null && Animations.Count > 0)
            {
                foreach (var anim in Animations)
                {
                    if (anim != null && (playingIfDisabled || anim.gameObject.activeInHierarchy))
                    {
                        // An animation counts as unfinished when its tween is missing, not
                        // complete, or no longer active.
                        if(anim.tween == null || (anim.tween != null && !anim.tween.IsComplete() || (anim.tween != null && !anim.tween.IsActive())))
                            return false;
                    }
                }
            }

            // An empty or null set counts as completed.
            return true;
        }
    }
}
