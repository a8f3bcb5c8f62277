/*
 * Keeps per-bike state for a fixed set of mechanics as pairs of flags: one says a mechanic is
 * enabled, the other says it is currently active. Callers change them by Mechanic value through
 * SetMechanicEnabled, SetMechanicActive or MatchMechanicsToItems. Most cases are plain flag
 * writes, but the booster and glider go to helpers that also drive visuals and throw if activated
 * before being enabled. The glider is spawned lazily by a coroutine on a caller-supplied
 * MonoBehaviour, and the requested active state is remembered so it can be applied once loading
 * finishes.
 */
using Zenvelin.Helpers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Base for bike components; BikeGhost derives from it and reuses these flags, the wheel
    /// objects and the glider handling.
    /// </summary>
    public class BikeBase : MonoBehaviour
    {
        /// <summary>
        /// Enabled flags are written by SetMechanicEnabled and read by GetEnabledMechanics;
        /// NonSerialized keeps them out of Unity serialization, so every instance starts with all
        /// of them false.
        /// </summary>
        [NonSerialized] public bool BoosterIsEnabled;
        [NonSerialized] public bool RocketLauncherIsEnabled;
        [NonSerialized] public bool ForceFieldIsEnabled;
        [NonSerialized] public bool JumpIsEnabled;
        [NonSerialized] public bool SizeIsEnabled;
        [NonSerialized] public bool GliderIsEnabled;
        [NonSerialized] public bool BrakeIsEnabled;
        [NonSerialized] public bool DashIsEnabled;
        [NonSerialized] public bool TeleportIsEnabled;
        [NonSerialized] public bool BounceIsEnabled;
        [NonSerialized] public bool JetpackIsEnabled;
        [NonSerialized] public bool EjectorIsEnabled;
        [NonSerialized] public bool NoCrashHelmetIsEnabled;
        [NonSerialized] public bool MagnetIsEnabled;
        [NonSerialized] public bool GravityWellIsEnabled;
        [NonSerialized] public bool GravityWellImmunityIsEnabled;
        [NonSerialized] public bool TimeMachineIsEnabled;
        [NonSerialized] public bool FreezeImmunityIsEnabled;
        [NonSerialized] public bool JumpInAirIsEnabled;

        /// <summary>
        /// A mechanic is expected to be enabled before it is active, but only the booster and
        /// glider setters enforce this with an exception; the other active flags are written
        /// directly.
        /// </summary>
        [NonSerialized] public bool BoosterIsActive;
        [NonSerialized] public bool RocketLauncherIsActive;
        [NonSerialized] public bool ForceFieldIsActive;
        [NonSerialized] public bool JumpIsActive;
        [NonSerialized] public bool SizeIsActive;
        [NonSerialized] public bool GliderIsActive;
        [NonSerialized] public bool BrakeIsActive;
        [NonSerialized] public bool DashIsActive;
        [NonSerialized] public bool TeleportIsActive;
        [NonSerialized] public bool BounceIsActive;
        [NonSerialized] public bool JetpackIsActive;
        [NonSerialized] public bool EjectorIsActive;
        [NonSerialized] public bool NoCrashHelmetIsActive;
        [NonSerialized] public bool MagnetIsActive;
        [NonSerialized] public bool GravityWellIsActive;
        [NonSerialized] public bool GravityWellImmunityIsActive;
        [NonSerialized] public bool TimeMachineIsActive;
        [NonSerialized] public bool FreezeImmunityIsActive;
        [NonSerialized] public bool JumpInAirIsActive;

        /// <summary>
        /// Wheel objects that BikeGhost rotates on every Update.
        /// </summary>
        public GameObject FrontWheel;
        public GameObject BackWheel;

        public ParticleSystem BoosterParticleSystem;
        public ParticleSystem ExhaustParticleSystem;

        public Transform GliderSpawnLocation;

        /// <summary>
        /// Disabling always forces the booster inactive, which also stops its particles. Enabling
        /// applies the requested active state at once, so boosterSetEnabled(true) leaves it enabled
        /// but inactive.
        /// </summary>
        protected void boosterSetEnabled(bool enable, bool active=false)
        {
            BoosterIsEnabled = enable;
            if (enable)
            {
                boosterSetActive(active);
            }
            else
            {
                boosterSetActive(false);
            }
        }

        protected void boosterSetActive(bool active)
        {
            // Keeps the rule that an active booster is enabled; deactivating is allowed in any
            // state.
            if (!BoosterIsEnabled && active)
            {
                throw new Exception("Booster activated without being enabled!");
            }

            BoosterIsActive = active;
            if (active)
            {
                UtilsParticles.StartParticleEmission(BoosterParticleSystem);
            }
            else
            {
                UtilsParticles.StopParticleEmission(BoosterParticleSystem);
            }
        }

        /// <summary>
        /// The single spawned glider, or null. It can exist while still loading, so GliderIsLoaded,
        /// not a null check, decides whether it may be shown.
        /// </summary>
        protected Glider gliderCurrentInstance;
        /// <summary>
        /// Active state to apply when a pending load completes. Each activation request and each
        /// preload overwrites it, so the last request before loading ends wins.
        /// </summary>
        protected bool gliderActiveAfterLoad;

        public bool GliderIsLoaded => gliderCurrentInstance != null && gliderCurrentInstance.IsLoaded;

        /// <summary>
        /// Disabling first deactivates, which hides a loaded glider or changes the remembered state
        /// of one still loading, and then despawns the glider only if it is loaded.
        /// </summary>
        protected void gliderSetEnabled(MonoBehaviour coroutineRunner, bool enable, bool active = false)
        {
            GliderIsEnabled = enable;
            if (enable)
            {
                gliderSetActive(coroutineRunner, active);
            }
            else
            {
                gliderSetActive(coroutineRunner, false);
                if (GliderIsLoaded)
                {
                    // The field is cleared before Despawn so that GliderIsLoaded already reads
                    // false while despawning.
                    Glider currentInstance = gliderCurrentInstance;
                    gliderCurrentInstance = null;
                    Glider.Despawn(currentInstance);
                }
            }
        }

        /// <summary>
        /// Spawns the glider ahead of use without enabling it. The coroutine runs on
        /// coroutineRunner, so it stops if that object is disabled or destroyed. If the glider is
        /// already loaded, only the remembered state changes and nothing is applied now.
        /// </summary>
        public void GliderPreload(MonoBehaviour coroutineRunner, bool activeAfterLoad = false)
        {
            gliderActiveAfterLoad = activeAfterLoad;
            if (!GliderIsLoaded)
            {
                coroutineRunner.StartCoroutine(gliderLoad(coroutineRunner, true));
            }
        }

        protected void gliderSetActive(MonoBehaviour coroutineRunner, bool active)
        {
            if (!GliderIsEnabled && active)
            {
                throw new Exception("Glider activated without being enabled!");
            }

            GliderIsActive = active;
            // Also stored as the after-load state, because a load started earlier reads this value
            // when it finishes; deactivating during a load therefore keeps the glider hidden.
            gliderActiveAfterLoad = active;
            
            if (!GliderIsLoaded)
            {
                // Only an activation triggers loading; deactivating an unloaded glider needs
                // nothing further.
                if (active)
                {
                    coroutineRunner.StartCoroutine(gliderLoad(coroutineRunner, false));
                }
            }
            else
            {
                gliderSetActiveImmediately(active);
            }
        }

        protected IEnumerator gliderLoad(MonoBehaviour coroutineRunner, bool preload)
        {
            // Spawns only when no instance exists, so a second load started while the first is
            // pending waits on the same instance instead of spawning another.
            if(!GliderIsLoaded && gliderCurrentInstance == null)
            {
                gliderCurrentInstance = Glider.Spawn(GliderSpawnLocation, coroutineRunner, preload);
            }

            // Polls once per frame until Glider reports that it is loaded.
            while(GliderIsLoaded == false)
            {
                yield return null;
            }

            // Set the correct active state after the load process is done.
            gliderSetActiveImmediately(gliderActiveAfterLoad);
        }

        /// <summary>
        /// Requires gliderCurrentInstance to be non-null; callers reach this only after
        /// GliderIsLoaded is true.
        /// </summary>
        protected void gliderSetActiveImmediately(bool active)
        {
            gliderCurrentInstance.gameObject.SetActive(active);

            if (active)
            {
                // The object is activated first, so it is already active when StartFlying is
                // called.
                gliderCurrentInstance.StartFlying();
            }
            else
            {
                gliderCurrentInstance.StopFlying();
            }
        }

        /// <summary>
        /// Builds a new list in the fixed order of the checks below, with each Mechanic at most
        /// once; an empty list means nothing is enabled.
        /// </summary>
        public List<Mechanic> GetEnabledMechanics()
        {
            var enabled = new List<Mechanic>();
            if (BoosterIsEnabled)
                enabled.Add(Mechanic.Boost);
            if (RocketLauncherIsEnabled)
                enabled.Add(Mechanic.Rocket);
            if (ForceFieldIsEnabled)
                enabled.Add(Mechanic.ForceField);
            if(JumpIsEnabled)
                enabled.Add(Mechanic.Jump);
            if (SizeIsEnabled)
                enabled.Add(Mechanic.Size);
            if (GliderIsEnabled)
                enabled.Add(Mechanic.Glider);
            if (BrakeIsEnabled)
                enabled.Add(Mechanic.Brake);
            if (DashIsEnabled)
                enabled.Add(Mechanic.Dash);
            if (TeleportIsEnabled)
                enabled.Add(Mechanic.Teleport);
            if (BounceIsEnabled)
                enabled.Add(Mechanic.Bounce);
            if (JetpackIsEnabled)
                enabled.Add(Mechanic.Jetpack);
            if (EjectorIsEnabled)
                enabled.Add(Mechanic.Eject);
            if (NoCrashHelmetIsEnabled)
                enabled.Add(Mechanic.NoCrashHelmet);
            if (MagnetIsEnabled)
                enabled.Add(Mechanic.Magnet);
            if (GravityWellIsEnabled)
                enabled.Add(Mechanic.Gravity);
            if (GravityWellImmunityIsEnabled)
                enabled.Add(Mechanic.GravityImmunity);
            if (TimeMachineIsEnabled)
                enabled.Add(Mechanic.TimeMachine);
            if (FreezeImmunityIsEnabled)
                enabled.Add(Mechanic.FreezeImmunity);
            if (JumpInAirIsEnabled)
                enabled.Add(Mechanic.JumpInAir);
            return enabled;
        }

        /// <summary>
        /// Same order and shape as GetEnabledMechanics, but read from the active flags.
        /// </summary>
        public List<Mechanic> GetActiveMechanics()
        {
            var active = new List<Mechanic>();
            if (BoosterIsActive)
                active.Add(Mechanic.Boost);
            if (RocketLauncherIsActive)
                active.Add(Mechanic.Rocket);
            if (ForceFieldIsActive)
                active.Add(Mechanic.ForceField);
            if (JumpIsActive)
                active.Add(Mechanic.Jump);
            if (SizeIsActive)
                active.Add(Mechanic.Size);
            if (GliderIsActive)
                active.Add(Mechanic.Glider);
            if (BrakeIsActive)
                active.Add(Mechanic.Brake);
            if (DashIsActive)
                active.Add(Mechanic.Dash);
            if (TeleportIsActive)
                active.Add(Mechanic.Teleport);
            if (BounceIsActive)
                active.Add(Mechanic.Bounce);
            if (JetpackIsActive)
                active.Add(Mechanic.Jetpack);
            if (EjectorIsActive)
                active.Add(Mechanic.Eject);
            if (NoCrashHelmetIsActive)
                active.Add(Mechanic.NoCrashHelmet);
            if (MagnetIsActive)
                active.Add(Mechanic.Magnet);
            if (GravityWellIsActive)
                active.Add(Mechanic.Gravity);
            if (GravityWellImmunityIsActive)
                active.Add(Mechanic.GravityImmunity);
            if (TimeMachineIsActive)
                active.Add(Mechanic.TimeMachine);
            if (FreezeImmunityIsActive)
                active.Add(Mechanic.FreezeImmunity);
            if (JumpInAirIsActive)
                active.Add(Mechanic.JumpInAir);
            return active;
        }

        /// <summary>
        /// Makes the enabled set equal the items' mechanics and leaves mechanics present on both
        /// sides untouched, keeping their active state. An empty item list disables everything.
        /// Example: enabled {Boost, Jump} and items {Jump, Glider} disables Boost, enables Glider
        /// with the given active state, and keeps Jump as it is.
        /// </summary>
        public void MatchMechanicsToItems(MonoBehaviour coroutineRunner, List<Item> itemsToMatch, bool activate)
        {
            var enabled = GetEnabledMechanics();
            var itemMechanics = itemsToMatch.Select(item => item.Mechanic).ToList();

            foreach (var mechanic  in enabled)
            {
                if (!itemMechanics.Contains(mechanic))
                {
                    SetMechanicEnabled(coroutineRunner, mechanic, false);
                }
            }

            // Checked against the snapshot taken before the first loop, so a mechanic listed twice
            // in the items is enabled twice with the same arguments.
            foreach (var mechanic  in itemMechanics)
            {
                if (!enabled.Contains(mechanic))
                {
                    SetMechanicEnabled(coroutineRunner, mechanic, true, activate);
                }
            }
        }

        /// <summary>
        /// Only Boost and Glider use active and coroutineRunner; the other cases write the enabled
        /// flag alone and leave their active flag as it is.
        /// </summary>
        public void SetMechanicEnabled(MonoBehaviour coroutineRunner, Mechanic mechanic, bool enabled, bool active=false)
        {
            switch (mechanic)
            {
                case Mechanic.Boost:
                    boosterSetEnabled(enabled, active);
                    break;
                case Mechanic.Rocket:
                    RocketLauncherIsEnabled = enabled;
                    break;
                case Mechanic.ForceField:
                    ForceFieldIsEnabled = enabled;
                    break;
                case Mechanic.Jump:
                    JumpIsEnabled = enabled;
                    break;
                case Mechanic.Size:
                    SizeIsEnabled = enabled;
                    break;
                case Mechanic.Glider:
                    gliderSetEnabled(coroutineRunner, enabled, active);
                    break;
                case Mechanic.Brake:
                    BrakeIsEnabled = enabled;
                    break;
                case Mechanic.Dash:
                    DashIsEnabled = enabled;
                    break;
                case Mechanic.Teleport:
                    TeleportIsEnabled = enabled;
                    break;
                case Mechanic.Bounce:
                    BounceIsEnabled = enabled;
                    break;
                case Mechanic.Jetpack:
                    JetpackIsEnabled = enabled;
                    break;
                case Mechanic.Eject:
                    EjectorIsEnabled = enabled;
                    break;
                case Mechanic.NoCrashHelmet:
                    NoCrashHelmetIsEnabled = enabled;
                    break;
                case Mechanic.Magnet:
                    MagnetIsEnabled = enabled;
                    break;
                case Mechanic.Gravity:
                    GravityWellIsEnabled = enabled;
                    break;
                case Mechanic.GravityImmunity:
                    GravityWellImmunityIsEnabled = enabled;
                    break;
                case Mechanic.TimeMachine:
                    TimeMachineIsEnabled = enabled;
                    break;
                case Mechanic.FreezeImmunity:
                    FreezeImmunityIsEnabled = enabled;
                    break;
                case Mechanic.JumpInAir:
                    JumpInAirIsEnabled = enabled;
                    break;
                // Values without a flag here, such as SpeedLeft and SpeedRight that BikeGhost
                // checks, change nothing.
                default:
                    break;
            }
        }

        /// <summary>
        /// Boost and Glider throw when activated while disabled; the other cases set the flag
        /// without checking enablement. coroutineRunner matters only for Glider, which may start a
        /// load.
        /// </summary>
        public void SetMechanicActive(MonoBehaviour coroutineRunner, Mechanic mechanic, bool active)
        {
            switch (mechanic)
            {
                case Mechanic.Boost:
                    boosterSetActive(active);
                    break;
                case Mechanic.Rocket:
                    RocketLauncherIsActive = active;
                    break;
                case Mechanic.ForceField:
                    ForceFieldIsActive = active;
                    break;
                case Mechanic.Jump:
                    JumpIsActive = active;
                    break;
                case Mechanic.Size:
                    SizeIsActive = active;
                    break;
                case Mechanic.Glider:
                    gliderSetActive(coroutineRunner, active);
                    break;
                case Mechanic.Brake:
                    BrakeIsActive = active;
                    break;
                case Mechanic.Dash:
                    DashIsActive = active;
                    break;
                case Mechanic.Teleport:
                    TeleportIsActive = active;
                    break;
                case Mechanic.Bounce:
                    BounceIsActive = active;
                    break;
                case Mechanic.Jetpack:
                    JetpackIsActive = active;
                    break;
                case Mechanic.Eject:
                    EjectorIsActive = active;
                    break;
                case Mechanic.NoCrashHelmet:
                    NoCrashHelmetIsActive = active;
                    break;
                case Mechanic.Magnet:
                    MagnetIsActive = active;
                    break;
                case Mechanic.Gravity:
                    GravityWellIsActive = active;
                    break;
                case Mechanic.GravityImmunity:
                    GravityWellImmunityIsActive = active;
                    break;
                case Mechanic.TimeMachine:
                    TimeMachineIsActive = active;
                    break;
                case Mechanic.FreezeImmunity:
                    FreezeImmunityIsActive = active;
                    break;
                case Mechanic.JumpInAir:
                    JumpInAirIsActive = active;
                    break;
                default:
                    break;
            }
        }
    }
}
