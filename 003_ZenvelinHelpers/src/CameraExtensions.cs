using UnityEngine;

namespace Zenvelin.Helpers
{
    public static class CameraExtensions
    {
        /// <summary>The horizontal field of view in radians, from the vertical one and the aspect.</summary>
        public static float GetHorizontalFieldOfViewInRad(this Camera camera)
        {
            float verticalRad = camera.fieldOfView * Mathf.Deg2Rad;
            return 2f * Mathf.Atan(Mathf.Tan(verticalRad / 2f) * camera.aspect);
        }
    }
}
