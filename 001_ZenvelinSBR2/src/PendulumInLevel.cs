/*
 * Lets a pendulum swing free: a trigger entry disables its distance joint and hides the joint's
 * object, and Reset turns both back on.
 */
using UnityEngine;
using Zenvelin.Helpers;

namespace Zenvelin.SBR2
{
    public class PendulumInLevel : MonoBehaviour, ITrigger2DReceiver
    {
        public DistanceJoint2D distanceJoint;
        public GameObject distanceJointObject;
        
        public void OnCustomTriggerEnter2D(Trigger2D trigger, Collider2D other)
        {
            // Runs on every entry, whichever collider entered.
            distanceJoint.enabled = false;
            distanceJointObject.SetActive(false);
        }

        public void OnCustomTriggerExit2D(Trigger2D trigger, Collider2D other)
        {
        }

        public void OnCustomTriggerStay2D(Trigger2D trigger, Collider2D other)
        {
        }
        
        public void Reset()
        {
            distanceJoint.enabled = true;
            distanceJointObject.SetActive(true);
        }
    }
}
