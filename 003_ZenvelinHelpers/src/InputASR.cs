using UnityEngine;

namespace Zenvelin.Helpers
{
    /// <summary>
    /// Attack/sustain/release envelope driven by an on/off input. While On, Value rises from
    /// AttackValue to ReleaseValue over the attack duration, then holds (sustain); once off it
    /// falls back to AttackValue over the release duration and the envelope is Off (Idle) again.
    /// Call Update once per frame.
    /// </summary>
    public class InputASR
    {
        public enum Phases
        {
            Off,
            Idle = Off,
            Attack,
            Sustain,
            Release
        }

        public float AttackValue;
        public float ReleaseValue;
        public float AttackDuration;
        public float ReleaseDuration;
        public bool UseUnscaledTime;

        public bool On { get; set; }
        public float Value { get; protected set; }
        public Phases Phase { get; protected set; }

        public InputASR(float AttackValue, float ReleaseValue, float AttackDuration, float ReleaseDuration, bool UseUnscaledTime = false)
        {
            this.AttackValue = AttackValue;
            this.ReleaseValue = ReleaseValue;
            this.AttackDuration = AttackDuration;
            this.ReleaseDuration = ReleaseDuration;
            this.UseUnscaledTime = UseUnscaledTime;
            Reset();
        }

        /// <summary>
        /// Off, at AttackValue, input released.
        /// </summary>
        public void Reset()
        {
            On = false;
            Phase = Phases.Off;
            Value = AttackValue;
        }

        public void SetPhaseAndValue(Phases phase, float value)
        {
            Phase = phase;
            Value = value;
        }

        public void Update()
        {
            float dt = UseUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
            if (On)
            {
                if (Phase == Phases.Off)
                {
                    // A fresh attack starts at the bottom; one from a release goes on from where it is.
                    Value = AttackValue;
                    Phase = Phases.Attack;
                }
                else if (Phase == Phases.Release)
                {
                    Phase = Phases.Attack;
                }

                if (Phase == Phases.Attack)
                {
                    Value = step(Value, ReleaseValue, AttackDuration, dt);
                    if (Value == ReleaseValue)
                        Phase = Phases.Sustain;
                }
            }
            else
            {
                if (Phase == Phases.Attack || Phase == Phases.Sustain)
                    Phase = Phases.Release;

                if (Phase == Phases.Release)
                {
                    Value = step(Value, AttackValue, ReleaseDuration, dt);
                    if (Value == AttackValue)
                        Phase = Phases.Off;
                }
            }
        }

        /// <summary>
        /// Moves towards target at the rate that covers the whole range in duration (at once if
        /// the duration is 0).
        /// </summary>
        protected float step(float value, float target, float duration, float dt)
        {
            if (duration <= 0f)
                return target;
            float rate = Mathf.Abs(ReleaseValue - AttackValue) / duration;
            return Mathf.MoveTowards(value, target, rate * dt);
        }
    }
}
