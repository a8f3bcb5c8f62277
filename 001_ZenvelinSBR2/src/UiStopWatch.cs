using UnityEngine;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Stopwatch dial: the hand turns once per minute of race time.
    /// </summary>
    public class UiStopWatch : MonoBehaviour
    {
        public Transform Hand;

        public void SetTime(float timeInSec)
        {
            Hand.localRotation = Quaternion.Euler(0f, 0f, -(timeInSec % 60f) * 6f);
        }
    }
}
