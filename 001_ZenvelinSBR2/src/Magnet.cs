using UnityEngine;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// The magnet's field ring; Bike does the pulling within the same radius.
    /// </summary>
    public class Magnet : MonoBehaviour
    {
        /// <summary>The ring's radius at scale 1.</summary>
        public float VisualRadius = 1f;
        public Transform RadiusVisual;

        public float Radius { get; protected set; }

        public void SetRadius(float radius)
        {
            Radius = radius;
            var t = RadiusVisual != null ? RadiusVisual : transform;
            t.localScale = Vector3.one * (radius / VisualRadius);
        }
    }
}
