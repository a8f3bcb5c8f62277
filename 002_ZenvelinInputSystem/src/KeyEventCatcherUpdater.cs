using UnityEngine;

namespace Zenvelin.InputSystem
{
    /// <summary>
    /// Updates the KeyEventCatcher once per frame in LateUpdate.
    /// </summary>
    public class KeyEventCatcherUpdater : MonoBehaviour
    {
        public KeyEventCatcherProvider KeyEventCatcherProvider;

        /// <summary>
        /// Keys are polled in LateUpdate, after ordinary Update callbacks in the same frame.
        /// Exactly one updater should exist per catcher, because Unity's GetKeyDown stays true for
        /// the whole frame and a second updater would dispatch each event twice.
        /// </summary>
        void LateUpdate()
        {
            this.KeyEventCatcherProvider.KeyEventCatcher.Update();
        }

    }
}
