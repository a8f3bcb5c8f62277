/*
 * Builds DOTween tweens that move a UI element's anchored X or Y position or fade a CanvasGroup's
 * alpha, wraps each with DoTweenWithMemoryFactory.Wrap and, when a DoTweenWithMemoryList is given,
 * records the wrapper there. The GameObject and Component overloads only cast their transform to
 * RectTransform and forward to the RectTransform overload, where the work happens. Each builder
 * follows the same steps: create the tween, set its ease, wrap it, choose From or SetRelative
 * mode, then register and return the wrapper.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Zenvelin.Helpers.DoTween;

namespace Zenvelin.SBR2
{
    public static class UtilsGameAnimation
    {
        public static IDoTweenWithMemory CreateAnchorMoveXTweenWithMemory(
            DoTweenWithMemoryList memoryList, 
            GameObject target, float x, float duration, 
            bool relative, bool from = false, Ease ease = Ease.Linear)
        {
            // The 'as' cast yields null when the object has a plain Transform rather than a
            // RectTransform, and that null is passed on unchanged.
            return CreateAnchorMoveXTweenWithMemory(memoryList, target.transform as RectTransform, x, duration, relative, from, ease);
        }

        public static IDoTweenWithMemory CreateAnchorMoveXTweenWithMemory(
            DoTweenWithMemoryList memoryList, 
            Component target, float x, float duration, 
            bool relative, bool from = false, Ease ease = Ease.Linear)
        {
            return CreateAnchorMoveXTweenWithMemory(memoryList, target.transform as RectTransform, x, duration, relative, from, ease);
        }

        public static IDoTweenWithMemory CreateAnchorMoveXTweenWithMemory(
            DoTweenWithMemoryList memoryList, 
            RectTransform rectTransform, float x, float duration,
            bool relative, bool from = false, Ease ease = Ease.Linear)
        {
            var tween = rectTransform.DOAnchorPosX(x, duration);
            tween.SetEase(ease);
            var tweenWithMemory = DoTweenWithMemoryFactory.Wrap(tween);
            // With from set, the given value becomes the start point and the current anchored
            // position becomes the end, and relative offsets that start from the current value.
            // For example, with anchored X at 100 and x = 50, relative from runs 150 to 100,
            // absolute from runs 50 to 100, and relative to runs 100 to 150.
            if (from)
            {
                tween.From(relative);
            }
            else
            {
                tween.SetRelative(relative);
            }

            // A null list is allowed: the tween is still built and returned but is not recorded
            // anywhere.
            memoryList?.Add(tweenWithMemory);

            return tweenWithMemory;
        }

        public static IDoTweenWithMemory CreateAnchorMoveYTweenWithMemory(
            DoTweenWithMemoryList memoryList, 
            GameObject target, float y, float duration, 
            bool relative, bool from = false, Ease ease = Ease.Linear)
        {
            return CreateAnchorMoveYTweenWithMemory(memoryList, target.transform as RectTransform, y, duration, relative, from, ease);
        }

        public static IDoTweenWithMemory CreateAnchorMoveYTweenWithMemory(
            DoTweenWithMemoryList memoryList, 
            Component target, float y, float duration, 
            bool relative, bool from = false, Ease ease = Ease.Linear)
        {
            return CreateAnchorMoveYTweenWithMemory(memoryList, target.transform as RectTransform, y, duration, relative, from, ease);
        }

        public static IDoTweenWithMemory CreateAnchorMoveYTweenWithMemory(
            DoTweenWithMemoryList memoryList,
            RectTransform rectTransform, float y, float duration,
            bool relative, bool from = false, Ease ease = Ease.Linear)
        {
            var tween = rectTransform.DOAnchorPosY(y, duration);
            tween.SetEase(ease);
            var tweenWithMemory = DoTweenWithMemoryFactory.Wrap(tween);
            if (from)
            {
                tween.From(relative);
            }
            else
            {
                tween.SetRelative(relative);
            }

            memoryList?.Add(tweenWithMemory);

            return tweenWithMemory;
        }

        public static IDoTweenWithMemory CreateFadeTweenWithMemory(
            DoTweenWithMemoryList memoryList, 
            CanvasGroup canvasGroup, float alpha, float duration, 
            bool relative, bool from = false, Ease ease = Ease.Linear)
        {
            // Same flow as the anchor helpers, applied to alpha: with relative set, alpha is
            // offset from the group's current alpha rather than set outright.
            var tween = canvasGroup.DOFade(alpha, duration);
            tween.SetEase(ease);
            var tweenWithMemory = DoTweenWithMemoryFactory.Wrap(tween);
            if (from)
            {
                tween.From(relative);
            }
            else
            {
                tween.SetRelative(relative);
            }

            memoryList?.Add(tweenWithMemory);

            return tweenWithMemory;
        }
    }
}
