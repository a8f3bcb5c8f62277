using UnityEngine;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Sits on the rider's colliders so level triggers can tell the rider apart. On the head it
    /// reports ground hits to the rider, which decides whether the race is over.
    /// </summary>
    public class CharacterTrigger : MonoBehaviour
    {
        public Character Character;
        public bool IsHead = false;

        protected void Awake()
        {
            if (Character == null)
                Character = GetComponentInParent<Character>();
        }

        protected void OnTriggerEnter2D(Collider2D other)
        {
            onHit(other);
        }

        protected void OnCollisionEnter2D(Collision2D collision)
        {
            onHit(collision.collider);
        }

        protected void onHit(Collider2D other)
        {
            if (IsHead && Character != null && other != null)
                Character.OnHeadHit(other);
        }
    }
}
