/*
 * Tests for the tween helpers: memory wrappers that record a tweened value and put it back, a list
 * that restores and clears them, a staggered rise for a set of game objects, and a group component
 * that plays child DOTweenAnimation components and reports when they finish. Each test builds its
 * objects, advances simulated time with EngineLoop, and then checks positions and tween states.
 */
using DG.Tweening;
using UnityEngine;
using Xunit;
using Zenvelin.Helpers.DoTween;
using Zenvelin.Helpers.Tweening;

namespace Zenvelin.Tests
{
    public class HelpersTweenTests : EngineTest
    {
        [Fact]
        public void TweenMemoryRestoresTheValueOnRequestAndOnKill()
        {
            var t = new GameObject("panel", typeof(RectTransform)).transform;
            // The y of 10 is the value the memory records when it wraps the tween. Halfway through
            // the 1 s move to 50, y must lie strictly between the two ends, so the loose 11 to 49
            // range allows for easing.
            t.localPosition = new Vector3(0f, 10f, 0f);
            var list = new DoTweenWithMemoryList();
            list.Add(DoTweenWithMemoryFactory.Wrap(t.DOLocalMove(new Vector3(0f, 50f, 0f), 1f)));
            EngineLoop.RunFor(0.5f);
            Assert.InRange(t.localPosition.y, 11f, 49f);
            // This puts y back to the 10 recorded at wrap time and empties the list.
            list.RestoreAndClear();
            Assert.Equal(10f, t.localPosition.y);
            Assert.Empty(list.Tweens);

            // With resetOnKill the value snaps back when the tween is killed.
            var memory = DoTweenWithMemoryFactory.Wrap(t.DOLocalMove(new Vector3(0f, 90f, 0f), 1f), resetOnKill: true);
            EngineLoop.RunFor(0.5f);
            // The value was already back at 10 before this second move started. Killing it halfway
            // must therefore snap y back to that recorded 10, not leave it near 50.
            memory.GetTween().Kill();
            Assert.Equal(10f, t.localPosition.y);
        }

        [Fact]
        public void FromImmediateRemembersTheEndValue()
        {
            var t = new GameObject("label").transform;
            // With From(), (5,0,0) becomes the start and the current origin becomes the end.
            // Because of fromImmediate, the start is applied before any frame runs, so x is
            // already 5. After the run, x is moved to 7, and Restore yields 0, the end value
            // rather than the start.
            var memory = DoTweenWithMemoryFactory.Wrap(t.DOLocalMove(new Vector3(5f, 0f, 0f), 1f).From(), fromImmediate: true);
            Assert.Equal(5f, t.localPosition.x);
            EngineLoop.RunFor(1.2f);
            t.localPosition = new Vector3(7f, 0f, 0f);
            memory.Restore();
            Assert.Equal(0f, t.localPosition.x);
        }

        [Fact]
        public void TweenUpWithDelayRaisesOnlyActiveItemsBackToTheirPlace()
        {
            var items = new[] { new GameObject("a"), new GameObject("b"), new GameObject("c") };
            items[1].SetActive(false);
            foreach (var i in items) i.transform.localPosition = new Vector3(0f, 100f, 0f);
            // An empty array yields no sequence at all.
            Assert.Null(UtilsDoTween.CreateTweenUpWithDelay(new GameObject[0], -20f));

            var seq = UtilsDoTween.CreateTweenUpWithDelay(items, -20f, 0.3f, 0.1f, 0.05f);
            EngineLoop.Frame();
            // After one frame the active item a sits at 100 + (-20) = 80. The inactive item b is
            // left at 100, untouched.
            Assert.Equal(80f, items[0].transform.localPosition.y, 1);
            Assert.Equal(100f, items[1].transform.localPosition.y);
            Assert.True(UtilsDoTween.IsActive(seq));
            EngineLoop.RunFor(1f);
            // After 1 s both active items are back at their own place, 100.
            Assert.Equal(100f, items[0].transform.localPosition.y, 3);
            Assert.Equal(100f, items[2].transform.localPosition.y, 3);
            UtilsDoTween.KillIfActive(seq);
            Assert.False(UtilsDoTween.IsActive(seq));
        }

        static DOTweenAnimation Mover(GameObject root, string name, float duration)
        {
            var child = new GameObject(name);
            child.SetActive(false);
            var anim = child.AddComponent<DOTweenAnimation>();
            anim.animationType = DOTweenAnimation.AnimationType.LocalMove;
            anim.endValueV3 = new Vector3(0f, 3f, 0f);
            anim.duration = duration;
            anim.autoPlay = false;
            anim.autoKill = false;
            child.transform.SetParent(root.transform);
            child.SetActive(true);
            return anim;
        }

        [Fact]
        public void AnimationGroupPlaysWhenTheTweensExistAndReportsCompletion()
        {
            var root = new GameObject("group");
            var quick = Mover(root, "quick", 0.2f);
            Mover(root, "slow", 0.5f);
            var hidden = Mover(root, "hidden", 1f);
            hidden.gameObject.SetActive(false);
            var group = root.AddComponent<DOTweenAnimationGroup>();
            int completed = 0;
            group.OnComplete = () => completed++;
            // The hidden member is not played, so it is not waited on either; forced, it is.
            group.Play();
            // The slow 0.5 s member decides when the first completion arrives. The forced play
            // that follows also waits on the 1 s hidden member.
            Assert.True(EngineLoop.RunUntil(() => completed == 1, 3f));
            Assert.True(group.HasCompleted());
            group.Play(playIfDisabled: true);
            Assert.True(EngineLoop.RunUntil(() => completed == 2, 3f));
            Assert.True(hidden.tween.IsComplete());

            // Killed mid-play, the group is stopped before its handler plays it again; the finished
            // quick tween then keeps running.
            group.Play();
            EngineLoop.RunFor(0.3f);
            // This handler counts the completion and then starts the group again from inside the
            // Kill call.
            group.OnComplete = () => { completed++; group.Play(); };
            group.Kill(triggerOnCompleteIfPlaying: true);
            Assert.Equal(3, completed);
            // The quick 0.2 s tween had already finished by 0.3 s. It is playing here only because
            // the handler's Play started it again after the kill.
            Assert.True(quick.tween != null && quick.tween.IsPlaying());
        }
    }
}
