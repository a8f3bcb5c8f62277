/*
 * Drives the input matrix, the key event catcher and UI screens through a test enum of three
 * stacks, a Recorder listener that logs every callback, and a TestScreen component that stores
 * click targets. The matrix is a shared asset, so each test first installs a two-row layout.
 * Listeners are then pushed onto and popped from stacks, and the tests check who receives enable
 * and disable calls, key events and pointer clicks. The last tests show and hide a screen with
 * waits.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Zenvelin.InputSystem;

namespace Zenvelin.Tests
{
    /// <summary>
    /// The numeric values match the stack numbers used in the cells of the matrix layout below.
    /// </summary>
    public enum TestStack { Modal = 0, Screen = 1, Overlay = 2 }

    /// <summary>A listener that records what the input system tells it.</summary>
    public class Recorder : IInputMatrixReceiver, IKeyEventReceiver, IUiEventReceiver
    {
        /// <summary>
        /// Enable and disable entries carry no name prefix, while key entries do, so tests compare
        /// whole sequences exactly.
        /// </summary>
        public readonly List<string> Log = new List<string>();
        readonly string name;
        /// <summary>
        /// OnKeyDown returns whatever this delegate returns. By default it returns false, so the
        /// recorder does not stop the event from going on. Tests replace it to act during dispatch.
        /// </summary>
        public Func<KeyCode, bool> KeyDown = k => false;
        public Recorder(string name) { this.name = name; }
        public void OnInputEnabled() => Log.Add("enabled");
        public void OnInputDisabled() => Log.Add("disabled");
        public bool OnKeyDown(KeyCode key) { Log.Add(name + " down " + key); return KeyDown(key); }
        public bool OnKeyUp(KeyCode key) { Log.Add(name + " up " + key); return false; }
        public bool OnPointerDown(GameObject target) { Log.Add("pdown " + target.name); return true; }
        public bool OnPointerUp(GameObject target) { Log.Add("pup " + target.name); return true; }
        public bool OnPointerClick(GameObject target) { Log.Add("click " + target.name); return true; }
        public bool OnTouchStart(GameObject target) { Log.Add("tstart " + target.name); return true; }
        public bool OnTouchEnd(GameObject target) { Log.Add("tend " + target.name); return true; }
        public override string ToString() => name;
    }

    public class TestScreen : UiBaseForMatrix<TestStack>
    {
        public TestStack Stack = TestStack.Screen;
        public readonly List<GameObject> Clicks = new List<GameObject>();
        public override TestStack GetUiStack() => Stack;
        /// <summary>
        /// A click is recorded with its target and reported as handled.
        /// </summary>
        public override bool OnPointerClick(GameObject target) { Clicks.Add(target); return true; }
    }

    public class InputSystemTests : EngineTest
    {
        /// <summary>
        /// This is the same shared instance on every call, so layout, listeners and the notify flag
        /// carry over between calls.
        /// </summary>
        static InputMatrix Matrix() => SerializedDefaults.SharedAsset<InputMatrixProvider>().InputMatrix;

        /// <summary>
        /// Row 0 puts stack 0 (Modal) in both columns. Row 1 puts Screen (1) in column 0 and
        /// Overlay (2) in column 1. A pushed modal therefore covers both columns ahead of the lower
        /// row.
        /// </summary>
        static void SetTwoRowMatrix() => Matrix().SetMatrix(new int?[,] { { 0, 0 }, { 1, 2 } });

        [Fact]
        public void LayeredRoutingActivatesTheTopOfTheFirstNonEmptyStackPerColumn()
        {
            var matrix = Matrix();
            SetTwoRowMatrix();
            var screen = new Recorder("screen");
            var overlay = new Recorder("overlay");
            var modal = new Recorder("modal");
            List<object> changed = null;
            // This keeps the last list of active receivers that the matrix reports.
            matrix.OnChanged = l => changed = l;

            matrix.Push(TestStack.Screen, screen);
            matrix.Push(TestStack.Overlay, overlay);
            Assert.True(matrix.IsReceivingInput(screen) && matrix.IsReceivingInput(overlay));

            // The modal row covers both columns and shuts off the row below.
            matrix.Push(TestStack.Modal, modal);
            // With the modal pushed, it is the only active receiver, and it is also the single key
            // listener counted below.
            Assert.Equal(new object[] { modal }, changed);
            Assert.Equal(new[] { "enabled", "disabled" }, screen.Log);
            Assert.Equal(1, matrix.CountKeyEventListeners());

            matrix.Pop(TestStack.Modal, modal);
            // Popping the modal disables it again, and the lower row's receivers come back.
            Assert.Equal(new[] { "enabled", "disabled" }, modal.Log);
            Assert.True(matrix.IsReceivingInput(screen) && matrix.IsReceivingInput(overlay));
            Assert.Same(overlay, matrix.Peek(TestStack.Overlay));
        }

        [Fact]
        public void PopRejectsAListenerThatIsNotOnTopAndAnEmptyStack()
        {
            var matrix = Matrix();
            SetTwoRowMatrix();
            var a = new Recorder("a");
            var b = new Recorder("b");
            // Assert.Throws checks the exact type, so the pop must throw a plain Exception, both
            // on an empty stack and for a listener that is not on top.
            Assert.Throws<Exception>(() => matrix.Pop(TestStack.Screen, a));
            matrix.Push(TestStack.Screen, a);
            matrix.Push(TestStack.Screen, b);
            Assert.Throws<Exception>(() => matrix.Pop(TestStack.Screen, a));
            Assert.Throws<ArgumentException>(() => matrix.Push<TestStack>(TestStack.Screen, null));
            // Peek on an empty stack gives null rather than throwing.
            Assert.Null(matrix.Peek(TestStack.Modal));
        }

        [Fact]
        public void KeyEventsReachTheNewestListenerFirstAndFreezeWithNotifyListeners()
        {
            var matrix = Matrix();
            SetTwoRowMatrix();
            var updater = new GameObject("keys").AddComponent<KeyEventCatcherUpdater>();
            // The updater is created and filled so the simulated keys are handed on to the
            // listeners each frame.
            SerializedDefaults.Fill(updater, updater.gameObject);
            var log = new List<string>();
            var first = new Recorder("first");
            var second = new Recorder("second");
            matrix.Push(TestStack.Screen, first);
            matrix.Push(TestStack.Overlay, second);

            Input.SimulateKeyDown(KeyCode.Space);
            EngineLoop.Frame();
            Input.SimulateKeyUp(KeyCode.Space);
            EngineLoop.Frame();
            // Both recorders return false from OnKeyDown, so after the newer listener, second, the
            // same down and up also reach first.
            Assert.Equal(new[] { "enabled", "second down Space", "second up Space" }, second.Log);
            Assert.Equal(new[] { "enabled", "first down Space", "first up Space" }, first.Log);

            matrix.SetNotifyListeners(false);
            Input.SimulateKeyDown(KeyCode.A);
            EngineLoop.Frame();
            // Three entries (enabled, down, up) means the A key was never delivered while
            // notifying was off.
            Assert.Equal(3, first.Log.Count);
            // The flag lives on the shared matrix, so it is switched back on for the tests that
            // follow.
            matrix.SetNotifyListeners(true);
        }

        [Fact]
        public void AListenerRemovedDuringDispatchIsSkippedAndOneAddedWaitsForTheNextKey()
        {
            var catcher = SerializedDefaults.SharedAsset<KeyEventCatcher>();
            var late = new Recorder("late");
            var victim = new Recorder("victim");
            var remover = new Recorder("remover");
            // During its own handling of the key, the remover takes victim out and adds late. It
            // then returns true.
            remover.KeyDown = k => { catcher.RemoveListener(victim); catcher.AddListener(late); return true; };
            catcher.AddListener(victim, remover);

            Input.SimulateKeyDown(KeyCode.Return);
            EngineLoop.Frame();
            // The catcher is also updated directly after the frame. The logs below allow only one
            // delivery in all.
            catcher.Update();
            Assert.Single(remover.Log);
            Assert.Empty(victim.Log);
            Assert.Empty(late.Log);
            // Two listeners are left: the remover and late. The removed victim is no longer
            // counted.
            Assert.Equal(2, catcher.CountListeners());
        }

        static TestScreen NewScreen(out GameObject button)
        {
            var root = new GameObject("screen", typeof(RectTransform));
            var screen = root.AddComponent<TestScreen>();
            SerializedDefaults.Fill(screen, root);
            button = new GameObject("button", typeof(RectTransform));
            button.transform.SetParent(root.transform, false);
            button.AddComponent<EventTrigger>();
            var label = new GameObject("label", typeof(RectTransform));
            label.transform.SetParent(button.transform, false);
            return screen;
        }

        [Fact]
        public void PointerClickOnANestedObjectReachesTheScreenWithTheTriggerObject()
        {
            SetTwoRowMatrix();
            var screen = NewScreen(out var button);
            screen.SetActiveAndInput(true);
            Assert.True(screen.IsInputEnabled());
            // Enabling input also makes the screen's root canvas group interactable.
            Assert.True(screen.RootCanvasGroup.interactable);

            var label = button.transform.GetChild(0).gameObject;
            // The press and the raycast hit the nested label, but the event runs on the button.
            // The screen is expected to record the button, the object holding the trigger, not the
            // label.
            var data = new PointerEventData(null) { pointerPress = label, pointerCurrentRaycast = new RaycastResult { gameObject = label } };
            ExecuteEvents.Execute(button, data, ExecuteEvents.pointerClickHandler);
            Assert.Equal(new[] { button }, screen.Clicks);

            // A screen that lost input hears nothing.
            screen.SetActiveAndInput(false);
            // Turning input off also deactivates the screen's game object.
            Assert.False(screen.gameObject.activeSelf);
            ExecuteEvents.Execute(button, data, ExecuteEvents.pointerClickHandler);
            Assert.Single(screen.Clicks);
        }

        [Fact]
        public void AsyncShowWaitsForTheFunctionThenEnablesInput()
        {
            SetTwoRowMatrix();
            var screen = NewScreen(out _);
            screen.gameObject.SetActive(false);
            // The show function yields twice. Until it finishes, the object stays inactive and the
            // task stays incomplete. Only after that does the task give true, with the object
            // active and input on.
            Task<bool> shown = screen.SetActiveAndInputAsync(CancellationToken.None, true, async ct => { await Task.Yield(); await Task.Yield(); });
            Assert.False(screen.gameObject.activeSelf);
            Assert.False(shown.IsCompleted);
            Assert.True(EngineLoop.RunUntil(() => shown.IsCompleted, 1f));
            Assert.True(shown.Result);
            Assert.True(screen.IsInputEnabled() && screen.gameObject.activeSelf);

            // Hiding with the input switched at once: input goes now, the object after the wait.
            screen.StartCoroutine(screen.SetActiveAndInputAsync(false, () => Wait(0.2f), changeInputImmediately: true));
            EngineLoop.Frame();
            Assert.False(screen.IsInputEnabled());
            Assert.True(screen.gameObject.activeSelf);
            EngineLoop.RunFor(0.3f);
            Assert.False(screen.gameObject.activeSelf);
        }

        static System.Collections.IEnumerator Wait(float seconds) { yield return new WaitForSeconds(seconds); }
    }
}
