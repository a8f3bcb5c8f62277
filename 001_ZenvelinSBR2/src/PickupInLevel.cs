/*
 * A collectible in a level that hides itself when its trigger fires, can be pulled toward a
 * transform by a magnet, and restores itself on reset or rewind. Awake and OnCheckpointReached
 * snapshot every Rewinder in its hierarchy, including inactive ones. ResetEverything writes one of
 * those snapshots back, matched by position in the same enumeration, and then applies
 * ActivateOnReset. The magnet pull runs in Update from fields that RewindGetState and
 * RewindSetState also capture, so a rewind restores a pull in progress.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenvelin.SBR2
{
    public class PickupInLevel : MonoBehaviour, IRewindable, ITriggerInLevelReceiver
    {
        [Tooltip("Whenever Reset() is called should the active state will be reset?\n" +
            " RetainCurrentState = retain state before Reset() was called even rewindable,\n" +
            " DoNothing = do nothing (maybe IRewindable handles it),\n" +
            "  No = set inactive,\n" +
            "  Yes = set active"
        )]
        public ActivateOnResetBehaviour ActivateOnReset;
        /// <summary>
        /// Captures activeSelf at the start of ResetEverything, before the Rewinders' SetState can
        /// change it, so RetainCurrentState can put it back.
        /// </summary>
        protected bool tmpActivateOnResetPreResetValue;

        // Magnet time to center
        protected float magnetTimeToCenter = 1f;
        /// <summary>
        /// The transform being pulled toward. Update reads its position every frame, so it must be
        /// set whenever magnetized is true.
        /// </summary>
        protected Transform magnetCenter;
        protected Vector3 magnetPickupStartPos;
        protected bool magnetized;
        /// <summary>
        /// Seconds since Magnetize, compared against magnetTimeToCenter.
        /// </summary>
        protected float magnetTime;

        protected bool paused;

        public bool IsMagnetized => magnetized;

        protected List<object> checkPointState;
        protected List<object> initialState;

        /// <summary>
        /// Each Rewinder is initialised before its state is read. The order GetComponentsInChildren
        /// returns here fixes the indices ResetEverything relies on.
        /// </summary>
        public void Awake()
        {
            initialState = new List<object>();
            foreach (var child in transform.GetComponentsInChildren<Rewinder>(true))
            {
                child.Init();
                initialState.Add(child.GetState());
            }
        }

        public void Update()
        {
            // With deltaTime 0.3 the timer reads 0.3, 0.6, 0.9 and 1.2, giving lerp factors 0.3,
            // 0.6, 0.9 and 1.0. The pull then stops because 1.2 exceeds 1. The center's position
            // is read every frame, so the pickup follows a moving center.
            if (magnetized && !paused && magnetTime <= magnetTimeToCenter)
            {
                magnetTime += Time.deltaTime;
                transform.position = Vector3.Lerp(magnetPickupStartPos, magnetCenter.position , Mathf.Min(magnetTime / magnetTimeToCenter, 1f));
            }
        }

        /// <summary>
        /// Clearing the magnet state first means a later reactivation does not resume the pull.
        /// </summary>
        public void TriggerExecuted(TriggerInLevel triggerInLevel)
        {
            // reset in case it was stuck
            magnetCenter = null;
            magnetized = false;
            // Only the first trigger will count.
            this.gameObject.SetActive(false);
        }

        public void SetPaused(bool paused)
        {
            this.paused = paused;
        }

        /// <summary>
        /// Each call replaces the previous checkpoint snapshot.
        /// </summary>
        public void OnCheckpointReached()
        {
            checkPointState = new List<object>();
            foreach (var child in transform.GetComponentsInChildren<Rewinder>(true))
            {
                child.Init();
                checkPointState.Add(child.GetState());
            }
        }

        /// <summary>
        /// state is null when restoring from a checkpoint before any was reached; then no Rewinder
        /// is restored, but the activation rule still runs. The hierarchy must hold the same
        /// Rewinders, in the same order, as when the snapshot was taken.
        /// </summary>
        public void ResetEverything(bool fromCheckpoint)
        {
            tmpActivateOnResetPreResetValue = this.gameObject.activeSelf;
            var state = fromCheckpoint ? checkPointState : initialState;
            if (state != null)
            {
                int i = 0;
                foreach (var child in transform.GetComponentsInChildren<Rewinder>(true))
                {
                    child.SetState(state[i]);
                    i += 1;
                }
            }

            // DoNothing leaves whatever active state the Rewinders just set.
            if (ActivateOnReset != ActivateOnResetBehaviour.DoNothing)
            {
                if (ActivateOnReset == ActivateOnResetBehaviour.RetainCurrentState)
                {
                    this.gameObject.SetActive(tmpActivateOnResetPreResetValue);
                }
                else if (ActivateOnReset == ActivateOnResetBehaviour.ForceEnable)
                {
                    this.gameObject.SetActive(true);
                }
                else if (ActivateOnReset == ActivateOnResetBehaviour.ForceDisable)
                {
                    this.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Repeat calls while already magnetized are ignored, so the start position and timer of a
        /// running pull are kept.
        /// </summary>
        public void Magnetize(Transform magnetCenter)
        {
            if (!magnetized)
            {
                // Movement components are switched off first so they do not move the pickup while
                // Update lerps it.
                disableMovement();

                this.magnetCenter = magnetCenter;
                magnetTime = 0;
                magnetPickupStartPos = this.transform.position;
                magnetized = true;
            }
        }

        /// <summary>
        /// Both lookups are optional: a fixed child path for the movement trigger, and the first
        /// MovementOnPathInLevel found in children.
        /// </summary>
        protected void disableMovement()
        {
            // Disable movements
            var triggers = transform.Find("MovementInLevel/MovementTriggerInLevel");
            if (triggers != null)
            {
                triggers.gameObject.SetActive(false);
            }
            var movePath = GetComponentInChildren<MovementOnPathInLevel>();
            if (movePath != null)
            {
                movePath.gameObject.SetActive(false);
            }
        }

        #region Rewindable

        /// <summary>
        /// Expects a record made by RewindGetState. Movement is disabled only on a change from not
        /// magnetized to magnetized, the same step Magnetize performs.
        /// </summary>
        public void RewindSetState(object state)
        {
            var castedState = state as RewindablePickupInLevelRecord;
            gameObject.SetActive(castedState.IsActive);
            magnetCenter = castedState.magnetCenter;
            magnetPickupStartPos = castedState.magnetPickupStartPos;

            if (!magnetized && castedState.magnetized)
                disableMovement();

            magnetized = castedState.magnetized;
            magnetTime = castedState.magnetTime;
        }

        /**
           Called by the rewind manager if the rewind state should be saved.
        **/
        public object RewindGetState()
        {
            return new RewindablePickupInLevelRecord(gameObject.activeSelf, magnetCenter, magnetPickupStartPos, magnetized, magnetTime);
        }

        /// <summary>
        /// magnetCenter is held as a reference, so after a restore the pull uses that transform's
        /// current position, not its position at capture.
        /// </summary>
        public class RewindablePickupInLevelRecord
        {
            public bool IsActive;
            public Transform magnetCenter;
            public Vector3 magnetPickupStartPos;
            public bool magnetized;
            public float magnetTime;

            public RewindablePickupInLevelRecord(bool isActive, Transform magnetCenter, Vector3 magnetPickupStartPos, bool magnetized, float magnetTime)
            {
                IsActive = isActive;
                this.magnetCenter = magnetCenter;
                this.magnetPickupStartPos = magnetPickupStartPos;
                this.magnetized = magnetized;
                this.magnetTime = magnetTime;
            }

            public override string ToString()
            {
                return " * RewindablePickupInLevelRecord\n" +
                    "    - IsActive: " + IsActive.ToString() + "\n";
            }
        }
        #endregion

    }
}
