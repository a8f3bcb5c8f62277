/*
 * Wakes every rigidbody in the group when something enters the trigger and puts them all to sleep
 * when something exits, so the group simulates only while it is occupied.
 */
using UnityEngine;
using Zenvelin.Helpers;

namespace Zenvelin.SBR2
{
    public class PhysicsGroupInLevel : MonoBehaviour, ITrigger2DReceiver
    {
        protected Rigidbody2D[] bodies;
        /// <summary>
        /// Cached on first access; it includes a body on this object itself and only the bodies
        /// that are active at that moment.
        /// </summary>
        public Rigidbody2D[] Bodies
        {
            get
            {
                if (bodies == null)
                {
                    bodies = GetComponentsInChildren<Rigidbody2D>();
                }
                return bodies;
            }
        }

        public void OnCustomTriggerEnter2D(Trigger2D trigger, Collider2D other)
        {
            foreach (var body in Bodies)
            {
                body.WakeUp();
            }
        }

        public void OnCustomTriggerStay2D(Trigger2D trigger, Collider2D other)
        {
        }

        public void OnCustomTriggerExit2D(Trigger2D trigger, Collider2D other)
        {
            foreach (var body in Bodies)
            {
                body.Sleep();
            }
        }

        public void Reset()
        {
        }
    }
}
