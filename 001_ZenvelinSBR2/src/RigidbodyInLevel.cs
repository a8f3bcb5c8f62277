/*
 * Captures the starting state of the object's rigidbody and transform Rewinders in Awake and
 * writes it back on Reset, returning the physics object to its initial pose. It also runs in edit
 * mode.
 */
using UnityEngine;

namespace Zenvelin.SBR2
{
    [RequireComponent(typeof(RewinderForRigidBody2D))]
    [RequireComponent(typeof(RewinderForTransform))]
    [ExecuteInEditMode]
    public class RigidbodyInLevel : MonoBehaviour
    {
        [Tooltip("Whether or not to record it as active in the very first record in the RewinderForTransform.")]
        public bool StartsActive = true;

        protected RewinderForRigidBody2D rewinderForRigidbody2D;
        protected RewinderForTransform rewinderForTransform;

        protected object rigidbodyInitState;
        protected RewinderForTransform.RewinderTransformRecord transformInitState;

        void Awake()
        {
            rewinderForRigidbody2D = GetComponentInChildren<RewinderForRigidBody2D>();
            rewinderForRigidbody2D.Init();
            rigidbodyInitState = rewinderForRigidbody2D.GetState();

            rewinderForTransform = GetComponentInChildren<RewinderForTransform>();
            rewinderForTransform.Init();
            // The transform state is cast to its record type so IsActive can be replaced by
            // StartsActive, whatever the object's activity was at Awake.
            transformInitState = (RewinderForTransform.RewinderTransformRecord)rewinderForTransform.GetState();
            transformInitState.IsActive = StartsActive;
        }

        /// <summary>
        /// Unity also calls a method named Reset in the editor. The null check skips restoring
        /// until Awake has cached the rewinders.
        /// </summary>
        public virtual void Reset()
        {
            if (rewinderForRigidbody2D != null)
            {
                rewinderForRigidbody2D.SetState(rigidbodyInitState);
                rewinderForTransform.SetState(transformInitState);
            }
        }
    }
}
