using Zenvelin.Helpers;
using UnityEngine;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// A rocket from the bike's pool. Init launches it along dir, starting at the bike's speed and
    /// speeding up; it explodes on the first hit or when its life runs out, then goes back to the
    /// pool (inactive).
    /// </summary>
    [RequireComponent(typeof(Rigidbody2D))]
    public class Rocket : MonoBehaviour
    {
        public float Acceleration = 40f;
        public float MaxSpeed = 60f;
        public float LifeTime = 3f;
        public LayerMask HitLayers = ~0;
        public SingleExplosion Explosion;
        public ParticleSystem TrailParticles;

        protected Rigidbody2D body;
        protected Vector2 direction;
        protected float speed;
        protected float age;
        protected bool exploded;

        /// <summary>
        /// Called before the pooled object is activated.
        /// </summary>
        public void Init(float speed, Vector3 dir)
        {
            body = GetComponent<Rigidbody2D>();
            if (body == null)
                body = gameObject.AddComponent<Rigidbody2D>();
            direction = ((Vector2)dir).normalized;
            this.speed = speed;
            age = 0f;
            exploded = false;
            body.position = transform.position;
            body.rotation = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
            body.velocity = direction * speed;
            body.angularVelocity = 0f;
            UtilsParticles.StartParticleEmission(TrailParticles);
        }

        protected void FixedUpdate()
        {
            if (exploded)
                return;
            age += Time.fixedDeltaTime;
            speed = Mathf.Min(MaxSpeed, speed + Acceleration * Time.fixedDeltaTime);
            body.velocity = direction * speed;
            if (age >= LifeTime)
                explode();
        }

        protected void OnTriggerEnter2D(Collider2D other)
        {
            // The bike that shot it does not stop it.
            if (!exploded && (HitLayers.value & (1 << other.gameObject.layer)) != 0 && other.GetComponentInParent<BikeAndCharacter>() == null)
                explode();
        }

        protected void explode()
        {
            exploded = true;
            body.velocity = Vector2.zero;
            if (Explosion != null)
                Explosion.Activate();
            UtilsParticles.StopParticleEmission(TrailParticles);
            gameObject.SetActive(false);
        }
    }
}
