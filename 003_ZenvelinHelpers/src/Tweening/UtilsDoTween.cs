using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace Zenvelin.Helpers.Tweening
{
    public class UtilsDoTween
    {
        /// <summary>
        /// Returns true if any of the given tweens were active then kills them all.
        /// </summary>
        /// <returns>true if any tween was active</returns>
        public static bool KillIfActive(params Tween[] tweens)
        {
            bool result = false;

            // Every tween is checked, not just up to the first active one, so all active tweens
            // are killed; null entries are skipped by IsActive.
            foreach (Tween tween in tweens)
            {
                if (IsActive(tween))
                {
                    tween.Kill();
                    result = true;
                }
            }

            return result;
        }

        public static bool IsActive(Tween tween)
        {
            // Null check first so an unassigned field can be passed without a null reference
            // exception.
            return tween != null && tween.IsActive();
        }

        /// <summary>
        /// Returns true if the sequence was active then it kills it.
        /// </summary>
        /// <returns>true if sequence was active</returns>
        public static bool KillIfActive(Sequence sequence)
        {
            bool result = IsActive(sequence);
            if (IsActive(sequence))
            {
                sequence.Kill();
            }
            return result;
        }

        public static bool IsActive(Sequence sequence)
        {
            return sequence != null && sequence.IsActive();
        }

        public static Sequence CreateTweenUpWithDelay(IList<GameObject> items, float deltaY, float animationDurationInSec = 0.3f, float delayInSec = 0.0f, float delayBetweenItems = 0.05f)
        {
            // Null or empty input returns null rather than an empty sequence, so callers must
            // null-check the result.
            if(items == null || items.Count == 0) return null;
            
            Sequence playbackChangeTextSequence = DOTween.Sequence();
            
            // Counts only animated items so hidden items leave no gap in the stagger; e.g. with
            // 0.05 spacing the third visible item starts at delayInSec + 0.10.
            int itemsAnimated = 0;
            for(int i = 0; i < items.Count; i++)
            {
                // only animate active ones
                if(items[i].activeInHierarchy)
                {
                    // From(true) treats deltaY as relative, so each item starts deltaY below its
                    // current local Y and rises back to where it is now.
                    var tween = items[i].transform
                        .DOLocalMoveY(deltaY, animationDurationInSec)
                        .From(true)
                        .SetEase(Ease.OutBack);
                    
                    playbackChangeTextSequence.Insert(delayInSec + itemsAnimated * delayBetweenItems, tween);
                    itemsAnimated++;
                }
            }

            return playbackChangeTextSequence;
        }
    }
}
