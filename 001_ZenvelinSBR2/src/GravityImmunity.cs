using UnityEngine;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Shown on the bike while it ignores gravity zones; Bike runs the timer and sets the bar to the
    /// time left.
    /// </summary>
    public class GravityImmunity : MonoBehaviour
    {
        public ProgressBar ProgressBar;

        protected void OnEnable()
        {
            ProgressBar.Progress = 1f;
        }
    }
}
