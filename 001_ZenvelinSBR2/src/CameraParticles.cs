/*
 * Keeps this particle rig on the camera's position and turns three particle systems on or off each
 * frame. The decision uses the camera's depth, the brightness of the bike's color and a smoothed
 * camera velocity. InitDependencies has to supply the camera and bike before Update can act, and
 * Update reads bike.Color whenever that camera is active. SetPaused freezes all three systems and
 * makes Update return early until it is unpaused. The constant system is started once in Start.
 */
using Zenvelin.Helpers;
using UnityEngine;
using UnityEngine.Rendering;

namespace Zenvelin.SBR2
{
    public class CameraParticles : MonoBehaviour
    {
        public ParticleSystem ParticlesStanding;
        public ParticleSystem ParticlesMoving;
        public ParticleSystem ParticlesConstant;

        /// <summary>
        /// At this distance or below the particles will be deactivated and / or not started.
        /// </summary>
        public float DisableAtDistance = -20f;

        public Camera Camera 
        { 
            get { return cam; }
        }
        
        protected Camera cam;
        protected Bike bike;
        
        public void InitDependencies(Camera camera, Bike bike)
        {
            this.cam = camera;
            this.bike = bike;
        }

        protected Vector3 lastPosition;
        protected Vector3 velocity;
        protected bool bigMovementHandled;
        /// <summary>
        /// While true, Update neither follows the camera nor changes emission, so paused systems
        /// stay frozen.
        /// </summary>
        protected bool isPaused;

        public void SetPaused(bool paused)
        {
            isPaused = paused;
            if (paused)
            {
                UtilsParticles.PauseParticles(ParticlesStanding);
                UtilsParticles.PauseParticles(ParticlesMoving);
                UtilsParticles.PauseParticles(ParticlesConstant);
            }
            else
            {
                UtilsParticles.UnpauseParticles(ParticlesStanding);
                UtilsParticles.UnpauseParticles(ParticlesMoving);
                UtilsParticles.UnpauseParticles(ParticlesConstant);
            }
        }

        private void Start()
        {
            velocity = Vector3.zero;
            lastPosition = transform.position;
            UtilsParticles.StartParticles(ParticlesConstant);
        }

        private void Update()
        {
            if (isPaused)
            {
                return;
            }

            if (cam !=  null && cam.isActiveAndEnabled)
            {
                transform.position = cam.transform.position;
                // Velocity is a decaying sum of per-frame displacement scaled by 10, not a
                // per-second speed. A 2 unit jump in one frame adds a magnitude of 20.
                velocity *= 0.9f;
                velocity += (transform.position - lastPosition) / 0.1f;
                lastPosition = transform.position;

                // Depth alone stops only the standing and moving systems. A bike color darker than
                // 0.8 brightness also stops the constant system.
                if (cam.transform.position.z < DisableAtDistance || UtilsColor.Brightness(bike.Color) < 0.8f)
                {
                    UtilsParticles.StopParticleEmission(ParticlesStanding);
                    UtilsParticles.StopParticleEmission(ParticlesMoving);
                    if (UtilsColor.Brightness(bike.Color) < 0.8f)
                    {
                        UtilsParticles.StopParticleEmission(ParticlesConstant);
                    }
                }
                else
                {
                    // Start particle effect
                    UtilsParticles.StartParticleEmission(ParticlesStanding);
                    UtilsParticles.StartParticleEmission(ParticlesMoving);
                    UtilsParticles.StartParticleEmission(ParticlesConstant);

                    if (ParticlesStanding != null)
                    {
                        // A sqrMagnitude of 10000 is a magnitude of 100, roughly a 10 unit jump in
                        // one frame. Simulate(15) fast-forwards the standing particles so they
                        // appear fully spread at the new spot. The flag stops this from repeating
                        // until the velocity drops below 20.
                        if (velocity.sqrMagnitude > 10000f && !bigMovementHandled)
                        {
                            bigMovementHandled = true;

                            ParticlesStanding.Simulate(15);
                            ParticlesStanding.Play();
                            
                            UtilsParticles.StartParticleEmission(ParticlesStanding);
                        }
                        else if (velocity.sqrMagnitude < 20f * 20f)
                        {
                            bigMovementHandled = false;
                            
                            UtilsParticles.StartParticleEmission(ParticlesStanding);
                        }
                        else
                        {
                            // Between magnitudes 20 and 100, standing particles are switched off
                            // while the camera is moving.
                            UtilsParticles.StopParticleEmission(ParticlesStanding);
                        }
                    }
                }
            }
        }
    }
}
