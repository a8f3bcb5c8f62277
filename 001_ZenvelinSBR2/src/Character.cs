/*
 * Simulates the rider as jointed Rigidbody2D parts tied to the bike. Awake gathers the bodies,
 * sizes the torso velocity queue and sets up the item visuals and jetpack gauge. Start records
 * each body's pose relative to the bike body; ConnectToBike and auto-reconnect rebuild the riding
 * pose from those offsets. FixedUpdate samples torso velocity, applies tilt torque while riding,
 * and, off the bike, burns jetpack fuel and checks whether the torso is back on the seat. The same
 * state feeds checkpoints, rewind records, pausing and the camera, which follows the bike while
 * riding and the torso otherwise.
 */
using System;
using System.Collections.Generic;
using Zenvelin.Helpers;
using UnityEngine;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// The rider: a set of bodies held to the bike by joints. It leans with the tilt input, ends the
    /// race when its head hits the ground (unless it wears the no-crash helmet), can leave the bike
    /// (crash, ejector, jetpack) and come back, flies with the jetpack, and is what the camera
    /// follows (bike while riding, torso when off the bike).
    /// </summary>
    public class Character : MonoBehaviour, IRewindable, ICameraman2DObject
    {
        /// <summary>
        /// The item flags are not serialized and must be set from code before Awake. Awake reads
        /// them to show the helmet and jetpack and to create the gauge; OnHeadHit reads
        /// ItemNoCrashHelmet again on every hit.
        /// </summary>
        [NonSerialized] public bool ItemJetpackEnabled = false;
        [NonSerialized] public bool ItemJetpackFullAtStart = false;
        [NonSerialized] public bool ItemNoCrashHelmet = false;

        /// <summary>
        /// Must be assigned: Awake reads it to size the velocity queue.
        /// </summary>
        public CameramanConfig CameramanConfig;
        public Rigidbody2D TorsoBody;
        /// <summary>All rider bodies; taken from the children when left empty.</summary>
        public Rigidbody2D[] Bodies = new Rigidbody2D[0];
        /// <summary>The joints that hold the rider on the bike; off while disconnected.</summary>
        public Joint2D[] BikeJoints = new Joint2D[0];
        /// <summary>
        /// A head contact ends the race only if the other collider's layer is in this mask.
        /// </summary>
        public LayerMask GroundLayers;
        public Renderer[] Renderers = new Renderer[0];
        public GameObject Helmet;
        public GameObject Jetpack;
        public ParticleSystem JetpackParticles;

        [Header("Forces")]
        public float TiltTorque = 5f;
        /// <summary>
        /// Impulse along the torso's own up direction, given when leaving the bike with addImpulse
        /// set.
        /// </summary>
        public float DisconnectImpulse = 3f;
        /// <summary>
        /// The torso must come within this distance of its seat. The check only runs after
        /// AutoReconnectMinTime seconds off the bike.
        /// </summary>
        public float AutoReconnectDistance = 0.5f;
        public float AutoReconnectMinTime = 0.5f;
        public float JetpackForce = 40f;
        /// <summary>
        /// Seconds of continuous boosting that empty a full tank.
        /// </summary>
        public float JetpackDuration = 3f;

        protected Bike bike;
        protected bool isConnectedToBike = true;
        protected bool gameOverTriggered = false;
        protected bool autoReconnect = false;
        protected float disconnectedTime = 0f;
        /// <summary>
        /// Holds -1 while tilting forward, +1 while tilting backward and 0 with no tilt.
        /// </summary>
        protected int tiltDirection = 0;
        protected bool paused = false;
        protected bool gameIsWaitingOrRacing = false;

        /// <summary>
        /// Fuel runs from 0 to 1, where 1 is a full tank.
        /// </summary>
        protected float jetpackFuel = 0f;
        /// <summary>
        /// Set on the first press with fuel. ConnectToBike clears it, along with the held input.
        /// </summary>
        protected bool jetpackIsActive = false;
        protected bool jetpackInput = false;
        protected bool jetpackGoalReached = false;
        protected BoosterCanvas jetpackCanvas;

        // The bodies' poses relative to the bike, taken in Awake; ConnectToBike puts them back.
        protected Vector2[] localPositions;
        protected float[] localRotations;
        /// <summary>
        /// Filled only while paused and read back on unpause.
        /// </summary>
        protected Vector2[] pausedVelocities;
        protected float[] pausedAngularVelocities;

        /// <summary>
        /// Torso velocity samples, one per Bike.AVERAGE_DELTA_TIME, used for the camera while off
        /// the bike.
        /// </summary>
        protected Vector2AverageQueue velocities;
        protected float averageCountdown = 0f;

        protected MaterialPropertyBlock propertyBlock;

        /// <summary>
        /// Found lazily: first through the BikeAndCharacter root, then among the parent's children.
        /// A null result is searched again on the next access.
        /// </summary>
        public Bike Bike
        {
            get
            {
                if (bike == null)
                {
                    var root = GetComponentInParent<BikeAndCharacter>();
                    bike = root != null ? root.Bike : null;
                    if (bike == null && transform.parent != null)
                        bike = transform.parent.GetComponentInChildren<Bike>(true);
                }
                return bike;
            }
        }

        public bool IsConnectedToBike => isConnectedToBike;
        public bool GameOverTriggered => gameOverTriggered;
        public bool JetpackIsActive => ItemJetpackEnabled && jetpackIsActive;
        /// <summary>
        /// Boosting needs all of: the item enabled, the jetpack active, input held, fuel left and
        /// the goal not reached.
        /// </summary>
        public bool JetpackIsBoosting => JetpackIsActive && jetpackInput && jetpackFuel > 0f && !jetpackGoalReached;

        protected void Awake()
        {
            if (Bodies == null || Bodies.Length == 0)
                Bodies = GetComponentsInChildren<Rigidbody2D>(true);
            // Without an explicit torso, the first body stands in for it.
            if (TorsoBody == null && Bodies.Length > 0)
                TorsoBody = Bodies[0];
            if (Renderers == null || Renderers.Length == 0)
                Renderers = GetComponentsInChildren<Renderer>(true);

            // The queue spans the longer of the two camera averaging windows. For example, windows
            // of 0.5 s and 1 s with a 0.1 s interval give 10 slots; the result is never below 1.
            int queueCount = Mathf.Max(1, Mathf.RoundToInt(Mathf.Max(CameramanConfig.PositionVelocityAvgSec, CameramanConfig.FocusVelocityAvgSec) / Bike.AVERAGE_DELTA_TIME));
            velocities = new Vector2AverageQueue(queueCount);

            // Only takes effect if the flag was set before Awake.
            if (ItemJetpackFullAtStart)
                jetpackFuel = 1f;
            if (Helmet != null)
                Helmet.SetActive(ItemNoCrashHelmet);
            if (Jetpack != null)
                Jetpack.SetActive(ItemJetpackEnabled);
            if (ItemJetpackEnabled)
            {
                // The gauge is a separate object, not a child, so OnDestroy must destroy it.
                var prefab = Resources.Load<GameObject>("Prefabs/JetpackCanvas");
                if (prefab != null)
                {
                    // The copy starts inactive; updateJetpackCanvas decides when to show it.
                    prefab.SetActive(false);
                    jetpackCanvas = Instantiate(prefab).GetComponent<BoosterCanvas>();
                }
            }
        }

        protected void Start()
        {
            // This runs in Start, after every Awake has run. Until it runs, localPositions is
            // null, and ConnectToBike and auto-reconnect skip the pose.
            memorizePose();
        }

        protected void OnDestroy()
        {
            if (jetpackCanvas != null)
                Destroy(jetpackCanvas.gameObject);
        }

        protected void memorizePose()
        {
            // Without a bike the pose arrays stay null.
            if (Bike == null)
                return;
            var bikeBody = Bike.BikeBody;
            localPositions = new Vector2[Bodies.Length];
            localRotations = new float[Bodies.Length];
            for (int i = 0; i < Bodies.Length; i++)
            {
                // Positions are stored in the bike body's local space and rotations as angle
                // differences, so the pose follows the bike wherever it is later.
                localPositions[i] = bikeBody.transform.InverseTransformPoint(Bodies[i].position);
                localRotations[i] = Bodies[i].rotation - bikeBody.rotation;
            }
        }

        protected void Update()
        {
            if (paused)
                return;
            updateJetpackCanvas();
        }

        protected void FixedUpdate()
        {
            if (paused)
                return;

            // Recent torso velocities, for the camera while the rider is off the bike.
            averageCountdown -= Time.fixedDeltaTime;
            // Sampling is done once per interval, not every fixed step, so the queue's time span
            // does not depend on the physics timestep.
            if (averageCountdown <= 0f)
            {
                averageCountdown = Bike.AVERAGE_DELTA_TIME;
                velocities.Enqueue(TorsoBody.velocity);
                // The oldest sample is dropped once the queue grows past Bike.AVERAGE_QUEUE_MAX.
                if (velocities.Count > Bike.AVERAGE_QUEUE_MAX)
                    velocities.Dequeue();
            }

            // Tilting affects the rider only while the joints hold it to the bike.
            if (tiltDirection != 0 && isConnectedToBike)
                TorsoBody.AddTorque(TiltTorque * tiltDirection);

            if (!isConnectedToBike)
            {
                disconnectedTime += Time.fixedDeltaTime;
                // Jetpack thrust runs only off the bike. Reconnecting therefore ends it.
                fixedUpdateJetpack();

                // Back on the bike once the torso is close to its seat again.
                if (autoReconnect && !gameOverTriggered && disconnectedTime > AutoReconnectMinTime && !JetpackIsBoosting && Bike != null && localPositions != null)
                {
                    // The seat is the torso's recorded offset placed on the bike's current pose.
                    // TorsoBody must be one of Bodies for this index to be valid.
                    var seat = (Vector2)Bike.BikeBody.transform.TransformPoint(localPositions[Array.IndexOf(Bodies, TorsoBody)]);
                    if (Vector2.Distance(seat, TorsoBody.position) < AutoReconnectDistance)
                    {
                        // Reconnection goes through the bike rather than calling ConnectToBike
                        // directly.
                        Bike.ConnectCharacterToBike();
                    }
                }
            }
        }

        protected void fixedUpdateJetpack()
        {
            if (!JetpackIsBoosting)
            {
                UtilsParticles.StopParticleEmission(JetpackParticles);
                return;
            }

            // Example: with a 0.02 s step and the default 3 s duration, each step burns about
            // 0.0067. A full tank lasts 150 steps.
            jetpackFuel = Mathf.Max(0f, jetpackFuel - Time.fixedDeltaTime / JetpackDuration);
            // Thrust points along the torso's up, so it turns with the rider.
            TorsoBody.AddForce(TorsoBody.GetRelativeVector(Vector2.up) * JetpackForce);
            UtilsParticles.StartParticleEmission(JetpackParticles);
        }

        protected void updateJetpackCanvas()
        {
            if (jetpackCanvas == null)
                return;
            // The gauge shows only with the item, during waiting or racing, before the goal and
            // before a crash.
            jetpackCanvas.SetActive(ItemJetpackEnabled && gameIsWaitingOrRacing && !jetpackGoalReached && !gameOverTriggered);
            // The gauge stays dimmed until the jetpack is first used.
            jetpackCanvas.SetIsBeingUsed(jetpackIsActive);
            jetpackCanvas.SetProgress(jetpackFuel);
        }

        /// <summary>
        /// Held jetpack input: the first press with fuel takes the rider off the bike; it comes
        /// back on its own when it lands on the seat again.
        /// </summary>
        public void StartJetpack()
        {
            // Presses are ignored without the item, while paused, after a crash, after the goal or
            // with an empty tank.
            if (!ItemJetpackEnabled || paused || gameOverTriggered || jetpackGoalReached || jetpackFuel <= 0f)
                return;
            jetpackInput = true;
            // Only the first press disconnects. Later presses just resume thrust while already in
            // flight.
            if (!jetpackIsActive)
            {
                jetpackIsActive = true;
                if (isConnectedToBike && Bike != null)
                    Bike.DisconnectCharacterFromBike(addImpulse: true, enableAutoReconnect: true);
            }
        }

        public void StopJetpack()
        {
            jetpackInput = false;
        }

        public void AddJetpackFuel(float fuel)
        {
            // Fuel stays within 0 to 1. Without the item it is not added at all.
            if (ItemJetpackEnabled)
                jetpackFuel = Mathf.Clamp01(jetpackFuel + fuel);
        }

        public void OnLevelGoalReachedJetpack()
        {
            // After the goal, StartJetpack refuses input until checkpoint or rewind state clears
            // this flag.
            jetpackGoalReached = true;
            jetpackInput = false;
            UtilsParticles.StopParticleEmission(JetpackParticles);
        }

        /// <summary>
        /// Called by the head's CharacterTrigger. Ground hits end the race unless the helmet is on.
        /// </summary>
        public void OnHeadHit(Collider2D other)
        {
            // With the helmet, head contacts never end the race.
            if (gameOverTriggered || paused || ItemNoCrashHelmet)
                return;
            // Layer bit test: a collider on layer 8 matches only if mask bit 256 is set.
            if ((GroundLayers.value & (1 << other.gameObject.layer)) != 0)
                gameOverTriggered = true;
        }

        public void AddImpulse(Vector3 force)
        {
            TorsoBody.AddForce(force, ForceMode2D.Impulse);
        }

        public void MovePositionBy(Vector2 delta)
        {
            foreach (var body in Bodies)
            {
                // Both the body and its transform move, so the visual matches at once instead of
                // waiting for the next physics sync.
                body.position += delta;
                body.transform.position += (Vector3)delta;
            }
        }

        public void StopMovement()
        {
            foreach (var body in Bodies)
            {
                body.velocity = Vector2.zero;
                body.angularVelocity = 0f;
            }
        }

        /// <summary>
        /// Mirrors every body about the bike's up axis through pos, like the bike's own turn.
        /// </summary>
        public void Turn(Vector3 pos, Vector3 up)
        {
            // Each body is reflected across the line through pos along up: the part of its offset
            // along the axis is kept and the perpendicular part negated. Example: up (0,1), pos at
            // the origin, body at (1,2) becomes (-1,2).
            Vector2 axis = ((Vector2)up).normalized;
            float axisAngle = Mathf.Atan2(axis.y, axis.x) * Mathf.Rad2Deg;
            foreach (var body in Bodies)
            {
                Vector2 d = body.position - (Vector2)pos;
                Vector2 along = axis * Vector2.Dot(d, axis);
                body.position = (Vector2)pos + along - (d - along);
                // With up pointing straight up, axisAngle is 90, so the new rotation is simply the
                // negated old one.
                body.rotation = 2f * (axisAngle - 90f) - body.rotation;
                // Reflecting against the axis's normal flips the velocity component across the
                // axis.
                body.velocity = Vector2.Reflect(body.velocity, new Vector2(axis.y, -axis.x));
                body.angularVelocity = -body.angularVelocity;
                body.transform.position = body.position;
                body.transform.rotation = Quaternion.Euler(0f, 0f, body.rotation);
                var scale = body.transform.localScale;
                scale.x *= -1f;
                body.transform.localScale = scale;
            }
            // The stored riding rotations are negated too, so a later reconnect uses the mirrored
            // pose.
            if (localPositions != null)
                for (int i = 0; i < localPositions.Length; i++)
                    localRotations[i] = -localRotations[i];
        }

        /// <summary>
        /// Scales the rider to the bike's new size, around the bike's position (bikeLocalPos is in
        /// the parent's space).
        /// </summary>
        public void ScaleAround(float scale, Vector3 bikeLocalPos, Vector3 newScale)
        {
            // The previous scale factor is recovered from the current y scale over newScale.y. The
            // bodies are then moved by ratio = scale / oldScale around the pivot.
            float oldScale = Mathf.Abs(transform.localScale.y) > 0f ? Mathf.Abs(transform.localScale.y / newScale.y) : 1f;
            float ratio = oldScale > 0f ? scale / oldScale : 1f;
            Vector2 pivot = transform.parent != null ? transform.parent.TransformPoint(bikeLocalPos) : bikeLocalPos;
            foreach (var body in Bodies)
            {
                // Example: old factor 1, new scale 1.5, a body 2 units from the pivot ends 3 units
                // away.
                body.position = pivot + (body.position - pivot) * ratio;
                body.transform.position = body.position;
            }
            var s = transform.localScale;
            // The sign of x is kept so a turned rider stays mirrored.
            transform.localScale = new Vector3(Mathf.Sign(s.x) * Mathf.Abs(newScale.x) * scale, newScale.y * scale, newScale.z * scale);
        }

        public void TiltForward()
        {
            // Negative torque turns clockwise in Unity 2D.
            tiltDirection = -1;
        }

        public void TiltBackward()
        {
            tiltDirection = 1;
        }

        public void StopTilt()
        {
            tiltDirection = 0;
        }

        public void DisconnectFromBike(bool addImpulse, bool enableAutoReconnect)
        {
            // A second call while already off the bike does nothing.
            if (!isConnectedToBike)
                return;
            isConnectedToBike = false;
            autoReconnect = enableAutoReconnect;
            disconnectedTime = 0f;
            // The tilt is cleared so it does not resume after reconnecting.
            tiltDirection = 0;
            // With the joints off, the bodies move freely under physics.
            foreach (var joint in BikeJoints)
                joint.enabled = false;
            if (addImpulse)
                TorsoBody.AddForce(TorsoBody.GetRelativeVector(Vector2.up) * DisconnectImpulse, ForceMode2D.Impulse);
        }

        /// <summary>
        /// Puts the bodies back in their riding pose on the bike, moving with it, and re-joins them.
        /// </summary>
        public void ConnectToBike()
        {
            if (Bike != null && localPositions != null)
            {
                var bikeBody = Bike.BikeBody;
                // The loop is bounded by both arrays in case Bodies and the stored pose differ in
                // length.
                for (int i = 0; i < Bodies.Length && i < localPositions.Length; i++)
                {
                    Bodies[i].position = bikeBody.transform.TransformPoint(localPositions[i]);
                    Bodies[i].rotation = bikeBody.rotation + localRotations[i];
                    // The bodies take on the bike's velocity, so the rider keeps moving with it.
                    Bodies[i].velocity = bikeBody.velocity;
                    Bodies[i].angularVelocity = 0f;
                    Bodies[i].transform.position = Bodies[i].position;
                    Bodies[i].transform.rotation = Quaternion.Euler(0f, 0f, Bodies[i].rotation);
                }
            }
            foreach (var joint in BikeJoints)
                joint.enabled = true;
            isConnectedToBike = true;
            autoReconnect = false;
            // Reconnecting ends jetpack flight but keeps the remaining fuel.
            jetpackIsActive = false;
            jetpackInput = false;
            UtilsParticles.StopParticleEmission(JetpackParticles);
        }

        public object GetStateForCheckpoint()
        {
            // Only fuel and the goal flag are saved; the pose comes from the bike on restore.
            return new object[] { jetpackFuel, jetpackGoalReached };
        }

        /// <summary>
        /// A restart from a checkpoint is a fresh start for the rider: alive and on the bike.
        /// </summary>
        public void SetStateForCheckpoint(object state)
        {
            // The state must be the two-element array made by GetStateForCheckpoint, or the casts
            // throw.
            var states = (object[])state;
            jetpackFuel = (float)states[0];
            jetpackGoalReached = (bool)states[1];
            gameOverTriggered = false;
            isConnectedToBike = false;
            ConnectToBike();
            // This runs after ConnectToBike and zeroes the bike velocity it copied.
            StopMovement();
            // Clearing the samples keeps the camera from leading with motion from before the
            // checkpoint.
            ClearAverageMemories();
        }

        public class RewindableCharacterRecord
        {
            public bool IsConnectedToBike, GameOverTriggered, AutoReconnect, JetpackIsActive, JetpackGoalReached;
            public float DisconnectedTime, JetpackFuel;
            public Vector2[] Positions, Velocities;
            public float[] Rotations, AngularVelocities;
        }

        /// <summary>
        /// Records each body by index in Bodies order. RewindSetState matches them back by the same
        /// index.
        /// </summary>
        public object RewindGetState()
        {
            var r = new RewindableCharacterRecord
            {
                IsConnectedToBike = isConnectedToBike, GameOverTriggered = gameOverTriggered, AutoReconnect = autoReconnect,
                JetpackIsActive = jetpackIsActive, JetpackGoalReached = jetpackGoalReached,
                DisconnectedTime = disconnectedTime, JetpackFuel = jetpackFuel,
                Positions = new Vector2[Bodies.Length], Velocities = new Vector2[Bodies.Length],
                Rotations = new float[Bodies.Length], AngularVelocities = new float[Bodies.Length]
            };
            for (int i = 0; i < Bodies.Length; i++)
            {
                r.Positions[i] = Bodies[i].position;
                r.Velocities[i] = Bodies[i].velocity;
                r.Rotations[i] = Bodies[i].rotation;
                r.AngularVelocities[i] = Bodies[i].angularVelocity;
            }
            return r;
        }

        public void RewindSetState(object state)
        {
            var r = state as RewindableCharacterRecord;
            // A state of any other type is ignored.
            if (r == null)
                return;
            for (int i = 0; i < Bodies.Length && i < r.Positions.Length; i++)
            {
                Bodies[i].position = r.Positions[i];
                Bodies[i].velocity = r.Velocities[i];
                Bodies[i].rotation = r.Rotations[i];
                Bodies[i].angularVelocity = r.AngularVelocities[i];
                Bodies[i].transform.position = r.Positions[i];
                Bodies[i].transform.rotation = Quaternion.Euler(0f, 0f, r.Rotations[i]);
            }
            isConnectedToBike = r.IsConnectedToBike;
            // The joints follow the restored flag, so a rider recorded off the bike stays loose.
            foreach (var joint in BikeJoints)
                joint.enabled = isConnectedToBike;
            gameOverTriggered = r.GameOverTriggered;
            autoReconnect = r.AutoReconnect;
            jetpackIsActive = r.JetpackIsActive;
            jetpackGoalReached = r.JetpackGoalReached;
            disconnectedTime = r.DisconnectedTime;
            jetpackFuel = r.JetpackFuel;
            // Held input is never restored: the jetpack must be pressed again after a rewind.
            jetpackInput = false;
        }

        /// <summary>
        /// The rider takes the tinted colour the bike passes on.
        /// </summary>
        public void OnColorVolumeColorChanged(Color oldColor, Color newColor, float transitionProgress, bool isInyAnyVolume)
        {
            // Only newColor is used; the old colour, the progress and the volume flag are ignored.
            if (propertyBlock == null)
                propertyBlock = new MaterialPropertyBlock();
            foreach (var r in Renderers)
            {
                if (r == null)
                    continue;
                UtilsGame.SetMeshColorViaPropertyBlock(r, propertyBlock, 0, newColor);
            }
        }

        /// <summary>
        /// Bodies keep their motion through a pause: it is stored and the bodies stop simulating.
        /// </summary>
        public void SetPaused(bool paused)
        {
            // Repeat calls are ignored, so a second pause cannot overwrite the saved velocities.
            if (this.paused == paused)
                return;
            this.paused = paused;
            if (paused)
            {
                pausedVelocities = new Vector2[Bodies.Length];
                pausedAngularVelocities = new float[Bodies.Length];
            }
            for (int i = 0; i < Bodies.Length; i++)
            {
                if (paused)
                {
                    pausedVelocities[i] = Bodies[i].velocity;
                    pausedAngularVelocities[i] = Bodies[i].angularVelocity;
                    // Turning simulation off freezes the body in place.
                    Bodies[i].simulated = false;
                }
                else
                {
                    Bodies[i].simulated = true;
                    // This is null only if the rider was never paused.
                    if (pausedVelocities != null)
                    {
                        Bodies[i].velocity = pausedVelocities[i];
                        Bodies[i].angularVelocity = pausedAngularVelocities[i];
                    }
                }
            }
            if (paused)
                UtilsParticles.PauseParticles(JetpackParticles);
            else
                UtilsParticles.UnpauseParticles(JetpackParticles);
        }

        public void SetGameIsWaitingOrRacing(bool isWaitingOrRacing)
        {
            gameIsWaitingOrRacing = isWaitingOrRacing;
            // The gauge is refreshed now, since Update skips it while paused.
            updateJetpackCanvas();
        }

        public void ClearAverageMemories()
        {
            velocities.Clear();
            // A zero countdown makes the next physics step take a sample immediately.
            averageCountdown = 0f;
        }

        // Camera target: the bike while riding, the torso when off the bike.

        public bool IsActive()
        {
            return isActiveAndEnabled;
        }

        public Vector3 GetWorldPosition()
        {
            // The reference point is the bike's position while riding and the torso's otherwise.
            return isConnectedToBike && Bike != null ? Bike.transform.position : TorsoBody.transform.position;
        }

        public Vector2 GetVelocityVectorInWorld()
        {
            if (isConnectedToBike && Bike != null)
                return Bike.GetVelocityVectorAverage(CameramanConfig.PositionVelocityAvgSec);
            if (velocities.Count > 0)
            {
                // The average is taken over about PositionVelocityAvgSec worth of samples, seconds
                // divided by the interval, with at least one sample.
                velocities.UpdateAverage(Mathf.Max(1, Mathf.RoundToInt(CameramanConfig.PositionVelocityAvgSec / Bike.AVERAGE_DELTA_TIME)));
                return velocities.Average();
            }
            // Before any sample exists, the raw torso velocity is used.
            return TorsoBody.velocity;
        }

        public Vector2 GetForwardVectorInWorld()
        {
            if (isConnectedToBike && Bike != null)
                return Bike.GetForwardVectorAverage(CameramanConfig.PositionDirectionAvgSec);
            var v = GetVelocityVectorInWorld();
            // A standstill off the bike falls back to facing right.
            return v.sqrMagnitude > 0f ? v.normalized : Vector2.right;
        }

        /// <summary>
        /// The tracked point leads the rider along its averaged velocity and facing.
        /// </summary>
        public void FillPositionsToTrackForCamera(List<Vector3> positions)
        {
            positions.Clear();
            var pos = GetWorldPosition();
            // The lead is the averaged velocity times its multiplier, plus the facing times its
            // multiplier scaled by LeadStrength.
            var lead = GetVelocityVectorInWorld() * CameramanConfig.PositionVelocityMultiplier
                     + GetForwardVectorInWorld() * CameramanConfig.PositionDirectionMultiplier * CameramanConfig.LeadStrength;
            positions.Add(pos + (Vector3)lead);
        }

        /// <summary>
        /// Points the camera keeps in view: bike, torso, where the rider is heading, and a margin of
        /// ExtraDistance above and below (more while gliding).
        /// </summary>
        public void FillPointsOfInterestForCamera(List<Vector3> positions)
        {
            positions.Clear();
            var pos = GetWorldPosition();
            positions.Add(pos);
            positions.Add(TorsoBody.transform.position);
            var ahead = GetVelocityVectorInWorld() * CameramanConfig.FocusVelocityMultipler
                      + GetForwardVectorInWorld() * CameramanConfig.FocusDirectionMultipler;
            positions.Add(pos + (Vector3)ahead);
            float extra = CameramanConfig.ExtraDistance;
            if (Bike != null && Bike.IsGliding)
                extra += CameramanConfig.GliderMaxDistanceIncrease * Mathf.Clamp01(Bike.Velocity / 30f);
            positions.Add(pos + Vector3.up * extra);
            positions.Add(pos + Vector3.down * extra);
        }
    }
}
