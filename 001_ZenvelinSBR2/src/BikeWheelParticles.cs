/*
 * Drives a wheel's two brake dust emitters. StartBrakeParticles picks the emitter for the
 * direction of travel, sets its rate from the speed and stops the other one. StopBrakeParticles
 * and SetPaused act on both emitters at once.
 */
using Zenvelin.Helpers;
using UnityEngine;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Brake dust at one wheel: the emitter for the direction of travel runs, at a rate that grows
    /// with speed.
    /// </summary>
    public class BikeWheelParticles : MonoBehaviour
    {
        public ParticleSystem BrakeParticlesForward;
        public ParticleSystem BrakeParticlesBackward;
        public float RatePerVelocity = 4f;
        public float MaxRate = 80f;

        public void StartBrakeParticles(bool forward, float velocity)
        {
            var on = forward ? BrakeParticlesForward : BrakeParticlesBackward;
            // The opposite emitter is stopped, so switching direction during a brake never leaves
            // both running.
            var off = forward ? BrakeParticlesBackward : BrakeParticlesForward;
            // The rate grows linearly and is capped. With the defaults, velocity 10 gives 10 × 4 =
            // 40; velocity 25 would give 100 and is capped at 80.
            float rate = Mathf.Min(MaxRate, velocity * RatePerVelocity);
            // The same value is passed for both rate arguments.
            UtilsParticles.SetEmissionRateOverTime(on, rate, rate);
            UtilsParticles.StartParticleEmission(on);
            UtilsParticles.StopParticleEmission(off);
        }

        public void StopBrakeParticles()
        {
            UtilsParticles.StopParticleEmission(BrakeParticlesForward);
            UtilsParticles.StopParticleEmission(BrakeParticlesBackward);
        }

        public void SetPaused(bool paused)
        {
            // Pausing freezes the live particles in place rather than stopping emission.
            if (paused)
            {
                UtilsParticles.PauseParticles(BrakeParticlesForward);
                UtilsParticles.PauseParticles(BrakeParticlesBackward);
            }
            else
            {
                UtilsParticles.UnpauseParticles(BrakeParticlesForward);
                UtilsParticles.UnpauseParticles(BrakeParticlesBackward);
            }
        }
    }
}
