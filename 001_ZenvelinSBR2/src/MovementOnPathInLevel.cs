/*
 * Moves a target along a polyline built from this object's position and its active children's
 * positions, giving each segment an equal share of totalTimeForPath. Time advances only while
 * unpaused, and movement starts paused, so SetPaused(false) is needed to start it. The checkpoint
 * and rewind features share currentTime and the active flag: OnCheckpointReached snapshots them,
 * Reset restores either that snapshot or the start, and the rewind record copies all four values
 * out and back in.
 */
using DG.Tweening;
using Zenvelin.Helpers;
using System.Linq;
using UnityEngine;

namespace Zenvelin.SBR2
{
    public class MovementOnPathInLevel : MonoBehaviour, IRewindable
    {
        public Transform target;
        public float totalTimeForPath = 5f;

        [Tooltip("Whenever Reset() is called the gameObject active state will be reset to this value.")]
        public bool ActivateOnReset = true;

        protected Vector3[] pathPositions;

        protected bool paused = true;
        protected float currentTime;
        protected float timeAtCheckpoint;
        protected bool activeAtCheckpoint;

        /// <summary>
        /// GetComponentsInChildren includes this object's own Transform first, so the path starts
        /// at the parent; the world positions are fixed here, so moving children later has no
        /// effect.
        /// </summary>
        public void Awake()
        {
            // children are ordered by creation order in hierarchy panel
            pathPositions = GetComponentsInChildren<Transform>()
                           .ToList()
                           .Select(t => t.position)
                           .ToArray();
        }

        public void Update()
        {
            // Time stops advancing once it passes totalTimeForPath; the final frame can overshoot,
            // and updatePosition clamps that to the last point.
            if (pathPositions == null || paused || currentTime > totalTimeForPath)
                return;
            
            currentTime += Time.deltaTime;
            
            updatePosition();
        }

        protected void updatePosition()
        {
            if (pathPositions != null)
            {
                // With 5 seconds and 3 points, stepTime is 2.5, so a currentTime of 3 gives
                // subIndex 1, subTime 0.5 and a blend of 0.2 from point 1 toward point 2.
                var stepTime = totalTimeForPath / (pathPositions.Length - 1);
                int subIndex = Mathf.FloorToInt(currentTime / stepTime);
                var subTime = currentTime - (subIndex * stepTime);
                
                // At or past the end, subIndex reaches the last point and the target is held
                // there.
                if (subIndex < pathPositions.Length - 1)
                    target.transform.position = Vector3.Lerp(pathPositions[subIndex], pathPositions[subIndex + 1], subTime / stepTime);
                else
                    target.transform.position = pathPositions[pathPositions.Length-1];
            }
        }

        public void OnCheckpointReached()
        {
            timeAtCheckpoint = currentTime;
            activeAtCheckpoint = gameObject.activeSelf; 
        }

        public void SetPaused(bool paused)
        {
            this.paused = paused;
        }
        
        /// <summary>
        /// Activation is set before the position check, so an object reset to inactive keeps its
        /// old target position.
        /// </summary>
        public void Reset(bool fromCheckpoint)
        {
            if (fromCheckpoint)
                gameObject.SetActive(activeAtCheckpoint);
            else
                gameObject.SetActive(ActivateOnReset);

            if (fromCheckpoint)
                currentTime = timeAtCheckpoint;
            else 
                currentTime = 0;

            if (gameObject.activeSelf)
                updatePosition();
        }
        
        /// <summary>
        /// state must be a record from RewindGetState; unlike Reset, the position is updated even
        /// when the restored state is inactive.
        /// </summary>
        public void RewindSetState(object state)
        {
            var rewindState = state as RewindableMovementOnPathInLevelRecord;
            gameObject.SetActive(rewindState.IsActive);

            currentTime = rewindState.CurrentTime;
            timeAtCheckpoint = rewindState.TimeAtCheckpoint;
            activeAtCheckpoint = rewindState.ActiveAtCheckpoint;

            updatePosition();
        }

        public object RewindGetState()
        {
            return new RewindableMovementOnPathInLevelRecord(gameObject.activeSelf, currentTime, timeAtCheckpoint, activeAtCheckpoint);
        }

        public class RewindableMovementOnPathInLevelRecord
        {
            public bool IsActive;
            public float CurrentTime;
            public float TimeAtCheckpoint;
            public bool ActiveAtCheckpoint;
            
            public RewindableMovementOnPathInLevelRecord(bool isActive, float currentTime, float timeAtCheckpoint, bool activeAtCheckpoint)
            {
                this.IsActive = isActive;
                this.CurrentTime = currentTime;
                this.TimeAtCheckpoint = timeAtCheckpoint;
                this.ActiveAtCheckpoint = activeAtCheckpoint;
            }

            public override string ToString()
            {
                return $"" +
                    $" * {nameof(RewindableMovementOnPathInLevelRecord)}\n" +
                    $"    - {nameof(IsActive)}: {IsActive.ToString()}\n" +
                    $"";
            }
        }
    }
}
