/*
 * Marker component whose only data is whether this object is affected by the time machine.
 */
using UnityEngine;

namespace Zenvelin.SBR2
{
    public class RewindersForTimeMachineInLevel : MonoBehaviour
    {
        public bool AffectedByTimeMachine = true;
    }
}
