/*
 * Fires level events when a qualifying object enters a Trigger2D. OnCustomTriggerEnter2D accepts
 * colliders whose layer is in triggerLayers and whose GameObject carries an
 * ITriggerInLevelReceiver. It switches the OnEnter objects and marks that something entered, and
 * Update then calls Trigger at once or after TriggerTimer seconds. Trigger runs OnTrigger, which
 * notifies the entering receiver and every receiver script on ReceiversInLevel and switches the
 * OnTrigger objects. Afterwards it either disables the Trigger2D (TriggerOnce) or clears the entry
 * state to wait for the next entry. ResetEverything restores the starting state, and
 * RewindGetState and RewindSetState snapshot and restore the same fields.
 */
using System;
using System.Collections.Generic;
using Zenvelin.Helpers;
using UnityEngine;
using Zenvelin.InputSystem;
using System.Linq;
using TMPro;

namespace Zenvelin.SBR2
{

    public class TriggerInLevel : MonoBehaviour, ITrigger2DReceiver, IRewindable
    {
        /// <summary>
        /// The values are explicit and not in order (GliderUse is 12, placed between 7 and 8).
        /// Unity stores enum fields as their integer, so renumbering would change what existing
        /// scenes refer to.
        /// </summary>
        public enum TriggerKey
        {
            Trigger = 1,
            Boost = 2,
            Checkpoint = 3,
            Rocket = 4,
            Teleport = 5,
            Jetpack = 6,
            GliderUnlockAndAdd = 7,
            GliderUse = 12,
            ChangeBiomeTo = 8,
            JumpUnlock = 9,
            BoosterUnlock = 10,
            Treasure = 11,
        }

        [Tooltip("Trigger only once on first enter. Notice that depending on 'UpdateTriggerOnceAtReset' Reset() will reset this too.")]
        public bool TriggerOnce = true;

        [Tooltip("Should Rest() reset TriggerOnce too?")]
        public bool UpdateTriggerOnceAtReset = true;

        public bool TriggerEvenIfGameOver = true;
        
        /// <summary>
        /// ~0 sets every bit, so by default a collider on any layer passes the layer check.
        /// </summary>
        public LayerMask triggerLayers = ~0;

        public Zenvelin.Helpers.Trigger2D Trigger2D;

        public enum TriggeredBy
        {
            OnEnter,
            TimeAfterOnEnter
        }

        public TriggeredBy TriggerType;

        public float TriggerTimer = 0.5f;
        /// <summary>
        /// Copy of the inspector value, taken in Start. Update counts TriggerTimer itself down, and
        /// Trigger and ResetEverything restore it from this copy.
        /// </summary>
        protected float triggerTimerStartValue;

        [Tooltip("Whenever Reset() is called the gameObject active state will be reset to this value.")]
        public bool ActivateOnReset = true;


        [Header("- Data ----")]
        public TriggerKey Key = TriggerKey.Trigger;

        public GameObject[] ReceiversInLevel;



        [Tooltip("Trigger: -\nBoost: amount of boost to add (0-1).")]
        public float FloatValue;
        public string StringValue;
        public Vector2 VectorValue;

        /// <summary>
        /// One scene object whose GameObject, Rigidbody2D, ParticleSystem and joint are switched
        /// together. Any of the four may be left empty and is then skipped.
        /// </summary>
        [Serializable]
        public class AffectedObject
        {
            public ActivateOnResetBehaviour OnReset;
            public GameObject GameObject;
            public Rigidbody2D RigidBody2D;
            public ParticleSystem ParticleSystem;
            public AnchoredJoint2D AnchoredJoint2D;

            /// <summary>
            /// The activeSelf check avoids calling SetActive when nothing would change; the other
            /// three parts are set on every call.
            /// </summary>
            public void SetActive(bool active)
            {
                if (GameObject != null && GameObject.activeSelf != active)
                {
                    GameObject.SetActive(active);
                }

                if(RigidBody2D != null)
                {
                    RigidBody2D.simulated = active;
                }

                if(ParticleSystem != null)
                {
                    if(active)
                        Zenvelin.Helpers.UtilsParticles.StartParticleEmission(ParticleSystem);
                    else
                        Zenvelin.Helpers.UtilsParticles.StopParticleEmission(ParticleSystem);
                }

                if(AnchoredJoint2D != null)
                {
                    AnchoredJoint2D.enabled = active;
                }
            }

            public void Reset()
            {
                // RetainCurrentState and DoNothing behave the same here: the current state is left
                // unchanged.
                if(OnReset == ActivateOnResetBehaviour.RetainCurrentState || OnReset == ActivateOnResetBehaviour.DoNothing)
                {
                    // Do nothing aka keep current state
                }
                else if(OnReset == ActivateOnResetBehaviour.ForceEnable)
                {
                    SetActive(true);
                }
                else if(OnReset == ActivateOnResetBehaviour.ForceDisable)
                {
                    SetActive(false);
                }
            }


            /// <summary>
            /// Packs the state into four flags in a fixed order: [0] object active, [1] body
            /// simulated, [2] particles playing and emitting, [3] joint enabled. A missing part
            /// reads as false.
            /// </summary>
            public bool[] GetState()
            {
                return new bool[] {
                    GameObject != null && GameObject.activeSelf,
                    RigidBody2D != null && RigidBody2D.simulated,
                    ParticleSystem != null && Zenvelin.Helpers.UtilsParticles.IsPlayingAndEmitting(ParticleSystem),
                    AnchoredJoint2D != null && AnchoredJoint2D.enabled
                };
            }

            /// <summary>
            /// Reads the same four indices that GetState writes, so the array needs at least four
            /// entries. Flags for missing parts are ignored.
            /// </summary>
            public void SetState(bool[] state)
            {
                if (GameObject != null && GameObject.activeSelf != state[0])
                {
                    GameObject.SetActive(state[0]);
                }

                if (RigidBody2D != null)
                {
                    RigidBody2D.simulated = state[1];
                }

                if (ParticleSystem != null)
                {
                    if (state[2])
                        Zenvelin.Helpers.UtilsParticles.StartParticleEmission(ParticleSystem);
                    else
                        Zenvelin.Helpers.UtilsParticles.StopParticleEmission(ParticleSystem);
                }

                if (AnchoredJoint2D != null)
                {
                    AnchoredJoint2D.enabled = state[3];
                }
            }
        }

        /// <summary>
        /// The OnTrigger lists switch when the trigger fires. The OnEnter lists switch at the first
        /// accepted entry, which with TimeAfterOnEnter can be well before firing.
        /// </summary>
        [Header("- OnTrigger ----")]
        public AffectedObject[]   OnTriggerActivate;
        public AffectedObject[]   OnTriggerDeactivate;
        [Header("- OnEnter ----")]
        public AffectedObject[]   OnEnterActivate;
        public AffectedObject[]   OnEnterDeactivate;
        
        /// <summary>
        /// Set to the entering GameObject and cleared only at the end of OnTrigger, so receivers
        /// can read it during TriggerExecuted.
        /// </summary>
        [NonSerialized]
        public GameObject Other;

        protected bool triggered;
        /// <summary>
        /// Holds the first receiver script on the most recently accepted object; OnTrigger notifies
        /// it before the fixed receivers.
        /// </summary>
        protected ITriggerInLevelReceiver dynamicReceiver;
        protected GameObject dynamicReceiverObject;
        /// <summary>
        /// Set by an accepted entry. Update only acts while this is true and triggered is false.
        /// </summary>
        protected bool somethingEntered;
        
        protected Game game;

        public void Start()
        {
            triggerTimerStartValue = TriggerTimer;
            // game is only read when TriggerEvenIfGameOver is false, because the || checks stop
            // before game.IsRacing otherwise.
            game = Zenvelin.Helpers.Utils.FindObjectWithTag<Game>("game");
        }

        public void Update()
        {
            if (!triggered && somethingEntered)
            {
                if (TriggerType == TriggeredBy.OnEnter)
                {
                    Trigger();
                }
                else if (TriggerType == TriggeredBy.TimeAfterOnEnter)
                {
                    // The countdown starts on the first accepted entry and later entries do not
                    // restart it. For example, 0.5 s at 60 fps fires after about 30 frames.
                    TriggerTimer -= Time.deltaTime;

                    if (TriggerTimer <= 0)
                    {
                        Trigger();
                    }
                }
            }
        }

        public void ResetEverything()
        {
            triggered = false;
            dynamicReceiver = null;
            dynamicReceiverObject = null;
            somethingEntered = false;
            TriggerTimer = triggerTimerStartValue;

            // If TriggerOnce is set and UpdateTriggerOnceAtReset is off, the Trigger2D keeps its
            // current state. A one-shot trigger that already fired therefore stays disabled across
            // resets.
            if(TriggerOnce == false || UpdateTriggerOnceAtReset == true)
                Trigger2D.gameObject.SetActive(ActivateOnReset);

            // Each AffectedObject then applies its own OnReset rule.
            Array.ForEach(OnEnterActivate, o => o.Reset());
            Array.ForEach(OnEnterDeactivate, o => o.Reset());
            Array.ForEach(OnTriggerActivate, o => o.Reset());
            Array.ForEach(OnTriggerDeactivate, o => o.Reset());
        }

        protected void Trigger()
        {
            // Outside racing with TriggerEvenIfGameOver off it waits, unused, until racing again.
            if (!triggered && (TriggerEvenIfGameOver || game.IsRacing))
            {
                // Set first so that entries reported while OnTrigger runs are ignored by
                // OnCustomTriggerEnter2D.
                triggered = true;

                // Disabling the Trigger2D object stops further enter callbacks until
                // ResetEverything or a rewind turns it back on.
                if(TriggerOnce == true)
                    Trigger2D.gameObject.SetActive(false);

                OnTrigger();

                dynamicReceiver = null;

                // Retrigger if desired.
                if (TriggerOnce == false)
                {
                    // Clearing the entry state means the next accepted entry starts from scratch,
                    // including the OnEnter switching and a fresh countdown.
                    triggered = false;
                    dynamicReceiver = null;
                    dynamicReceiverObject = null;
                    somethingEntered = false;
                    TriggerTimer = triggerTimerStartValue;
                }
            }
        }

        /// <summary>
        /// Reused buffer for receiver lookups, so OnTrigger does not create a new list per call. It
        /// is cleared before each fill.
        /// </summary>
        protected List<ITriggerInLevelReceiver> tmpValidReceivers = new List<ITriggerInLevelReceiver>(10);

        protected virtual void OnTrigger()
        {
            // Order of effects: the entering object's receiver first, then every receiver script
            // on each non-null ReceiversInLevel entry, then the OnTrigger objects.
            if(dynamicReceiver != null)
            {
                dynamicReceiver.TriggerExecuted(this);
            }

            foreach (var receiver in ReceiversInLevel)
            {
                if (receiver != null)
                {
                    tmpValidReceivers.Clear();
                    Zenvelin.Helpers.Utils.GetScriptsWithInterfaceNonAlloc(ref tmpValidReceivers, receiver);
                    foreach (var receiverScript in tmpValidReceivers)
                    {
                        receiverScript.TriggerExecuted(this);
                    }
                }
            }

            Array.ForEach(OnTriggerActivate, o => o.SetActive(true));
            Array.ForEach(OnTriggerDeactivate, o => o.SetActive(false));

            Other = null;
        }

        public void OnCustomTriggerEnter2D(Trigger2D trigger, Collider2D other)
        {
            // Entries are ignored once triggered. With TriggerOnce off, a new entry only counts
            // after Trigger has cleared the state.
            if (!triggered && other.gameObject != null)
            {
                // << binds tighter than &, so this tests the single bit for the object's layer.
                // For example, layer 8 tests bit value 256 against the mask.
                if ((triggerLayers.value & 1 << other.gameObject.layer) != 0)
                {
                    // Objects without any ITriggerInLevelReceiver script are ignored, so only
                    // receivers can start the trigger.
                    Zenvelin.Helpers.Utils.GetScriptsWithInterface<ITriggerInLevelReceiver>(out var scripts, other.gameObject);
                    if (scripts.Count > 0)
                    {
                        if (TriggerEvenIfGameOver || game.IsRacing)
                        {
                            // The OnEnter objects switch only on the first accepted entry. Later
                            // entries before firing just replace the receiver below.
                            if (somethingEntered == false)
                            {
                                Array.ForEach(OnEnterActivate, o => o.SetActive(true));
                                Array.ForEach(OnEnterDeactivate, o => o.SetActive(false));
                            }

                            // Only the first receiver script found is kept, and when several
                            // objects enter, the latest one wins.
                            dynamicReceiver = scripts[0];
                            dynamicReceiverObject = other.gameObject;
                            somethingEntered = true;

                            Other = other.gameObject;
                        }
                    }
                }
            }
        }

        public void OnCustomTriggerStay2D(Trigger2D trigger, Collider2D other)
        {
            // Do nothing
        }

        public void OnCustomTriggerExit2D(Trigger2D trigger, Collider2D other)
        {
            // Do nothing
        }

        /// <summary>
        /// Snapshot of everything that Trigger, Update and the entry callback change. It also holds
        /// TriggerOnce and, for each of the four AffectedObject lists, one bool[4] per entry.
        /// </summary>
        public class RewindableTriggerInLevelRecord
        {
            public float TriggerTimer;
            public bool TriggerOnce;
            public bool Triggered;
            /// <summary>
            /// Stored as references; the receiver and the object themselves are not copied.
            /// </summary>
            public ITriggerInLevelReceiver DynamicReceiver;
            public GameObject DynamicReceiverObject;
            public bool SomethingEntered;

            public bool Trigger2DIsActive;
            
            public bool[][] OnEnterActivate;
            public bool[][] OnEnterDeactivate;
            public bool[][] OnTriggerActivate;
            public bool[][] OnTriggerDeactivate;

            public RewindableTriggerInLevelRecord(
                bool triggerOnce,
                float triggerTimer, 
                bool triggered, 
                ITriggerInLevelReceiver dynamicReceiver, 
                GameObject dynamicReceiverObject, 
                bool somethingEntered, 
                bool trigger2DIsActive,
                bool[][] onEnterActivate,
                bool[][] onEnterDeactivate,
                bool[][] onTriggerActivate,
                bool[][] onTriggerDeactivate
                )
            {
                TriggerOnce = triggerOnce;
                TriggerTimer = triggerTimer;
                Triggered = triggered;
                DynamicReceiver = dynamicReceiver;
                DynamicReceiverObject = dynamicReceiverObject;
                SomethingEntered = somethingEntered;
                Trigger2DIsActive = trigger2DIsActive;

                OnEnterActivate = onEnterActivate;
                OnEnterDeactivate = onEnterDeactivate;
                OnTriggerActivate = onTriggerActivate;
                OnTriggerDeactivate = onTriggerDeactivate;
            }

            /// <summary>
            /// Lists only the scalar fields, not TriggerOnce or the object states.
            /// </summary>
            public override string ToString()
            {
                return $" * RewindableTriggerInLevelRecord\n" +
                    $"    - TriggerTimer: {TriggerTimer}\n" +
                    $"    - Triggered: {(Triggered?"true":"false")}\n" +
                    $"    - DynamicReceiver: {DynamicReceiver}\n" +
                    $"    - DynamicReceiverObject: {DynamicReceiverObject}\n" +
                    $"    - SomethingEntered: {(SomethingEntered?"true":"false")}\n" +
                    $"    - Trigger2DIsActive: {(Trigger2DIsActive?"true":"false")}\n";
            }
        }

        /// <summary>
        /// state must be a record produced by RewindGetState. The as cast gives null for any other
        /// type, and the next line would then throw.
        /// </summary>
        public virtual void RewindSetState(object state)
        {
            var value = state as RewindableTriggerInLevelRecord;

            this.TriggerOnce = value.TriggerOnce;
            this.TriggerTimer = value.TriggerTimer;
            this.triggered = value.Triggered;
            this.dynamicReceiver = value.DynamicReceiver;
            this.dynamicReceiverObject = value.DynamicReceiverObject;
            this.somethingEntered = value.SomethingEntered;

            // Restoring the Trigger2D's active state re-enables a one-shot trigger if the snapshot
            // was taken before it fired.
            Trigger2D.gameObject.SetActive(value.Trigger2DIsActive);

            // The loops run over the record's lengths but index the live arrays, so these lists
            // must not have shrunk since the snapshot.
            for (int i = 0; i < value.OnEnterActivate.Length; i++)
            {
                OnEnterActivate[i].SetState(value.OnEnterActivate[i]);
            }

            for (int i = 0; i < value.OnEnterDeactivate.Length; i++)
            {
                OnEnterDeactivate[i].SetState(value.OnEnterDeactivate[i]);
            }

            for (int i = 0; i < value.OnTriggerActivate.Length; i++)
            {
                OnTriggerActivate[i].SetState(value.OnTriggerActivate[i]);
            }

            for (int i = 0; i < value.OnTriggerDeactivate.Length; i++)
            {
                OnTriggerDeactivate[i].SetState(value.OnTriggerDeactivate[i]);
            }
        }

        /// <summary>
        /// The bool arrays are built fresh on each call through Select and ToArray, so later
        /// changes to the objects do not alter a stored record.
        /// </summary>
        public virtual object RewindGetState()
        {
            return new RewindableTriggerInLevelRecord(
                    TriggerOnce,
                    TriggerTimer,
                    triggered,
                    dynamicReceiver,
                    dynamicReceiverObject,
                    somethingEntered,
                    Trigger2D.gameObject.activeSelf,
                    OnEnterActivate.Select(go => go.GetState()).ToArray(),
                    OnEnterDeactivate.Select(go => go.GetState()).ToArray(),
                    OnTriggerActivate.Select(go => go.GetState()).ToArray(),
                    OnTriggerDeactivate.Select(go => go.GetState()).ToArray()
                );
        }
    }
}
