using UnityEngine;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// The time machine's effect on the bike; Bike starts and stops the emission of Particles while
    /// the rewind runs.
    /// </summary>
    public class TimeMachine : MonoBehaviour
    {
        public ParticleSystem[] Particles = new ParticleSystem[0];

        protected void Awake()
        {
            if (Particles == null || Particles.Length == 0)
                Particles = GetComponentsInChildren<ParticleSystem>(true);
        }
    }
}
