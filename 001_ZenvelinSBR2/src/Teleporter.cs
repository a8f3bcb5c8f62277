using UnityEngine;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// The teleport aim shown ahead of the bike. Bike places TeleportTarget; WillCollide tells
    /// whether the target spot is blocked, CooledDown whether the recharge allows a jump.
    /// </summary>
    public class Teleporter : MonoBehaviour
    {
        public GameObject TeleportTarget;
        public float TargetRadius = 0.8f;
        public LayerMask BlockingLayers;
        public SpriteRenderer TargetSprite;
        public Color ReadyColor = Color.white;
        public Color BlockedColor = new Color(1f, 0.3f, 0.3f, 0.6f);

        protected bool cooledDown;

        public bool CooledDown
        {
            get => cooledDown;
            set
            {
                cooledDown = value;
                updateColor();
            }
        }

        public bool WillCollide
        {
            get
            {
                return Physics2D.OverlapCircle(TeleportTarget.transform.position, TargetRadius, BlockingLayers) != null;
            }
        }

        protected void LateUpdate()
        {
            updateColor();
        }

        protected void updateColor()
        {
            if (TargetSprite != null)
                TargetSprite.color = cooledDown && !WillCollide ? ReadyColor : BlockedColor;
        }
    }
}
