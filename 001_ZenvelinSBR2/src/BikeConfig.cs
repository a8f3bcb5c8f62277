/*
 * Holds the bike's tuning values as plain public fields with defaults. The class is
 * [Serializable], so Unity can save the fields and show them for editing wherever a BikeConfig is
 * embedded. Nothing in the class reads or checks the values: any range limits must be enforced by
 * the code that uses them.
 */
using System;
using UnityEngine;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// The bike's tuning values, held by ConfigProvider. Forces, torques, gravity and drag are
    /// divided by PhysicsTimescale where Bike applies them.
    /// </summary>
    [Serializable]
    public class BikeConfig
    {
        /// <summary>
        /// Header only groups the fields below in the Unity inspector and has no effect at runtime;
        /// the same holds for every Header in this class.
        /// </summary>
        [Header("Physics")]
        public float PhysicsTimescale = 1f;
        public float BikeGravityScale = 1f;
        public float BikeAngularDrag = 0.5f;
        public float BikeBodyMass = 1f;
        public float BikeWheelMass = 0.25f;
        /// <summary>Extra air rotation in degrees per second; 0 turns it off.</summary>
        public float BikeMoveRotation = 0f;

        [Header("Drive")]
        public float BikeMaxMotorSpeed = 2000f;
        public float BikeMotorSpeedIncrement = 60f;
        public float BikeMaxMotorTorque = 60f;
        public float BikeMaxMotorTorqueOnSlopes = 90f;
        public float BikeBackWheelDownForceOnSlopes = 5f;
        public float BikeMaxVelocity = 25f;
        public float BikeMaxVelocityWithBoostMultiplier = 1.5f;
        public float BikeTorqueForce = 30f;
        public float BikeJumpForce = 10f;
        public float BikeJumpForceInAirMultiplier = 0.8f;
        public float BrakeForce = 20f;
        public float BrakeForceAttackDuration = 0.5f;

        [Header("Booster")]
        public float BoosterDuration = 4f;
        public float BoosterForce = 30f;
        public float BoosterForceWithGliderRatio = 0.5f;
        public float BoosterImpulseForce = 5f;
        public float BoosterImpulseCooldownTime = 1f;
        public float BoostRewardForWheely = 0.1f;
        public float BoostRewardForFrontflip = 0.25f;
        public float BoostRewardForBackflip = 0.25f;

        [Header("Jetpack")]
        public float JetpackRewardForWheely = 0.1f;
        public float JetpackRewardForFrontflip = 0.25f;
        public float JetpackRewardForBackflip = 0.25f;

        [Header("Items")]
        public float BounceForce = 5f;
        public float BounceMinSpeed = 5f;
        public float BounceMaxSpeed = 25f;
        public float DashChargeTime = 1f;
        public float DashCooldownTime = 2f;
        public float DashMaxImpulse = 20f;
        public float EjectorForce = 15f;
        public Vector2 GliderForce = new Vector2(20f, 30f);
        public float GliderMaxSpeed = 20f;
        public float GravityImmunityDuration = 3f;
        public float MagnetRadius = 3f;
        /// <summary>
        /// Counts are stored as int, unlike the float tuning values around them.
        /// </summary>
        public int MaxNumberOfRockets = 3;
        public int MaxNumberOfTeleports = 3;
        public float TeleportDistance = 8f;
        public float TeleportRechargeTime = 3f;
        public float TeleportCooldownRatio = 0.5f;

        /// <summary>
        /// A plain flag; nothing in this class reads it.
        /// </summary>
        [Header("Editor")]
        public bool LiveEdit = false;
    }
}
