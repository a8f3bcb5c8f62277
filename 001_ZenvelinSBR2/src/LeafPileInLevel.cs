/*
 * Plays a leaf-burst effect when something crashes into a leaf pile. ProximityTrigger records
 * which side an object came from. ExplodeTrigger hides the pile mesh and starts mirrored
 * particles. Leaving the proximity trigger calls Reset, which brings the pile back and resets both
 * triggers.
 */
using Zenvelin.Helpers;
using UnityEngine;

namespace Zenvelin.SBR2
{
    public class LeafPileInLevel : MonoBehaviour, ITrigger2DReceiver
    {
        public Trigger2D ExplodeTrigger;
        public Trigger2D ProximityTrigger;

        public ParticleSystem LeavesExplodingParticles;
        public GameObject LeafPileMesh;

        public bool SpawnOnGround = true;

        protected bool proximityMirror;

        public void Awake()
        {
            Reset();
        }

        public void OnCustomTriggerEnter2D(Trigger2D trigger, Collider2D other)
        {
            if(trigger == ProximityTrigger)
            {
                // True when the object is left of the particle origin, which marks the side it
                // approached from.
                proximityMirror = other.transform.position.x < LeavesExplodingParticles.transform.position.x;
            }
            else if (trigger == ExplodeTrigger)
            {
                // Ignore if pile is already chageled
                if (!LeafPileMesh.gameObject.activeSelf)
                    return;

                var mirror = other.transform.position.x < LeavesExplodingParticles.transform.position.x;
                var bike = other.transform.GetComponentInParent<Bike>();
                if (bike != null)
                {
                    // For a bike, its direction of travel decides the mirroring, and moving right
                    // gives true.
                    mirror = bike.VelocityVector.x > 0;
                }
                else if (mirror != proximityMirror)
                {
                    // For anything other than a bike, the result always ends up equal to
                    // proximityMirror.
                    mirror = proximityMirror;
                }

                // Positive X scale when mirror is true and negative otherwise, which flips the
                // burst to match the direction.
                LeavesExplodingParticles.transform.localScale = new Vector3(mirror ? 1 : -1, 1, 1);

                LeafPileMesh.gameObject.SetActive(false);

                // Advances the particles 0.02 s before starting them.
                LeavesExplodingParticles.Simulate(0.02f);
                UtilsParticles.StartParticles(LeavesExplodingParticles);
            }
        }

        public void OnCustomTriggerStay2D(Trigger2D trigger, Collider2D other)
        {
        }

        public void OnCustomTriggerExit2D(Trigger2D trigger, Collider2D other)
        {
            if(trigger == ProximityTrigger)
            {
                // The pile reappears once the object leaves the proximity area, so it can burst
                // again on a later pass.
                Reset();
            }
        }

        public void Reset()
        {
            LeafPileMesh.gameObject.SetActive(true);
            LeavesExplodingParticles.transform.localScale = Vector3.one;
            ExplodeTrigger.Reset();
            ProximityTrigger.Reset();
        }
    }
}
