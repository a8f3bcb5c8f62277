using UnityEngine;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// The bouncy balls shown in place of the wheels while the bounce is on.
    /// </summary>
    public class Bounce : MonoBehaviour
    {
        public Transform FrontBall;
        public Transform BackBall;

        public void MatchBikeWheels(Transform frontWheel, Transform backWheel)
        {
            FrontBall.position = frontWheel.position;
            FrontBall.rotation = frontWheel.rotation;
            BackBall.position = backWheel.position;
            BackBall.rotation = backWheel.rotation;
        }
    }
}
