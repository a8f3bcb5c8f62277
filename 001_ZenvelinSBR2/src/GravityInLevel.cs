/*
 * Runs a zone that inverts gravity. It moves from idle to proximity (something near) to alert (a
 * bike with ItemGravityEnabled in the alert trigger) to active. The active state starts through
 * ToggleIfAlert or the auto-enable trigger. While active, an InputASR envelope and a timer limit
 * how long it lasts. Each frame the zone flips gravity on rigidbodies inside the effect area and
 * restores it on bodies that leave. When the envelope's phase reaches Off, everything returns to
 * idle. Rewind records only whether the object is active.
 */
using Zenvelin.Helpers;
using System.Collections.Generic;
using UnityEngine;

namespace Zenvelin.SBR2
{
    public class GravityInLevel : MonoBehaviour, IRewindable, ITrigger2DReceiver
    {
        public float InvertedGravityFactor = 0.5f;

        public bool AutoEnable;

        [Tooltip("Whenever Reset() is called the gameObject active state will be reset to this value.")]
        public bool ActivateOnReset = true;

        [Tooltip("These rigidbodies will be affected by the gravity change.")]
        public LayerMask AffectedBodyLayers = ~0;

        [SerializeField]
        protected float AttackDuration = 1.0f;
        [SerializeField]
        protected float Duration = 5.0f;
        [SerializeField]
        protected float ReleaseDuration = 1.0f;

        [Tooltip("How long before the effect ends should the particles stop?")]
        public float PrewarnTime = 1.5f;

        [Header("Triggers & Colliders")]
        public Trigger2D ProximityTrigger;
        public Trigger2D AlertTrigger;
        public Trigger2D AutoEnableTrigger;

        public GameObject EffectArea;

        [Header("Effects")]
        public GameObject ProximityEffects;
        public GameObject AlertEffects;
        public GameObject ActiveEffects;
        public ParticleSystem ActiveEffectParticles;
        public ParticleSystem ActiveEffectsParticlesOn;
        public GameObject ProximityRing;

        protected Collider2D effectAreaCollider;
        public Collider2D EffectAreaCollider
        {
            get
            {
                if (effectAreaCollider == null)
                    effectAreaCollider = EffectArea.GetComponents<Collider2D>().FirstNonAlloc(c => c.enabled);
                return effectAreaCollider;
            }
        }

        protected InputASR effectASR;
        /// <summary>
        /// Seconds since activation. Reaching Duration - ReleaseDuration switches the envelope off
        /// so it can release.
        /// </summary>
        protected float timer;
        protected bool isProximity;
        protected bool isAlert;
        // true if isAlert and effectASR is on
        public bool IsAlertAndOn
        {
            get { return isAlert && effectASR.On; }
        }

        /// <summary>
        /// Bodies whose gravity is currently flipped. The list is created on first use and set to
        /// null again by resetAffectedBodies.
        /// </summary>
        protected List<Rigidbody2D> affectedBodies;

        protected bool paused;

        /// <summary>
        /// Cached bike root used to test gravity immunity. It is cleared when the effect ends and
        /// on reset.
        /// </summary>
        protected BikeAndCharacter tmpBikeAndChar;

        public void Awake()
        {
            effectASR = new InputASR(AttackValue: 0.1f, ReleaseValue: 1.0f, AttackDuration, ReleaseDuration);
            isAlert = false;
        }

        public void SetPaused(bool paused)
        {
            this.paused = paused;
        }

        public void ToggleIfAlert()
        {
            if (isAlert)
            {
                if (!effectASR.On)
                {
                    trigger();
                }
                else
                {
                    // if the effect is already running then reduce its running time to zero remaining time (i.e. release time)
                    effectASR.On = false;
                    // Puts the timer exactly at the switch-off point so the next Update keeps On
                    // false and the envelope releases.
                    timer = Duration - ReleaseDuration;
                }
            }
        }

        protected void setAlert(bool isAlert)
        {
            this.isAlert = isAlert;
            AlertEffects.SetActive(isAlert);
        }

        protected void setProximity(bool isProximity)
        {
            this.isProximity = isProximity;
            ProximityEffects.SetActive(isProximity);
        }

        protected void trigger()
        {
            effectASR.On = true;
            // The envelope is advanced once right away, before Update next checks its phase.
            effectASR.Update();
            timer = 0;
            ActiveEffects.SetActive(true);
            UtilsParticles.StartParticleEmission(ActiveEffectParticles);
            // The proximity ring is hidden while the effect runs. Update shows it again when the
            // phase returns to Off.
            ProximityRing.SetActive(false);
        }

        public void Update()
        {
            // Needs to run even when paused in order to stop/pause the particle effect properly.
            if (effectASR.Phase != InputASR.Phases.Off)
            {
                // Particle pausing runs before the paused early return, so the effect freezes and
                // resumes with the game.
                if (paused)
                    UtilsParticles.PauseParticles(ActiveEffectParticles);
                else
                    UtilsParticles.UnpauseParticles(ActiveEffectParticles);
            }

            if (paused)
                return;

            if (effectASR.Phase != InputASR.Phases.Off)
            {
                var prevOn = effectASR.On;

                effectASR.Update();
                updateAffectedBodies();
                // With Duration 5, ReleaseDuration 1 and PrewarnTime 1.5, emission stops once the
                // timer passes 2.5. On turns false once the timer passes 4, and the envelope then
                // releases until its phase is Off.
                timer += Time.deltaTime;
                if (timer > Duration - ReleaseDuration)
                {
                    effectASR.On = false;
                }
                // stop particles ahead of time before it fades to 0
                else if ((Duration - ReleaseDuration) - timer < PrewarnTime)
                {
                    UtilsParticles.StopParticleEmission(ActiveEffectParticles);
                }

                // This edge fires only in the frame On drops, which hides the active effects when
                // the switch-off happens here.
                if (prevOn && !effectASR.On)
                {
                    UtilsParticles.StopParticleEmission(ActiveEffectParticles);
                    ActiveEffects.SetActive(false);
                }

                // Full shutdown after release. All tracked bodies get normal gravity back and
                // alert is cleared, so the next run needs the bike to re-enter the alert trigger.
                if (effectASR.Phase == InputASR.Phases.Off)
                {
                    UtilsParticles.StopParticleEmission(ActiveEffectParticles);
                    ActiveEffects.SetActive(false);
                    setAlert(false);
                    timer = 0;
                    tmpBikeAndChar = null;
                    resetAffectedBodies();
                    ProximityRing.SetActive(true);
                }
            }
            else
            {
                // Clears the shared overlap buffer while idle.
                tmpListOfAffectedColliders.Clear();
            }
        }

        protected void updateAffectedBodies()
        {
            if (affectedBodies == null)
                affectedBodies = new List<Rigidbody2D>();

            var filter2d = new ContactFilter2D();
            filter2d.SetLayerMask(AffectedBodyLayers);

            // Fills the reused list with every collider overlapping the effect area on the chosen
            // layers. Bodies found here are added at most once.
            Physics2D.OverlapCollider(EffectAreaCollider, filter2d, tmpListOfAffectedColliders);

            foreach (var collider in tmpListOfAffectedColliders)
            {
                // Colliders without a Rigidbody2D on the same object are ignored.
                var body = collider.GetComponent<Rigidbody2D>();
                if (body == null)
                    continue;

                // Prevent double affects. A collider might appear more than once, we only want it listed once.
                if (affectedBodies.Contains(body))
                    continue;

                // Cache the bc of our own bike so we don't to it all the time.
                if (tmpBikeAndChar == null)
                    tmpBikeAndChar = collider.GetComponentInParent<BikeAndCharacter>();

                // Ignore collider if the gravity affects ice blocks. Ice blocks is basically a power-up which gives the player the
                // an immunity to this effect.
                if (tmpBikeAndChar != null && 
                    body.transform.IsChildOf(tmpBikeAndChar.transform) && 
                    tmpBikeAndChar.Bike.IsGravityImmunityOn)
                {
                    // Immune bike parts are skipped, not added. They are tested again each frame
                    // and flipped if immunity ends while they are inside.
                    continue;
                }

                affectedBodies.Add(body);
                setEffectOnRigidbody(body, true);
            }

            // Walks backward so RemoveAt does not shift entries not yet visited. A body counts as
            // gone once its transform position leaves the area, even if part of its collider still
            // overlaps.
            for (int i = affectedBodies.Count - 1; i >= 0; i--)
            {
                if (!EffectAreaCollider.OverlapPoint(affectedBodies[i].transform.position))
                {
                    setEffectOnRigidbody(affectedBodies[i], false);
                    affectedBodies.RemoveAt(i);
                }
            }
        }

        protected void setEffectOnRigidbody(Rigidbody2D body, bool activateEffect)
        {
            // from normal gravity to inverted gravity
            if (activateEffect)
            {
                if (body.gravityScale > 0)
                {
                    // The sign checks make the flip idempotent. With factor 0.5, scale 1 becomes
                    // -0.5, and the branch below turns -0.5 back into 1.
                    body.gravityScale *= -InvertedGravityFactor;
                }
            }
            // from inverted gravity back to normal gravity
            else
            {
                if (body.gravityScale < 0)
                {
                    body.gravityScale *= -(1.0f / InvertedGravityFactor);
                }
            }
        }

        protected void resetAffectedBodies()
        {
            if (affectedBodies != null)
            {
                affectedBodies.ForEach(b => setEffectOnRigidbody(b, false));
                affectedBodies.Clear();
                affectedBodies = null;
            }
        }

        public void ResetEverything()
        {
            // effectASR exists only after Awake, so a reset before Awake only clears the bike
            // cache.
            if(effectASR != null)
            {
                effectASR.On = false;
                // Since we are resetting the ASR manually we need to set the phase to OFF and the value to the release value as well.
                effectASR.SetPhaseAndValue(InputASR.Phases.Off, effectASR.ReleaseValue);
                UtilsParticles.StopParticleEmission(ActiveEffectParticles);
                ActiveEffects.SetActive(false);
                setAlert(false);
                setProximity(false);
                // This may deactivate the object, and reactivation depends on ActivateOnReset.
                gameObject.SetActive(ActivateOnReset);
                timer = 0f;
                resetAffectedBodies();
                ProximityRing.SetActive(true);
                SetPaused(false);
            }

            tmpBikeAndChar = null;
        }

        protected List<Collider2D> tmpListOfAffectedColliders = new List<Collider2D>(20);

        public void OnCustomTriggerEnter2D(Trigger2D trigger2d, Collider2D other)
        {
            if (trigger2d == ProximityTrigger)
            {
                // Any collider entering the proximity trigger shows the proximity effects, bike or
                // not.
                setProximity(true);
            }
            else if (trigger2d == AlertTrigger)
            {
                var bikeAndChar = other.GetComponentInParent<BikeAndCharacter>();
                if ((bikeAndChar != null) && bikeAndChar.Bike.ItemGravityEnabled)
                {
                    setAlert(true);
                }
            }
            else if(trigger2d == AutoEnableTrigger)
            {
                // Starts the effect at once for any collider, even when not in alert.
                trigger();
            }
        }

        public void OnCustomTriggerStay2D(Trigger2D trigger2d, Collider2D other)
        {
        }

        public void OnCustomTriggerExit2D(Trigger2D trigger2d, Collider2D other)
        {
            if (trigger2d == ProximityTrigger)
            {
                setProximity(false);
            }
            else if (trigger2d == AlertTrigger)
            {
                var bikeAndChar = other.GetComponentInParent<BikeAndCharacter>();
                if ((bikeAndChar != null) && bikeAndChar.Bike.ItemGravityEnabled)
                {
                    setAlert(false);
                }
            }
        }

        // Rewind

        public class RewindableGravityInLevelRecord
        {
            public bool IsActive;

            public RewindableGravityInLevelRecord(bool isActive)
            {
                IsActive = isActive;
            }

            public override string ToString()
            {
                return " * RewindableGravityInLevelRecord\n" +
                       "    - IsActive: " + IsActive + "\n";
            }
        }

        public void RewindSetState(object state)
        {
            var record = state as RewindableGravityInLevelRecord;

            // The record holds only the active flag. Timer, envelope and flipped bodies are not
            // restored by a rewind.
            gameObject.SetActive(record.IsActive);
        }

        public object RewindGetState()
        {
            return new RewindableGravityInLevelRecord(gameObject.activeSelf);
        }
    }
}
