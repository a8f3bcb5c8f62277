/*
 * Copies a Rigidbody2D's position, rotation, velocities and simulated/kinematic flags into a new
 * record and writes such a record back. The Rewinder base calls init once before either, and skips
 * setState for a null record.
 */
using UnityEngine;

namespace Zenvelin
{
    /// <summary>
    /// Takes and restores the motion of the Rigidbody2D on the GameObject: position, rotation,
    /// velocities and whether it is simulated and kinematic.
    /// </summary>
    public class RewinderForRigidBody2D : Rewinder
    {
        public class RewinderRigidBody2DRecord
        {
            public Vector2 Position;
            public float Rotation;
            public Vector2 Velocity;
            public float AngularVelocity;
            public bool Simulated;
            public bool IsKinematic;
        }

        protected Rigidbody2D body;

        protected override void init()
        {
            // Stays null when the GameObject has no Rigidbody2D; since init runs only once, a body
            // added later is not found, and getState and setState then do nothing.
            body = GetComponent<Rigidbody2D>();
        }

        protected override object getState()
        {
            if (body == null)
                return null;
            return new RewinderRigidBody2DRecord
            {
                Position = body.position,
                Rotation = body.rotation,
                Velocity = body.velocity,
                AngularVelocity = body.angularVelocity,
                Simulated = body.simulated,
                IsKinematic = body.isKinematic
            };
        }

        protected override void setState(object state)
        {
            if (body == null)
                return;
            // Throws InvalidCastException if handed another Rewinder's record, e.g. when
            // RewinderUtils matches states to a hierarchy that has changed.
            var record = (RewinderRigidBody2DRecord)state;
            body.isKinematic = record.IsKinematic;
            body.simulated = record.Simulated;
            body.position = record.Position;
            body.rotation = record.Rotation;
            body.velocity = record.Velocity;
            body.angularVelocity = record.AngularVelocity;
        }
    }
}
