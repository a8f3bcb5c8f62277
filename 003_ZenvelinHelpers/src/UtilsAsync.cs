using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Zenvelin.Helpers
{
    /// <summary>
    /// Task based helpers for scene loading and waiting on UI input. Awaits continue on the main
    /// thread (the engine's SynchronizationContext runs them once per frame).
    /// </summary>
    public static class UtilsAsync
    {
        /// <summary>
        /// Loads the scene and returns the T on its root objects (a scene's root carries its main
        /// script). Returns null if cancelled or if the scene has no T.
        /// </summary>
        public static async Task<T> LoadScene<T>(string sceneName, LoadSceneMode mode, CancellationToken ct) where T : Component
        {
            if (ct.IsCancellationRequested)
                return null;

            var operation = SceneManager.LoadSceneAsync(sceneName, mode);
            while (operation != null && !operation.isDone)
            {
                if (ct.IsCancellationRequested)
                    return null;
                await Task.Yield();
            }
            if (ct.IsCancellationRequested)
                return null;

            var scene = SceneManager.GetSceneByName(sceneName);
            if (!scene.IsValid())
                return null;
            foreach (var root in scene.GetRootGameObjects())
            {
                var result = root.GetComponent<T>();
                if (result != null)
                    return result;
            }
            foreach (var root in scene.GetRootGameObjects())
            {
                var result = root.GetComponentInChildren<T>(true);
                if (result != null)
                    return result;
            }
            return null;
        }

        /// <summary>Completes when the button is clicked; cancelled when ct is cancelled.</summary>
        public static Task PressButton(CancellationToken ct, Button button)
        {
            var tcs = new TaskCompletionSource<bool>();
            UnityEngine.Events.UnityAction onClick = null;
            CancellationTokenRegistration registration = default(CancellationTokenRegistration);
            onClick = () =>
            {
                button.onClick.RemoveListener(onClick);
                registration.Dispose();
                tcs.TrySetResult(true);
            };
            button.onClick.AddListener(onClick);
            registration = ct.Register(() =>
            {
                button.onClick.RemoveListener(onClick);
                tcs.TrySetCanceled(ct);
            });
            return tcs.Task;
        }

        /// <summary>Completes in the frame the back key/button is pressed; cancelled when ct is cancelled.</summary>
        public static async Task PressBack(CancellationToken ct)
        {
            // Skip the current frame so a back press that opened the caller does not count.
            await Task.Yield();
            while (!UtilsInput.BackPressed())
            {
                ct.ThrowIfCancellationRequested();
                await Task.Yield();
            }
            ct.ThrowIfCancellationRequested();
        }

        /// <summary>Task.WhenAny for a list: the result is the same instance as the finished task in the list.</summary>
        public static Task<Task> WhenAny(List<Task> tasks)
        {
            return Task.WhenAny(tasks);
        }
    }
}
