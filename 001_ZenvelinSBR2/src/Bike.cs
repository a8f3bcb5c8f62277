using System;
using System.Collections.Generic;
using Zenvelin.Helpers;
using Zenvelin.Helpers.ColorVolume;
using UnityEngine;

namespace Zenvelin.SBR2
{
    public class Bike : MonoBehaviour, IRewindable, ITriggerInLevelReceiver, ITriggerAreaInLevelReceiver
    {
        /// <summary>
        /// Gates every booster path: fuel can only be added or removed, the canvas is only shown,
        /// and Update and FixedUpdate only run the booster helpers while this is true. It is set
        /// from code rather than the Inspector.
        /// </summary>
        [NonSerialized] public bool ItemBoosterEnabled = false;
        /// <summary>
        /// Consumed once by awakeBooster: when true it is reset to false and the tank is filled
        /// through AddBoosterFuel(1f). GetActiveMechanics reports it only while it is still set.
        /// </summary>
        [NonSerialized] public bool ItemBoosterFullAtStart = false;
        /// <summary>
        /// Activated in fixedUpdateBooster on a step where fuel was actually burned, and
        /// deactivated as soon as the button is released or the tank is empty.
        /// </summary>
        public GameObject BoostCollider;
        /// <summary>
        /// Its world position is where both the continuous booster force and the one-shot impulse
        /// are applied, so the push is off the center of mass and can also turn the bike.
        /// </summary>
        public GameObject BoostForceLocation;
        public ParticleSystem BoosterParticleSystem;

        /// <summary>
        /// Played once per press, and only on a press that gets past the impulse cooldown.
        /// </summary>
        public Animation BoosterParticleAnimation;

        /// <summary>
        /// Loaded from config; the booster keeps pushing only while speed is below
        /// configMaxVelocity times this value, or while the thrust points more than 60 degrees away
        /// from the motion.
        /// </summary>
        protected float configMaxVelocityWithBoostMultiplier;

        /// <summary>
        /// Set by Boost and cleared by stopBoost. hasBeenBoosting remembers it from the previous
        /// physics step so the press edge can be found, and lastBoostImpulseTime holds the realtime
        /// of the last impulse for the cooldown check.
        /// </summary>
        protected bool isBoosting = false;
        protected bool hasBeenBoosting = false;
        protected float lastBoostImpulseTime = 0f;
        /// <summary>
        /// Fuel level in the range 0 to 1; AddBoosterFuel and RemoveBoosterFuel clamp it, and the
        /// canvas draws it as its progress.
        /// </summary>
        protected float boosterFuel;
        /// <summary>
        /// Set when the level goal is reached; it hides the booster canvas and is saved and
        /// restored with checkpoints.
        /// </summary>
        protected bool boosterLevelGoalReached = false;

        /// <summary>
        /// Loaded from Resources the first time awakeBooster runs with addCanvas true.
        /// </summary>
        protected GameObject boosterCanvasPrefab;
        /// <summary>
        /// Booster HUD instance, null until awakeBooster creates it; every canvas update checks it
        /// for null first.
        /// </summary>
        protected BoosterCanvas boosterCanvas;
        /// <summary>
        /// Screen side of the booster HUD, applied through SetLeftOrRight on every canvas refresh.
        /// </summary>
        protected bool boosterUiOnLeft = false;

        /// <summary>
        /// Rewind snapshot of the booster's fuel and enabled flag; the transient press and cooldown
        /// fields are not part of it and are reset on restore.
        /// </summary>
        public class RewindableBikeBoostRecord
        {
            public float BoosterFuel;
            public bool ItemBoosterEnabled;

            public RewindableBikeBoostRecord(float BoosterFuel, bool ItemBoosterEnabled)
            {
                this.BoosterFuel = BoosterFuel;
                this.ItemBoosterEnabled = ItemBoosterEnabled;
            }

            /// <summary>
            /// Produces an indented text fragment that nests inside RewindableBikeRecord.ToString.
            /// </summary>
            public override string ToString()
            {
                return "    - RewindableBikeBoostRecord\n" +
                    "      ~ BoosterFuel: " + this.BoosterFuel + "\n" +
                    "      ~ ItemBoosterEnabled: " + (this.ItemBoosterEnabled ? "true" : "false") + "\n";
            }
        }

        /// <summary>
        /// Called by RewindGetState to embed booster state in the full bike record.
        /// </summary>
        public RewindableBikeBoostRecord RewindGetStateBoost()
        {
            return new RewindableBikeBoostRecord(boosterFuel, ItemBoosterEnabled);
        }

        /// <summary>
        /// Restores fuel and the enabled flag, then clears the press and cooldown fields so a
        /// rewound bike does not keep boosting from a press that happened later. Resetting
        /// lastBoostImpulseTime to 0 means the next press can fire an impulse straight away once
        /// realtimeSinceStartup is past the cooldown; updateBooster refreshes the HUD.
        /// </summary>
        public void RewindSetStateBoost(RewindableBikeBoostRecord record)
        {
            boosterFuel = record.BoosterFuel;
            ItemBoosterEnabled = record.ItemBoosterEnabled;
            isBoosting = false;
            hasBeenBoosting = false;
            lastBoostImpulseTime = 0f;
            updateBooster();
        }

        public bool IsBoosting
        {
            get
            {
                return isBoosting;
            }
        }

        [HideInInspector]
        public float BoosterFuel
        {
            get
            {
                return boosterFuel;
            }
        }

        /// <summary>
        /// Returns true whenever the booster is enabled and the tank was below full, even if
        /// clamping cuts the added amount. Example: fuel 0.9 plus 0.3 clamps to 1 and returns true;
        /// the next call then returns false because the tank is full.
        /// </summary>
        public bool AddBoosterFuel(float fuel)
        {
            if (ItemBoosterEnabled)
            {
                if (boosterFuel < 1f)
                {
                    boosterFuel = Mathf.Clamp(boosterFuel + fuel, 0f, 1f);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Mirror of AddBoosterFuel: returns true while any fuel was left, so the last partial step
        /// still counts as burned. Example: fuel 0.01 minus 0.02 clamps to 0 and returns true; the
        /// next call returns false, which is how fixedUpdateBooster stops pushing.
        /// </summary>
        public bool RemoveBoosterFuel(float fuel)
        {
            if (ItemBoosterEnabled)
            {
                if (boosterFuel > 0f)
                {
                    boosterFuel = Mathf.Clamp(boosterFuel - fuel, 0f, 1f);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Stores the side and refreshes the canvas at once; if no canvas exists yet the value is
        /// used on its first refresh.
        /// </summary>
        public void SetBoosterUiLeftOrRightSide(bool left)
        {
            boosterUiOnLeft = left;
            updateBoosterCanvas();
        }

        /// <summary>
        /// While waiting or racing the canvas goes through the full visibility rule in
        /// updateBoosterCanvas; otherwise it is hidden outright.
        /// </summary>
        protected void setGameIsWaitingOrRacingBoost(bool isWaitingOrRacing)
        {
            if (boosterCanvas != null)
            {
                if (isWaitingOrRacing)
                {
                    updateBoosterCanvas();
                }
                else
                {
                    boosterCanvas.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Fills the tank and creates the canvas after Awake, for a booster unlocked mid-run. It
        /// does not set ItemBoosterEnabled itself, and updateBoosterCanvas keeps the canvas hidden
        /// while that flag is false.
        /// </summary>
        public void AwakeBoosterAfterUnlock()
        {
            boosterFuel = 1f;
            awakeBooster(true);
            updateBooster();
        }

        /// <summary>
        /// The prefab is loaded and the canvas instantiated only once and only when addCanvas is
        /// true. Deactivating the prefab before Instantiate makes the clone start inactive, so
        /// BoosterCanvas.SetActive decides its visibility. The canvas is created without a parent,
        /// so it lives outside the bike hierarchy.
        /// </summary>
        protected void awakeBooster(bool addCanvas = true)
        {
            if (boosterCanvasPrefab == null)
            {
                if (addCanvas)
                {
                    boosterCanvasPrefab = Resources.Load<GameObject>("Prefabs/BoosterCanvas");
                }
            }

            if (boosterCanvas == null)
            {
                if (addCanvas)
                {
                    boosterCanvasPrefab.SetActive(false);
                    var canvasObj = GameObject.Instantiate(boosterCanvasPrefab);
                    boosterCanvas = canvasObj.GetComponent<BoosterCanvas>();
                }
            }

            // Runs after the canvas exists so the full tank shows on it; the flag is cleared first
            // so a later awakeBooster call does not refill the tank.
            if (ItemBoosterFullAtStart)
            {
                ItemBoosterFullAtStart = false;
                AddBoosterFuel(1f);
            }

            updateBooster();
        }

        protected void updateBooster()
        {
            updateBoosterCanvas();
        }

        /// <summary>
        /// Recomputes everything from current state on each call, and Update calls it every frame
        /// while the booster is enabled, so no visibility change needs its own bookkeeping. The
        /// canvas hides during the time machine, after the goal and after a crash.
        /// </summary>
        protected void updateBoosterCanvas()
        {
            if (boosterCanvas != null)
            {
                boosterCanvas.SetActive(ItemBoosterEnabled && !TimeMachineIsActive && !boosterLevelGoalReached && !Crashed);

                // The lowered position and the in-use flag are taken from the character's jetpack
                // state, not from booster state.
                boosterCanvas.SetLoweredPosition(Character.ItemJetpackEnabled);
                boosterCanvas.SetIsBeingUsed(!Character.JetpackIsActive);
                boosterCanvas.SetLeftOrRight(boosterUiOnLeft);
                boosterCanvas.SetProgress(boosterFuel);
            }
        }

        /// <summary>
        /// Runs each physics step while the booster is enabled. It detects the press edge
        /// (isBoosting true, hasBeenBoosting false) to fire a one-off impulse subject to the
        /// cooldown, then burns fuel at 1/BoosterDuration per second and applies a continuous
        /// force. Example: BoosterDuration 2 s and a 0.02 s step burn 0.01 per step, so a full tank
        /// lasts 100 steps.
        /// </summary>
        protected void fixedUpdateBooster()
        {
            bool booosterImpulse = false;
            if (isBoosting && !hasBeenBoosting)
            {
                hasBeenBoosting = true;
                // Only add impulse if enough time has passed since the last one.
                if (Time.realtimeSinceStartup - lastBoostImpulseTime > ConfigProvider.Config.BoosterImpulseCooldownTime)
                {
                    booosterImpulse = true;
                    lastBoostImpulseTime = Time.realtimeSinceStartup;

                    BoosterParticleAnimation.Play();
                }
            }
            else if (!isBoosting)
            {
                // Releasing resets the edge detector so the next press can fire another impulse.
                hasBeenBoosting = false;
            }

            if (isBoosting && boosterFuel > 0f)
            {
                float boosterDuration = ConfigProvider.Config.BoosterDuration;
                float forceCore = ConfigProvider.Config.BoosterForce;
                if (ItemGliderEnabled && isGliding)
                {
                    // Reduce the boost if flying with glider to retain flyability.
                    forceCore = ConfigProvider.Config.BoosterForce * ConfigProvider.Config.BoosterForceWithGliderRatio;
                }
                float forceImpulse = ConfigProvider.Config.BoosterImpulseForce;

                float fuelNeeded = Time.deltaTime / boosterDuration;

                if (RemoveBoosterFuel(fuelNeeded))
                {
                    Vector2 velocityDir = BikeBody.velocity.normalized;
                    // Thrust along the bike's local x axis, sign-flipped by TurnMultiplier so it
                    // pushes the way the bike faces when turned.
                    Vector2 forceVec = BikeBody.GetRelativeVector(new Vector2(forceCore * TurnMultiplier, 0f));
                    Vector2 forceDir = forceVec.normalized;
                    // Only use boost if angle is decent or we go slow.
                    float angle = Vector2.Angle(velocityDir, forceDir);
                    // Force is applied below the boosted speed cap, or at any speed when thrust
                    // and velocity differ by more than 60 degrees so the booster can still slow or
                    // redirect the bike. Example: max velocity 30 with multiplier 1.5 lets the
                    // booster push up to 45. Fuel, visuals and the collider are handled even when
                    // this test fails.
                    if (Velocity < (configMaxVelocity * configMaxVelocityWithBoostMultiplier) || angle > 60f)
                    {
                        // TransformPoint(Vector3.zero) gives the marker's world position.
                        var forceLocationPos = BoostForceLocation.transform.TransformPoint(Vector3.zero);
                        BikeBody.AddForceAtPosition(forceVec, forceLocationPos);

                        if (booosterImpulse)
                        {
                            // The impulse uses only the direction of forceVec scaled by
                            // BoosterImpulseForce, so the glider reduction of forceCore does not
                            // weaken it.
                            BikeBody.AddForceAtPosition(forceVec.normalized * forceImpulse, forceLocationPos, ForceMode2D.Impulse);
                        }
                    }

                    enableBoosterVisuals();

                    BoostCollider.SetActive(true);
                }
            }
            else
            {
                // Reached when the button is released or the tank is empty; flames and the boost
                // collider stop together.
                disableBoosterVisuals();

                BoostCollider.SetActive(false);
            }
        }

        /// <summary>
        /// Shows the booster flames and stops the exhaust; updateParticles only restarts exhaust
        /// emission while the booster particles are not playing.
        /// </summary>
        protected void enableBoosterVisuals()
        {
            if (!BoosterParticleSystem.isPlaying)
            {
                BoosterParticleSystem.Play();
            }

            if (ExhaustParticleSystem.isPlaying)
            {
                ExhaustParticleSystem.Stop();
            }
        }

        /// <summary>
        /// Only the booster particles are stopped; the exhaust is left to updateParticles.
        /// </summary>
        protected void disableBoosterVisuals()
        {
            if (BoosterParticleSystem.isPlaying)
            {
                BoosterParticleSystem.Stop();
            }
        }

        /// <summary>
        /// Boxed values in a fixed order, index 0 the goal flag and index 1 the fuel;
        /// setCheckpointStateBoost reads them back by the same positions, so both must change
        /// together.
        /// </summary>
        protected object getCheckpointStateBoost()
        {
            return new object[]{
                (boosterLevelGoalReached),
                (boosterFuel)
            };
        }

        /// <summary>
        /// The casts assume the layout built by getCheckpointStateBoost; any other payload throws
        /// an InvalidCastException.
        /// </summary>
        protected void setCheckpointStateBoost(object state)
        {
            var states = (object[])state;
            boosterLevelGoalReached = (bool)states[0];
            boosterFuel = (float)states[1];
            updateBooster();
        }

        /// <summary>
        /// Only the flag is set; the canvas hides on the next updateBoosterCanvas call from Update.
        /// </summary>
        protected void onLevelGoalReachedBooster()
        {
            boosterLevelGoalReached = true;
        }

        /// <summary>
        /// The canvas has no parent, so destroying the bike does not remove it and it has to be
        /// destroyed here.
        /// </summary>
        protected void onDestroyBooster()
        {
            if (boosterCanvas != null)
            {
                Destroy(boosterCanvas.gameObject);
                boosterCanvas = null;
            }
        }

        /// <summary>
        /// While set, fixedUpdateBounce creates the bounce shell; once cleared, the shell is
        /// removed on the next physics step.
        /// </summary>
        [NonSerialized] public bool ItemBounceEnabled = false;
        protected GameObject bouncePrefab;
        /// <summary>
        /// Instance parented to the bike; its presence decides what toggleBounce does.
        /// </summary>
        protected Bounce currentBounce;
        protected bool isBouncing = false;

        /// <summary>
        /// Chooses by whether an instance exists, not by isBouncing.
        /// </summary>
        protected void toggleBounce()
        {
            if (currentBounce == null)
                startBounce();
            else
                stopBounce();
        }

        /// <summary>
        /// Spawns the shell as a child of the bike and hides both wheel meshes so only the shell is
        /// drawn; the wheel bodies and colliders are left untouched. The isBouncing guard turns
        /// repeated calls into no-ops.
        /// </summary>
        protected void startBounce()
        {
            if (!isBouncing)
            {
                if (bouncePrefab == null)
                {
                    bouncePrefab = Resources.Load<GameObject>("Prefabs/Bounce");
                }

                if (currentBounce == null)
                {
                    // Deactivating the shared prefab before Instantiate makes the clone start
                    // inactive, so it is only woken by the explicit SetActive(true) below.
                    bouncePrefab.SetActive(false);
                    var obj = Instantiate(bouncePrefab, this.transform.position, this.transform.rotation, this.transform);
                    currentBounce = obj.GetComponent<Bounce>();
                    currentBounce.gameObject.SetActive(true);
                }

                isBouncing = true;
                FrontWheel.GetComponentInChildren<MeshRenderer>().enabled = false;
                BackWheel.GetComponentInChildren<MeshRenderer>().enabled = false;
            }
        }

        /// <summary>
        /// Reverses startBounce: destroys the shell and shows the wheel meshes again.
        /// </summary>
        protected void stopBounce()
        {
            if (isBouncing)
            {
                if (currentBounce != null)
                {
                    Destroy(currentBounce.gameObject);
                    currentBounce = null;
                }

                isBouncing = false;
                FrontWheel.GetComponentInChildren<MeshRenderer>().enabled = true;
                BackWheel.GetComponentInChildren<MeshRenderer>().enabled = true;
            }
        }

        /// <summary>
        /// Keeps the shell in step with the item flag each physics step, then snaps it to the
        /// wheels and lets each wheel trigger apply its own bounce.
        /// </summary>
        protected void fixedUpdateBounce()
        {
            if (ItemBounceEnabled && !isBouncing)
                startBounce();
            else if (!ItemBounceEnabled && isBouncing)
                stopBounce();

            if (isBouncing)
            {
                currentBounce.MatchBikeWheels(FrontWheel.transform, BackWheel.transform);

                bounceUpdateForceVector(BackWheelGroundTouchTrigger);
                bounceUpdateForceVector(FrontWheelGroundTouchTrigger);
            }
        }

        /// <summary>
        /// Applied on a landing only: the wheel trigger must report a new contact, the preceding
        /// flight must have lasted over 0.2 s, and the averaged velocity must exceed
        /// BounceMinSpeed. The new velocity is the old one mirrored about the averaged contact
        /// normal plus an extra push along the normal of BounceForce times addBounceVector.
        /// </summary>
        protected void bounceUpdateForceVector(GroundTouchTrigger trigger)
        {
            var force = ConfigProvider.Config.BounceForce;
            var minSpeed = ConfigProvider.Config.BounceMinSpeed;
            // Holds BounceMaxSpeed minus BounceMinSpeed, the width of the speed range used to
            // normalise the extra factor.
            var maxSpeed = ConfigProvider.Config.BounceMaxSpeed - ConfigProvider.Config.BounceMinSpeed;
            // Upper bound of the extra factor; the lower clamp bound is 1, so the factor always
            // lies between 1 and 1.5.
            var maxAddBouceFactor = 1.5f;

            // First impact, ignore flight duration.
            if (trigger.IsTouching && trigger.HasChanged && lastFlightDuration > 0.2f)
            {
                // Uses the average of the velocity samples recorded in FixedUpdate rather than the
                // body's current velocity.
                var velocity = this.velocities.Average();
                if (velocity.sqrMagnitude > minSpeed*minSpeed)
                {
                    // Contact normal and point averaged over the trigger's collider; a zero-length
                    // normal means no usable contact and the bounce is skipped.
                    UtilsCollider.NormalAndPointStruct? normalAndPointAVG = UtilsCollider.GetContactNormalAndPointAVG(trigger.Collider, steps: 10);
                    if (normalAndPointAVG.Value.Normal.sqrMagnitude > 0f)
                    {
                        // reverseMomentumVector
                        var perpenticularTouch = Vector3.Project((-velocity.normalized), normalAndPointAVG.Value.Normal);
                        // Length of the reversed unit velocity projected on the normal, which is
                        // the cosine between motion and normal: 1 for a head-on landing, close to
                        // 0 for a grazing one.
                        var reverseMomentumVector = perpenticularTouch.magnitude;

                        // addBounceVector
                        var projection = Vector3.Project((-velocity), normalAndPointAVG.Value.Normal);
                        var addBouceFactorRaw = (projection.magnitude - minSpeed);
                        // Example: velocity (10, -10) on flat ground with normal (0, 1),
                        // BounceMinSpeed 2 and BounceMaxSpeed 12: the normal speed is 10, (10 - 2)
                        // / 10 = 0.8 is clamped up to 1, and with a cosine of 0.707
                        // addBounceVector is 0.707.
                        var addBouceFactor = Mathf.Clamp(addBouceFactorRaw / maxSpeed, 1f, maxAddBouceFactor);
                        var addBounceVector = reverseMomentumVector * addBouceFactor;

                        // mirrorVelocityVector
                        var mirrorVelocityVector = Vector2.Reflect(velocity, normalAndPointAVG.Value.Normal);
                        // bounceDir
                        var bounceDir = normalAndPointAVG.Value.Normal.normalized;
                        // enhancedVelocityVector
                        Vector2 enhancedVelocityVector = mirrorVelocityVector + (force * addBounceVector * bounceDir);

                        // The velocity is overwritten rather than added to, so the bounce replaces
                        // the incoming motion completely.
                        this.BikeBody.velocity = enhancedVelocityVector;
                    }
                }
            }
        }

        /// <summary>
        /// Gates the manual brake, the turning rule in Turn, the auto-brake in FixedUpdate and the
        /// brake particles.
        /// </summary>
        [NonSerialized] public bool ItemBrakeEnabled = false;
        /// <summary>
        /// Set by brake only while touching ground, and by the auto-brake in FixedUpdate when the
        /// bike rolls back while throttling.
        /// </summary>
        protected bool isBraking = false;
        /// <summary>
        /// Set by ForceBrake regardless of input state, but it only brakes while ItemBrakeEnabled
        /// is also true.
        /// </summary>
        protected bool isForceBraking = false;
        /// <summary>
        /// Ramp whose Value grows while isBraking is held and selects how hard fixedUpdateBraking
        /// locks the wheels; created on first use in updateBraking.
        /// </summary>
        protected InputASR brakeForceASR;

        /// <summary>
        /// Creates the ramp with the configured attack duration on the first call, then mirrors
        /// isBraking into it and advances it once per call. Update calls this when the brake item
        /// is enabled or the rider is off the bike with a jetpack.
        /// </summary>
        protected void updateBraking()
        {
            if (brakeForceASR == null)
            {
                // Initialize at value 0, full speed logically means no brake is applied
                brakeForceASR = new InputASR(0f, 1f, ConfigProvider.Config.BrakeForceAttackDuration, 0, false);
            }

            brakeForceASR.On = isBraking;
            brakeForceASR.Update();
        }

        /// <summary>
        /// Has two regimes. When braking, force braking, or when the rider is off the bike with a
        /// jetpack, the motor is cut and the brake ramp decides between a backward force and
        /// locking wheels through freezeRotation. Otherwise wheels are only locked to hold a nearly
        /// stopped bike in place, and freed in every other case.
        /// </summary>
        protected void fixedUpdateBraking()
        {
            // Prevents rolling back state.
            bool instantlyBreakInAir = !isSpeedingUp &&
            (
                // break when rolling back.
                (VelocityVectorLocal.x > -5f &&
                    VelocityVectorLocal.x < 0f &&
                    // ignore short force backspins
                    LastRollBackTimeDelta > 0.1f &&
                    LastRollBackTimeDelta < LastInputActionTimeDelta
                )
                ||
                // or when barely moving forward and touching the ground (can standstill on uphill)
                (VelocityVectorLocal.x > 0f &&
                 VelocityVectorLocal.x < 0.7f &&
                 IsTouchingGround
                )
            );
            
            if ( (ItemBrakeEnabled && (isBraking || isForceBraking)) || 
                 (Character.ItemJetpackEnabled && !Character.IsConnectedToBike) )

            {
                // The ramp is null until updateBraking has run once, and until then nothing in
                // this branch happens.
                if (brakeForceASR != null)
                {
                    // disable all speed increments
                    nextMotorSpeedIncrement = 0;

                    // completely disable motor
                    var motor = BackWheelJoint.motor;
                    // WheelJoint2D.motor is a struct, so it is copied, changed and assigned back
                    // for the change to take effect.
                    motor.motorSpeed = 0f;
                    BackWheelJoint.motor = motor;

                    // Ramp up to 0.15: on the ground and moving forward faster than 3 in local x a
                    // backward force is applied, otherwise the back wheel locks. Between 0.15 and
                    // 0.3 the back wheel locks; above 0.3 both wheels lock.
                    if (brakeForceASR.Value <= 0.15f)
                    {
                        if (BackWheelGroundTouchTrigger.IsTouching)
                        {
                            // Velocity in the bike's local frame; x greater than 3 means moving
                            // forward fast enough to brake with force rather than by locking the
                            // wheel.
                            var localVelocity = BikeBody.gameObject.transform.InverseTransformVector(BikeBody.velocity.x, BikeBody.velocity.y, 0f);
                            if (localVelocity.x > 3f)
                            {
                                if (BackWheelGroundTouchTrigger.IsTouching)
                                {
                                    BikeBody.AddRelativeForce(new Vector2(-ConfigProvider.Config.BrakeForce, 0f));
                                }
                            }
                            else
                            {
                                BackWheelBody.freezeRotation = true;
                            }
                        }
                        else
                        {
                            BackWheelBody.freezeRotation = true;
                        }
                    }
                    else if(brakeForceASR.Value <= 0.3f)
                    {
                        BackWheelBody.freezeRotation = true;
                    }
                    else
                    {
                        FrontWheelBody.freezeRotation = true;
                        BackWheelBody.freezeRotation = true;
                    }
                }
            }
            else
            {
                // Independent of the brake item: when not throttling and either rolling back
                // slowly (local x between -5 and 0, roll-back started over 0.1 s ago and after the
                // last button event) or creeping forward under 0.7 on the ground, both wheels lock
                // so the bike holds still, for example on an uphill.
                if (instantlyBreakInAir)
                {
                    FrontWheelBody.freezeRotation = true;
                    BackWheelBody.freezeRotation = true;
                }
                else
                {
                    // Within this class these are the only lines that release wheel locks, so
                    // every lock set above stays until this branch runs.
                    FrontWheelBody.freezeRotation = false;
                    BackWheelBody.freezeRotation = false;
                }
            }
        }

        /// <summary>
        /// Positional list: 0 turned flag, 1 character state, 2 booster, 3 teleport, 4 rockets, 5
        /// size. SetStateFromCheckpoint reads the same indices, so the order must stay in step in
        /// both methods.
        /// </summary>
        public List<object> GetStateForCheckpoint()
        {
            var states = new List<object>();
            states.Add(IsTurned);
            states.Add(Character.GetStateForCheckpoint());
            states.Add(getCheckpointStateBoost());
            states.Add(getCheckpointStateTeleport());
            states.Add(getCheckpointStateRocket());
            states.Add(getCheckpointStateSize());
            return states;
        }

        /// <summary>
        /// Restores the sub-states first, then decides facing by the spawn point's rule. ForceTurn
        /// is used because it skips the input and brake checks of Turn; unknown TurnBehaviour
        /// values fall through to facing right.
        /// </summary>
        public void SetStateFromCheckpoint(List<object> checkpointStates, SpawnPoint.TurnBehaviour turnBehaviour)
        {
            bool wasTurned = (bool)checkpointStates[0];
            Character.SetStateForCheckpoint(checkpointStates[1]);
            setCheckpointStateBoost(checkpointStates[2]);
            setCheckpointStateTeleport(checkpointStates[3]);
            setCheckpointStateRocket(checkpointStates[4]);
            setCheckpointStateSize(checkpointStates[5]);

            bool shouldBeTurned;
            switch (turnBehaviour)
            {
                case SpawnPoint.TurnBehaviour.Memorize:
                    shouldBeTurned = wasTurned;
                    break;

                case SpawnPoint.TurnBehaviour.TurnLeft:
                    shouldBeTurned = true;
                    break;

                case SpawnPoint.TurnBehaviour.TurnRight:
                default:
                    shouldBeTurned = false;
                    break;
            }

            if (IsTurned != shouldBeTurned)
            {
                // Turning toggles the facing, so it only runs when the current facing differs from
                // the wanted one.
                ForceTurn();
            }
        }

        /// <summary>
        /// Parent and position for the cloud particle prefab, which is loaded on first need.
        /// </summary>
        public Transform CloudParticlesSpawnLocation;

        protected GameObject cloudParticles;
        protected ParticleSystem[] cloudParticleSystems;

        /// <summary>
        /// Wanted state, derived from the ground material; areCloudParticlesActive is the actual
        /// emission state, and updateCloudParticles reconciles the two each frame.
        /// </summary>
        protected bool shouldCloudParticlesBeShown = false;
        protected bool areCloudParticlesActive = false;

        /// <summary>
        /// Becomes true once loadCloudParticles has assigned the particle systems, the only place
        /// they are assigned.
        /// </summary>
        protected bool cloudParticlesLoaded
        {
            get
            {
                return cloudParticleSystems != null;
            }
        }

        /// <summary>
        /// Loads the prefab the first time particles are wanted; nothing here unloads it again.
        /// </summary>
        protected void setShouldCloudParticlesBeShown(bool show)
        {
            if (shouldCloudParticlesBeShown != show)
            {
                shouldCloudParticlesBeShown = show;

                if (show && !cloudParticlesLoaded)
                {
                    loadCloudParticles();
                }
            }
        }

        /// <summary>
        /// Instantiates under the spawn location and leaves the object inactive;
        /// startCloudParticles activates it when emission first starts.
        /// </summary>
        protected void loadCloudParticles()
        {
            if (cloudParticlesLoaded || cloudParticleSystems != null)
                return;

            var obj = Resources.Load<GameObject>("Prefabs/CloudParticlesOnBike");
            obj.SetActive(false);
            cloudParticles = GameObject.Instantiate(obj, CloudParticlesSpawnLocation.transform.position, CloudParticlesSpawnLocation.transform.rotation, CloudParticlesSpawnLocation.transform).gameObject;
            cloudParticleSystems = cloudParticles.GetComponentsInChildren<ParticleSystem>();
            cloudParticles.SetActive(false);
        }

        /// <summary>
        /// Does nothing until the particles are loaded; activates the object and starts emission
        /// only on the change from off to on.
        /// </summary>
        protected void startCloudParticles()
        {
            if (cloudParticleSystems == null)
                return;

            if (!areCloudParticlesActive)
            {
                cloudParticles.SetActive(true);
                UtilsParticles.StartParticleEmission(cloudParticleSystems);
            }

            areCloudParticlesActive = true;
        }

        /// <summary>
        /// Stops emission without deactivating the object.
        /// </summary>
        protected void stopCloudParticles()
        {
            if (cloudParticleSystems == null)
                return;

            if (areCloudParticlesActive)
            {
                UtilsParticles.StopParticleEmission(cloudParticleSystems);
            }

            areCloudParticlesActive = false;
        }

        /// <summary>
        /// Particles run only while the wanted flag is set, a wheel touches ground and speed
        /// exceeds 2; in every other case emission is stopped.
        /// </summary>
        protected void updateCloudParticles()
        {
            if (shouldCloudParticlesBeShown)
            {
                if (IsTouchingGround && Velocity > 2f)
                {
                    if (!areCloudParticlesActive)
                    {
                        startCloudParticles();
                    }
                }
                else
                {
                    if (areCloudParticlesActive)
                    {
                        stopCloudParticles();
                    }
                }
            }
            else
            {
                if (areCloudParticlesActive)
                {
                    stopCloudParticles();
                }
            }
        }

        /// <summary>
        /// Local positions the wheel joint anchors move toward as the cloud wheels shrink; a value
        /// of 0 puts the anchors here and 1 at their defaults.
        /// </summary>
        [Header("Cloud Wheels")]
        public Transform FrontWheelShrinkPosition;
        public Transform BackWheelShrinkPosition;
        /// <summary>
        /// Enabled only while the cloud wheel value is above 0.8.
        /// </summary>
        public BoxCollider2D BikeBodyLowerBoxCollider;

        /// <summary>
        /// Joint anchors captured in awakeCloudWheels, used as the fully extended end of the
        /// interpolation.
        /// </summary>
        protected Vector2 cloudFrontWheelAnchorDefaultPos;
        protected Vector2 cloudBackWheelAnchorDefaultPos;

        /// <summary>
        /// Current interpolation value between shrunk (0) and default (1) anchors;
        /// tcloudWheelTargetValue is where fixedUpdateCloudWheels is heading.
        /// </summary>
        protected float cloudWheelCurrentValue;
        public float tcloudWheelTargetValue;

        /// <summary>
        /// Speeds in value per second; both start at 1 and can only be raised by
        /// startChangingCloudWheels.
        /// </summary>
        protected float cloudWheelShrinkSpeed;
        protected float cloudWheelGrowSpeed;

        /// <summary>
        /// The anchors present at this point become the defaults, so this must run before anything
        /// moves them.
        /// </summary>
        protected void awakeCloudWheels()
        {
            cloudWheelCurrentValue = 1;
            tcloudWheelTargetValue = 1;
            cloudWheelShrinkSpeed = 1;
            cloudWheelGrowSpeed = 1;

            cloudFrontWheelAnchorDefaultPos = FrontWheelJoint.anchor;
            cloudBackWheelAnchorDefaultPos = BackWheelJoint.anchor;
        }

        /// <summary>
        /// Sets the target and raises the speeds with Mathf.Max, so the default -1 leaves them
        /// unchanged and a speed never drops below an earlier value. The parameter order is grow
        /// then shrink, the reverse of startChangingWheelSize.
        /// </summary>
        protected void startChangingCloudWheels(float targetSize, float growSpeed = -1, float shrinkSpeed = -1)
        {
            tcloudWheelTargetValue = targetSize;
            cloudWheelShrinkSpeed = Mathf.Max(shrinkSpeed, cloudWheelShrinkSpeed);
            cloudWheelGrowSpeed = Mathf.Max(growSpeed, cloudWheelGrowSpeed);
        }

        /// <summary>
        /// Freezes the animation by making the current value the target, then reapplies the
        /// anchors.
        /// </summary>
        protected void stopChangingCloudWheels()
        {
            tcloudWheelTargetValue = cloudWheelCurrentValue;
            updateCloudWheels();
        }

        /// <summary>
        /// Lerp from the shrink position at 0 to the default anchor at 1. Example: a value of 0.5
        /// puts each anchor halfway between the two.
        /// </summary>
        protected void updateCloudWheels()
        {
            FrontWheelJoint.anchor = Vector2.Lerp(FrontWheelShrinkPosition.localPosition, cloudFrontWheelAnchorDefaultPos, cloudWheelCurrentValue);
            BackWheelJoint.anchor = Vector2.Lerp(BackWheelShrinkPosition.localPosition, cloudBackWheelAnchorDefaultPos, cloudWheelCurrentValue);
        }

        /// <summary>
        /// Moves the value toward the target by speed times fixedDeltaTime per step, using the
        /// shrink speed when decreasing. Example: current 1, target 0.4, shrink speed 2 and a 0.02
        /// s step give -0.04 per step; after 14 steps the value is 0.44, the gap no longer exceeds
        /// one step, and stopChangingCloudWheels adopts 0.44 as the target. The value therefore
        /// settles within one step of the target.
        /// </summary>
        protected void fixedUpdateCloudWheels()
        {
            var diff = Mathf.Abs(cloudWheelCurrentValue - tcloudWheelTargetValue);
            if (diff > 0.001f)
            {
                var sign = 1f;

                if (cloudWheelCurrentValue > tcloudWheelTargetValue)
                    sign = -1f;

                var step = cloudWheelGrowSpeed * Time.fixedDeltaTime;
                if (sign < 0f)
                    step = cloudWheelShrinkSpeed * Time.fixedDeltaTime * sign;

                if (Mathf.Abs(step) < diff)
                {
                    cloudWheelCurrentValue += step;
                    updateCloudWheels();

                    // Reaching
                    if (Mathf.Abs(cloudWheelCurrentValue - tcloudWheelTargetValue) <= Mathf.Abs(step))
                    {
                        stopChangingCloudWheels();
                    }
                }

                // Lower body collider only while the wheels are (almost) fully extended.
                this.BikeBodyLowerBoxCollider.enabled = cloudWheelCurrentValue > 0.8f;
            }
        }

        /// <summary>
        /// The dash visual is spawned under DashSpawnLocation, which updateDash keeps on the back
        /// wheel; the impulse is applied at DashForceLocation.
        /// </summary>
        public Transform DashSpawnLocation;
        public Transform DashForceLocation;

        [NonSerialized] public bool ItemDashEnabled = false;

        protected GameObject dashPrefab;
        protected Dash dashObj;
        protected bool dashIsCharging = false;
        /// <summary>
        /// Charge ramp built on the first charge with DashChargeTime and DashCooldownTime; a new
        /// charge can only start while its phase is Idle.
        /// </summary>
        protected InputASR dashChargeASR;

        /// <summary>
        /// Rewind snapshot of the dash flags and the charge ramp; the spawned Dash object is not
        /// recorded.
        /// </summary>
        public class RewindableBikeDashRecord
        {
            public bool ItemDashEnabled;
            public bool DashIsCharging;
            public float DashChargeASRValue;
            public InputASR.Phases DashChargeASRPhase;

            public RewindableBikeDashRecord(bool ItemDashEnabled, bool DashIsCharging, float DashChargeASRValue, InputASR.Phases DashChargeASRPhase)
            {
                this.ItemDashEnabled = ItemDashEnabled;
                this.DashIsCharging = DashIsCharging;
                this.DashChargeASRValue = DashChargeASRValue;
                this.DashChargeASRPhase = DashChargeASRPhase;
            }

            public override string ToString()
            {
                return "    - RewindableBikeDashRecord (ToDo)\n";
            }
        }

        /// <summary>
        /// Falls back to value 0 and phase Idle when no charge has ever started.
        /// </summary>
        public RewindableBikeDashRecord RewindGetStateDash()
        {
            return new RewindableBikeDashRecord(
                    ItemDashEnabled, dashIsCharging,
                    (dashChargeASR == null ? 0f : dashChargeASR.Value), 
                    (dashChargeASR == null ? InputASR.Phases.Idle : dashChargeASR.Phase)
                );
        }

        /// <summary>
        /// The ramp is only restored if it already exists; before the first charge the recorded
        /// ramp values are dropped.
        /// </summary>
        public void RewindSetStateDash(RewindableBikeDashRecord record)
        {
            ItemDashEnabled = record.ItemDashEnabled;
            dashIsCharging = record.DashIsCharging;
            if (dashChargeASR != null)
            {
                dashChargeASR.SetPhaseAndValue(record.DashChargeASRPhase, record.DashChargeASRValue);
            }
        }

        /// <summary>
        /// Starts a charge only while the ramp is Idle, so no new charge begins during cooldown or
        /// while another charge runs. A progress of 0.01 is reported before the ramp has advanced.
        /// </summary>
        protected void startChargingDash()
        {
            if (dashChargeASR == null)
            {
                dashChargeASR = new InputASR(0f, 1f, ConfigProvider.Config.DashChargeTime, ConfigProvider.Config.DashCooldownTime, false);
            }
            
            if (dashPrefab == null)
            {
                dashPrefab = Resources.Load<GameObject>("Prefabs/Dash");
            }

            if (dashChargeASR.Phase == InputASR.Phases.Idle)
            {
                dashPrefab.SetActive(false);
                // Each charge spawns a new Dash instance; updateDash destroys it once it reports
                // it is no longer alive.
                var obj = Instantiate(dashPrefab, DashSpawnLocation.transform.position, DashSpawnLocation.transform.rotation, DashSpawnLocation.transform);
                dashObj = obj.GetComponent<Dash>();
                dashObj.gameObject.SetActive(true);
                dashObj.StartCharging();
                dashChargeASR.On = true; // starts with attack phase
                dashIsCharging = true;
                
                onMechanicChargeChanged(Mechanic.Dash, 0.01f);
            }
        }

        /// <summary>
        /// Runs every frame while dash is enabled, but does nothing until the first charge has
        /// created the ramp. While charging it passes the ramp value to the visual and to
        /// listeners.
        /// </summary>
        protected void updateDash()
        {
            if (dashChargeASR != null)
            {
                // Follow back wheel and inheritTurn.
                DashSpawnLocation.transform.position = BackWheel.transform.position;

                dashChargeASR.Update();

                if (dashIsCharging)
                {
                    dashObj.UpdateProgress(dashChargeASR.Value, TurnMultiplier);

                    onMechanicChargeChanged(Mechanic.Dash, dashChargeASR.Value);
                }

                if (dashObj != null && !dashObj.IsAlive)
                {
                    Destroy(dashObj.gameObject);
                    dashObj = null;
                }
            }
        }

        /// <summary>
        /// Forces the ramp to Release with value 0, so dash() takes its below-0.1 branch and
        /// cancels instead of launching.
        /// </summary>
        protected void cancelDash()
        {
            if (dashIsCharging)
            {
                dashChargeASR.SetPhaseAndValue(InputASR.Phases.Release, 0f);

                // The charge has been cancelled, thus dash with 0 power.
                dash();
            }
        }

        /// <summary>
        /// Ends the charge and launches only when the ramp passed 0.1. The impulse is
        /// DashMaxImpulse times the charge along the bike's local x, so 0.6 charge with a maximum
        /// of 100 gives 60; TransformVector applies the transform's scale, flipping the direction
        /// when turned and scaling the strength with size. Progress 0 is reported either way.
        /// </summary>
        protected void dash()
        {
            dashChargeASR.On = false;
            dashIsCharging = false;

            if (dashChargeASR.Value > 0.1f)
            {
                dashObj.DashNow();
                var force = transform.TransformVector(new Vector2(ConfigProvider.Config.DashMaxImpulse * dashChargeASR.Value, 0f));
                BikeBody.AddForceAtPosition(force, DashForceLocation.transform.position, ForceMode2D.Impulse);

                onMechanicExecuted(Mechanic.Dash);
            }
            else
            {
                dashObj.CancelDash();
            }

            onMechanicChargeChanged(Mechanic.Dash, 0f);
        }

        /// <summary>
        /// Callback signatures the bike raises; OnMechanicExecuted returns a bool that
        /// toggleGravity uses to learn whether the gravity switch took place.
        /// </summary>
        public delegate void OnItemCollected(string item);
        public delegate void OnStartSlowMotion(float timeScale);
        public delegate void OnEndSlowMotion();
        public delegate void OnCheckpointReached(CheckpointInLevel triggerInLevel);
        public delegate void OnCameraOffsetChangedDelegate(TriggerInLevel triggerInLevel);
        public delegate void OnCameraZoomOffsetChangedDelegate(TriggerInLevel triggerInLevel);
        public delegate void OnStuntDelegate(Stunt stunt);
        public delegate void OnTurnedDelegate(bool isTurned);
        public delegate void OnResizedDelegate(float newScale);
        public delegate void OnMechanicChargeChanged(Mechanic mechanic, float progress);
        public delegate void OnTriggerExecuted(TriggerInLevel triggerInLevel);
        public delegate bool OnMechanicExecuted(Mechanic mechanic);
        public delegate void OnMechanicStarted(Mechanic mechanic);
        public delegate void OnMechanicStopped(Mechanic mechanic);

        /// <summary>
        /// Filled by InitDelegates. Several of them, such as onMechanicExecuted, onStunt and
        /// onCheckpointReached, are called without a null check, so InitDelegates must run before
        /// those events can fire.
        /// </summary>
        protected OnItemCollected onItemCollected;
        protected OnStartSlowMotion onStartSlowMotion;
        protected OnEndSlowMotion onEndSlowMotion;
        protected OnCheckpointReached onCheckpointReached;
        protected OnCameraOffsetChangedDelegate onCameraOffsetChanged;
        protected OnCameraZoomOffsetChangedDelegate onCameraZoomOffsetChanged;
        protected OnStuntDelegate onStunt;
        protected OnTurnedDelegate onTurned;
        protected OnResizedDelegate onResized;
        protected OnMechanicChargeChanged onMechanicChargeChanged;
        protected OnTriggerExecuted onTriggerExecuted;
        protected OnMechanicExecuted onMechanicExecuted;
        protected OnMechanicStarted onMechanicStarted;
        protected OnMechanicStopped onMechanicStopped;
        protected OnVelocityChangeEvent onVelocityChangeEvent;

        /// <summary>
        /// Replaces every stored callback, so a second call overwrites all of them, including with
        /// null.
        /// </summary>
        public void InitDelegates(
            OnItemCollected onItemCollected,
            OnStartSlowMotion onStartSlowMotion,
            OnEndSlowMotion onEndSlowMotion,
            OnCheckpointReached onCheckpointReached,
            OnStuntDelegate onStunt,
            OnTurnedDelegate onTurned,
            OnResizedDelegate onResized,
            OnMechanicChargeChanged onMechanicChargeChanged,
            OnMechanicExecuted onMechanicExecuted,
            OnMechanicStarted onMechanicStarted,
            OnMechanicStopped onMechanicStopped,
            OnTriggerExecuted onTriggerExecuted,
            OnVelocityChangeEvent onVelocityChangeEvent
        )
        {
            this.onItemCollected = onItemCollected;
            this.onStartSlowMotion = onStartSlowMotion;
            this.onEndSlowMotion = onEndSlowMotion;
            this.onCheckpointReached = onCheckpointReached;
            this.onStunt = onStunt;
            this.onTurned = onTurned;
            this.onResized = onResized;
            this.onMechanicChargeChanged = onMechanicChargeChanged;
            this.onMechanicExecuted = onMechanicExecuted;
            this.onMechanicStarted = onMechanicStarted;
            this.onMechanicStopped = onMechanicStopped;
            this.onTriggerExecuted = onTriggerExecuted;
            this.onVelocityChangeEvent = onVelocityChangeEvent;
        }

        /// <summary>
        /// Enables the Eject input; ejection itself goes through DisconnectCharacterFromBike with
        /// auto reconnect enabled.
        /// </summary>
        [NonSerialized] public bool ItemEjectorEnabled = false;
        public bool isEjected = false;

        /// <summary>
        /// Seconds since the last Impact event; updateEvents only looks for a new impact once this
        /// passes 1.
        /// </summary>
        protected float timeSinceLastImpactEvent = 0f;

        /// <summary>
        /// Disconnecting first also stops all input and turns off trigger handling; the rider then
        /// gets an extra push along the bike's local up axis.
        /// </summary>
        protected void ejectNow()
        {
            isEjected = true;

            DisconnectCharacterFromBike(addImpulse: true, enableAutoReconnect: true);
            var force = this.transform.TransformVector(Vector2.up * ConfigProvider.Config.EjectorForce);
            Character.AddImpulse(force);

            onMechanicExecuted(Mechanic.Eject);
        }

        /// <summary>
        /// Rewind snapshot of the ejector flags.
        /// </summary>
        public class RewindableBikeEjectorRecord
        {
            public bool ItemEjectorEnabled;
            public bool IsEjected;

            public RewindableBikeEjectorRecord(bool ItemJetpackEnabled, bool isEjected)
            {
                this.ItemEjectorEnabled = ItemJetpackEnabled;
                this.IsEjected = isEjected;
            }

            public override string ToString()
            {
                return "    - RewindableCharacterJetpackRecord (ToDo)\n";
            }
        }

        public RewindableBikeEjectorRecord RewindGetStateEject()
        {
            return new RewindableBikeEjectorRecord(ItemEjectorEnabled, isEjected);
        }

        public void RewindSetStateEject(RewindableBikeEjectorRecord record)
        {
            ItemEjectorEnabled = record.ItemEjectorEnabled;
            isEjected = record.IsEjected;
        }

        public enum VelocityChangeEventType
        {
            Impact
        }

        /// <summary>
        /// A pair of velocity samples a fixed number of samples apart, plus how long ago the later
        /// one was recorded.
        /// </summary>
        public struct VelocityChangeEventData
        {
            public Vector2 VelocityBefore;
            public Vector2 VelocityAfter;
            public float TimeSinceInSec;

            public VelocityChangeEventData(Vector2 velocityBefore, Vector2 velocityAfter, float timeSinceInSec)
            {
                VelocityBefore = velocityBefore;
                VelocityAfter = velocityAfter;
                TimeSinceInSec = timeSinceInSec;
            }

            /// <summary>
            /// Length of the difference vector, so a change of direction counts as much as a loss
            /// of speed.
            /// </summary>
            public float SpeedChange()
            {
                return Vector2.Distance(VelocityBefore, VelocityAfter);
            }
        }

        public class VelocityChangeEvent
        {
            public VelocityChangeEventType EventType;
            public VelocityChangeEventData Data;

            public VelocityChangeEvent(VelocityChangeEventType eventType, VelocityChangeEventData data)
            {
                EventType = eventType;
                Data = data;
            }
        }

        public delegate void OnVelocityChangeEvent(VelocityChangeEvent e);

        /// <summary>
        /// Scans recent velocity samples for a pair eventTimeframe apart whose difference exceeds
        /// the threshold, starting with the newest pair. Both timeframes become sample counts at
        /// the 0.02 s recording interval. Example with the defaults: 0.1 s is 5 samples and 0.5 s
        /// is 25, so indices 20 down to 5 are each compared with the sample 5 before them.
        /// </summary>
        public VelocityChangeEventData? GetLastVelocityChangeEvent(
            float eventTimeframeInSec = 0.1f,
            float velocityChangeThreshold = 4f,
           float searchTimeframeInSec = 0.5f)
        {
            // CeilToInt gives any positive window at least one sample; the 0.001 s used by
            // updateEvents becomes 1, so adjacent samples are compared.
            int eventTimeframeStepsCount = Mathf.CeilToInt(eventTimeframeInSec / AVERAGE_DELTA_TIME);
            // A search window of one sample or less returns null.
            int searchTimeframeSteps = Mathf.RoundToInt(searchTimeframeInSec / AVERAGE_DELTA_TIME);
            if (searchTimeframeSteps > 1)
            {
                if (this.velocities != null && this.velocities.Count > 0)
                {
                    // Copies the last samples into the reusable list instead of building a new
                    // one.
                    velocities.TakeLastNonAlloc(searchTimeframeSteps, ref tmpVelocitiesForChangeEvents);

                    // Fewer samples than the event window, for example right after
                    // ClearAverageMemories, yields null.
                    if (tmpVelocitiesForChangeEvents.Count >= eventTimeframeStepsCount)
                    {
                        Vector2 velocityBefore;
                        Vector2 velocityAfter;

                        for (int i = tmpVelocitiesForChangeEvents.Count - eventTimeframeStepsCount; i >= eventTimeframeStepsCount; i--)
                        {
                            velocityBefore = tmpVelocitiesForChangeEvents[i - eventTimeframeStepsCount];
                            velocityAfter = tmpVelocitiesForChangeEvents[i];

                            if (Vector2.Distance(velocityBefore, velocityAfter) > velocityChangeThreshold)
                            {
                                // The age is counted from the later sample: (count - i) times 0.02
                                // s, so i = 20 of 25 gives 0.1 s.
                                return new VelocityChangeEventData(
                                        velocityBefore: velocityBefore,
                                        velocityAfter: velocityAfter,
                                        timeSinceInSec: (tmpVelocitiesForChangeEvents.Count - i) * AVERAGE_DELTA_TIME
                                    );
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Raises at most one Impact event per second. It compares adjacent samples over the last
        /// 0.1 s and fires for a jump above 8 in the velocity vector that also lost more than 6 in
        /// speed, while flight time is under 0.4 s and, if jumping is enabled, over 0.5 s after the
        /// last jump. Example: (22, 0) to (12, 0) differs by 10 and loses 10 in speed, so it fires.
        /// </summary>
        protected void updateEvents()
        {
            timeSinceLastImpactEvent += Time.deltaTime;

            if (timeSinceLastImpactEvent > 1f)
            {
                var opp = GetLastVelocityChangeEvent(eventTimeframeInSec: 0.001f, velocityChangeThreshold: 8f, searchTimeframeInSec: 0.1f);
                if (opp != null && FlightDuration < 0.4f && (!ItemJumpEnabled || timeSinceLastJump > 0.5f) && (opp.Value.VelocityBefore.magnitude - opp.Value.VelocityAfter.magnitude) > 6f)
                {
                    timeSinceLastImpactEvent = 0;
                    // Called without a null check, so onVelocityChangeEvent must have been passed
                    // to InitDelegates.
                    onVelocityChangeEvent(new VelocityChangeEvent(VelocityChangeEventType.Impact, opp.Value));
                }
            }
        }

        /// <summary>
        /// Entry point for level triggers; it honours HandleTriggers, which is false while the
        /// rider is disconnected.
        /// </summary>
        public void TriggerExecuted(TriggerInLevel triggerInLevel)
        {
            TriggerExecuted(triggerInLevel, false);
        }

        /// <summary>
        /// ignoreHandleTriggers lets callers push a trigger through while the rider is detached,
        /// but a crash blocks every trigger. Pickups (boost, jetpack, checkpoint, rocket, teleport)
        /// are handled here and every other key goes to onTriggerExecuted.
        /// </summary>
        public void TriggerExecuted(TriggerInLevel triggerInLevel, bool ignoreHandleTriggers)
        {
            if (!Crashed && (HandleTriggers || ignoreHandleTriggers))
            {
                switch (triggerInLevel.Key)
                {
                    case TriggerInLevel.TriggerKey.Boost:
                        if (!Crashed && ItemBoosterEnabled)
                        {
                            // The amount comes from the trigger's FloatValue and is clamped to a
                            // full tank.
                            AddBoosterFuel(triggerInLevel.FloatValue);
                        }
                        break;

                    case TriggerInLevel.TriggerKey.Jetpack:
                        if (!Crashed && Character.ItemJetpackEnabled)
                        {
                            Character.AddJetpackFuel(triggerInLevel.FloatValue);
                        }
                        break;

                    case TriggerInLevel.TriggerKey.Checkpoint:
                        if (!Crashed)
                        {
                            // This triggers the in game UI about the added checkpoint.
                            // Also allows the player to add rockets / jetpack fuel etc.
                            onCheckpointReached(triggerInLevel.GetComponentInParent<CheckpointInLevel>());
                        }
                        break;

                    case TriggerInLevel.TriggerKey.Rocket:
                        // FloatValue is rounded to whole rockets, and AddRockets caps the total at
                        // the configured maximum.
                        if (!Crashed)
                        {
                            // Add one or more rockets
                            AddRockets(Mathf.RoundToInt(triggerInLevel.FloatValue));
                        }
                        break;

                    case TriggerInLevel.TriggerKey.Teleport:
                        // Rounded like rockets; AddTeleports may also open target selection if the
                        // player pressed teleport while empty.
                        if (!Crashed)
                        {
                            // Add one or more teleports
                            AddTeleports(Mathf.RoundToInt(triggerInLevel.FloatValue));
                        }
                        break;

                    // Leave this in bike. Some triggers still need to be forwarded to the level instructions.
                    default:
                        if (!Crashed && onTriggerExecuted != null)
                        {
                            onTriggerExecuted(triggerInLevel);
                        }
                        break;
                }
            }
        }

        public void TriggerAreaEnter(TriggerAreaInLevel triggerAreaInLevel)
        {
            TriggerAreaEnter(triggerAreaInLevel, false);
        }

        /// <summary>
        /// Slow motion passes the area's FloatValue as the time scale; freeze starts a long freeze
        /// that leaving the area replaces with the area's own delay.
        /// </summary>
        public void TriggerAreaEnter(TriggerAreaInLevel triggerAreaInLevel, bool ignoreHandleTriggers)
        {
            if (!Crashed && (HandleTriggers || ignoreHandleTriggers))
            {
                switch (triggerAreaInLevel.Key)
                {
                    case TriggerAreaInLevel.TriggerKey.Trigger:
                        // NOP (handled as a normal trigger, see above)
                        break;
                    case TriggerAreaInLevel.TriggerKey.SlowMotion:
                        // start slow motion
                        onStartSlowMotion(triggerAreaInLevel.FloatValue);
                        break;
                    case TriggerAreaInLevel.TriggerKey.Freeze:
                        // start freezing
                        freezeTriggerAreaEnter(triggerAreaInLevel);
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Runs the gated exit handler first, then handles freeze without checking Crashed or
        /// HandleTriggers, so leaving a freeze area still sets the unfreeze timer after a crash or
        /// while detached.
        /// </summary>
        public void TriggerAreaExit(TriggerAreaInLevel triggerAreaInLevel)
        {
            TriggerAreaExit(triggerAreaInLevel, false);

            switch (triggerAreaInLevel.Key)
            {
                case TriggerAreaInLevel.TriggerKey.Trigger:
                    // NOP (handled as a normal trigger, see above)
                    break;
                case TriggerAreaInLevel.TriggerKey.SlowMotion:
                    // NOP (handled as a normal trigger on exit, see above)
                    break;
                case TriggerAreaInLevel.TriggerKey.Freeze:
                    // unfreeze after the area's delay
                    freezeTriggerAreaExit(triggerAreaInLevel);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Only slow motion ends here, and only while triggers are handled.
        /// </summary>
        public void TriggerAreaExit(TriggerAreaInLevel triggerAreaInLevel, bool ignoreHandleTriggers)
        {
            if (!Crashed && (HandleTriggers || ignoreHandleTriggers))
            {
                switch (triggerAreaInLevel.Key)
                {
                    case TriggerAreaInLevel.TriggerKey.SlowMotion:
                        // stop slow motion
                        onEndSlowMotion();
                        break;

                    default:
                        break;
                }
            }
        }

        public Transform ForceFieldSpawnLocation;
        [NonSerialized] public bool ItemForceFieldEnabled = false;

        protected GameObject forceFieldPrefab;
        protected ForceField currentForceField;
        /// <summary>
        /// Mirrors whether currentForceField exists; GetActiveMechanics reads it.
        /// </summary>
        protected bool isForceFieldActive = false;

        /// <summary>
        /// Toggles by whether an instance exists, so StartForceField removes the field on a second
        /// press.
        /// </summary>
        protected void toggleForceField()
        {
            if (currentForceField == null)
                startForceField();
            else
                stopForceField();
        }

        /// <summary>
        /// Loads the prefab on first use and spawns one instance under the spawn location; while a
        /// field exists the call does nothing.
        /// </summary>
        protected void startForceField()
        {
            if (forceFieldPrefab == null)
            {
                forceFieldPrefab = Resources.Load<GameObject>("Prefabs/ForceField");
            }

            if (currentForceField == null)
            {
                forceFieldPrefab.SetActive(false);
                GameObject forceFieldObj = GameObject.Instantiate(forceFieldPrefab, ForceFieldSpawnLocation.gameObject.transform.position, ForceFieldSpawnLocation.gameObject.transform.rotation, ForceFieldSpawnLocation.gameObject.transform);
                currentForceField = forceFieldObj.GetComponent<ForceField>();
                currentForceField.gameObject.SetActive(true);

                isForceFieldActive = true;
            }
        }

        protected void stopForceField()
        {
            if (currentForceField != null)
            {
                Destroy(currentForceField.gameObject);
                currentForceField = null;

                isForceFieldActive = false;
            }
        }

        /// <summary>
        /// Records whether a field instance existed so rewind can recreate or remove it.
        /// </summary>
        public class RewindableBikeForceFieldRecord
        {
            public bool ItemForceFieldEnabled;
            public bool HasCurrentForceField;

            public RewindableBikeForceFieldRecord(bool ItemForceFieldEnabled, bool HasCurrentForceField)
            {
                this.ItemForceFieldEnabled = ItemForceFieldEnabled;
                this.HasCurrentForceField = HasCurrentForceField;
            }

            public override string ToString()
            {
                return "    - RewindableBikeForceFieldRecord (ToDo)\n";
            }
        }

        public RewindableBikeForceFieldRecord RewindGetStateForceField()
        {
            return new RewindableBikeForceFieldRecord(ItemForceFieldEnabled, currentForceField != null);
        }

        /// <summary>
        /// Presence is rebuilt by spawning a new field or destroying the current one, so a
        /// recreated field starts from its prefab state.
        /// </summary>
        public void RewindSetStateForceField(RewindableBikeForceFieldRecord record)
        {
            ItemForceFieldEnabled = record.ItemForceFieldEnabled;

            if (record.HasCurrentForceField)
            {
                startForceField();
            }
            else
            {
                stopForceField();
            }
        }

        /// <summary>
        /// While set, startFreeze returns early and updateFreeze ends any running freeze on its
        /// next call.
        /// </summary>
        [NonSerialized] public bool ItemFreezeImmunityEnabled = false;
        /// <summary>
        /// Seconds of freeze left; counts down in updateFreeze.
        /// </summary>
        protected float freezeTimer = 0f;
        /// <summary>
        /// Blocks input through ReactToInput. Only updateFreeze sets it, so it turns true on the
        /// frame after a freeze starts, not inside startFreeze.
        /// </summary>
        protected bool isFrozen = false;
        protected GameObject freezeEffectPrefab;
        protected FreezeEffect currentFreezeEffect;

        /// <summary>
        /// Example: leaving an area with FloatValue 1.5 sets the timer to 1.5; once the countdown
        /// reaches zero, isFrozen turns false and stopFreeze removes the effect. With immunity it
        /// turns false on the first call.
        /// </summary>
        protected void updateFreeze()
        {
            if (freezeTimer > 0f)
            {
                freezeTimer -= Time.deltaTime;
                isFrozen = freezeTimer > 0f && !ItemFreezeImmunityEnabled;
                if (!isFrozen)
                {
                    stopFreeze();
                }
            }
        }

        /// <summary>
        /// Entering again while frozen resets the timer and reuses the existing effect.
        /// </summary>
        public void freezeTriggerAreaEnter(TriggerAreaInLevel triggerAreaInLevel)
        {
            startFreeze(durationInSec: 99f); // Any long duration will do, it is replaced on exit.
        }

        /// <summary>
        /// Sets the timer directly without startFreeze, so the freeze left after exiting equals the
        /// area's FloatValue.
        /// </summary>
        public void freezeTriggerAreaExit(TriggerAreaInLevel triggerAreaInLevel)
        {
            freezeTimer = triggerAreaInLevel.FloatValue;
        }

        /// <summary>
        /// Spawns one effect under the bike, stops every held input and reports Freeze started;
        /// input stays blocked once updateFreeze sets isFrozen.
        /// </summary>
        protected void startFreeze(float durationInSec)
        {
            if (ItemFreezeImmunityEnabled)
            {
                return;
            }

            freezeTimer = durationInSec;
            if (freezeEffectPrefab == null)
            {
                freezeEffectPrefab = Resources.Load<GameObject>("Prefabs/FreezeEffect");
            }

            if (currentFreezeEffect == null)
            {
                freezeEffectPrefab.SetActive(false);
                var obj = GameObject.Instantiate(freezeEffectPrefab, this.transform);
                currentFreezeEffect = obj.GetComponent<FreezeEffect>();
                currentFreezeEffect.gameObject.SetActive(true);
            }

            StopAllInput();

            onMechanicStarted(Mechanic.Freeze);
        }

        /// <summary>
        /// Clears the timer and the effect; onMechanicStopped is called without a null check.
        /// </summary>
        protected void stopFreeze()
        {
            freezeTimer = 0f;
            if (currentFreezeEffect != null)
            {
                Destroy(currentFreezeEffect.gameObject);
                currentFreezeEffect = null;
            }

            onMechanicStopped(Mechanic.Freeze);
        }

        /// <summary>
        /// GliderSpawnLocation parents the glider, GliderForceLocation is where glide force is
        /// applied, and GliderTopColliders are enabled only while gliding.
        /// </summary>
        public Transform GliderSpawnLocation;
        public Transform GliderForceLocation;
        public CircleCollider2D[] GliderTopColliders;

        [NonSerialized] public bool ItemGliderEnabled = false;

        /// <summary>
        /// Created by loadGlider in Awake preloading; startGliding uses it without a null check, so
        /// the glider must have been loaded before gliding starts.
        /// </summary>
        protected Glider currentGlider;
        protected bool isGliding = false;

        public class RewindableBikeGliderRecord
        {
            public bool ItemGliderEnabled;
            public bool IsGliding;

            public RewindableBikeGliderRecord(bool ItemGliderEnabled, bool IsGliding)
            {
                this.ItemGliderEnabled = ItemGliderEnabled;
                this.IsGliding = IsGliding;
            }

            public override string ToString()
            {
                return "    - RewindableBikeGliderRecord (ToDo)\n";
            }
        }

        public RewindableBikeGliderRecord RewindGetStateGlider()
        {
            return new RewindableBikeGliderRecord(ItemGliderEnabled, isGliding);
        }

        /// <summary>
        /// Only starts or stops when the recorded state differs from the current one.
        /// </summary>
        public void RewindSetStateGlider(RewindableBikeGliderRecord record)
        {
            ItemGliderEnabled = record.ItemGliderEnabled;
            if (record.IsGliding)
            {
                if (!isGliding)
                {
                    startGliding();
                }
            }
            else
            {
                if (isGliding)
                {
                    stopGliding();
                }
            }
        }

        public bool IsGliding
        {
            get
            {
                return isGliding;
            }
        }

        /// <summary>
        /// True only after the spawned glider reports it has loaded; IsPreloadingDone waits on
        /// this.
        /// </summary>
        protected bool gliderLoaded
        {
            get
            {
                return currentGlider != null && currentGlider.IsLoaded;
            }
        }

        /// <summary>
        /// Spawns at most one glider, even while the first one is still loading.
        /// </summary>
        protected void loadGlider()
        {
            if (gliderLoaded || currentGlider != null)
                return;

            currentGlider = Glider.Spawn(GliderSpawnLocation, this, autoEnable: true);
        }

        /// <summary>
        /// Starting needs the item; stopping does not, so an active glider can still be put away
        /// after the item is gone.
        /// </summary>
        protected void toggleGlider()
        {
            if (!isGliding && ItemGliderEnabled)
            {
                startGliding();
            }
            else if (isGliding)
            {
                stopGliding();
            }
        }

        /// <summary>
        /// Activates the glider, tints it toward the current color volume by
        /// GraphicsColorVolumeTintStrength and enables the top colliders.
        /// </summary>
        protected void startGliding()
        {
            if (!isGliding)
            {
                isGliding = true;

                currentGlider.gameObject.SetActive(true);

                currentGlider.SetColor(Color.Lerp(currentGlider.DefaultColor, colorVolumeReceiver.Color, GraphicsColorVolumeTintStrength));

                if (onMechanicStarted != null)
                    onMechanicStarted(Mechanic.Glider);

                System.Array.ForEach(this.GliderTopColliders, c => c.enabled = true);
            }
        }
        /// <summary>
        /// Runs even when not gliding, which onDestroyGlider relies on; it reports Glider stopped
        /// on every call when the callback is set.
        /// </summary>
        protected void stopGliding()
        {
            if (currentGlider != null)
            {
                currentGlider.gameObject.SetActive(false);
            }

            isGliding = false;

            System.Array.ForEach(this.GliderTopColliders, c => c.enabled = false);

            if (onMechanicStopped != null)
                onMechanicStopped(Mechanic.Glider);
        }

        /// <summary>
        /// Applies GliderForce at GliderForceLocation each physics step while gliding. angleRatio
        /// is 1 when the bike's up axis matches a forward-leaning reference and falls to 0 at 90
        /// degrees off it; lift scales with it and forward push with its complement, never below
        /// 15%.
        /// </summary>
        protected void fixedUpdateGlider()
        {
            if (isGliding)
            {
                var force = ConfigProvider.Config.GliderForce;

                // horizontal boost is reduced if glider not facing forward
                var playerDir = transform.TransformVector(Vector3.up);
                // Reference up direction leaning 0.4 forward, mirrored when turned; only the angle
                // to it is used.
                var forwardDir = new Vector3(-0.4f * TurnMultiplier, 1, playerDir.z);
                var angle = Vector3.Angle(playerDir, forwardDir);
                var angleRatio = Mathf.Clamp(1f - angle / 90f, 0, 1);

                // vertical boost based of speed
                var speedBoostFactor = Mathf.Clamp(Velocity - 5f, 5, ConfigProvider.Config.GliderMaxSpeed) / 10f;

                // Example: speed 20 gives Clamp(15, 5, GliderMaxSpeed) / 10 = 1.5 when the maximum
                // is at least 15; with angleRatio 0.8 the x force is multiplied by 0.2 and the y
                // force by 0.8 times 1.5, which is 1.2.
                force.x *= Mathf.Clamp(1f - angleRatio, 0.15f, 1f);
                force.x *= TurnMultiplier;
                force.y *= angleRatio * speedBoostFactor;

                // No glide force while rolling slowly on the ground; in the air it applies at any
                // speed.
                if (!IsTouchingGround || Velocity > 5f)
                {
                    BikeBody.AddForceAtPosition(force, GliderForceLocation.position, ForceMode2D.Force);
                }
            }
        }

        /// <summary>
        /// Visuals only: the glider goes to flying when airborne for 0.5 s or faster than 9 and
        /// rising slower than 5, or on the ground faster than 9 with little upward motion. Trails
        /// need flight over 1 s or boosting, plus speed over 15.
        /// </summary>
        protected void updateGlider()
        {
            if (isGliding)
            {
                float gliderFlyingVelocityMin = 9f;

                if ((!IsTouchingGround && (FlightDuration > 0.5f || Velocity > gliderFlyingVelocityMin) && VelocityVectorLocal.y < 5f) ||
                    ( IsTouchingGround && Velocity > gliderFlyingVelocityMin && VelocityVectorLocal.y < 1f))
                {
                    currentGlider.StartFlying();
                }
                else
                {
                    currentGlider.StopFlying();
                }

                float gliderFlyingTrailsVelocityMin = 15f;

                if (!IsTouchingGround && (FlightDuration > 1f || isBoosting) && Velocity > gliderFlyingTrailsVelocityMin)
                {
                    currentGlider.StartTrails();
                }
                else
                {
                    currentGlider.StopTrails();
                }
            }
        }

        /// <summary>
        /// Keeps the glider tint in step with color volumes; once outside every volume with the
        /// transition at 0.99 or beyond, the glider's own reset color is used.
        /// </summary>
        public void gliderOnColorVolumeColorChanged(Color oldColor, Color newColor, float transitionProgress, bool isInyAnyVolume)
        {
            if (isGliding)
            {
                if (isInyAnyVolume || transitionProgress < .99f)
                {
                    currentGlider.SetColor(Color.Lerp(currentGlider.DefaultColor, newColor, GraphicsColorVolumeTintStrength));
                }
                else
                {
                    currentGlider.ResetColor();
                }
            }
        }

        protected void setPausedGlider(bool paused)
        {
            if (currentGlider != null)
            {
                currentGlider.SetPaused(paused);
            }
        }

        protected void onDestroyGlider()
        {
            stopGliding();
        }

        /// <summary>
        /// DefaultColor is the untinted base; Color holds the result after tinting toward the
        /// volume color and is pushed to Bike3D and the character.
        /// </summary>
        [Header("Graphics")]
        public Color DefaultColor = Color.white;
        public Color Color = Color.white;
        /// <summary>
        /// 0 keeps DefaultColor and 1 takes the volume color fully. Example: 0.3 with a white base
        /// and a red volume gives (1, 0.7, 0.7).
        /// </summary>
        [Range(0f, 1f)] public float GraphicsColorVolumeTintStrength = 0.3f;

        protected ColorVolumeReceiver colorVolumeReceiver;
        public Bike3D Bike3D;

        /// <summary>
        /// Subscribes to color changes; the ColorVolumeReceiver must be on the same GameObject,
        /// otherwise the subscription throws.
        /// </summary>
        protected void awakeGraphics()
        {
            colorVolumeReceiver = this.GetComponent<ColorVolumeReceiver>();
            colorVolumeReceiver.OnColorChanged += OnColorVolumeColorChanged;
        }

        /// <summary>
        /// Applies the receiver's current color once as a finished transition outside any volume.
        /// </summary>
        protected void startGraphics()
        {
            OnColorVolumeColorChanged(DefaultColor, colorVolumeReceiver.Color, 1f, false);
        }

        public void OnColorVolumeColorChanged(Color oldColor, Color newColor, float transitionProgress, bool isInyAnyVolume)
        {
            // Faster bikes get shorter color fades: 1 / Velocity clamped to 0.1 to 2 s, so speed 5
            // gives 0.2 s. At speed 0 the float division gives infinity, which clamps to 2 s.
            colorVolumeReceiver.AnimationDurationInSec = Mathf.Clamp(1f / Velocity, 0.1f, 2f);

            graphicsOnColorVolumeColorChanged(oldColor, newColor, transitionProgress, isInyAnyVolume);
            particlesOnColorVolumeColorChanged(oldColor, newColor, transitionProgress, isInyAnyVolume);
            gliderOnColorVolumeColorChanged(oldColor, newColor, transitionProgress, isInyAnyVolume);
        }

        /// <summary>
        /// The character receives the tinted Color, not newColor.
        /// </summary>
        public void graphicsOnColorVolumeColorChanged(Color oldColor, Color newColor, float transitionProgress, bool isInyAnyVolume)
        {
            Color = Color.Lerp(DefaultColor, newColor, GraphicsColorVolumeTintStrength);
            UpdateColors();
            Character.OnColorVolumeColorChanged(oldColor, Color, transitionProgress, isInyAnyVolume);
        }

        public void UpdateColors()
        {
            Bike3D.UpdateColor(Color);
        }

        /// <summary>
        /// ItemGravityEnabled gates the gravity toggle and, together with
        /// ItemGravityImmunityEnabled, the immunity countdown and its cleanup.
        /// </summary>
        [NonSerialized] public bool ItemGravityEnabled = false;
        [NonSerialized] public bool ItemGravityImmunityEnabled = false;

        protected GameObject gravityImmunityPrefab;
        /// <summary>
        /// Immunity visual created inactive in awakeGravityImmunity and shown while the timer runs.
        /// </summary>
        protected GravityImmunity gravityImmunityVisual;
        /// <summary>
        /// Replaced by the config value when immunity starts and used to normalise the progress
        /// bar.
        /// </summary>
        protected float gravityImmunityDuration = 3f;
        /// <summary>
        /// Seconds of immunity left; set to -1 once expired, so IsGravityImmunityOn reads false.
        /// </summary>
        protected float gravityImmunityTimer = 0f;

        /// <summary>
        /// The listener decides whether gravity actually flips and returns that; immunity starts
        /// only after a real flip. The call has no null check.
        /// </summary>
        protected void toggleGravity()
        {
            bool didToggle = onMechanicExecuted(Mechanic.Gravity);
            if (ItemGravityImmunityEnabled && didToggle)
            {
                startGravityImmunity();
            }
        }

        public bool IsGravityImmunityOn
        {
            get
            {
                return gravityImmunityTimer > 0f;
            }
        }

        /// <summary>
        /// Called from Awake only when the immunity item is already set then; startGravityImmunity
        /// needs the visual created here.
        /// </summary>
        protected void awakeGravityImmunity()
        {
            if (gravityImmunityPrefab == null)
            {
                gravityImmunityPrefab = Resources.Load<GameObject>("Prefabs/GravityImmunity");
            }

            if (gravityImmunityVisual == null)
            {
                gravityImmunityPrefab.SetActive(false);
                var obj = GameObject.Instantiate(gravityImmunityPrefab, this.transform);
                gravityImmunityVisual = obj.GetComponent<GravityImmunity>();
                gravityImmunityVisual.gameObject.SetActive(false);
            }
        }

        protected void startGravityImmunity()
        {
            gravityImmunityVisual.gameObject.SetActive(true);
            gravityImmunityDuration = ConfigProvider.Config.GravityImmunityDuration;
            gravityImmunityTimer = gravityImmunityDuration;
        }

        /// <summary>
        /// Example: duration 3 with 1.5 s left shows progress 0.5. When the timer crosses zero it
        /// is set to -1 and the visual hidden, and later calls do nothing.
        /// </summary>
        protected void updateGravityImmunity()
        {
            if (gravityImmunityTimer > 0f)
            {
                gravityImmunityTimer -= Time.deltaTime;
                gravityImmunityVisual.ProgressBar.Progress = Mathf.Max(0f, gravityImmunityTimer / gravityImmunityDuration);
                if (gravityImmunityTimer <= 0f)
                {
                    gravityImmunityTimer = -1f;
                    stopGravityImmunity();
                }
            }
        }

        protected void stopGravityImmunity()
        {
            gravityImmunityVisual.gameObject.SetActive(false);
        }

        protected void onDestroyGravityImmunity()
        {
            if (gravityImmunityVisual != null)
            {
                gravityImmunityVisual.gameObject.SetActive(false);
                Destroy(gravityImmunityVisual.gameObject);
                gravityImmunityVisual = null;
            }
        }

        /// <summary>
        /// Engine sound range in RPM, idle to maximum.
        /// </summary>
        public float SndmaxRPM = 7000;
        public float SndIdleRPM = 1000;
        /// <summary>
        /// Negative until the first updateSound call sets it to idle.
        /// </summary>
        protected float sndRpm = -1;
        public float SndAccelerationSpeed = 1000;
        public float SndDecelerationSpeed = 1200;
        [Range(0f, 3f)] public float SndAccelerationMulti = 1;
        /// <summary>
        /// Throttle state: set by speedUp, cleared by stopSpeedUp and by the auto-brake when
        /// rolling back faster than 5; drives motor speed, exhaust and sound.
        /// </summary>
        protected bool isSpeedingUp = false;

        /// <summary>
        /// -1 tilts forward, 1 backward, 0 none; tmpLastTiltDirection detects a change of direction
        /// so the air-tilt ramp restarts.
        /// </summary>
        protected int tiltDirection;
        protected int tmpLastTiltDirection;
        /// <summary>
        /// Realtime of the last button press or release, compared with the roll-back time in
        /// fixedUpdateBraking.
        /// </summary>
        protected float lastInputActionTime = 0f;

        public float LastInputActionTimeDelta
        {
            get
            {
                return Time.realtimeSinceStartup - lastInputActionTime;
            }
        }

        protected InputASR tiltInAirASR = new InputASR(0f, 1f, 0.3f, 0.3f, false); // 300ms to grow from 0 to 1, 300ms to shrink back

        /// <summary>
        /// Local forward speed below which Turn is allowed on the ground while the brake item is
        /// enabled.
        /// </summary>
        protected float brakeTurnVelocityThreshold = 5f;

        /// <summary>
        /// While no tilt is held the torque is recomputed every frame, so the in-air value follows
        /// the decaying ramp; while a tilt is held only the tilt methods recompute it.
        /// </summary>
        protected void updateInput()
        {
            tiltInAirASR.Update();
            if (tiltDirection == 0)
                updateNextTorque();
        }

        /// <summary>
        /// Single gate for player input: not paused, rider on the bike, not crashed, not frozen and
        /// no time machine running.
        /// </summary>
        public bool ReactToInput()
        {
            return !paused && Character.IsConnectedToBike && !Crashed && !isFrozen && !TimeMachineIsActive;
        }

        /// <summary>
        /// Clears every held action without ReactToInput checks; freeze, crash, disconnect,
        /// reconnect and the time machine call it. Braking is updated and applied at once so wheel
        /// locks are released in the same call when the hold conditions allow it.
        /// </summary>
        public void StopAllInput()
        {
            stopSpeedUp();
            stopBrake();
            isBraking = false;
            updateBraking(); // Update braking to follow brake cooldown.
            fixedUpdateBraking(); // Update braking so it can instantly stop.
            stopTilt();
            if (ItemBoosterEnabled)
            {
                stopBoost();
            }
            if (ItemTeleportEnabled)
            {
                cancelTeleport();
            }
            if (ItemDashEnabled)
            {
                cancelDash();
            }
        }

        public void OnButtonOrKeyPressed()
        {
            lastInputActionTime = Time.realtimeSinceStartup;
        }

        public void OnButtonOrKeyReleased()
        {
            lastInputActionTime = Time.realtimeSinceStartup;
        }

        public void SpeedUp()
        {
            if (ReactToInput())
            {
                speedUp();
            }
        }

        protected void speedUp()
        {
            isSpeedingUp = true;
        }

        public void StopSpeedUp()
        {
            if (ReactToInput())
            {
                stopSpeedUp();
            }
        }

        /// <summary>
        /// Also resets the auto-brake counter, so the next throttle press can auto-brake again
        /// while rolling back.
        /// </summary>
        public void stopSpeedUp()
        {
            isSpeedingUp = false;
            autoBreakVelocityChangeCounter = 0;
        }

        public void Brake()
        {
            if (ReactToInput())
            {
                brake();
            }
        }

        /// <summary>
        /// Braking only takes hold on the ground; pressing it in the air clears isBraking.
        /// </summary>
        public void brake()
        {
            if (ItemBrakeEnabled && IsTouchingGround)
            {
                isBraking = true;
            }
            else
            {
                isBraking = false;
            }
        }

        public void StopBrake()
        {
            if (ReactToInput())
            {
                stopBrake();
            }
        }

        public void stopBrake()
        {
            if (ItemBrakeEnabled)
            {
                isBraking = false;
            }
        }

        /// <summary>
        /// Skips ReactToInput, so braking can be forced while input is blocked, but
        /// fixedUpdateBraking still requires ItemBrakeEnabled.
        /// </summary>
        public void ForceBrake()
        {
            isForceBraking = true;
        }

        public void StopForceBrake()
        {
            isForceBraking = false;
        }

        /// <summary>
        /// The air-tilt ramp restarts only when the direction changes, so pressing the same
        /// direction again keeps its built-up value.
        /// </summary>
        public void TiltBackward()
        {
            if (ReactToInput())
            {
                tiltDirection = 1;
                if (tiltDirection != tmpLastTiltDirection)
                {
                    tiltInAirASR.Reset();
                }
                tiltInAirASR.On = true;
                tmpLastTiltDirection = tiltDirection;
                updateNextTorque();

                Character.TiltBackward();
            }
        }

        public void TiltForward()
        {
            if (ReactToInput())
            {
                tiltDirection = -1;
                if (tiltDirection != tmpLastTiltDirection)
                {
                    tiltInAirASR.Reset();
                }
                tiltInAirASR.On = true;
                tmpLastTiltDirection = tiltDirection;
                updateNextTorque();

                Character.TiltForward();
            }
        }

        public void StopTilt()
        {
            if (ReactToInput())
            {
                stopTilt();
            }
        }

        public void stopTilt()
        {
            tiltDirection = 0;
            tmpLastTiltDirection = 0;
            tiltInAirASR.On = false;
            updateNextTorque();

            Character.StopTilt();
        }

        /// <summary>
        /// On the ground the torque is the raw direction, except that tilting forward with only the
        /// front wheel down gives 0. In the air it is the ramp value times 0.8 in the tilt
        /// direction; with no tilt held the sign of the previous torque is kept so the rotation
        /// fades out. Example: ramp 0.5 while tilting backward in the air gives 0.4.
        /// </summary>
        protected void updateNextTorque()
        {
            if (IsTouchingGround)
            {
                if (tiltDirection == -1 && FrontWheelGroundTouchTrigger.IsTouching && !BackWheelGroundTouchTrigger.IsTouching)
                {
                    // Cancel torque towards the direction bike is already touching.
                    nextNormalizedInputTorque = 0;
                }
                else
                {
                    nextNormalizedInputTorque = tiltDirection;
                }
            }
            else
            {
                if (tiltDirection == 0)
                {
                    nextNormalizedInputTorque = (nextNormalizedInputTorque < 0 ? -1f : 1f) * tiltInAirASR.Value * 0.8f;
                }
                else
                {
                    nextNormalizedInputTorque = (tiltDirection) * tiltInAirASR.Value * 0.8f;
                }
            }
        }

        /// <summary>
        /// Only sets the flag; fuel and forces are handled in fixedUpdateBooster.
        /// </summary>
        public void Boost()
        {
            if (ReactToInput())
            {
                isBoosting = true;
            }
        }

        /// <summary>
        /// Not gated by ReactToInput, so a boost can be released in any state.
        /// </summary>
        public void StopBoost()
        {
            stopBoost();
        }

        public void stopBoost()
        {
            isBoosting = false;
        }

        public void StartRocketAim()
        {
            if (ReactToInput())
            {
                startRocketAim();
            }
        }

        /// <summary>
        /// When input is blocked the aim is cancelled instead, so a started aim still receives its
        /// Rocket stopped event.
        /// </summary>
        public void ShootRocket()
        {
            if (ReactToInput())
            {
                shootRocket();
            }
            else
            {
                cancelRocketAim();
            }
        }

        public void StartForceField()
        {
            if (ReactToInput())
            {
                toggleForceField();
            }
        }

        public void Jump()
        {
            if (ReactToInput())
            {
                jumpNow();
            }
        }

        /// <summary>
        /// With the brake item, turning is only allowed after 0.1 s of flight or while local
        /// forward speed is under 5; without it the bike can turn whenever input is accepted.
        /// </summary>
        public void Turn()
        {
            if (ReactToInput())
            {
                var breakCondition = (!IsTouchingGround && flightDuration > 0.1f) || VelocityVectorLocal.x < brakeTurnVelocityThreshold;
                if (!ItemBrakeEnabled || breakCondition)
                {
                    turnNow();
                }
            }
        }

        public void ForceTurn()
        {
            turnNow();
        }

        public void Resize()
        {
            if (ReactToInput())
            {
                resizeNow();
            }
        }

        public void ToggleGlider()
        {
            if (ReactToInput())
            {
                toggleGlider();
            }
        }

        public void StartChargingDash()
        {
            if (ReactToInput())
            {
                startChargingDash();
            }
        }

        /// <summary>
        /// Only releases a charge that is in progress.
        /// </summary>
        public void Dash()
        {
            if (ReactToInput() && dashIsCharging)
            {
                dash();
            }
        }

        /// <summary>
        /// Remembers that target selection was requested, so AddTeleports can open it when
        /// teleports are picked up while empty.
        /// </summary>
        [NonSerialized] public bool TeleportSelectionStartRequested = false;

        /// <summary>
        /// The request flag is set even when there are no teleports and selection did not open.
        /// </summary>
        public void StartTeleportTargetSelection()
        {
            if (ReactToInput())
            {
                startTeleportTargetSelection();
                TeleportSelectionStartRequested = true;
            }
        }

        public void Teleport()
        {
            if (ReactToInput())
            {
                teleport();
                TeleportSelectionStartRequested = false;
            }
        }

        public void Stop()
        {
            if (ReactToInput())
            {
                stopMovement();
            }
        }

        public void ToggleBounce()
        {
            if (ReactToInput())
            {
                toggleBounce();
            }
        }

        public void Eject()
        {
            if (ReactToInput())
            {
                ejectNow();
            }
        }

        public void ToggleGravity()
        {
            if (ReactToInput())
            {
                toggleGravity();
            }
        }

        /// <summary>
        /// Not gated by ReactToInput; starting the time machine itself blocks further input.
        /// </summary>
        public void StartTimeMachine()
        {
            startTimeMachine();
        }

        public void StopTimeMachine()
        {
            stopTimeMachine();
        }

        [NonSerialized] public bool ItemJumpEnabled = false;
        protected bool itemJumpInAirEnabled = false;
        /// <summary>
        /// Flight duration seen on the previous updateJump call; a smaller value now means the bike
        /// landed, which re-arms the air jump.
        /// </summary>
        protected float airJumpLastAirTime = 0f;
        /// <summary>
        /// One air jump per flight; cleared when used and set again on landing.
        /// </summary>
        protected bool airJumpAllowed = false;

        /// <summary>
        /// Seconds since the last jump; updateEvents ignores impacts within 0.5 s of a jump.
        /// </summary>
        protected float timeSinceLastJump = 0f;

        /// <summary>
        /// Switching from false to true also arms an air jump at once, so a freshly collected item
        /// works in the current flight.
        /// </summary>
        public bool ItemJumpInAirEnabled { 
            get
            {
                return itemJumpInAirEnabled;
            }

            set
            {
                if (!itemJumpInAirEnabled)
                {
                    if (value == true)
                    {
                        // Allow jump in air if item was just picked
                        airJumpAllowed = true;
                    }
                }
                itemJumpInAirEnabled = value;
            }
        }

        /// <summary>
        /// A ground jump is allowed on the ground or within 0.13 s of leaving it; later in a flight
        /// only the single air jump with the in-air multiplier is possible.
        /// </summary>
        protected void jumpNow()
        {
            if (IsTouchingGround || flightDuration < 0.13f) // ignore small bumps rough, already touching the ground is allow to jump
            {
                performJump(ConfigProvider.Config.BikeJumpForce);
            }
            else if (ItemJumpInAirEnabled && airJumpAllowed && flightDuration >= 0.13f)
            {
                airJumpAllowed = false;
                performJump(ConfigProvider.Config.BikeJumpForce * ConfigProvider.Config.BikeJumpForceInAirMultiplier);
            }
        }

        /// <summary>
        /// Impulse in the body's local frame: straight up plus 0.3 sideways in the direction of
        /// travel. Example: force 10 while moving forward gives (3, 10) locally, with x flipped by
        /// TurnMultiplier.
        /// </summary>
        protected void performJump(float force)
        {
            if (VelocityVectorLocal.x > 0f)
            {
                // jumping forwards
                BikeBody.AddRelativeForce(new Vector2(0.3f * TurnMultiplier, 1f) * force, ForceMode2D.Impulse);
            }
            else
            {
                // jumping backwards
                BikeBody.AddRelativeForce(new Vector2(-0.3f * TurnMultiplier, 1f) * force, ForceMode2D.Impulse);
            }

            timeSinceLastJump = 0f;

            onMechanicExecuted(Mechanic.Jump);
        }

        /// <summary>
        /// Called each frame while jumping is enabled; flightDuration is reset to 0 on landing, so
        /// a value smaller than last frame means a touchdown.
        /// </summary>
        protected void updateJump()
        {
            if (flightDuration < airJumpLastAirTime)
            {
                // reset air-jump if on ground
                airJumpAllowed = true;
            }
            airJumpLastAirTime = flightDuration;

            timeSinceLastJump += Time.deltaTime;
        }

        /// <summary>
        /// Layers searched for pickups within the magnet radius.
        /// </summary>
        public LayerMask magnetAffectedLayers;
        [NonSerialized] public bool ItemMagnetEnabled = false;
        public Transform MagnetSpawnLocation;
        protected GameObject MagnetPrefab;
        protected Magnet currentMagnet;
        /// <summary>
        /// Radius read from config when the magnet is spawned.
        /// </summary>
        protected float magnetRadius;
        protected bool isMagnetOn = false;

        /// <summary>
        /// Keeps the magnet instance in step with the item flag, then each frame pulls pickups in
        /// range. Only colliders on a GameObject named ConsumeTriggerInLevel with a PickupInLevel
        /// among its parents count, and pickups already magnetized are skipped.
        /// </summary>
        protected void updateMagnet()
        {
            if (ItemMagnetEnabled && !isMagnetOn)
            {
                startMagnet();
            }
            else if (!ItemMagnetEnabled && isMagnetOn)
            {
                stopMagnet();
            }

            if (isMagnetOn)
            {
                // Get all colliders in range and check for magnetizable pickups.
                var colliders = Physics2D.OverlapCircleAll(transform.position, magnetRadius, magnetAffectedLayers);
                for (int i = 0; i < colliders.Length; i++)
                {
                    var trigger = colliders[i].GetComponent<TriggerInLevel>();

                    if (trigger != null && trigger.gameObject.name == "ConsumeTriggerInLevel")
                    {
                        // Parent needs to be pickupInLevel
                        var pickup = trigger.GetComponentInParent<PickupInLevel>();
                        if (pickup != null && !pickup.IsMagnetized)
                        {
                            pickup.Magnetize(MagnetSpawnLocation);
                        }
                    }
                }
            }
        }

        protected void startMagnet()
        {
            if (MagnetPrefab == null)
            {
                MagnetPrefab = Resources.Load<GameObject>("Prefabs/Magnet");
            }

            if (currentMagnet == null)
            {
                magnetRadius = ConfigProvider.Config.MagnetRadius;

                MagnetPrefab.SetActive(false);
                var obj = GameObject.Instantiate(MagnetPrefab, MagnetSpawnLocation.position, MagnetSpawnLocation.rotation, MagnetSpawnLocation);
                currentMagnet = obj.GetComponent<Magnet>();
                currentMagnet.SetRadius(magnetRadius);
                currentMagnet.gameObject.SetActive(true);

                isMagnetOn = true;
            }
        }

        protected void stopMagnet()
        {
            if (currentMagnet != null)
            {
                Destroy(currentMagnet.gameObject);
                currentMagnet = null;
                isMagnetOn = false;
            }
        }

        /// <summary>
        /// How strongly speed-up particles are tinted toward a color volume color, applied in
        /// updateParticleColors.
        /// </summary>
        [Header("Particles")]
        [Range(0f, 1f)] public float ParticlesColorVolumeTintStrength = 0.3f;

        public BikeWheelParticles FrontWheelParticles;
        public BikeWheelParticles BackWheelParticles;
        public ParticleSystem ExhaustParticleSystem;
        public ParticleSystem SpeedUpParticles;

        /// <summary>
        /// Speed-up colors as set by the current ground material (or taken from the prefab in
        /// awakeParticles); speedUpParticlesVolumeColor holds the volume-tinted variant and is null
        /// outside volumes.
        /// </summary>
        protected ParticleSystem.MinMaxGradient speedUpParticlesDefaultColor;
        protected ParticleSystem.MinMaxGradient? speedUpParticlesVolumeColor;

        /// <summary>
        /// Prefab emission rates, restored whenever no ground material is known.
        /// </summary>
        protected float speedUpParticlesEmissionRateMinDefault;
        protected float speedUpParticlesEmissionRateMaxDefault;
        protected float speedUpParticlesEmissionRateOverDistanceDefault;

        /// <summary>
        /// Ramp from 0 to 1 over 1 s while throttling; it drives exhaust alpha and start speed.
        /// </summary>
        protected InputASR exhaustSpeedUpASR = new InputASR(0f, 1f, 1f, 0f, false);

        /// <summary>
        /// Captures the prefab defaults before any ground material overrides them.
        /// </summary>
        protected void awakeParticles()
        {
            var rateOverTime = SpeedUpParticles.emission.rateOverTime;
            speedUpParticlesEmissionRateMinDefault = rateOverTime.constantMin;
            speedUpParticlesEmissionRateMaxDefault = rateOverTime.constantMax;

            var rateOverDistance = SpeedUpParticles.emission.rateOverDistance;
            speedUpParticlesEmissionRateOverDistanceDefault = rateOverDistance.constant;

            speedUpParticlesDefaultColor = UtilsParticles.GetParticleColor(SpeedUpParticles);
        }

        /// <summary>
        /// On resume only systems that are actually paused are played again, so stopped systems
        /// stay stopped.
        /// </summary>
        protected void setParticlesPaused(bool paused)
        {
            FrontWheelParticles.SetPaused(paused);
            BackWheelParticles.SetPaused(paused);

            if (paused)
            {
                ExhaustParticleSystem.Pause(withChildren: true);
                SpeedUpParticles.Pause();
            }
            else
            {
                if (ExhaustParticleSystem.isPaused)
                    ExhaustParticleSystem.Play(withChildren: true);
                if (SpeedUpParticles.isPaused)
                    SpeedUpParticles.Play(withChildren: true);
            }
        }

        /// <summary>
        /// During the time machine the exhaust is stopped and the rest is skipped, including ground
        /// material tracking. Otherwise exhaust emits while throttling unless booster flames are
        /// playing, and here colors are refreshed only when the back wheel reaches a different
        /// ground material.
        /// </summary>
        protected void updateParticles()
        {
            if (ItemTimeMachineEnabled && TimeMachineIsActive)
            {
                // Stop all particle emission speed up will enable later.
                UtilsParticles.StopParticles(ExhaustParticleSystem);
                return;
            }
            else
            {
                exhaustSpeedUpASR.Update();

                if (isSpeedingUp && !BoosterParticleSystem.isPlaying)
                {
                    UtilsParticles.StartParticleEmission(ExhaustParticleSystem);
                }
                else
                {
                    UtilsParticles.StopParticleEmission(ExhaustParticleSystem);
                }
            }

            updateCloudParticles();

            if (BackWheelOuterGroundTouchTrigger.GroundMaterial != null)
            {
                if (lastKnownGroundMaterial != BackWheelOuterGroundTouchTrigger.GroundMaterial)
                {
                    updateParticleColors();
                }

                lastKnownGroundMaterial = BackWheelOuterGroundTouchTrigger.GroundMaterial;
            }
        }

        /// <summary>
        /// Example: inside a volume with transition 0.5 toward red, each gradient end moves halfway
        /// to red; updateParticleColors then blends only ParticlesColorVolumeTintStrength of that
        /// result into the ground color.
        /// </summary>
        protected void particlesOnColorVolumeColorChanged(Color oldColor, Color newColor, float transitionProgress, bool isInyAnyVolume)
        {
            if (isInyAnyVolume)
            {
                speedUpParticlesVolumeColor = speedUpParticlesDefaultColor;
                // MinMaxGradient is a struct, so it is copied, edited and stored back.
                var pc = speedUpParticlesVolumeColor.Value;
                pc.colorMin = Color.Lerp(speedUpParticlesDefaultColor.colorMin, newColor, transitionProgress);
                pc.colorMax = Color.Lerp(speedUpParticlesDefaultColor.colorMax, newColor, transitionProgress);
                speedUpParticlesVolumeColor = pc;
            }
            else
            {
                speedUpParticlesVolumeColor = null;
            }
            updateParticleColors();
        }

        /// <summary>
        /// A ground material sets both colors and the emission rates and decides whether cloud
        /// particles are wanted; without one only the rates return to prefab values and the colors
        /// keep the last ground's colors.
        /// </summary>
        protected void updateParticleColors()
        {
            if (BackWheelOuterGroundTouchTrigger.GroundMaterial != null)
            {
                var props = BackWheelOuterGroundTouchTrigger.GroundMaterial.Properties;

                speedUpParticlesDefaultColor.colorMin = props.DirtParticleColor1;
                speedUpParticlesDefaultColor.colorMax = props.DirtParticleColor2;

                UtilsParticles.SetEmissionRateOverTime(SpeedUpParticles, props.SpeedUpParticleRateConstMin, props.SpeedUpParticleRateConstMax);
                UtilsParticles.SetEmissionRateOverDistance(SpeedUpParticles, props.SpeedUpParticlesRateOverDistance);

                if (props.TerrainType == TerrainType.Cloud)
                {
                    setShouldCloudParticlesBeShown(true);
                }
                else
                {
                    setShouldCloudParticlesBeShown(false);
                }
            }
            else
            {
                UtilsParticles.SetEmissionRateOverTime(SpeedUpParticles, speedUpParticlesEmissionRateMinDefault, speedUpParticlesEmissionRateMaxDefault);
                UtilsParticles.SetEmissionRateOverDistance(SpeedUpParticles, speedUpParticlesEmissionRateOverDistanceDefault);
            }

            if (speedUpParticlesVolumeColor.HasValue)
            {
                UtilsParticles.SetParticleColor(
                    SpeedUpParticles,
                    Color.Lerp(speedUpParticlesDefaultColor.colorMin, speedUpParticlesVolumeColor.Value.colorMin, ParticlesColorVolumeTintStrength),
                    Color.Lerp(speedUpParticlesDefaultColor.colorMax, speedUpParticlesVolumeColor.Value.colorMax, ParticlesColorVolumeTintStrength)
                );
            }
            else
            {
                UtilsParticles.SetParticleColor(SpeedUpParticles, speedUpParticlesDefaultColor);
            }
        }

        /// <summary>
        /// Last ground material seen under the outer back wheel trigger; it is kept while the
        /// trigger reports none, so landing again on the same material does not refresh colors.
        /// </summary>
        protected GroundMaterial lastKnownGroundMaterial;

        /// <summary>
        /// Exhaust follows the throttle ramp: alpha (20 + 70 × ramp) / 256 and start speed 8 + 10 ×
        /// ramp, so ramp 0.5 gives alpha 55/256, about 0.21, and speed 13. Drive dirt emits while
        /// the motor accelerates with the back wheel down and the bike is below maximum speed or
        /// facing against its travel.
        /// </summary>
        protected void fixedUpdateParticles(float nextSpeedIncrement, int bikeRotationHalf)
        {
            if (ItemTimeMachineEnabled && TimeMachineIsActive)
            {
                // Stop all particle emission speed up will enable later.
                stopDriveParticles();
                return;
            }
            else
            {
                exhaustSpeedUpASR.On = isSpeedingUp;
                if (isSpeedingUp)
                {
                    var mainModule = ExhaustParticleSystem.main;
                    var startColor = mainModule.startColor;
                    var color = mainModule.startColor.color;
                    color.a = (20f + 70f * exhaustSpeedUpASR.Value) / 256f;
                    startColor.color = color;
                    mainModule.startColor = startColor;

                    var startSpeed = mainModule.startSpeed;
                    var velocity = 8f + 10f * exhaustSpeedUpASR.Value;
                    startSpeed.constant =  velocity;
                    mainModule.startSpeed = startSpeed;
                }
            }

            if (nextSpeedIncrement > 0)
            {
                if (BackWheelGroundTouchTrigger.IsTouching)
                {
                    if (lookingDirectionIsOppositeToVelocity || Velocity < configMaxVelocity)
                    {
                        startDriveParticles();
                    }
                    else
                    {
                        stopDriveParticles();
                    }
                }
                else
                {
                    stopDriveParticles();
                }
            }
            else
            {
                stopDriveParticles();
            }

            // Brake dust per wheel needs the brake ramp above 0.01, speed over 2 and that wheel on
            // the ground; isMovingForward is measured in the bike's local frame.
            if (ItemBrakeEnabled)
            {
                if (brakeForceASR != null && brakeForceASR.Value > 0.01f && Velocity > 2f)
                {
                    var isMovingForward = transform.InverseTransformVector(new Vector3(BikeBody.velocity.x, BikeBody.velocity.y, 0f)).x > 0f;

                    if (FrontWheelGroundTouchTrigger.IsTouching)
                    {
                        FrontWheelParticles.StartBrakeParticles(isMovingForward, Velocity);
                    }
                    else if (!FrontWheelGroundTouchTrigger.IsTouching)
                    {
                        FrontWheelParticles.StopBrakeParticles();
                    }

                    if (BackWheelGroundTouchTrigger.IsTouching)
                    {
                        BackWheelParticles.StartBrakeParticles(isMovingForward, Velocity);
                    }
                    else if (!BackWheelGroundTouchTrigger.IsTouching)
                    {
                        BackWheelParticles.StopBrakeParticles();
                    }
                }
                else
                {
                    FrontWheelParticles.StopBrakeParticles();
                    BackWheelParticles.StopBrakeParticles();
                }
            }
        }

        /// <summary>
        /// Colors are refreshed on every start so the dirt matches the current ground.
        /// </summary>
        protected void startDriveParticles()
        {
            updateParticleColors();
            UtilsParticles.StartParticleEmission(SpeedUpParticles);
        }

        protected void stopDriveParticles()
        {
            UtilsParticles.StopParticleEmission(SpeedUpParticles);
        }

        /// <summary>
        /// Full rewind snapshot of driving, stunt, contact and item state, with nested records for
        /// single mechanics. The constructor takes isSpeedingUp after stuntBikeFlipCount rather
        /// than in field order, so arguments must follow the parameter list.
        /// </summary>
        public class RewindableBikeRecord
        {
            public bool BackWheelJointUseMotor;
            public bool IsSpeedingUp;
            public float NextMotorSpeedIncrement;
            public float BackWheelJointMotorSpeed;
            public float NextTorque;
            public float StuntWheelieTime;
            public float StuntBikeRotationInAir;
            public float? StuntLastBikeRotationInAir;
            public int StuntBikeFlipCount;
            public bool HandleTriggers;
            public bool FrontWheelGroundTouchTriggerIsTouching;
            /// <summary>
            /// Collider the wheel trigger was touching, written straight back into the trigger on
            /// restore.
            /// </summary>
            public Collider2D FrontWheelGroundTouchTrigger;
            public bool BackWheelGroundTouchTriggerIsTouching;
            public Collider2D BackWheelGroundTouchTrigger;
            /// <summary>
            /// Flight duration at capture; restored into both flightDuration and
            /// lastFlightDuration.
            /// </summary>
            public float airTime;
            public bool lookingDirectionIsOppositeToVelocity;
            public int autoBreakVelocityChangeCounter;
            public bool Crashed;
            public bool ItemTurnEnabled;
            public bool turned;
            public bool IsBraking;
            public bool ItemBrakeEnabled;
            public RewindableBikeBoostRecord BikeBoostRecord;
            public RewindableBikeDashRecord BikeDashRecord;
            public RewindableBikeForceFieldRecord BikeForceFieldRecord;
            public RewindableBikeGliderRecord BikeGliderRecord;
            public bool ItemSizeEnabled;
            public float currentSizeScale;
            public bool ItemTeleportEnabled;
            public float TeleporterRechargeCountup;
            public int teleports;
            public bool ItemRocketLauncherEnabled;
            public int rockets;
            public bool ItemBounceEnabled;
            public RewindableBikeEjectorRecord BikeEjectorRecord;
            public RewindableBikeTimeMachineRecord BikeTimeMachineRecord;

            public RewindableBikeRecord(
                bool backWheelJointUseMotor,
                float nextMotorSpeedIncrement,
                float backWheelJointMotorSpeed,
                float nextTorque,
                float stuntWheelieTime,
                float stuntBikeRotationInAir,
                float? stuntLastBikeRotationInAir,
                int stuntBikeFlipCount,
                bool isSpeedingUp,
                bool handleTriggers,
                bool frontWheelInnerGroundTouchTriggerIsTouching,
                Collider2D frontWheelInnerGroundTouchTriggerOther,
                bool backWheelInnerGroundTouchTriggerIsTouching,
                Collider2D backWheelInnerGroundTouchTriggerOther,
                bool Crashed,
                bool ItemTurnEnabled,
                bool turned,
                bool isBraking,
                bool ItemBrakeEnabled,
                RewindableBikeBoostRecord BikeBoostRecord,
                RewindableBikeDashRecord BikeDashRecord,
                RewindableBikeForceFieldRecord BikeForceFieldRecord,
                RewindableBikeGliderRecord BikeGliderRecord,
                bool ItemSizeEnabled,
                float currentSizeScale,
                bool ItemTeleportEnabled,
                float TeleporterRechargeCountup,
                int teleports,
                bool ItemRocketEnabled,
                int rockets,
                float airTime,
                bool lookingDirectionIsOppositeToVelocity,
                int autoBreakVelocityChangeCounter,
                bool ItemBounceEnabled,
                RewindableBikeEjectorRecord BikeEjectorRecord,
                RewindableBikeTimeMachineRecord BikeTimeMachineRecord
            )
            {
                this.BackWheelJointUseMotor = backWheelJointUseMotor;
                this.NextMotorSpeedIncrement = nextMotorSpeedIncrement;
                this.BackWheelJointMotorSpeed = backWheelJointMotorSpeed;
                this.NextTorque = nextTorque;
                this.StuntWheelieTime = stuntWheelieTime;
                this.StuntBikeRotationInAir = stuntBikeRotationInAir;
                this.StuntLastBikeRotationInAir = stuntLastBikeRotationInAir;
                this.StuntBikeFlipCount = stuntBikeFlipCount;
                this.IsSpeedingUp = isSpeedingUp;
                this.IsBraking = isBraking;
                this.HandleTriggers = handleTriggers;
                this.FrontWheelGroundTouchTriggerIsTouching = frontWheelInnerGroundTouchTriggerIsTouching;
                this.FrontWheelGroundTouchTrigger = frontWheelInnerGroundTouchTriggerOther;
                this.BackWheelGroundTouchTriggerIsTouching = backWheelInnerGroundTouchTriggerIsTouching;
                this.BackWheelGroundTouchTrigger = backWheelInnerGroundTouchTriggerOther;
                this.Crashed = Crashed;
                this.ItemTurnEnabled = ItemTurnEnabled;
                this.turned = turned;
                this.ItemBrakeEnabled = ItemBrakeEnabled;
                this.BikeBoostRecord = BikeBoostRecord;
                this.BikeDashRecord = BikeDashRecord;
                this.BikeForceFieldRecord = BikeForceFieldRecord;
                this.BikeGliderRecord = BikeGliderRecord;
                this.ItemSizeEnabled = ItemSizeEnabled;
                this.currentSizeScale = currentSizeScale;
                this.ItemTeleportEnabled = ItemTeleportEnabled;
                this.TeleporterRechargeCountup = TeleporterRechargeCountup;
                this.teleports = teleports;
                this.ItemRocketLauncherEnabled = ItemRocketEnabled;
                this.rockets = rockets;
                this.airTime = airTime;
                this.lookingDirectionIsOppositeToVelocity = lookingDirectionIsOppositeToVelocity;
                this.autoBreakVelocityChangeCounter = autoBreakVelocityChangeCounter;
                this.ItemBounceEnabled = ItemBounceEnabled;
                this.BikeEjectorRecord = BikeEjectorRecord;
                this.BikeTimeMachineRecord = BikeTimeMachineRecord;
            }

            /// <summary>
            /// Debug text; nested records add their own indented lines.
            /// </summary>
            public override string ToString()
            {
                return " * RewindableBikeRecord\n" +
                    "    - BackWheelJointUseMotor: " + (BackWheelJointUseMotor ? "true" : "false") + "\n" +
                    "    - NextMotorSpeedIncrement: " + NextMotorSpeedIncrement + "\n" +
                    "    - BackWheelJointMotorSpeed: " + BackWheelJointMotorSpeed + "\n" +
                    "    - StuntWheelieTime: " + StuntWheelieTime + "\n" +
                    "    - StuntBikeRotationInAir: " + StuntBikeRotationInAir + "\n" +
                    "    - StuntLastBikeRotationInAir: " + StuntLastBikeRotationInAir + "\n" +
                    "    - StuntBikeFlipCount: " + StuntBikeFlipCount + "\n" +
                    "    - IsSpeedingUp: " + (IsSpeedingUp ? "true" : "false") + "\n" +
                    "    - HandleTriggers: " + (HandleTriggers ? "true" : "false") + "\n" +
                    "    - FrontWheelInnerGroundTouchTriggerIsTouching: " + FrontWheelGroundTouchTriggerIsTouching + "\n" +
                    "    - FrontWheelInnerGroundTouchTriggerOther: " + FrontWheelGroundTouchTrigger + "\n" +
                    "    - BackWheelInnerGroundTouchTriggerIsTouching: " + BackWheelGroundTouchTriggerIsTouching + "\n" +
                    "    - BackWheelInnerGroundTouchTriggerOther: " + BackWheelGroundTouchTrigger + "\n" +
                    "    - airTime: " + airTime + "\n" +
                    "    - lookingDirectionIsOppositeToVelocity: " + lookingDirectionIsOppositeToVelocity + "\n" +
                    "    - autoBreakVelocityChangeCounter: " + autoBreakVelocityChangeCounter + "\n" +
                    "    - Crashed: " + (Crashed ? "true" : "false") + "\n" +
                    "    - ItemTurnEnabled: " + (ItemTurnEnabled ? "true" : "false") + "\n" +
                    "    - turned: " + (turned ? "true" : "false") + "\n" +
                    "    - IsBraking: " + (IsBraking) + "\n" +
                    "    - ItemBrakeEnabled: " + (ItemBrakeEnabled ? "true" : "false") + "\n" +
                    "    - BikeBoostRecord: " + BikeBoostRecord + "\n" +
                    "    - BikeDashRecord: " + BikeDashRecord + "\n" +
                    "    - BikeForceFieldRecord: " + BikeForceFieldRecord + "\n" +
                    "    - BikeGliderRecord: " + BikeGliderRecord + "\n" +
                    "    - ItemSizeEnabled: " + (ItemSizeEnabled) + "\n" +
                    "    - currentSizeScale: " + currentSizeScale + "\n" +
                    "    - ItemTeleportEnabled: " + (ItemTeleportEnabled) + "\n" +
                    "    - teleports: " + teleports + "\n" +
                    "    - ItemRocketEnabled: " + (ItemRocketLauncherEnabled) + "\n" +
                    "    - rockets: " + rockets + "\n" +
                    "    - ItemBounceEnabled: " + (ItemBounceEnabled) + "\n" +
                    "    - BikeEjectorRecord: " + BikeEjectorRecord + "\n" +
                    "    - BikeTimeMachineRecord: " + BikeTimeMachineRecord + "\n";
            }
        }

        /// <summary>
        /// Quadrant of the bike's z rotation (1 to 4) and its half (1 for quadrants 1 and 4, 2 for
        /// 2 and 3), updated each physics step.
        /// </summary>
        protected int bikeRotationQuadrant = 1;
        protected int bikeRotationHalf = 1;

        /// <summary>
        /// Called by the rewinder to capture one frame; every value is read from live objects and
        /// the per-mechanic getters.
        /// </summary>
        public object RewindGetState()
        {
            return new RewindableBikeRecord(
                BackWheelJoint.useMotor, 
                nextMotorSpeedIncrement, 
                BackWheelJoint.motor.motorSpeed,
                nextNormalizedInputTorque,
                stuntWheelieTime,
                stuntBikeRotationInAir,
                stuntLastBikeRotationInAir,
                stuntBikeFlipCount,
                isSpeedingUp,
                HandleTriggers,
                FrontWheelGroundTouchTrigger.IsTouching,
                FrontWheelGroundTouchTrigger.Other,
                BackWheelGroundTouchTrigger.IsTouching,
                BackWheelGroundTouchTrigger.Other,
                Crashed,
                ItemTurnEnabled,
                turned: IsTurned,
                isBraking, ItemBrakeEnabled,
                RewindGetStateBoost(),
                RewindGetStateDash(),
                RewindGetStateForceField(),
                RewindGetStateGlider(),
                ItemSizeEnabled,
                currentSizeScale,
                ItemTeleportEnabled,
                teleporterRechargeCountup,
                teleports,
                ItemRocketLauncherEnabled,
                rockets,
                flightDuration,
                lookingDirectionIsOppositeToVelocity,
                autoBreakVelocityChangeCounter,
                ItemBounceEnabled,
                RewindGetStateEject(),
                RewindGetStateTimeMachine()
            );
        }

        /// <summary>
        /// Expects a RewindableBikeRecord. The facing is corrected before the size is restored,
        /// because resizeToCurrentSizeScale rebuilds the scale from TurnMultiplier; turning and
        /// resizing run only when the recorded value differs, as both change the transform.
        /// </summary>
        public void RewindSetState(object state)
        {
            var bikeRewindState = state as RewindableBikeRecord;

            BackWheelJoint.useMotor = bikeRewindState.BackWheelJointUseMotor;
            isSpeedingUp = bikeRewindState.IsSpeedingUp;
            nextMotorSpeedIncrement = bikeRewindState.NextMotorSpeedIncrement;
            // motorSpeed is the running value that fixedUpdateSpeed increments, so it is restored
            // together with the joint's motor.
            motorSpeed = bikeRewindState.BackWheelJointMotorSpeed;
            var motor = BackWheelJoint.motor;
            motor.motorSpeed = motorSpeed;
            BackWheelJoint.motor = motor;
            nextNormalizedInputTorque = bikeRewindState.NextTorque;

            stuntWheelieTime = bikeRewindState.StuntWheelieTime;
            stuntBikeRotationInAir = bikeRewindState.StuntBikeRotationInAir;
            stuntLastBikeRotationInAir = bikeRewindState.StuntLastBikeRotationInAir;
            stuntBikeFlipCount = bikeRewindState.StuntBikeFlipCount;

            HandleTriggers = bikeRewindState.HandleTriggers;

            FrontWheelGroundTouchTrigger.IsTouching = bikeRewindState.FrontWheelGroundTouchTriggerIsTouching;
            FrontWheelGroundTouchTrigger.Other = bikeRewindState.FrontWheelGroundTouchTrigger;

            BackWheelGroundTouchTrigger.IsTouching = bikeRewindState.BackWheelGroundTouchTriggerIsTouching;
            BackWheelGroundTouchTrigger.Other = bikeRewindState.BackWheelGroundTouchTrigger;

            flightDuration = bikeRewindState.airTime;
            // lastFlightDuration gets the same value; the bounce landing test reads it.
            lastFlightDuration = flightDuration;

            lookingDirectionIsOppositeToVelocity = bikeRewindState.lookingDirectionIsOppositeToVelocity;

            autoBreakVelocityChangeCounter = bikeRewindState.autoBreakVelocityChangeCounter;

            Crashed = bikeRewindState.Crashed;

            ItemTurnEnabled = bikeRewindState.ItemTurnEnabled;
            if (IsTurned != bikeRewindState.turned)
            {
                turnNow();
            }

            ItemBrakeEnabled = bikeRewindState.ItemBrakeEnabled;
            isBraking = bikeRewindState.IsBraking;

            RewindSetStateBoost(bikeRewindState.BikeBoostRecord);
            RewindSetStateDash(bikeRewindState.BikeDashRecord);
            RewindSetStateForceField(bikeRewindState.BikeForceFieldRecord);
            RewindSetStateGlider(bikeRewindState.BikeGliderRecord);

            ItemSizeEnabled = bikeRewindState.ItemSizeEnabled;
            // Compared before assigning so an unchanged size does not rebuild the transform scale.
            if (currentSizeScale != bikeRewindState.currentSizeScale)
            {
                currentSizeScale = bikeRewindState.currentSizeScale;
                resizeToCurrentSizeScale();
            }

            ItemTeleportEnabled = bikeRewindState.ItemTeleportEnabled;
            // Teleport counters are only restored when the item is enabled in the snapshot.
            if (ItemTeleportEnabled)
            {
                teleporterRechargeCountup = bikeRewindState.TeleporterRechargeCountup;
                teleports = bikeRewindState.teleports;
            }

            ItemRocketLauncherEnabled = bikeRewindState.ItemRocketLauncherEnabled;
            rockets = bikeRewindState.rockets;

            ItemBounceEnabled = bikeRewindState.ItemBounceEnabled;
            // The bounce shell follows the recorded flag at once instead of waiting for
            // fixedUpdateBounce.
            if (ItemBounceEnabled)
            {
                startBounce();
            }
            else
            {
                stopBounce();
            }

            RewindSetStateEject(bikeRewindState.BikeEjectorRecord);
            RewindSetStateTimeMachine(bikeRewindState.BikeTimeMachineRecord);
        }

        /// <summary>
        /// Collects rewind states of every rewindable under the bike's parent;
        /// SetRewindStatesOfBikeAndChar applies such a list in the same order.
        /// </summary>
        public List<object> GetRewindStatesOfBikeAndChar()
        {
            return RewinderUtils.GetRewindStatesInChildren(this.transform.parent, true);
        }

        /// <summary>
        /// Null is ignored; states are applied by order, so the list must come from the same
        /// hierarchy.
        /// </summary>
        public void SetRewindStatesOfBikeAndChar(List<object> states)
        {
            if (states != null)
            {
                RewinderUtils.SetRewindStatesInChildrenInOrder(this.transform.parent, states, true);
            }
        }

        [NonSerialized] public bool ItemRocketLauncherEnabled = false;
        /// <summary>
        /// Fills the rocket count to the configured maximum in awakeRocketLauncher; the flag itself
        /// is not cleared.
        /// </summary>
        [NonSerialized] public bool ItemRocketsFullAtStart = false;
        public Transform RocketSpawnPosition;
        protected GameObject rocketPrefab;
        /// <summary>
        /// Fixed pool of POOL_SIZE rockets reused round-robin, so a shot reuses the oldest instance
        /// whatever it is doing.
        /// </summary>
        protected List<Rocket> rocketPool;
        protected int rocketPoolCounter;
        protected const int POOL_SIZE = 7;
        /// <summary>
        /// Rocket count; capped at MaxNumberOfRockets when added through AddRockets.
        /// </summary>
        protected int rockets = 0;
        public int Rockets
        {
            get
            {
                return rockets;
            }
        }

        protected GameObject rocketCanvasPrefab;
        protected RocketCanvas rocketCanvas;

        protected void setGameIsWaitingOrRacingRocket(bool isWaitingOrRacing)
        {
            if (rocketCanvas != null)
            {
                rocketCanvas.SetActive(isWaitingOrRacing);
            }
        }

        /// <summary>
        /// Runs from Awake when the launcher item is set. Pool rockets are created inactive under
        /// the bike's grandparent so they move independently of the bike, and the canvas starts
        /// with the current count.
        /// </summary>
        protected void awakeRocketLauncher()
        {
            if (ItemRocketsFullAtStart)
            {
                rockets = ConfigProvider.Config.MaxNumberOfRockets;
            }

            if (rocketPrefab == null)
            {
                rocketPrefab = Resources.Load<GameObject>("Prefabs/Rocket");
                rocketPrefab.SetActive(false);

                rocketPool = new List<Rocket>();
                for (int i = 0; i < POOL_SIZE; i++)
                {
                    // parent will be the world group 2d (-> .parent.parent)
                    var obj = GameObject.Instantiate(rocketPrefab, RocketSpawnPosition.transform.position, RocketSpawnPosition.transform.rotation, this.transform.parent.parent);
                    rocketPool.Add(obj.GetComponent<Rocket>());
                }
                rocketPoolCounter = 0;
            }

            if (rocketCanvasPrefab == null)
            {
                rocketCanvasPrefab = Resources.Load<GameObject>("Prefabs/RocketCanvas");
            }

            if (rocketCanvas == null)
            {
                rocketCanvasPrefab.SetActive(false);
                var obj = GameObject.Instantiate(rocketCanvasPrefab);
                rocketCanvas = obj.GetComponent<RocketCanvas>();
                rocketCanvas.SetActive(true);
                rocketCanvas.SetMaxNumOfRockets(ConfigProvider.Config.MaxNumberOfRockets);
                rocketCanvas.SetNumOfRockets(rockets);
            }
        }

        /// <summary>
        /// Visibility is recomputed every frame from the item flag, the time machine and the crash
        /// state.
        /// </summary>
        protected void updateRocketLauncher()
        {
            if (rocketCanvas != null)
            {
                rocketCanvas.SetActive(ItemRocketLauncherEnabled && !TimeMachineIsActive && !Crashed);
            }
        }

        /// <summary>
        /// Example: with 7 pooled rockets the eighth call returns index 0 again.
        /// </summary>
        protected Rocket getNewRocket()
        {
            return rocketPool[(rocketPoolCounter++) % rocketPool.Count];
        }

        protected void startRocketAim()
        {
            onMechanicStarted(Mechanic.Rocket);
        }

        protected void cancelRocketAim()
        {
            onMechanicStopped(Mechanic.Rocket);
        }

        /// <summary>
        /// Uses a rocket, places a pooled one at the spawn point and launches it with the bike's
        /// speed and facing; with none left it only ends the aim. The canvas is used without a null
        /// check, so awakeRocketLauncher must have run.
        /// </summary>
        protected void shootRocket()
        {
            if (rockets > 0)
            {
                rockets--;
                rocketCanvas.SetNumOfRockets(rockets);

                Rocket obj = getNewRocket();
                obj.gameObject.transform.position = RocketSpawnPosition.position;
                obj.gameObject.transform.rotation = RocketSpawnPosition.rotation;
                obj.Init(Velocity, transform.TransformVector(Vector3.right));
                obj.gameObject.SetActive(true);

                onMechanicExecuted(Mechanic.Rocket);
            }
            
            onMechanicStopped(Mechanic.Rocket);
        }

        /// <summary>
        /// Capped at MaxNumberOfRockets. The canvas is only updated once awakeRocketLauncher has
        /// created it.
        /// </summary>
        public void AddRockets(int rockets)
        {
            this.rockets = Mathf.Min(this.rockets + rockets, ConfigProvider.Config.MaxNumberOfRockets);
            if (rocketCanvas != null)
            {
                rocketCanvas.SetNumOfRockets(this.rockets);
            }
        }

        /// <summary>
        /// Destroys pooled rockets from the back so RemoveAt keeps the remaining indices valid;
        /// null entries are skipped.
        /// </summary>
        protected void onDestroyRocketLauncher()
        {
            // Rockets
            if (rocketPool != null)
            {
                for (int i = rocketPool.Count - 1; i >= 0; i--)
                {
                    if (rocketPool[i] != null)
                    {
                        GameObject.Destroy(rocketPool[i].gameObject);
                        rocketPool.RemoveAt(i);
                    }
                }
                rocketPool.Clear();
                rocketPool = null;
            }

            // Canvas
            if (rocketCanvas != null)
            {
                rocketCanvas.SetActive(false);
                Destroy(rocketCanvas.gameObject);
                rocketCanvas = null;
            }

            onMechanicStopped(Mechanic.Rocket);
        }
        
        /// <summary>
        /// Single boxed int; setCheckpointStateRocket reads it back from index 0.
        /// </summary>
        protected object getCheckpointStateRocket() {
            return new object[] {
                (rockets),
            };
        }
        
        protected void setCheckpointStateRocket(object state) {
            var states = (object[])state;
            rockets = (int)states[0];

            if (rocketCanvas != null) {
                rocketCanvas.SetNumOfRockets(rockets);
            }
        }

        [NonSerialized] public bool ItemSizeEnabled = false;

        /// <summary>
        /// True whenever the size scale is not 1.
        /// </summary>
        protected bool scaled = false;

        /// <summary>
        /// Scale used when resizing toggles to small.
        /// </summary>
        protected float smallScale = 0.5f;

        /// <summary>
        /// Local scale captured in awakeSize and used as the base for every resize.
        /// </summary>
        protected Vector3 defaultScale;
        protected float currentSizeScale = 1f;

        [HideInInspector] public float CurrentScale
        {
            get
            {
                return currentSizeScale;
            }
        }

        protected void awakeSize()
        {
            defaultScale = transform.localScale;
        }

        /// <summary>
        /// Toggles between full size 1 and smallScale.
        /// </summary>
        protected void resizeNow()
        {
            if (currentSizeScale == 1f)
            {
                currentSizeScale = smallScale;
            }
            else
            {
                currentSizeScale = 1f;
            }

            resizeToCurrentSizeScale();
        }

        /// <summary>
        /// Rebuilds the scale from defaultScale with the x sign set by the current facing. Example:
        /// defaultScale (1, 1, 1), turned, scale 0.5 gives (-0.5, 0.5, 0.5). The character is
        /// scaled around the bike's position.
        /// </summary>
        protected void resizeToCurrentSizeScale()
        {
            scaled = currentSizeScale != 1f;
            Vector3 newScale = defaultScale;
            newScale.x *= TurnMultiplier;
            transform.localScale = newScale * currentSizeScale;

            // resize character, is scaled around a the new position of the bike (= the old origin)
            Character.ScaleAround(currentSizeScale, transform.localPosition, newScale);

            if (onResized != null)
            {
                onResized(currentSizeScale);
            }
        }

        protected object getCheckpointStateSize()
        {
            return new object[] {
                (currentSizeScale),
            };
        }
        
        protected void setCheckpointStateSize(object state) {
            var states = (object[])state;
            currentSizeScale = (float)states[0];
            resizeToCurrentSizeScale();
        }

        /// <summary>
        /// The RPM sent to RealisticEngineSound is interpolated between idle and maximum by
        /// soundMotorSpeedNormalized, which chases a target: on the ground the back wheel's
        /// absolute angular velocity divided by 9000, clamped to 1; in the air 1 with throttle and
        /// 0 without. Example: 4500 on the ground gives 0.5 and 4000 RPM. The value moves 2 per
        /// second, or 1 per second in the air with throttle.
        /// </summary>
        protected void updateSound()
        {
            if (sndRpm < 0f)
            {
                sndRpm = SndIdleRPM;
            }

            SndGasPedalPressing = isSpeedingUp;
            if (SndGasPedalPressing)
            {
                if (sndRpm <= SndmaxRPM)
                {
                    // Lerp with t = deltaTime adds SndAccelerationSpeed × SndAccelerationMulti ×
                    // deltaTime per frame, about 16 RPM at 1000 and 60 frames per second.
                    sndRpm = Mathf.Lerp(sndRpm, sndRpm + SndAccelerationSpeed * SndAccelerationMulti, Time.deltaTime);
                }
            }
            else
            {
                if (sndRpm > SndIdleRPM)
                {
                    sndRpm = Mathf.Lerp(sndRpm, sndRpm - SndDecelerationSpeed * SndAccelerationMulti, Time.deltaTime);
                }
            }

            float soundMotorAcceleration = 2f;
            if (IsTouchingGround)
            {
                soundTargetMotorSpeedNormalized = Mathf.Clamp01(Mathf.Abs(BackWheelBody.angularVelocity) / 18000f * 2f);
            }
            else
            {
                soundMotorAcceleration = isSpeedingUp ? 1f : 2f;
                soundTargetMotorSpeedNormalized = isSpeedingUp ? 1f : 0f;
            }
            if (soundMotorSpeedNormalized > soundTargetMotorSpeedNormalized)
            {
                soundMotorSpeedNormalized = Mathf.Clamp(soundMotorSpeedNormalized - soundMotorAcceleration * Time.deltaTime, soundTargetMotorSpeedNormalized, soundMotorSpeedNormalized);
            }
            else
            {
                soundMotorSpeedNormalized = Mathf.Clamp(soundMotorSpeedNormalized + soundMotorAcceleration * Time.deltaTime, soundMotorSpeedNormalized, soundTargetMotorSpeedNormalized);
            }

            // Volume follows the saved motor volume and drops to 0 when audio is disabled.
            RealisticEngineSound.masterVolume = SaveGameProvider.SaveGame.MotorSoundVolume;
            if (!SaveGameProvider.SaveGame.EnableAudio)
                RealisticEngineSound.masterVolume = 0f;

            RealisticEngineSound.gasPedalPressing = isSpeedingUp;
            RealisticEngineSound.engineCurrentRPM = Mathf.Lerp(SndIdleRPM, SndmaxRPM, soundMotorSpeedNormalized);
        }

        /// <summary>
        /// Zeroes only the bike body's linear and angular velocity; the wheel bodies keep their own
        /// motion.
        /// </summary>
        protected void stopMovement()
        {
            BikeBody.velocity = Vector2.zero;
            BikeBody.angularVelocity = 0f;

            Character.StopMovement();

            onMechanicExecuted(Mechanic.Stop);
        }

        [Header("Sound")]
        public RealisticEngineSound RealisticEngineSound;
        /// <summary>
        /// Copied from isSpeedingUp on every updateSound call.
        /// </summary>
        public bool SndGasPedalPressing = false;
        protected float soundMotorSpeedNormalized;
        protected float soundTargetMotorSpeedNormalized;

        [NonSerialized] public bool ItemStopEnabled = false;

        public enum Stunt
        {
            Wheelie,
            Backflip,
            DoubleBackflip,
            Frontflip,
            DoubleFrontflip
        }

        /// <summary>
        /// Time on the back wheel alone; set to -3 after a reward, so a continued wheelie needs
        /// another 3.4 s before the next one, while landing the front resets it to 0.
        /// </summary>
        protected float stuntWheelieTime;
        /// <summary>
        /// Rotation on the previous airborne step, null on the ground so the first airborne step
        /// only records a baseline.
        /// </summary>
        protected float? stuntLastBikeRotationInAir;
        /// <summary>
        /// Signed rotation added up over the current flight; positive counts toward backflips and
        /// negative toward frontflips.
        /// </summary>
        protected float stuntBikeRotationInAir;
        /// <summary>
        /// Highest flip tier already rewarded in this flight: 0, 1 or 2.
        /// </summary>
        protected int stuntBikeFlipCount;

        /// <summary>
        /// Checks stunts every physics step. Wheelies use the outer back trigger while the front is
        /// off the ground; flips need both inner triggers off and sum per-step DeltaAngle values.
        /// </summary>
        protected void fixedUpdateStunts()
        {
            // Wheelies
            if (BackWheelOuterGroundTouchTrigger.IsTouching && !FrontWheelGroundTouchTrigger.IsTouching)
            {
                stuntWheelieTime += Time.deltaTime;
                if (stuntWheelieTime > 0.4f)
                {
                    stuntWheelieTime = -3f;
                    triggerStunt(Stunt.Wheelie);
                }
            }
            else
            {
                stuntWheelieTime = 0f;
            }

            // Flips
            if (!BackWheelGroundTouchTrigger.IsTouching && !FrontWheelGroundTouchTrigger.IsTouching)
            {
                // in air
                if (stuntLastBikeRotationInAir != null)
                {
                    // DeltaAngle gives the shortest signed step, so going from 170 to -170 adds 20
                    // rather than -340.
                    stuntBikeRotationInAir += Mathf.DeltaAngle(stuntLastBikeRotationInAir.Value, BikeBody.rotation);

                    // Double flips
                    if (Mathf.Abs(stuntBikeRotationInAir) / 450f > 1f)
                    {
                        // A double flip counts beyond 450 degrees and a single beyond 180, each
                        // tier once per flight. Example: 200 degrees triggers Backflip and
                        // carrying on to 460 adds DoubleBackflip.
                        if (stuntBikeFlipCount < 2)
                        {
                            stuntBikeFlipCount = 2;

                            if (stuntBikeRotationInAir < 0f)
                            {
                                triggerStunt(Stunt.DoubleFrontflip);
                            }
                            else
                            {
                                triggerStunt(Stunt.DoubleBackflip);
                            }
                        }
                    }
                    // Single flips
                    else if (Mathf.Abs(stuntBikeRotationInAir) / 180f > 1f)
                    {
                        if (stuntBikeFlipCount < 1)
                        {
                            stuntBikeFlipCount = 1;

                            if (stuntBikeRotationInAir < 0f)
                            {
                                triggerStunt(Stunt.Frontflip);
                            }
                            else
                            {
                                triggerStunt(Stunt.Backflip);
                            }
                        }
                    }
                }
                
                stuntLastBikeRotationInAir = BikeBody.rotation;
            }
            else
            {
                // touching ground
                stuntBikeFlipCount = 0;
                // Landing resets the flip counters so the next flight starts from zero.
                stuntBikeRotationInAir = 0f;
                stuntLastBikeRotationInAir = null;
            }
        }

        /// <summary>
        /// Rewards fuel before notifying; onStunt is called without a null check.
        /// </summary>
        protected void triggerStunt(Stunt stunt)
        {
            addStuntReward(stunt);
            onStunt(stunt);
        }

        /// <summary>
        /// Double flips pay the same as single ones; the booster and the jetpack each get their own
        /// configured amount when enabled.
        /// </summary>
        protected void addStuntReward(Stunt stunt)
        {
            // boost
            if (ItemBoosterEnabled)
            {
                switch (stunt)
                {
                    case Stunt.Wheelie:
                        AddBoosterFuel(ConfigProvider.Config.BoostRewardForWheely);
                        break;
                    case Stunt.Frontflip:
                    case Stunt.DoubleFrontflip:
                        AddBoosterFuel(ConfigProvider.Config.BoostRewardForFrontflip);
                        break;
                    case Stunt.Backflip:
                    case Stunt.DoubleBackflip:
                        AddBoosterFuel(ConfigProvider.Config.BoostRewardForBackflip);
                        break;
                }
            }

            // jetpack
            if (Character.ItemJetpackEnabled)
            {
                switch (stunt)
                {
                    case Stunt.Wheelie:
                        Character.AddJetpackFuel(ConfigProvider.Config.JetpackRewardForWheely);
                        break;
                    case Stunt.Frontflip:
                    case Stunt.DoubleFrontflip:
                        Character.AddJetpackFuel(ConfigProvider.Config.JetpackRewardForFrontflip);
                        break;
                    case Stunt.Backflip:
                    case Stunt.DoubleBackflip:
                        Character.AddJetpackFuel(ConfigProvider.Config.JetpackRewardForBackflip);
                        break;
                }
            }
        }
        
        protected GameObject TeleporterPrefab;
        protected Teleporter teleporter;
        /// <summary>
        /// Seconds since the last teleport; rechargeRatio divides it by TeleportRechargeTime. It
        /// only grows while not paused and with no time machine running.
        /// </summary>
        protected float teleporterRechargeCountup;
        [NonSerialized] public bool ItemTeleportEnabled = false;
        [NonSerialized] public bool ItemTeleportFullAtStart = false;

        protected GameObject teleportCanvasPrefab;
        protected TeleportCanvas teleportCanvas;

        protected int teleports = 0;
        public int Teleports
        {
            get
            {
                return teleports;
            }
        }

        /// <summary>
        /// Reads the teleporter's active state, which is true between startTeleportTargetSelection
        /// and teleport or cancelTeleport.
        /// </summary>
        public bool IsTeleportTargetSelectionActive
        {
            get
            {
                return teleporter.gameObject.activeSelf;
            }
        }

        /// <summary>
        /// Starts recharge full the first time the prefab loads, so the first teleport reaches full
        /// distance straight away. The target object is created inactive under the bike and only
        /// shown during selection.
        /// </summary>
        protected void awakeTeleport()
        {
            if (ItemTeleportFullAtStart)
            {
                teleports = ConfigProvider.Config.MaxNumberOfTeleports;
            }

            if (TeleporterPrefab == null)
            {
                TeleporterPrefab = Resources.Load<GameObject>("Prefabs/Teleporter");
                
                teleporterRechargeCountup = ConfigProvider.Config.TeleportRechargeTime;
            }

            if (teleporter == null)
            {
                TeleporterPrefab.SetActive(false);
                var obj = GameObject.Instantiate(TeleporterPrefab, this.transform);
                teleporter = obj.GetComponent<Teleporter>();
            }

            if (teleportCanvasPrefab == null)
            {
                teleportCanvasPrefab = Resources.Load<GameObject>("Prefabs/TeleportCanvas");
            }

            if (teleportCanvas == null)
            {
                teleportCanvasPrefab.SetActive(false);
                var obj = GameObject.Instantiate(teleportCanvasPrefab);
                teleportCanvas = obj.GetComponent<TeleportCanvas>();
                teleportCanvas.SetActive(true);
                teleportCanvas.SetMaxNumOfTeleports(ConfigProvider.Config.MaxNumberOfTeleports);
                teleportCanvas.SetNumOfTeleports(teleports);
                teleportCanvas.SetLoweredPosition(ItemRocketLauncherEnabled);
            }

            TeleportSelectionStartRequested = false;
        }

        /// <summary>
        /// Caps at MaxNumberOfTeleports. If selection was requested while empty, picking teleports
        /// up opens it now; the final teleports &gt; 0 test reads the parameter, so it asks whether
        /// any were added.
        /// </summary>
        public void AddTeleports(int teleports)
        {
            bool wasEmpty = this.teleports <= 0;

            this.teleports = Mathf.Min(this.teleports + teleports, ConfigProvider.Config.MaxNumberOfTeleports);
            if (teleportCanvas != null)
            {
                teleportCanvas.SetNumOfTeleports(this.teleports);
            }

            if (TeleportSelectionStartRequested && wasEmpty && teleports > 0)
            {
                startTeleportTargetSelection();
            }
        }

        protected void setGameIsWaitingOrRacingTeleport(bool isWaitingOrRacing)
        {
            if (teleportCanvas != null)
            {
                teleportCanvas.SetActive(isWaitingOrRacing);
            }
        }

        /// <summary>
        /// Places the target at the current range and shows it; CooledDown tells the target whether
        /// a teleport is allowed now.
        /// </summary>
        protected void startTeleportTargetSelection()
        {
            if (teleports > 0)
            {
                teleporter.TeleportTarget.transform.position = calcTargetPositionInWorldSpace();
                teleporter.gameObject.SetActive(true);
                teleporter.CooledDown = rechargeRatio() > ConfigProvider.Config.TeleportCooldownRatio;

                onMechanicStarted(Mechanic.Teleport);
            }
        }

        /// <summary>
        /// Keeps the target following the bike while selection is open.
        /// </summary>
        protected void updateTeleportTarget()
        {
            if (teleports > 0 && teleporter != null && teleporter.gameObject.activeSelf)
            {
                teleporter.TeleportTarget.transform.position = calcTargetPositionInWorldSpace();
                teleporter.CooledDown = rechargeRatio() > ConfigProvider.Config.TeleportCooldownRatio;
            }
        }

        protected void updateTeleport()
        {
            if (!paused && !TimeMachineIsActive)
            {
                teleporterRechargeCountup += Time.deltaTime;
                updateTeleportTarget();
            }

            if (teleportCanvas != null)
            {
                teleportCanvas.SetActive(ItemTeleportEnabled && !TimeMachineIsActive && !Crashed);
            }
        }

        /// <summary>
        /// Clamped to 0 to 1. Example: recharge time 4 s and 2 s elapsed give 0.5, which halves the
        /// distance.
        /// </summary>
        protected float rechargeRatio()
        {
            return Mathf.Clamp(teleporterRechargeCountup / ConfigProvider.Config.TeleportRechargeTime, 0f, 1f);
        }

        /// <summary>
        /// Offset along the bike's local x with a small rise of 0.03, scaled by TeleportDistance
        /// and the recharge ratio. TransformVector includes the scale, so the range flips with
        /// facing and shrinks with size.
        /// </summary>
        protected Vector2 calcPositionDeltaInWorldSpace()
        {
            return transform.TransformVector(new Vector3(1f, 0.03f, 0f)) * ConfigProvider.Config.TeleportDistance * rechargeRatio();
        }

        protected Vector3 calcTargetPositionInWorldSpace()
        {
            Vector2 deltaPos = calcPositionDeltaInWorldSpace();
            return transform.position + new Vector3(deltaPos.x, deltaPos.y, 0f);
        }

        /// <summary>
        /// Moves only when the target reports no collision and recharge exceeds the cooldown ratio;
        /// the transform and the character are shifted by the same delta. If a sharp slowdown
        /// happened in the last 0.5 s and the bike is now slower than 4 and more than 4 off its
        /// earlier velocity, both bodies get the earlier velocity back. A teleport and the recharge
        /// are spent only on success, but the target closes either way.
        /// </summary>
        protected void teleport()
        {
            if (teleports > 0)
            {
                bool hasTeleported = false;
                if (!teleporter.WillCollide && rechargeRatio() > ConfigProvider.Config.TeleportCooldownRatio)
                {
                    transform.position = calcTargetPositionInWorldSpace();
                    Character.MovePositionBy(calcPositionDeltaInWorldSpace());

                    var lastVelocityChangeEvent = GetLastVelocityChangeEvent();
                    if (lastVelocityChangeEvent.HasValue)
                    {
                        // Only reset the velocity of the bike and the char body if it has been slowed down more then it should be allowed.
                        if (BikeBody.velocity.magnitude < 4f && Vector2.Distance(BikeBody.velocity, lastVelocityChangeEvent.Value.VelocityBefore) > 4f)
                        {
                            BikeBody.velocity = lastVelocityChangeEvent.Value.VelocityBefore;
                            Character.TorsoBody.velocity = lastVelocityChangeEvent.Value.VelocityBefore;
                        }
                    }

                    hasTeleported = true;
                }

                // Always hide the target after each shift.
                teleporter.gameObject.SetActive(false);

                if (hasTeleported)
                {
                    teleports--;
                    teleportCanvas.SetNumOfTeleports(teleports);
                    teleporterRechargeCountup = 0f;

                    onMechanicExecuted(Mechanic.Teleport);
                }
                
                onMechanicStopped(Mechanic.Teleport);
            }

            TeleportSelectionStartRequested = false;
        }

        /// <summary>
        /// Closes selection without spending a teleport; the teleporter is used without a null
        /// check.
        /// </summary>
        protected void cancelTeleport()
        {
            teleporter.gameObject.SetActive(false);
            TeleportSelectionStartRequested = false;

            onMechanicStopped(Mechanic.Teleport);
        }

        protected void onDestroyTeleport()
        {
            if (teleportCanvas != null)
            {
                teleportCanvas.SetActive(false);
                GameObject.Destroy(teleportCanvas.gameObject);
                teleportCanvas = null;

                TeleportSelectionStartRequested = false;
            }
        }

        protected object getCheckpointStateTeleport()
        {
            return new object[] {
                (teleports),
            };
        }
        
        protected void setCheckpointStateTeleport(object state)
        {
            var states = (object[])state;
            teleports = (int)states[0];

            if (teleportCanvas != null)
            {
                teleportCanvas.SetNumOfTeleports(teleports);
            }
        }

        public class RewindableBikeTimeMachineRecord
        {
            public bool ItemTimeMachineEnabled;

            public RewindableBikeTimeMachineRecord(bool ItemTimeMachineEnabled)
            {
                this.ItemTimeMachineEnabled = ItemTimeMachineEnabled;
            }

            public override string ToString()
            {
                return "    - RewindableBikeTimeMachineRecord (ToDo)\n";
            }
        }

        public RewindableBikeTimeMachineRecord RewindGetStateTimeMachine()
        {
            return new RewindableBikeTimeMachineRecord(ItemTimeMachineEnabled);
        }

        public void RewindSetStateTimeMachine(RewindableBikeTimeMachineRecord record)
        {
            ItemTimeMachineEnabled = record.ItemTimeMachineEnabled;
        }

        /// <summary>
        /// True while the time machine runs; it blocks input, hides the mechanic canvases, stops
        /// particles and pauses teleport recharge.
        /// </summary>
        [NonSerialized] public bool TimeMachineIsActive = false;
        [NonSerialized] public bool ItemTimeMachineEnabled = false;
        protected GameObject timeMachinePrefab;
        protected GameObject timeMachineCanvasPrefab;
        protected TimeMachine timeMachine;
        protected Canvas timeMachineCanvas;

        /// <summary>
        /// Creates the effect active under the bike and its canvas inactive under the bike.
        /// </summary>
        protected void awakeTimeMachine()
        {
            if (timeMachinePrefab == null)
            {
                timeMachinePrefab = Resources.Load<GameObject>("Prefabs/TimeMachine");
            }

            if (timeMachine == null)
            {
                timeMachinePrefab.SetActive(false);
                var obj = GameObject.Instantiate(timeMachinePrefab, this.transform);
                timeMachine = obj.GetComponent<TimeMachine>();
                timeMachine.gameObject.SetActive(true);
            }

            if (timeMachineCanvasPrefab == null)
            {
                timeMachineCanvasPrefab = Resources.Load<GameObject>("Prefabs/TimeMachineCanvas");
            }

            if (timeMachineCanvas == null)
            {
                timeMachineCanvasPrefab.SetActive(false);
                var obj = GameObject.Instantiate(timeMachineCanvasPrefab, this.transform);
                timeMachineCanvas = obj.GetComponent<Canvas>();
                timeMachineCanvas.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Stops held input first so no action carries on while the time machine runs.
        /// </summary>
        protected void startTimeMachine()
        {
            if (!TimeMachineIsActive)
            {
                TimeMachineIsActive = true;
                StopAllInput();
                UtilsParticles.StartParticleEmission(timeMachine.Particles);
                timeMachineCanvas.gameObject.SetActive(true);

                onMechanicStarted(Mechanic.TimeMachine);
            }
        }

        protected void stopTimeMachine()
        {
            if (TimeMachineIsActive)
            {
                TimeMachineIsActive = false;
                UtilsParticles.StopParticleEmission(timeMachine.Particles);
                timeMachineCanvas.gameObject.SetActive(false);

                if (onMechanicStopped != null)
                    onMechanicStopped(Mechanic.TimeMachine);
            }
        }

        /// <summary>
        /// stopTimeMachine clears the flag when active; the canvas is then destroyed.
        /// </summary>
        protected void onDestroyTimeMachine()
        {
            stopTimeMachine();
            if (timeMachineCanvas != null)
            {
                TimeMachineIsActive = false;
                Destroy(timeMachineCanvas.gameObject);
                timeMachineCanvas = null;
            }
        }

        /// <summary>
        /// Trails start only in a fast upward flight (speed over 20, upward velocity over 14, not
        /// gliding) and stop once speed drops below 10 in the air or on any ground contact.
        /// </summary>
        protected void updateTrails()
        {
            if (IsTouchingGround)
            {
                TrailBike.emitting = false;
                TrailFrontWheel.emitting = false;
                TrailBackWheel.emitting = false;
                return;
            }

            if (FlightDuration > 0f && Velocity > 20f && !IsGliding && !TrailBike.emitting && VelocityVector.y > 14f)
            {
                TrailBike.emitting = true;
                TrailFrontWheel.emitting = true;
                TrailBackWheel.emitting = true;
            }
            else if (TrailBike.emitting && Velocity < 10f)
            {
                TrailBike.emitting = false;
                TrailFrontWheel.emitting = false;
                TrailBackWheel.emitting = false;
            }
        }

        [Header("Trails")]
        public TrailRenderer TrailBike;
        public TrailRenderer TrailFrontWheel;
        public TrailRenderer TrailBackWheel;
        
        [NonSerialized] public bool ItemTurnEnabled = false;

        /// <summary>
        /// Facing is stored as the sign of the local x scale, which turnNow flips.
        /// </summary>
        [HideInInspector] public bool IsTurned
        {
            get
            {
                return transform.localScale.x < 0f;
            }
        }

        /// <summary>
        /// Flips the x scale, mirrors both wheel suspension angles about 90 degrees and turns the
        /// character around the bike. Example: a suspension angle of 80 becomes 80 + (90 - 80) × 2
        /// = 100, and 100 goes back to 80.
        /// </summary>
        protected void turnNow()
        {
            // Turn bike by scale
            var scale = transform.localScale;
            scale.x *= -1f;
            this.transform.localScale = scale;

            // Apply inverse suspensions
            var susp = FrontWheelJoint.suspension;
            susp.angle = susp.angle + (90f - FrontWheelJoint.suspension.angle) * 2f;
            FrontWheelJoint.suspension = susp;
            var susp2 = BackWheelJoint.suspension;
            susp2.angle = susp2.angle + (90f - BackWheelJoint.suspension.angle) * 2f;
            BackWheelJoint.suspension = susp2;

            // Turn character as well
            Character.Turn(this.transform.position, this.transform.TransformVector(Vector3.up));

            if (onTurned != null)
            {
                onTurned(IsTurned);
            }
        }

        [Header("Wheel Size")]
        public CircleCollider2D FrontWheelCollider;
        public CircleCollider2D BackWheelCollider;

        /// <summary>
        /// Collider radii captured in awakeShrinkWheels; wheelCurrentSize scales them.
        /// </summary>
        protected float frontWheelDefaultSize;
        protected float backWheelDefaultSize;

        /// <summary>
        /// Current and target multipliers of the wheel radius, 1 being default;
        /// fixedUpdateShrinkWheels moves the current value toward the target.
        /// </summary>
        protected float wheelCurrentSize;
        public float twheelTargetSize;
        protected float wheelShrinkSpeed;
        protected float wheelGrowSpeed;

        protected void awakeShrinkWheels()
        {
            wheelCurrentSize = 1;
            twheelTargetSize = 1;
            wheelShrinkSpeed = 1;
            wheelGrowSpeed = 1;

            frontWheelDefaultSize = FrontWheelCollider.radius;
            backWheelDefaultSize = BackWheelCollider.radius;
        }

        /// <summary>
        /// Same as startChangingCloudWheels but with shrink speed first; the speeds can only
        /// increase.
        /// </summary>
        protected void startChangingWheelSize(float targetSize, float shrinkSpeed = -1, float growSpeed = -1)
        {
            twheelTargetSize = targetSize;
            wheelShrinkSpeed = Mathf.Max(shrinkSpeed, wheelShrinkSpeed);
            wheelGrowSpeed = Mathf.Max(growSpeed, wheelGrowSpeed);
        }

        protected void stopChangingWheelSize()
        {
            twheelTargetSize = wheelCurrentSize;
            updateWheelSize();
        }

        /// <summary>
        /// Example: default radius 0.5 and size 0.6 give 0.3.
        /// </summary>
        protected void updateWheelSize()
        {
            FrontWheelCollider.radius = frontWheelDefaultSize * wheelCurrentSize;
            BackWheelCollider.radius = backWheelDefaultSize * wheelCurrentSize;
        }

        /// <summary>
        /// Same stepping rule as fixedUpdateCloudWheels: one speed × fixedDeltaTime step per
        /// physics step, settling within one step of the target.
        /// </summary>
        protected void fixedUpdateShrinkWheels()
        {
            var diff = Mathf.Abs(wheelCurrentSize - twheelTargetSize);
            if (diff > 0.001f)
            {
                var sign = 1f;

                if (wheelCurrentSize > twheelTargetSize)
                    sign = -1f;

                var step = wheelGrowSpeed * Time.fixedDeltaTime;
                if (sign < 0f)
                    step = wheelShrinkSpeed * Time.fixedDeltaTime * sign;

                if (Mathf.Abs(step) < diff)
                {
                    wheelCurrentSize += step;
                    updateWheelSize();

                    // Reaching
                    if (Mathf.Abs(wheelCurrentSize - twheelTargetSize) <= Mathf.Abs(step))
                    {
                        stopChangingWheelSize();
                    }
                }
            }
        }

        /// <summary>
        /// Physics limits loaded by loadPhysicsConfig; the torque and force values are divided by
        /// PhysicsTimescale.
        /// </summary>
        protected float configMaxMotorSpeed;
        protected float configMaxMotorTorque;
        protected float configMaxMotorTorqueOnSlopes;
        protected float configMotorSpeedIncrement;
        protected float configMaxVelocity;
        protected float configTorqueForce;
        /// <summary>
        /// Center-of-mass offsets for ground and air, computed in Awake from the marker objects and
        /// the body scale; FixedUpdate switches between them.
        /// </summary>
        protected Vector2 centerOfMassPos;
        protected Vector2 centerOfMassInAirPos;

        /// <summary>
        /// Per-step change to motorSpeed: plus configMotorSpeedIncrement while driving, minus twice
        /// that otherwise, and 0 while braking.
        /// </summary>
        protected float nextMotorSpeedIncrement;
        /// <summary>
        /// Unsigned target wheel speed kept between 0 and configMaxMotorSpeed; the joint gets it
        /// negated and mirrored by facing.
        /// </summary>
        protected float motorSpeed;
        /// <summary>
        /// Tilt input between -1 and 1 (at most ±0.8 in the air), turned into torque in
        /// fixedUpdateRotation.
        /// </summary>
        protected float nextNormalizedInputTorque;

        /// <summary>
        /// Negated when turned so the sign means the same thing relative to facing in both
        /// directions.
        /// </summary>
        protected float nextNormalizedInputTorqueTurnIndependent()
        {
            if (IsTurned)
            {
                return -nextNormalizedInputTorque;
            }

            return nextNormalizedInputTorque;
        }

        [Header("Bike")]
        public GameObject BikeBack;
        public GameObject FrontWheel;
        public GameObject BackWheel;
        public GameObject BackWheelForceLocation;
        public GameObject CenterOfMass;
        public GameObject CenterOfMassInAir;
        public Rigidbody2D BikeBody;
        public Rigidbody2D FrontWheelBody;
        public Rigidbody2D BackWheelBody;
        public WheelJoint2D FrontWheelJoint;
        public WheelJoint2D BackWheelJoint;
        /// <summary>
        /// Layers hit by the roll-over protection ray cast.
        /// </summary>
        public LayerMask GroundRayCastLayers;

        public ConfigProvider ConfigProvider;
        public SaveGameProvider SaveGameProvider;
        public RuntimeDataProvider RuntimeDataProvider;
        public Character Character;

        /// <summary>
        /// Seconds airborne, reset to 0 on contact in Update; lastFlightDuration keeps the length
        /// of the last flight after landing.
        /// </summary>
        protected float flightDuration = 0f;
        protected float lastFlightDuration = 0f;

        public float FlightDuration
        {
            get
            {
                return flightDuration;
            }
        }

        /// <summary>
        /// Counterpart of flightDuration for time on the ground.
        /// </summary>
        protected float groundDuration = 0f;
        protected float lastGroundDuration = 0f;

        public float GroundDuration
        {
            get
            {
                return groundDuration;
            }
        }

        /// <summary>
        /// Seconds since the bike last started rolling backwards on or near the ground.
        /// </summary>
        public float LastRollBackTimeDelta
        {
            get
            {
                return Time.realtimeSinceStartup - lastRollBackTime;
            }
        }

        /// <summary>
        /// Cleared when the rider disconnects and set again on reconnect; triggers are ignored
        /// while false unless the caller overrides.
        /// </summary>
        [NonSerialized] public bool HandleTriggers = true;
        /// <summary>
        /// Inner trigger per wheel; the back wheel also has an outer trigger that counts for ground
        /// contact, wheelies and the ground material.
        /// </summary>
        public GroundTouchTrigger FrontWheelGroundTouchTrigger;
        public GroundTouchTrigger BackWheelGroundTouchTrigger;
        public GroundTouchTrigger BackWheelOuterGroundTouchTrigger;

        protected float lastGroundTime = 0f;
        protected bool lookingDirectionIsOppositeToVelocity = false;
        /// <summary>
        /// 0 allows the throttle auto-brake; it becomes 1 on the first throttled step that is not
        /// rolling back, so auto-braking only happens while the bike has rolled back since the
        /// throttle began, and resets in the air or on throttle release.
        /// </summary>
        protected int autoBreakVelocityChangeCounter = 0;


        /// <summary>
        /// Velocity samples recorded every 0.02 s in FixedUpdate; created in Awake with a count
        /// derived from the camera averaging windows, and FixedUpdate drops the oldest sample once
        /// it holds AVERAGE_QUEUE_MAX.
        /// </summary>
        protected Vector2AverageQueue velocities;
        /// <summary>
        /// 300 samples at 0.02 s is 6 s of history.
        /// </summary>
        public const int AVERAGE_QUEUE_MAX = 300;
        /// <summary>
        /// Reusable buffer for GetLastVelocityChangeEvent.
        /// </summary>
        protected List<Vector2> tmpVelocitiesForChangeEvents;

        protected Vector2AverageQueue forwardVectors;
        /// <summary>
        /// Sampling interval in seconds; every timeframe-to-sample conversion divides by it.
        /// </summary>
        public const float AVERAGE_DELTA_TIME = 0.02f;
        protected float tmpAverageDeltaCountdown = 0f;

        protected float lastRollBackTime = 0f;
        /// <summary>
        /// Last local velocity with an x magnitude above 0.2, used to detect the change from
        /// rolling forward to rolling backward.
        /// </summary>
        protected Vector2 tmpLastVelocityVectorLocal = Vector2.zero;
        /// <summary>
        /// Single-hit buffer for the roll-over ray cast.
        /// </summary>
        protected RaycastHit2D[] tmpRotationRayCastHits = new RaycastHit2D[1];

        /// <summary>
        /// Called in Awake and, with LiveEdit, every physics step. Gravity scale, angular drag and
        /// torques are divided by PhysicsTimescale while masses and speeds are not; gravity scale 2
        /// with PhysicsTimescale 0.5 gives 4.
        /// </summary>
        protected void loadPhysicsConfig()
        {
            BikeBody.gravityScale = ConfigProvider.Config.BikeGravityScale / ConfigProvider.Config.PhysicsTimescale;
            BikeBody.angularDrag = ConfigProvider.Config.BikeAngularDrag / ConfigProvider.Config.PhysicsTimescale;
            BikeBody.mass = ConfigProvider.Config.BikeBodyMass;
            FrontWheelBody.mass = ConfigProvider.Config.BikeWheelMass;
            FrontWheelBody.gravityScale = ConfigProvider.Config.BikeGravityScale / ConfigProvider.Config.PhysicsTimescale;
            BackWheelBody.mass = ConfigProvider.Config.BikeWheelMass;
            BackWheelBody.gravityScale = ConfigProvider.Config.BikeGravityScale / ConfigProvider.Config.PhysicsTimescale;
            configMaxMotorTorque = ConfigProvider.Config.BikeMaxMotorTorque / ConfigProvider.Config.PhysicsTimescale;
            configMaxMotorTorqueOnSlopes = ConfigProvider.Config.BikeMaxMotorTorqueOnSlopes / ConfigProvider.Config.PhysicsTimescale;
            configMaxMotorSpeed = ConfigProvider.Config.BikeMaxMotorSpeed;
            configMotorSpeedIncrement = ConfigProvider.Config.BikeMotorSpeedIncrement;
            configMaxVelocity = ConfigProvider.Config.BikeMaxVelocity;
            configMaxVelocityWithBoostMultiplier = ConfigProvider.Config.BikeMaxVelocityWithBoostMultiplier;
            configTorqueForce = ConfigProvider.Config.BikeTorqueForce / ConfigProvider.Config.PhysicsTimescale;
        }

        /// <summary>
        /// Reports the same flag SetPaused sets.
        /// </summary>
        [HideInInspector] public bool IsWaitingToRace
        {
            get
            {
                return paused;
            }
        }

        [HideInInspector] public Vector2 VelocityVector
        {
            get
            {
                return BikeBody.velocity;
            }
        }

        /// <summary>
        /// InverseTransformVector also undoes scale, so x is positive when moving the way the bike
        /// faces and is doubled at half size.
        /// </summary>
        [HideInInspector] public Vector2 VelocityVectorLocal
        {
            get
            {
                var local = this.transform.InverseTransformVector(BikeBody.velocity);
                return local;
            }
        }

        /// <summary>
        /// Each canvas is only touched when its item is enabled; the character is told in every
        /// case.
        /// </summary>
        public void SetGameIsWaitingOrRacing(bool isWaitingOrRacing)
        {
            if (ItemBoosterEnabled)
            {
                setGameIsWaitingOrRacingBoost(isWaitingOrRacing);
            }

            if (ItemTeleportEnabled)
            {
                setGameIsWaitingOrRacingTeleport(isWaitingOrRacing);
            }

            if (ItemRocketLauncherEnabled)
            {
                setGameIsWaitingOrRacingRocket(isWaitingOrRacing);
            }

            Character.SetGameIsWaitingOrRacing(isWaitingOrRacing);
        }

        /// <summary>
        /// Converts the timeframe to a sample count (0.5 s is 25) and asks the queue to average
        /// that many; with too short a window or no samples it returns the current velocity.
        /// </summary>
        public Vector2 GetVelocityVectorAverage(float timeframeInSec = 0.5f)
        {
            int stepsCount = Mathf.RoundToInt(timeframeInSec / AVERAGE_DELTA_TIME);
            if (stepsCount > 1)
            {
                if (this.velocities != null && this.velocities.Count > 0)
                {
                    this.velocities.UpdateAverage(stepsCount);
                    return this.velocities.Average();
                }
            }

            return VelocityVector;
        }

        [HideInInspector] public Vector3 ForwardVector
        {
            get
            {
                return this.transform.TransformVector(Vector3.right);
            }
        }

        public Vector2 GetForwardVectorAverage(float timeframeInSec = 0.5f)
        {
            int steps = Mathf.RoundToInt(timeframeInSec / AVERAGE_DELTA_TIME);
            if (steps > 1)
            {
                if (this.forwardVectors != null && this.forwardVectors.Count > 0)
                {
                    this.forwardVectors.UpdateAverage(steps);
                    return this.forwardVectors.Average();
                }
            }

            return this.ForwardVector;
        }


        [HideInInspector] public Vector3 UpwardVector
        {
            get
            {
                return transform.TransformVector(Vector3.up);
            }
        }

        /// <summary>
        /// Maps eulerAngles.z from 0 to 360 onto -180 to 180, so 350 becomes -10.
        /// </summary>
        [HideInInspector] public float SlopeInDegrees
        {
            get
            {
                float eulerZ = transform.eulerAngles.z;
                if (eulerZ > 180f)
                {
                    return eulerZ - 360f;
                }
                else
                {
                    return eulerZ;
                }
            }
        }

        /// <summary>
        /// Same mapping with the sign flipped when turned, so the value is relative to facing.
        /// </summary>
        public float SlopeInDegreesAbsolute
        {
            get
            {
                float eulerZ = transform.eulerAngles.z;
                if (eulerZ > 180f)
                {
                    eulerZ -= 360;
                }
                if (!IsTurned)
                {
                    return eulerZ;
                }
                else
                {
                    return -eulerZ;
                }
            }
        }

        /// <summary>
        /// Any of the three wheel triggers counts as ground contact.
        /// </summary>
        [HideInInspector] public bool IsTouchingGround
        {
            get
            {
                return BackWheelOuterGroundTouchTrigger.IsTouching || BackWheelGroundTouchTrigger.IsTouching || FrontWheelGroundTouchTrigger.IsTouching;
            }
        }

        [HideInInspector] public bool IsFrontTouchingGround
        {
            get
            {
                return FrontWheelGroundTouchTrigger.IsTouching;
            }
        }

        [HideInInspector] public bool IsBackTouchingGround
        {
            get
            {
                return BackWheelOuterGroundTouchTrigger.IsTouching || BackWheelGroundTouchTrigger.IsTouching;
            }
        }

        [HideInInspector] public int RotationQuadrant
        {
            get
            {
                return bikeRotationQuadrant;
            }
        }

        /// <summary>
        /// Quadrants 2 and 3 cover z rotations above 90 and below 270 degrees.
        /// </summary>
        public bool IsUpsideDown
        {
            get
            {
                return bikeRotationQuadrant == 2 || bikeRotationQuadrant == 3;
            }
        }

        [HideInInspector] public float Velocity
        {
            get
            {
                return BikeBody.velocity.magnitude;
            }
        }

        [HideInInspector] public float TurnMultiplier
        {
            get
            {
                return IsTurned ? -1 : 1;
            }
        }

        /// <summary>
        /// Seconds with local forward speed under 0.1, which includes rolling backwards; reset as
        /// soon as the bike moves forward.
        /// </summary>
        protected float standstillTime = 0f;

        [HideInInspector] public float StandstillTime
        {
            get
            {
                return standstillTime;
            }
        }

        protected bool paused = false;

        [NonSerialized] public bool Crashed = false;

        /// <summary>
        /// Mechanics to preload in Awake; preloadInAwake only handles the glider.
        /// </summary>
        public List<Mechanic> MechanicsToPreload = new List<Mechanic>();

        /// <summary>
        /// Enables the front-down push in fixedUpdateRotation.
        /// </summary>
        public bool RollOverProtection = true;

        /// <summary>
        /// Config is loaded before the center of mass and averaging queues are set up; item awake
        /// helpers run only for flags already true, so items must be enabled before Awake.
        /// </summary>
        private void Awake()
        {
            loadPhysicsConfig();

            // Marker local positions multiplied by the body scale give the Rigidbody2D
            // center-of-mass offsets.
            centerOfMassPos = new Vector2(CenterOfMass.transform.localPosition.x * BikeBody.transform.localScale.x, CenterOfMass.transform.localPosition.y * BikeBody.transform.localScale.y);
            centerOfMassInAirPos = new Vector2(CenterOfMassInAir.transform.localPosition.x * BikeBody.transform.localScale.x, CenterOfMassInAir.transform.localPosition.y * BikeBody.transform.localScale.y);

            BikeBody.centerOfMass = centerOfMassPos;

            Crashed = false;

            autoBreakVelocityChangeCounter = 0;

            HandleTriggers = true;

            // Queue length covers the longer of the camera's two averaging windows; 0.5 s and 1 s
            // give 50 samples.
            int queueCount = Mathf.RoundToInt(Mathf.Max(Character.CameramanConfig.PositionVelocityAvgSec, Character.CameramanConfig.FocusVelocityAvgSec) / AVERAGE_DELTA_TIME);
            velocities = new Vector2AverageQueue(queueCount);
            tmpVelocitiesForChangeEvents = new List<Vector2>(queueCount);
            forwardVectors = new Vector2AverageQueue(queueCount);

            awakeGraphics();
            awakeParticles();
            awakeSize();
            awakeShrinkWheels();
            awakeCloudWheels();

            if (ItemBoosterEnabled)
            {
                awakeBooster(addCanvas: true);
            }

            if (ItemTimeMachineEnabled)
            {
                awakeTimeMachine();
            }

            if (ItemRocketLauncherEnabled)
            {
                awakeRocketLauncher();
            }

            if (ItemTeleportEnabled)
            {
                awakeTeleport();
            }

            if (ItemGravityImmunityEnabled)
            {
                awakeGravityImmunity();
            }

            if (MechanicsToPreload != null)
            {
                preloadInAwake();
            }
        }

        protected void preloadInAwake()
        {
            if (ItemGliderEnabled || MechanicsToPreload.Contains(Mechanic.Glider))
            {
                loadGlider();
            }
        }

        /// <summary>
        /// False only while a glider that must be preloaded is still loading.
        /// </summary>
        public bool IsPreloadingDone()
        {
            if (ItemGliderEnabled && MechanicsToPreload.Contains(Mechanic.Glider) && !gliderLoaded)
            {
                return false;
            }

            return true;
        }

        public bool IsReady()
        {
            return IsPreloadingDone();
        }

        private void Start()
        {
            startGraphics();
        }

        /// <summary>
        /// Each cleanup runs only if its item is still enabled, and Freeze stopped is reported at
        /// the end.
        /// </summary>
        private void OnDestroy()
        {
            if (ItemBoosterEnabled)
            {
                onDestroyBooster();
            }

            if (ItemTimeMachineEnabled)
            {
                onDestroyTimeMachine();
            }

            if (ItemRocketLauncherEnabled)
            {
                onDestroyRocketLauncher();
            }

            if (ItemTeleportEnabled)
            {
                onDestroyTeleport();
            }

            if (ItemGliderEnabled)
            {
                onDestroyGlider();
            }

            if (ItemGravityEnabled && ItemGravityImmunityEnabled)
            {
                onDestroyGravityImmunity();
            }

            if (onMechanicStopped != null)
                onMechanicStopped(Mechanic.Freeze);
        }

        public float GetMaxVelocity()
        {
            return configMaxVelocity;
        }

        /// <summary>
        /// Distance in 2D; the z of position is ignored.
        /// </summary>
        public float GetDistanceTo(Vector3 position)
        {
            return Vector2.Distance(this.BikeBody.position, position);
        }

        /// <summary>
        /// The bike side takes the transform's z, so the result keeps only the depth difference of
        /// position.
        /// </summary>
        public Vector3 GetDistanceVectorTo(Vector3 position)
        {
            return position - new Vector3(BikeBody.position.x, BikeBody.position.y, this.transform.position.z);
        }

        /// <summary>
        /// True if the body's position lies inside any of the colliders; an empty argument list
        /// returns false.
        /// </summary>
        public bool OverlapsCollider2D(params Collider2D[] colliders)
        {
            if (colliders.Length == 1)
            {
                return colliders[0].OverlapPoint(BikeBody.position);
            }

            foreach (var collider in colliders)
            {
                if (collider.OverlapPoint(BikeBody.position))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Pausing stops the Update and FixedUpdate logic and pauses particles, glider and
        /// character together.
        /// </summary>
        public void SetPaused(bool paused)
        {
            this.paused = paused;
            setParticlesPaused(paused);
            setPausedGlider(paused);
            Character.SetPaused(paused);
        }

        public void OnLevelGoalReached()
        {
            if (ItemBoosterEnabled)
            {
                onLevelGoalReachedBooster();
            }

            if (Character.ItemJetpackEnabled)
            {
                Character.OnLevelGoalReachedJetpack();
            }
        }

        /// <summary>
        /// Lists item-granted mechanics from the item flags in a fixed order; several flags come
        /// from the character.
        /// </summary>
        public List<Mechanic> GetEnabledItemMechanics()
        {
            var mechanics = new List<Mechanic>();

            if (ItemBoosterEnabled)
                mechanics.Add(Mechanic.Boost);
            if (ItemRocketLauncherEnabled)
                mechanics.Add(Mechanic.Rocket);
            if (ItemForceFieldEnabled)
                mechanics.Add(Mechanic.ForceField);
            if (ItemJumpEnabled)
                mechanics.Add(Mechanic.Jump);
            if (ItemSizeEnabled)
                mechanics.Add(Mechanic.Size);
            if (ItemGliderEnabled)
                mechanics.Add(Mechanic.Glider);
            if (ItemBrakeEnabled)
                mechanics.Add(Mechanic.Brake);
            if (ItemDashEnabled)
                mechanics.Add(Mechanic.Dash);
            if (ItemTeleportEnabled)
                mechanics.Add(Mechanic.Teleport);
            if (ItemBounceEnabled)
                mechanics.Add(Mechanic.Bounce);
            if (Character.ItemJetpackEnabled)
                mechanics.Add(Mechanic.Jetpack);
            if (ItemEjectorEnabled)
                mechanics.Add(Mechanic.Eject);
            if (Character.ItemNoCrashHelmet)
                mechanics.Add(Mechanic.NoCrashHelmet);
            if (ItemMagnetEnabled)
                mechanics.Add(Mechanic.Magnet);
            if (ItemGravityEnabled)
                mechanics.Add(Mechanic.Gravity);
            if (ItemGravityImmunityEnabled)
                mechanics.Add(Mechanic.GravityImmunity);
            if (ItemTimeMachineEnabled)
                mechanics.Add(Mechanic.TimeMachine);
            if (ItemFreezeImmunityEnabled)
                mechanics.Add(Mechanic.FreezeImmunity);
            if (ItemJumpInAirEnabled)
                mechanics.Add(Mechanic.JumpInAir);

            return mechanics;
        }

        /// <summary>
        /// Adds engaged mechanics to the caller's list without duplicates and does not clear it, so
        /// the caller controls resetting it.
        /// </summary>
        public void GetActiveMechanics(List<Mechanic> currentlyActiveMechanics)
        {
            if (isSpeedingUp)
            {
                if (IsTurned)
                    currentlyActiveMechanics.AddIfNotContained(Mechanic.SpeedLeft);
                else
                    currentlyActiveMechanics.AddIfNotContained(Mechanic.SpeedRight);
            }

            if (tiltDirection == -1)
                currentlyActiveMechanics.AddIfNotContained(Mechanic.TiltForward);

            if (tiltDirection == 1)
                currentlyActiveMechanics.AddIfNotContained(Mechanic.TiltBackward);

            if (ItemBrakeEnabled && isBraking)
                currentlyActiveMechanics.AddIfNotContained(Mechanic.Brake);

            if (ItemBoosterEnabled && isBoosting)
                currentlyActiveMechanics.AddIfNotContained(Mechanic.Boost);

            if (ItemForceFieldEnabled && isForceFieldActive)
                currentlyActiveMechanics.AddIfNotContained(Mechanic.ForceField);

            if (ItemSizeEnabled && currentSizeScale != 1f)
                currentlyActiveMechanics.AddIfNotContained(Mechanic.Size);

            if (ItemGliderEnabled && isGliding)
                currentlyActiveMechanics.AddIfNotContained(Mechanic.Glider);

            if (Character.ItemJetpackEnabled && Character.JetpackIsBoosting)
                currentlyActiveMechanics.AddIfNotContained(Mechanic.Jetpack);

            if (Character.ItemNoCrashHelmet)
                currentlyActiveMechanics.AddIfNotContained(Mechanic.NoCrashHelmet);

            if (ItemMagnetEnabled)
                currentlyActiveMechanics.AddIfNotContained(Mechanic.Magnet);

            if (isFrozen)
                currentlyActiveMechanics.AddIfNotContained(Mechanic.Freeze);

            if (ItemBoosterFullAtStart)
                currentlyActiveMechanics.AddIfNotContained(Mechanic.BoosterFullAtStart);

            if (ItemRocketsFullAtStart)
                currentlyActiveMechanics.AddIfNotContained(Mechanic.RocketsFullAtStart);

            if (Character.ItemJetpackFullAtStart)
                currentlyActiveMechanics.AddIfNotContained(Mechanic.JetpackFullAtStart);

            if (ItemTeleportFullAtStart)
                currentlyActiveMechanics.AddIfNotContained(Mechanic.TeleportFullAtStart);
        }

        /// <summary>
        /// Per-frame order: input, sound, particles and trails, then flight, ground and standstill
        /// timers, impact events, and finally each enabled mechanic. The timers update before the
        /// mechanics, so updateJump and updateGlider see this frame's flightDuration.
        /// </summary>
        private void Update()
        {
            if (paused)
                return;

            updateInput();
            updateSound();
            updateParticles();
            updateTrails();

            // flight duration
            if (!IsTouchingGround)
            {
                // lastFlightDuration follows the running flight and keeps its final value after
                // landing.
                flightDuration += Time.deltaTime;
                lastFlightDuration = flightDuration;
            }
            else
            {
                if (flightDuration > 0f)
                {
                    lastFlightDuration = flightDuration;
                }
                flightDuration = 0f;
            }

            // ground duration
            if (IsTouchingGround)
            {
                groundDuration += Time.deltaTime;
                lastGroundDuration = groundDuration;
            }
            else
            {
                if (groundDuration > 0f)
                {
                    lastGroundDuration = groundDuration;
                }
                groundDuration = 0f;
            }

            // standstill
            if (VelocityVectorLocal.x < 0.1f)
            {
                standstillTime += Time.deltaTime;
            }
            else
            {
                standstillTime = 0f;
            }

            updateEvents();

            if (ItemDashEnabled)
            {
                updateDash();
            }

            if (ItemTeleportEnabled)
            {
                updateTeleport();
            }

            // Braking also runs while the rider is off the bike with a jetpack, which
            // fixedUpdateBraking treats as braking.
            if (ItemBrakeEnabled || (Character.ItemJetpackEnabled && !Character.IsConnectedToBike))
            {
                updateBraking();
            }

            if (ItemMagnetEnabled)
            {
                updateMagnet();
            }

            if (ItemBoosterEnabled)
            {
                updateBooster();
            }

            if (ItemJumpEnabled)
            {
                updateJump();
            }

            if (ItemGravityEnabled && ItemGravityImmunityEnabled)
            {
                updateGravityImmunity();
            }

            if (ItemGliderEnabled)
            {
                updateGlider();
            }

            if (ItemRocketLauncherEnabled)
            {
                updateRocketLauncher();
            }

            // Freeze counts down whatever items are set.
            updateFreeze();
        }

        /// <summary>
        /// Physics-step order: rotation quadrant, center of mass, auto-brake, sampling and
        /// back-part rotation, then motor speed, rotation torque and braking before optional
        /// mechanics and stunts. Braking runs after fixedUpdateSpeed so its motor cut overrides the
        /// motor just set.
        /// </summary>
        private void FixedUpdate()
        {
            if (paused)
                return;

            if (ConfigProvider.Config.LiveEdit)
            {
                loadPhysicsConfig();
            }

            fixedUpdateRotationQuadrants();

            // center of mass depends on ground contact
            if (IsTouchingGround)
            {
                // Compared first so the center of mass is only written on a change.
                if (BikeBody.centerOfMass != centerOfMassPos)
                {
                    BikeBody.centerOfMass = centerOfMassPos;
                }
            }
            else if (BikeBody.centerOfMass != centerOfMassInAirPos)
            {
                BikeBody.centerOfMass = centerOfMassInAirPos;
            }

            // auto brake if rolling backwards while speeding up
            if (isSpeedingUp && ItemBrakeEnabled)
            {
                var localVelocity = VelocityVectorLocal;
                // Example: throttle held while rolling back at -3 engages the brake; at -6 it also
                // drops the throttle.
                if (autoBreakVelocityChangeCounter == 0 && localVelocity.x < -0.2f)
                {
                    if (localVelocity.x < -5f)
                    {
                        isSpeedingUp = false;
                    }
                    isBraking = true;
                }
                else
                {
                    autoBreakVelocityChangeCounter = 1;
                }

                if (!IsTouchingGround)
                {
                    autoBreakVelocityChangeCounter = 0;
                }
            }

            // record velocities and forward vectors for averages
            tmpAverageDeltaCountdown -= Time.deltaTime;
            // Samples every 0.02 s of accumulated step time rather than on every step; with a 0.02
            // s fixed step that is one sample per step.
            if (tmpAverageDeltaCountdown <= 0f)
            {
                // Reset to the full interval instead of adding it, so leftover time is dropped.
                tmpAverageDeltaCountdown = AVERAGE_DELTA_TIME;

                if (velocities.Count >= AVERAGE_QUEUE_MAX)
                {
                    velocities.Dequeue();
                }
                velocities.Enqueue(VelocityVector, false);

                if (forwardVectors.Count >= AVERAGE_QUEUE_MAX)
                {
                    forwardVectors.Dequeue();
                }
                forwardVectors.Enqueue(ForwardVector, false);
            }

            // rotate the bike back part towards the back wheel
            float backAngle = Vector2.Angle(BackWheel.transform.localPosition - BikeBack.transform.localPosition, new Vector2(-1f, 0f));
            // Vector2.Angle is unsigned, so the back part tilts by the same amount whichever side
            // of local -x the wheel offset points.
            var backEulerAngles = BikeBack.transform.localEulerAngles;
            backEulerAngles.z = backAngle;
            BikeBack.transform.localEulerAngles = backEulerAngles;

            fixedUpdateSpeed();
            fixedUpdateRotation();
            fixedUpdateBraking();

            if (ItemBoosterEnabled)
            {
                fixedUpdateBooster();
            }

            fixedUpdateStunts();
            fixedUpdateParticles(nextMotorSpeedIncrement, bikeRotationHalf);
            fixedUpdateCrashDetection();

            if (ItemGliderEnabled)
            {
                fixedUpdateGlider();
            }

            if (ItemBounceEnabled)
            {
                fixedUpdateBounce();
            }

            fixedUpdateShrinkWheels();
            fixedUpdateCloudWheels();

            // remember when the bike started rolling back
            if (VelocityVectorLocal.x < 0f && tmpLastVelocityVectorLocal.x >= 0f && Mathf.Abs(VelocityVectorLocal.x) > 0.1f && FlightDuration < 0.1f)
            {
                // Recorded on the step the local forward velocity turns backward beyond 0.1 while
                // on or just off the ground.
                lastRollBackTime = Time.realtimeSinceStartup;
            }

            if (Mathf.Abs(VelocityVectorLocal.x) > 0.2f)
            {
                tmpLastVelocityVectorLocal = VelocityVectorLocal;
            }
        }

        /// <summary>
        /// Each range is tested in turn; 90 and 180 belong to the lower quadrant and 270 to
        /// quadrant 4. Example: z 200 gives quadrant 3 and half 2.
        /// </summary>
        protected void fixedUpdateRotationQuadrants()
        {
            if (transform.eulerAngles.z >= 0 && transform.eulerAngles.z <= 90)
            {
                bikeRotationQuadrant = 1;
                bikeRotationHalf = 1;
            }
            if (transform.eulerAngles.z > 90 && transform.eulerAngles.z <= 180)
            {
                bikeRotationQuadrant = 2;
                bikeRotationHalf = 2;
            }
            if (transform.eulerAngles.z > 180 && transform.eulerAngles.z < 270)
            {
                bikeRotationQuadrant = 3;
                bikeRotationHalf = 2;
            }
            if (transform.eulerAngles.z >= 270 && transform.eulerAngles.z <= 360)
            {
                bikeRotationQuadrant = 4;
                bikeRotationHalf = 1;
            }
        }

        /// <summary>
        /// Decides whether to accelerate, updates motorSpeed, and enables the joint motor only when
        /// that would drive the wheel faster than it already turns.
        /// </summary>
        protected void fixedUpdateSpeed()
        {
            var dirVec = (Vector2)transform.TransformVector(new Vector3(1f, 0f, 0f));
            // Facing is against travel when adding the facing vector shrinks the velocity;
            // velocity (-5, 0) with facing (1, 0) gives 4, less than 5.
            lookingDirectionIsOppositeToVelocity = (VelocityVector + dirVec).magnitude < VelocityVector.magnitude;
            var reactToSpeedIncrease = lookingDirectionIsOppositeToVelocity || Velocity < configMaxVelocity;

            // if max speed not reached, apply speed up if button pressed
            if (IsTouchingGround && (isSpeedingUp || isBoosting) && reactToSpeedIncrease)
            {
                nextMotorSpeedIncrement = configMotorSpeedIncrement;
            }
            else // if max speed reached or button has been released decrease speed
            {
                nextMotorSpeedIncrement = configMotorSpeedIncrement * -2f;
            }

            // When world bounces we override our current motor speed to the one from the world.
            if (Velocity < configMaxVelocity && BackWheelBody.angularVelocity * TurnMultiplier < -motorSpeed)
            {
                // Forward means negative wheel angular velocity, mirrored when turned; if the
                // wheel already spins forward faster than motorSpeed, motorSpeed jumps up to match
                // it.
                motorSpeed = -BackWheelBody.angularVelocity * TurnMultiplier;
            }

            // Clamp speed in valid range (can be negative to slow down again!)
            motorSpeed = Mathf.Clamp(motorSpeed + nextMotorSpeedIncrement, 0, configMaxMotorSpeed);

            // disable by default
            BackWheelJoint.useMotor = false;

            // If increasing the speed (forwards)
            if (nextMotorSpeedIncrement > 0f)
            {
                // Only if resulting speed is lower
                if (reactToSpeedIncrease && -motorSpeed < BackWheelBody.angularVelocity)
                {
                    // Example: motorSpeed 500 facing right sets the joint speed to -500; turned it
                    // becomes 500.
                    BackWheelJoint.useMotor = true;
                    var forwardMotor = BackWheelJoint.motor;
                    forwardMotor.motorSpeed = -motorSpeed * TurnMultiplier; // motor force
                    forwardMotor.maxMotorTorque = configMaxMotorTorque; // torque
                    BackWheelJoint.motor = forwardMotor;

                    // Speed up on ground slopes
                    if (BackWheelGroundTouchTrigger.IsTouching &&
                        nextMotorSpeedIncrement > 0f &&
                        nextNormalizedInputTorque != 0f && // torque pressed
                        bikeRotationHalf == 1 && // slopes
                        Velocity < 40f
                        )
                    {
                        // additional torque for low speed
                        Vector3 downDirection = this.transform.TransformVector(new Vector3(0f, -1f, 0f)).normalized;
                        Vector2 downDirection2D = new Vector2(downDirection.x, downDirection.y);
                        var backWheelForcePos = BackWheel.transform.TransformPoint(Vector3.zero);
                        var backWheelForcePos2D = new Vector2(backWheelForcePos.x, backWheelForcePos.y);

                        // Extra downward push on the back wheel while tilting on an upright slope
                        // below speed 40.
                        BackWheelBody.AddForceAtPosition(downDirection2D * ConfigProvider.Config.BikeBackWheelDownForceOnSlopes, backWheelForcePos2D);

                        // Slopes between 30 and 90 degrees (or -90 to -30 when turned) also switch
                        // to the slope torque limit.
                        if ((SlopeInDegrees > 30 && SlopeInDegrees < 90f) || (IsTurned && SlopeInDegrees > -90f && SlopeInDegrees < -30f))
                        {
                            forwardMotor.maxMotorTorque = configMaxMotorTorqueOnSlopes; // torque
                            BackWheelJoint.motor = forwardMotor;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Torque multipliers while gliding: tilting forward keeps 15% and backward 50%.
        /// </summary>
        protected float configGlidingRotationFactorForward = 0.15f;
        protected float configGlidingRotationFactorBackward = 0.5f;

        /// <summary>
        /// Turns tilt input into torque, scaled by gliding and size, with heavy angular drag in the
        /// air while no tilt is held. Roll-over protection pushes the front down when only the back
        /// wheel touches, the player is not tilting backward and the ground under the front wheel
        /// lies more than 30 degrees off the wheelbase.
        /// </summary>
        protected void fixedUpdateRotation()
        {
            // control rotation (torque)
            var torque = nextNormalizedInputTorque * configTorqueForce;

            if (isGliding)
            {
                var orientationNormalized = nextNormalizedInputTorqueTurnIndependent();
                if (orientationNormalized < 0f)
                {
                    torque *= configGlidingRotationFactorForward;
                }
                else
                {
                    torque *= configGlidingRotationFactorBackward;
                }
            }

            if (!IsTouchingGround && torque == 0f)
            {
                // Angular drag of 120 damps spinning in the air once tilt is released.
                BikeBody.angularDrag = 120f; 
            }
            else
                BikeBody.angularDrag = ConfigProvider.Config.BikeAngularDrag;

            // Roll-over protection
            if (RollOverProtection && !Crashed && !isGliding)
            {
                if (nextNormalizedInputTorqueTurnIndependent() <= 0f && !IsFrontTouchingGround && IsBackTouchingGround)
                {
                    if (Physics2D.RaycastNonAlloc(FrontWheelBody.position, Vector2.down, tmpRotationRayCastHits, 3f, GroundRayCastLayers) > 0)
                    {
                        var groundHit = tmpRotationRayCastHits[0].point;
                        // Angle between the wheelbase and the line from the back wheel to the
                        // ground hit below the front wheel; above 30 the spin is stopped and the
                        // front pushed down, and above 100 a corrective torque is added too.
                        float endAngle = Vector2.Angle(FrontWheelBody.position - BackWheelBody.position, groundHit - BackWheelBody.position);
                        if (endAngle > 30f)
                        {
                            BikeBody.angularVelocity = 0f;
                            if (endAngle > 100f)
                            {
                                BikeBody.AddTorque(IsTurned ? 5000 : -5000);
                            }
                            BikeBody.AddForceAtPosition((transform.TransformDirection(Vector3.down) * 1000f), FrontWheelBody.position);
                        }
                    }
                }
            }

            // apply torque
            if (Mathf.Abs(torque) > 0f)
            {
                // Scaled by size, so a half-size bike gets half the torque.
                torque *= currentSizeScale;
                if (Mathf.Abs(torque) > 0.001f)
                {
                    BikeBody.AddTorque(torque);
                }
                // add some automatic turning if bike is in the air.
                if (!IsTouchingGround && !Crashed && !isGliding && ConfigProvider.Config.BikeMoveRotation > 0f)
                {
                    // Example: BikeMoveRotation 90, timescale 1, full size and a 0.02 s step turn
                    // the body 1.8 degrees per step in the torque's direction.
                    float addAngle = ConfigProvider.Config.BikeMoveRotation / ConfigProvider.Config.PhysicsTimescale;
                    addAngle *= currentSizeScale;
                    addAngle *= (torque > 0 ? 1 : -1);
                    BikeBody.MoveRotation(BikeBody.rotation + addAngle * Time.fixedDeltaTime);
                }
            }
        }

        /// <summary>
        /// The crash comes from the character's game-over flag; it is latched and the rider is
        /// thrown off without auto reconnect.
        /// </summary>
        protected void fixedUpdateCrashDetection()
        {
            if (!Crashed && Character.GameOverTriggered)
            {
                Crashed = true;
                StopAllInput();

                DisconnectCharacterFromBike(addImpulse: true, enableAutoReconnect: false);
            }
        }

        /// <summary>
        /// Does nothing if the rider is already off; trigger handling stays off until
        /// ConnectCharacterToBike.
        /// </summary>
        public void DisconnectCharacterFromBike(bool addImpulse = true, bool enableAutoReconnect = false)
        {
            if (Character.IsConnectedToBike)
            {
                Character.DisconnectFromBike(addImpulse, enableAutoReconnect);
                HandleTriggers = false;
                StopAllInput();
            }
        }

        public void ConnectCharacterToBike()
        {
            if (!Character.IsConnectedToBike)
            {
                Character.ConnectToBike();
                HandleTriggers = true;
                StopAllInput();
            }
        }

        /// <summary>
        /// Empties all averaging history, so averages fall back to the current vectors until new
        /// samples arrive; resetting the countdown makes the next FixedUpdate record a sample at
        /// once.
        /// </summary>
        public void ClearAverageMemories()
        {
            velocities.Clear();
            forwardVectors.Clear();
            tmpAverageDeltaCountdown = 0f;
            Character.ClearAverageMemories();
        }
    }
}
