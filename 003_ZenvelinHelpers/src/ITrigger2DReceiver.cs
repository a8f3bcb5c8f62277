using UnityEngine;

namespace Zenvelin.Helpers
{
    /// <summary>
    /// Receives the trigger messages of a Trigger2D, with the trigger that saw them.
    /// </summary>
    public interface ITrigger2DReceiver
    {
        void OnCustomTriggerEnter2D(Trigger2D trigger, Collider2D other);
        void OnCustomTriggerStay2D(Trigger2D trigger, Collider2D other);
        void OnCustomTriggerExit2D(Trigger2D trigger, Collider2D other);
    }
}
