using System.Collections.Generic;
using UnityEngine;

namespace Zenvelin.Helpers
{
    /// <summary>
    /// Sits on a GameObject with a trigger Collider2D and forwards its trigger messages to
    /// ITrigger2DReceiver scripts, so one receiver can tell several triggers apart. Receivers are
    /// the assigned ones, else those on the nearest object up the hierarchy (itself included)
    /// that has any.
    /// </summary>
    public class Trigger2D : MonoBehaviour
    {
        [Tooltip("Scripts implementing ITrigger2DReceiver. Empty: the nearest receivers in the parents.")]
        public List<MonoBehaviour> Receivers = new List<MonoBehaviour>();

        protected List<ITrigger2DReceiver> receivers;

        /// <summary>
        /// Drops the cached receivers so they are looked up again (also Unity's editor Reset).
        /// </summary>
        public void Reset()
        {
            receivers = null;
        }

        protected List<ITrigger2DReceiver> getReceivers()
        {
            if (receivers != null)
                return receivers;

            receivers = new List<ITrigger2DReceiver>();
            foreach (var r in Receivers)
            {
                if (r is ITrigger2DReceiver receiver && r != null)
                    receivers.Add(receiver);
            }
            for (var t = transform; receivers.Count == 0 && t != null; t = t.parent)
            {
                receivers.AddRange(t.GetComponents<ITrigger2DReceiver>());
            }
            return receivers;
        }

        public void OnTriggerEnter2D(Collider2D other)
        {
            foreach (var r in getReceivers().ToArray())
                r.OnCustomTriggerEnter2D(this, other);
        }

        public void OnTriggerStay2D(Collider2D other)
        {
            foreach (var r in getReceivers().ToArray())
                r.OnCustomTriggerStay2D(this, other);
        }

        public void OnTriggerExit2D(Collider2D other)
        {
            foreach (var r in getReceivers().ToArray())
                r.OnCustomTriggerExit2D(this, other);
        }
    }
}
