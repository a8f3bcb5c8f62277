using UnityEngine;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// The shield bubble around the bike. While one is active under a bike, SingleExplosion leaves
    /// that bike and its rider alone.
    /// </summary>
    public class ForceField : MonoBehaviour
    {
        public ParticleSystem Particles;

        protected void OnEnable()
        {
            if (Particles != null)
                Particles.Play();
        }

        /// <summary>
        /// Whether the body belongs to a player (or ghost) root with an active force field.
        /// </summary>
        public static bool Protects(Component body)
        {
            var root = body.GetComponentInParent<BikeAndCharacter>();
            if (root == null)
                return false;
            var field = root.GetComponentInChildren<ForceField>();
            return field != null && field.isActiveAndEnabled;
        }
    }
}
