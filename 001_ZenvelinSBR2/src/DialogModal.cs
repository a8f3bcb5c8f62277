using System;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenvelin.Helpers;
using Zenvelin.InputSystem;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Base of all modal dialogs. A dialog lives alone in an additive scene named after its class:
    /// Spawn loads it, showAfterLoad pushes it on the Modal stack, waits for the player's answer
    /// (show) and then closes it and unloads its scene.
    /// </summary>
    public class DialogModal<T> : UiBaseForMatrix<UiStack>
    {
        protected bool answered;
        protected T answer;

        public override UiStack GetUiStack()
        {
            return UiStack.Modal;
        }

        /// <summary>
        /// Loads the scene (additive), shows the dialog and returns its answer.
        /// </summary>
        public static async Task<T> SpawnFromScene<TDialog>(string sceneName, CancellationToken ct) where TDialog : DialogModal<T>
        {
            var dialog = await UtilsAsync.LoadScene<TDialog>(sceneName, LoadSceneMode.Additive, ct);
            if (dialog == null)
            {
                // LoadScene returns null when cancelled.
                ct.ThrowIfCancellationRequested();
                return default;
            }
            return await dialog.showAfterLoad(ct);
        }

        /// <summary>
        /// Shows the (already filled) dialog, waits for the answer, then closes it. The dialog is
        /// closed even if the wait is cancelled or throws.
        /// </summary>
        protected async Task<T> showAfterLoad(CancellationToken ct)
        {
            answered = false;
            try
            {
                SetActiveAndInput(true);
                return await show(ct);
            }
            finally
            {
                close();
            }
        }

        /// <summary>
        /// Waits until an answer is given through setAnswer (e.g. from OnKeyDown/OnPointerClick).
        /// </summary>
        protected virtual async Task<T> show(CancellationToken ct)
        {
            await waitForAnswer(ct);
            return answer;
        }

        protected void setAnswer(T result)
        {
            answer = result;
            answered = true;
        }

        /// <summary>
        /// Completes once setAnswer was called; throws when ct is cancelled first.
        /// </summary>
        protected async Task waitForAnswer(CancellationToken ct)
        {
            while (!answered)
            {
                ct.ThrowIfCancellationRequested();
                await Task.Yield();
            }
        }

        /// <summary>
        /// Awaits the first finished task of the list (its exception or cancellation is passed on)
        /// and returns it.
        /// </summary>
        protected static async Task<Task> waitForFirst(params Task[] tasks)
        {
            var finishedTask = await UtilsAsync.WhenAny(new System.Collections.Generic.List<Task>(tasks));
            await finishedTask;
            return finishedTask;
        }

        protected virtual void close()
        {
            if (this == null)
                return;

            SetActiveAndInput(false);
            var scene = gameObject.scene;
            if (scene.IsValid() && scene.isLoaded)
            {
                SceneManager.UnloadSceneAsync(scene);
            }
        }
    }
}
