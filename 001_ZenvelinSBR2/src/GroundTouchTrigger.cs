using UnityEngine;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// A trigger collider at a wheel that tells Bike whether it touches ground, what it touches and
    /// its ground material, and whether that changed in the last physics step.
    /// </summary>
    public class GroundTouchTrigger : MonoBehaviour
    {
        public LayerMask GroundLayers = ~0;

        protected Collider2D ownCollider;
        protected int contacts;
        protected bool isTouching;
        protected Collider2D other;
        protected GroundMaterial groundMaterial;
        protected float changedAt = -1f;

        public Collider2D Collider
        {
            get
            {
                if (ownCollider == null)
                    ownCollider = GetComponent<Collider2D>();
                return ownCollider;
            }
        }

        /// <summary>
        /// Set directly on a rewind; that does not count as a change.
        /// </summary>
        public bool IsTouching
        {
            get => isTouching;
            set
            {
                isTouching = value;
                contacts = value ? Mathf.Max(1, contacts) : 0;
            }
        }

        public Collider2D Other
        {
            get => other;
            set
            {
                other = value;
                if (other != null)
                {
                    var material = other.GetComponentInParent<GroundMaterial>();
                    if (material != null)
                        groundMaterial = material;
                }
            }
        }

        /// <summary>
        /// The last ground material touched; kept while in the air.
        /// </summary>
        public GroundMaterial GroundMaterial => groundMaterial;

        /// <summary>
        /// True during the physics step after the contact began or ended.
        /// </summary>
        public bool HasChanged
        {
            get
            {
                float since = Time.time - changedAt;
                return changedAt >= 0f && since > 0f && since <= Time.fixedDeltaTime * 1.5f;
            }
        }

        protected bool isGround(Collider2D collider)
        {
            return (GroundLayers.value & (1 << collider.gameObject.layer)) != 0;
        }

        protected void OnTriggerEnter2D(Collider2D collider)
        {
            if (!isGround(collider))
                return;
            contacts++;
            Other = collider;
            if (!isTouching)
            {
                isTouching = true;
                changedAt = Time.time;
            }
        }

        protected void OnTriggerExit2D(Collider2D collider)
        {
            if (!isGround(collider))
                return;
            contacts = Mathf.Max(0, contacts - 1);
            if (contacts == 0 && isTouching)
            {
                isTouching = false;
                other = null;
                changedAt = Time.time;
            }
        }
    }
}
