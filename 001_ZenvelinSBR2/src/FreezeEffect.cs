using UnityEngine;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Ice over the bike while it is frozen; it grows in over GrowDuration. Bike creates and
    /// destroys it.
    /// </summary>
    public class FreezeEffect : MonoBehaviour
    {
        public float GrowDuration = 0.3f;
        public ParticleSystem Particles;

        protected float age;
        protected Vector3 fullScale;

        protected void Awake()
        {
            fullScale = transform.localScale;
        }

        protected void OnEnable()
        {
            age = 0f;
            transform.localScale = Vector3.zero;
            if (Particles != null)
                Particles.Play();
        }

        protected void Update()
        {
            if (age < GrowDuration)
            {
                age += Time.deltaTime;
                transform.localScale = fullScale * Mathf.Clamp01(age / GrowDuration);
            }
        }
    }
}
