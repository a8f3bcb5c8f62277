/*
 * Keeps a reference to a seesaw hinge joint, and on Reset turns the MeshRenderer on this
 * GameObject back on.
 */
using UnityEngine;

namespace Zenvelin.SBR2
{
    public class SeesawInLevel : MonoBehaviour
    {
        public HingeJoint2D HingeJoint;

        public void Reset()
        {
            // turn on mesh
            this.GetComponent<MeshRenderer>().enabled = true;
        }
    }
}
