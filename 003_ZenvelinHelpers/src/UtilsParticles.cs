using UnityEngine;

namespace Zenvelin.Helpers
{
    /// <summary>
    /// Particle system shortcuts. Every method accepts null (an unassigned field) and does nothing
    /// then. "Emission" switches only the emission module, so live particles fade out naturally;
    /// "Particles" starts, stops or pauses the whole system.
    /// </summary>
    public static class UtilsParticles
    {
        public static void StartParticleEmission(ParticleSystem particles)
        {
            if (particles == null) return;
            var emission = particles.emission;
            emission.enabled = true;
            if (!particles.isPlaying)
                particles.Play(true);
        }

        public static void StartParticleEmission(ParticleSystem[] particles)
        {
            if (particles == null) return;
            foreach (var p in particles)
                StartParticleEmission(p);
        }

        public static void StopParticleEmission(ParticleSystem particles)
        {
            if (particles == null) return;
            var emission = particles.emission;
            emission.enabled = false;
        }

        public static void StopParticleEmission(ParticleSystem[] particles)
        {
            if (particles == null) return;
            foreach (var p in particles)
                StopParticleEmission(p);
        }

        /// <summary>
        /// True while the system plays with its emission on (the state StartParticleEmission sets).
        /// </summary>
        public static bool IsPlayingAndEmitting(ParticleSystem particles)
        {
            return particles != null && particles.isPlaying && particles.emission.enabled;
        }

        public static void StartParticles(ParticleSystem particles)
        {
            if (particles == null) return;
            particles.Play(true);
        }

        /// <summary>
        /// Stops emitting and clears the live particles, so the system is stopped at once.
        /// </summary>
        public static void StopParticles(ParticleSystem particles)
        {
            if (particles == null) return;
            particles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        }

        public static void PauseParticles(ParticleSystem particles)
        {
            if (particles == null) return;
            if (particles.isPlaying)
                particles.Pause(true);
        }

        /// <summary>
        /// Resumes only a paused system; a stopped one stays stopped.
        /// </summary>
        public static void UnpauseParticles(ParticleSystem particles)
        {
            if (particles == null) return;
            if (particles.isPaused)
                particles.Play(true);
        }

        public static ParticleSystem.MinMaxGradient GetParticleColor(ParticleSystem particles)
        {
            if (particles == null) return new ParticleSystem.MinMaxGradient(Color.white);
            return particles.main.startColor;
        }

        public static void SetParticleColor(ParticleSystem particles, ParticleSystem.MinMaxGradient color)
        {
            if (particles == null) return;
            var main = particles.main;
            main.startColor = color;
        }

        /// <summary>
        /// Sets a random start colour between the two colours.
        /// </summary>
        public static void SetParticleColor(ParticleSystem particles, Color colorMin, Color colorMax)
        {
            SetParticleColor(particles, new ParticleSystem.MinMaxGradient(colorMin, colorMax));
        }

        public static void SetEmissionRateOverTime(ParticleSystem particles, float min, float max)
        {
            if (particles == null) return;
            var emission = particles.emission;
            emission.rateOverTime = new ParticleSystem.MinMaxCurve(min, max);
        }

        public static void SetEmissionRateOverDistance(ParticleSystem particles, float rate)
        {
            if (particles == null) return;
            var emission = particles.emission;
            emission.rateOverDistance = new ParticleSystem.MinMaxCurve(rate);
        }
    }
}
