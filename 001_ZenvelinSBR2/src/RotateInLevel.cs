/*
 * Derives the Z angle entirely from one accumulated timer. Pausing, resetting, changing settings
 * and rewinding therefore only need to read or set that timer.
 */
using Zenvelin.Helpers;
using UnityEngine;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Rotates the object which has this script attached to it once (IntervalDuration + RotationDuration)
    /// </summary>
    public class RotateInLevel : MonoBehaviour, IRewindable
    {
        [SerializeField]
        protected float RotationPerCycle = 90f;

        [SerializeField]
        protected float RotationDuration = 2f;

        [SerializeField]
        protected float IntervalDuration = 2f;

        protected Transform target;
        /// <summary>
        /// Game-time seconds since start or the last reset, and the only value the rewind record
        /// stores.
        /// </summary>
        protected float timer = 0;
        /// <summary>
        /// The Z euler angle at Awake, which every computed angle is added to.
        /// </summary>
        protected float initialRotation;

        protected bool paused;

        /// <summary>
        /// Supplies the deltaTime, so the rotation follows this game time reference instead of
        /// Time.deltaTime.
        /// </summary>
        public GameTimeReference GameTimescale;

        public void Awake()
        {
            target = transform;
            initialRotation = target.localRotation.eulerAngles.z;
        }

        public void Update()
        {
            if (!paused)
            {
                this.timer += GameTimescale.deltaTime;

                // With RotationDuration 2, IntervalDuration 2, RotationPerCycle 90 and timer 5,
                // actualTime is 1 and cycles is 1, so the angle is initial + 90 + 45. At timer 7,
                // actualTime is 3, so the interval branch holds initial + 180.
                float actualTime = this.timer % (RotationDuration + IntervalDuration);
                int cycles = Mathf.FloorToInt(this.timer / (RotationDuration + IntervalDuration));

                float newRot;
                if (actualTime <= RotationDuration)
                {
                    newRot = initialRotation + cycles * RotationPerCycle + RotationPerCycle * (actualTime / RotationDuration);
                    target.SetLocalEulerAngleZ(newRot);
                }
                else
                {
                    // During the interval, the angle stays at the end of the current cycle's turn.
                    newRot = initialRotation + (cycles + 1) * RotationPerCycle;
                    target.SetLocalEulerAngleZ(newRot);
                }
            }
        }

        public void SetPaused(bool paused)
        {
            this.paused = paused;
        }

        /// <summary>
        /// Changing any setting zeroes the timer, so the next Update recomputes the angle from
        /// initialRotation.
        /// </summary>
        public void SetRotationPerCycle(float rotation)
        {
            timer = 0;
            RotationPerCycle = rotation;
        }

        public void SetRotationDuration(float duration)
        {
            timer = 0;
            RotationDuration = duration;
        }

        public void SetIntervalDuration(float duration)
        {
            timer = 0;
            IntervalDuration = duration;
        }

        /// <summary>
        /// Unlike the setters, this applies the initial angle at once, without waiting for Update.
        /// </summary>
        public void Reset()
        {
            timer = 0;
            if (target != null)
            {
                target.SetLocalEulerAngleZ(initialRotation);
            }
        }

        #region Rewindable

        public class RewindableRotateInLevel
        {
            public float Timer;

            public RewindableRotateInLevel(float Timer)
            {
                this.Timer = Timer;
            }

            public override string ToString()
            {
                return " * RewindableRotateInLevel\n" +
                    "    - Timer: " + Timer + "\n";
            }
        }

        /// <summary>
        /// Update runs right after the timer is set, so the angle is applied at once, one frame of
        /// deltaTime later than the saved timer. While paused, Update skips, and the angle changes
        /// on the first unpaused frame.
        /// </summary>
        public void RewindSetState(object state)
        {
            var castedState = state as RewindableRotateInLevel;
            timer = castedState.Timer;
            Update();
        }

        /**
            Called by the rewind manager if the rewind state should be saved.
        **/
        public object RewindGetState()
        {
            return new RewindableRotateInLevel(timer);
        }
        #endregion
    }
}
