using System.Collections.Generic;
using UnityEngine;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// One radial blast: every body in Radius on AffectedLayers gets an impulse away from the
    /// centre, full at the centre and falling off linearly to nothing at the edge. Bodies of a bike
    /// with an active ForceField are spared.
    /// </summary>
    public class SingleExplosion : MonoBehaviour
    {
        public float Radius = 4f;
        public float Force = 30f;
        /// <summary>Extra upward share of the push, so things are lifted off the ground.</summary>
        public float UpwardsModifier = 0.3f;
        public LayerMask AffectedLayers = ~0;

        protected readonly List<Rigidbody2D> pushed = new List<Rigidbody2D>();

        public void Activate()
        {
            Vector2 center = transform.position;
            pushed.Clear();
            foreach (var collider in Physics2D.OverlapCircleAll(center, Radius, AffectedLayers))
            {
                var body = collider.attachedRigidbody;
                if (body == null || pushed.Contains(body) || ForceField.Protects(body))
                    continue;
                pushed.Add(body);

                Vector2 offset = body.position - center;
                float distance = offset.magnitude;
                Vector2 dir = distance > 0.001f ? offset / distance : Vector2.up;
                dir = (dir + Vector2.up * UpwardsModifier).normalized;
                float falloff = 1f - Mathf.Clamp01(distance / Radius);
                body.AddForce(dir * Force * falloff, ForceMode2D.Impulse);
            }
        }
    }
}
