using System;
using System.Collections;
using UnityEngine;

namespace Zenvelin.InputSystem
{
    /// <summary>
    /// Serves as a base for any UI element that wants to engage with the input matrix,
    /// especially those that need to check if they're in a visible state or active input.
    /// </summary>
    /// <typeparam name="T">
    /// A struct or enum used to identify the specific input matrix stack.
    /// This should typically be a convertible value type, like an enum.
    /// </typeparam>
    [RequireComponent(typeof(CanvasGroup))]
    public class UiBaseForMatrix<T> : MonoBehaviour, IUiBaseForMatrix, IUiEventReceiver, IKeyEventReceiver, IInputMatrixReceiver where T : struct, IConvertible
    {
        /// <summary>
        /// When true, OnInputEnabled and OnInputDisabled also toggle every GraphicRaycaster found
        /// in the children, in addition to the CanvasGroup.
        /// </summary>
        [Tooltip("Should all GraphicRaycaster components be disabled if the UI does not receive input?")]
        public bool DisableGraphicRaycasters = true;

        public InputMatrixProvider InputMatrixProvider;

        #region Canvas Group 

        protected bool rootCanvasGroupInitialized;
        protected CanvasGroup rootCanvasGroup;
        /// <summary>
        /// Lazy load the CanvasGroup component on the GameObject.
        /// </summary>
        public CanvasGroup RootCanvasGroup
        {
            get
            {
                // The flag is kept separately so that a missing CanvasGroup is looked up only once
                // and then stays null.
                if (!rootCanvasGroupInitialized)
                {
                    rootCanvasGroupInitialized = true;
                    rootCanvasGroup = GetComponent<CanvasGroup>();
                }
                return rootCanvasGroup;
            }
        }
        #endregion

        #region Graphic Raycasters

        protected bool graphicRaycastersInitialized;
        protected UnityEngine.UI.GraphicRaycaster[] graphicRaycasters;
        /// <summary>
        /// Lazy initialisation is used to only check for GraphicRaycaster components
        /// once the first time this getter is called.
        /// </summary>
        public UnityEngine.UI.GraphicRaycaster[] GraphicRaycasters
        {
            get
            {
                if (!graphicRaycastersInitialized)
                {
                    graphicRaycastersInitialized = true;
                    // Inactive children are included, so raycasters under hidden sub-panels are
                    // also toggled. The array is cached on first access, so raycasters added later
                    // are never seen.
                    graphicRaycasters = GetComponentsInChildren<UnityEngine.UI.GraphicRaycaster>(includeInactive: true);
                }
                return graphicRaycasters;
            }
        }

        #endregion

        /// <summary>
        /// Forces the first SetActiveVisually call to apply the state even when activeSelf already
        /// matches, so the CanvasGroup's interactable flag gets set at least once.
        /// </summary>
        protected bool visualStateInitialized;

        #region -------------------- STACK ---------------------

        /// <summary>
        /// Returns the stack that this UI element belongs to.<br />
        /// ATTENTION: do not switch based on the object type, instead use properties on this extended class!
        /// This is to perverve the potential for aoto optimisations / turning this to a static calls.
        /// </summary>
        /// <returns></returns>
        public virtual T GetUiStack()
        {
            // Subclasses must override this. Otherwise every element shares the default stack
            // value, which is the first enum member for an enum.
            return default;
        }
        #endregion

        #region -------------------- INPUT MATRIX ---------------------

        public InputMatrix GetInputMatrix()
        {
            return InputMatrixProvider.InputMatrix;
        }

        /// <summary>
        /// Sets both "GameObject.SetActive()" and enables or disables input on the input matrix.
        /// Note: this is instant (not delayed).<br />
        /// If active input will be enabled AFTER SetActive() has been called.
        /// If not active input will be disabled BEFORE SetActive() is called.
        /// And in case (active == IsReceivingInput) nothing will happen.
        /// </summary>
        /// <param name="active"></param>
        public virtual void SetActiveAndInput(bool active)
        {
            // Finishes any pending coroutine-based transition first, so its final state is applied
            // before the new request.
            stopSetActiveAndInputCoroutine();

            if (!active)
            {
                // Input is popped only when this element is the top of its stack. A disable
                // request for an element buried lower down leaves the stack unchanged.
                if (InputMatrixProvider.InputMatrix.Peek(GetUiStack()) == this)
                {
                    SetInputEnabled(false);
                }
            }
            else
            {
                // Pushes unless this element is already on top, which prevents pushing the same
                // element twice in a row.
                if (InputMatrixProvider.InputMatrix.Peek(GetUiStack()) != this)
                {
                    SetInputEnabled(true);
                }
            }

            if (gameObject.activeSelf != active)
            { 
                SetActiveVisually(active);
            }
        }

        public virtual async System.Threading.Tasks.Task<bool> SetActiveAndInputAsync(System.Threading.CancellationToken ct,
            bool active, System.Func<System.Threading.CancellationToken, System.Threading.Tasks.Task> funcToWaitFor,
            bool changeInputImmediately = false, bool useCompatibilityTimeout = false)
        {
            stopSetActiveAndInputCoroutine();

            // With changeInputImmediately, input switches before the wait and only the visibility
            // change is deferred. Otherwise both are applied after the wait.
            if (changeInputImmediately && InputMatrixProvider.InputMatrix.IsReceivingInput(this) != active)
            {
                SetInputEnabled(active);
            }

            var waitTask = funcToWaitFor(ct);
            // With useCompatibilityTimeout a wait that never ends is given up after
            // CompatibilityTimeoutInSec (realtime), so the element can't stay half-switched.
            float giveUpAt = Time.realtimeSinceStartup + CompatibilityTimeoutInSec;
            while (useCompatibilityTimeout && !waitTask.IsCompleted && !ct.IsCancellationRequested && Time.realtimeSinceStartup < giveUpAt)
            {
                await System.Threading.Tasks.Task.Yield();
            }
            if (!useCompatibilityTimeout || waitTask.IsCompleted)
            {
                await waitTask;
            }

            // On cancellation neither visibility nor the deferred input change is applied, and
            // false is returned. Input already switched immediately is not reverted.
            if (ct.IsCancellationRequested)
            {
                return false;
            }
            
            if (!changeInputImmediately)
            {
                SetActiveAndInput(active);
            }
            else 
            {
                if (gameObject.activeSelf != active)
                {
                    SetActiveVisually(active);
                }
            }

            return true;
        }

        /// <summary>
        /// Safety limit for SetActiveAndInputAsync(useCompatibilityTimeout: true).
        /// </summary>
        public const float CompatibilityTimeoutInSec = 5f;

        /// <summary>
        /// Same as SetActiveAndInput(false).
        /// </summary>
        public void Hide()
        {
            SetActiveAndInput(false);
        }

        private Coroutine tmpSetActiveCoroutine;
        private bool tmpActiveAfterCoroutine;

        /// <summary>
        /// Stops the wait started by the IEnumerator overload and applies the state that overload
        /// would have applied at its end. The coroutine therefore can't leave the element
        /// half-switched.
        /// </summary>
        private void stopSetActiveAndInputCoroutine()
        {
            if (tmpSetActiveCoroutine != null)
            {
                StopCoroutine(tmpSetActiveCoroutine);
                tmpSetActiveCoroutine = null;

                // The value is read after the coroutine field is cleared. SetActiveVisually calls
                // back into this method and returns at once.
                if (gameObject.activeSelf != tmpActiveAfterCoroutine)
                {
                    SetActiveVisually(tmpActiveAfterCoroutine);
                }

                if (InputMatrixProvider.InputMatrix.IsReceivingInput(this) != tmpActiveAfterCoroutine)
                {
                    SetInputEnabled(tmpActiveAfterCoroutine);
                }
            }
        }

        public IEnumerator SetActiveAndInputAsync(bool active, System.Func<System.Collections.IEnumerator> funcToWaitFor,
            bool changeInputImmediately = false)
        {
            stopSetActiveAndInputCoroutine();

            if (changeInputImmediately && InputMatrixProvider.InputMatrix.IsReceivingInput(this) != active)
            {
                SetInputEnabled(active);
            }

            // The handle is stored so that a later call can cancel this wait through
            // stopSetActiveAndInputCoroutine.
            tmpSetActiveCoroutine = StartCoroutine(funcToWaitFor());
            tmpActiveAfterCoroutine = active;
            yield return tmpSetActiveCoroutine;            
            // Cleared before applying the final state. Otherwise SetActiveAndInput below would
            // stop and re-apply this same transition.
            tmpSetActiveCoroutine = null;

            if (!changeInputImmediately)
            {
                SetActiveAndInput(active);
            }
            else
            {
                if (gameObject.activeSelf != active)
                {
                    SetActiveVisually(active);
                }
            }
        }

        /// <summary>
        /// Sets the GameObjects "SetActive()" state but does not change the input state (active/not receiving input)<br />
        /// ATTENTION: Only use this in rare cases where you know what you are doing.
        /// </summary>
        /// <param name="active"></param>
        public virtual void SetActiveVisually(bool active)
        {
            stopSetActiveAndInputCoroutine();

            if (active)
            {
                // The interactable flag follows the input matrix, because an element made visible
                // without input must stay non-interactive.
                if (!gameObject.activeSelf || !visualStateInitialized)
                {
                    visualStateInitialized = true;
                    gameObject.SetActive(true);
                    if (RootCanvasGroup != null)
                    {
                        RootCanvasGroup.interactable = InputMatrixProvider.InputMatrix.IsReceivingInput(this);
                    }
                }
            }
            else
            {
                if (gameObject.activeSelf || !visualStateInitialized)
                {
                    visualStateInitialized = true;
                    gameObject.SetActive(false);
                    if (RootCanvasGroup != null)
                    {
                        RootCanvasGroup.interactable = false;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the activeness of this GameObject.
        /// </summary>
        /// <returns></returns>
        public virtual bool IsActive()
        {
            // Unity's overloaded null check is used so that this also returns false after the
            // component has been destroyed.
            if (this == null || gameObject == null)
                return false;
            return gameObject.activeSelf;
        }

        /// <summary>
        /// Returns true if this UI is receiving input.
        /// </summary>
        /// <returns></returns>
        public virtual bool IsInputEnabled()
        {
            return InputMatrixProvider.InputMatrix.IsReceivingInput(this);
        }

        /// <summary>
        /// Enables/Disables the CanvasGroups "interactable" which disables all graphic raycaster components.
        /// Use this to freeze your UI. It will be unresponsive until unfrozen again.
        /// </summary>
        /// <param name="enabled"></param>
        public virtual void SetInputEnabled(bool enabled)
        {
            if (enabled)
            {
                // Event triggers are wired up on every enable. Objects already carrying a
                // UiEventCatcherHelper are skipped, so repeated calls add no duplicate callbacks.
                InputMatrixProvider.InputMatrix.UiEventCatcherProvider.UiEventCatcher.CreateEventTriggersInChildren(this);
                InputMatrixProvider.InputMatrix.Push(GetUiStack(), this);
            }
            else
            {
                InputMatrixProvider.InputMatrix.Pop(GetUiStack(), this);
            }
        }

        public static void DisableInputAndDeactivateAllOnStack(InputMatrixProvider InputMatrixProvider, T stackId)
        {
            // This caps the loop at 100 iterations. SetActiveAndInput pops only when the element
            // is on top, and an element that never leaves the top would otherwise loop forever.
            int safety = 100;
            while (InputMatrixProvider.InputMatrix.Peek(stackId) != null && safety-- > 0)
            {
                // The cast yields null for a stack entry that is not a UiBaseForMatrix<T>, and the
                // following call would then throw.
                var ui = InputMatrixProvider.InputMatrix.Peek(stackId) as UiBaseForMatrix<T>;
                ui.SetActiveAndInput(false);
            }
        }

        #endregion

        #region IKeyEventReceiver

        public virtual bool OnKeyUp(KeyCode key)
        {
            return false;
        }

        public virtual bool OnPointerClick(GameObject target)
        {
            return false;
        }

        public virtual bool OnKeyDown(KeyCode key)
        {
            return false;
        }

        public virtual bool OnPointerDown(GameObject target)
        {
            return false;
        }

        public virtual bool OnPointerUp(GameObject target)
        {
            return false;
        }

        public virtual bool OnTouchEnd(GameObject target)
        {
            return false;
        }

        public virtual bool OnTouchStart(GameObject target)
        {
            return false;
        }
        #endregion

        #region IInputMatrixReceiver
        public virtual void OnInputEnabled()
        {
            // Re-enables the CanvasGroup when this element reaches the top of its stack.
            if (RootCanvasGroup != null)
            {
                RootCanvasGroup.interactable = true;
            }

            if (DisableGraphicRaycasters && GraphicRaycasters != null && GraphicRaycasters.Length > 0)
            {
                for (int i = 0; i < GraphicRaycasters.Length; i++)
                {
                    if (GraphicRaycasters[i] != null)
                    {
                        GraphicRaycasters[i].enabled = true;
                    }
                }
            }
        }

        public virtual void OnInputDisabled()
        {
            if (RootCanvasGroup != null)
            {
                // Disables the CanvasGroup when this element is no longer topmost on its stack.
                RootCanvasGroup.interactable = false;
            }

            if (DisableGraphicRaycasters && GraphicRaycasters != null && GraphicRaycasters.Length > 0)
            {
                for (int i = 0; i < GraphicRaycasters.Length; i++)
                {
                    if (GraphicRaycasters[i] != null)
                    {
                        GraphicRaycasters[i].enabled = false;
                    }
                }
            }
        }
        #endregion
    }
}
