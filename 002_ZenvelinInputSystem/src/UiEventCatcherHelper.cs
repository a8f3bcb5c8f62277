using UnityEngine;

namespace Zenvelin.InputSystem
{
    /// <summary>
    /// Used to detect if a GameObject gets deactivated and to call the necessary events on the UiEventCatcher to notify the listeners.
    /// </summary>
    public class UiEventCatcherHelper : MonoBehaviour
    {
        protected UiEventCatcher UiEventCatcher;
        protected bool TriggerEventsOnDeactivation;

        public void Init(UiEventCatcher uiEventCatcher, bool triggerEventsOnDeactivation)
        {
            UiEventCatcher = uiEventCatcher;
            TriggerEventsOnDeactivation = triggerEventsOnDeactivation;
        }

        /// <summary>
        /// Unity calls OnDisable for every deactivation, including a parent being deactivated and
        /// the object being destroyed.
        /// </summary>
        private void OnDisable()
        {
            if (TriggerEventsOnDeactivation)
                UiEventCatcher.OnObjectDisabled(gameObject);
        }
    }
}
