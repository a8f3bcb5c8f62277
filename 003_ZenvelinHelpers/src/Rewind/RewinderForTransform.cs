/*
 * Records activeSelf and the local position, rotation and scale, so a restore puts the object back
 * relative to its current parent.
 */
using UnityEngine;

namespace Zenvelin
{
    /// <summary>
    /// Takes and restores the GameObject's active flag and its local position, rotation and scale.
    /// </summary>
    public class RewinderForTransform : Rewinder
    {
        public class RewinderTransformRecord
        {
            public bool IsActive;
            public Vector3 LocalPosition;
            public Quaternion LocalRotation;
            public Vector3 LocalScale;

            public override string ToString()
            {
                // Rotation is printed as Euler angles rather than as the quaternion's four
                // components.
                return "RewinderTransformRecord(active: " + IsActive + ", pos: " + LocalPosition + ", rot: " + LocalRotation.eulerAngles + ", scale: " + LocalScale + ")";
            }
        }

        protected override object getState()
        {
            return new RewinderTransformRecord
            {
                IsActive = gameObject.activeSelf,
                LocalPosition = transform.localPosition,
                LocalRotation = transform.localRotation,
                LocalScale = transform.localScale
            };
        }

        protected override void setState(object state)
        {
            // Throws InvalidCastException if the record is of another type.
            var record = (RewinderTransformRecord)state;
            transform.localPosition = record.LocalPosition;
            transform.localRotation = record.LocalRotation;
            transform.localScale = record.LocalScale;
            // The active flag is restored after the transform values. It is activeSelf, so an
            // object under an inactive parent stays hidden after SetActive(true).
            gameObject.SetActive(record.IsActive);
        }
    }
}
