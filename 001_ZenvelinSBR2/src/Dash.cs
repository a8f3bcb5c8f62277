using Zenvelin.Helpers;
using UnityEngine;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// The dash effect at the back wheel: grows while charging, bursts on DashNow and then lives
    /// for EffectDuration; a cancel ends it at once. Bike destroys it once IsAlive is false.
    /// </summary>
    public class Dash : MonoBehaviour
    {
        public Transform ChargeVisual;
        public float MaxChargeScale = 1f;
        public ParticleSystem ChargeParticles;
        public ParticleSystem DashParticles;
        public float EffectDuration = 1f;

        protected bool isCharging;
        protected bool dashed;
        protected bool cancelled;
        protected float timeSinceDash;

        public bool IsAlive => !cancelled && (!dashed || timeSinceDash < EffectDuration);

        public void StartCharging()
        {
            isCharging = true;
            dashed = cancelled = false;
            timeSinceDash = 0f;
            UpdateProgress(0f, 1f);
            UtilsParticles.StartParticles(ChargeParticles);
        }

        /// <summary>
        /// turn is the bike's facing (1 or -1), so the effect points backwards either way.
        /// </summary>
        public void UpdateProgress(float progress, float turn)
        {
            if (ChargeVisual != null)
            {
                float s = Mathf.Clamp01(progress) * MaxChargeScale;
                ChargeVisual.localScale = new Vector3(s * Mathf.Sign(turn), s, s);
            }
        }

        public void DashNow()
        {
            isCharging = false;
            dashed = true;
            timeSinceDash = 0f;
            UtilsParticles.StopParticleEmission(ChargeParticles);
            UtilsParticles.StartParticles(DashParticles);
        }

        public void CancelDash()
        {
            isCharging = false;
            cancelled = true;
            UtilsParticles.StopParticles(ChargeParticles);
        }

        protected void Update()
        {
            if (dashed)
                timeSinceDash += Time.deltaTime;
        }
    }
}
