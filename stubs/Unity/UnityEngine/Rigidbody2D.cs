// Stand-in for UnityEngine.Rigidbody2D: plain state, no simulation. Position and rotation are
// the transform's; velocities, mass, flags and the forces added are kept as set.
using System;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }
    [Flags] public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezeRotation = 4, FreezePosition = 3, FreezeAll = 7 }

    public sealed class Rigidbody2D : Component
    {
        [field: SerializeField] public Vector2 velocity { get; set; }
        [field: SerializeField] public float angularVelocity { get; set; }
        [field: SerializeField] public float mass { get; set; } = 1f;
        [field: SerializeField] public float gravityScale { get; set; } = 1f;
        [field: SerializeField] public float angularDrag { get; set; } = 0.05f;
        [field: SerializeField] public RigidbodyType2D bodyType { get; set; }
        [field: SerializeField] public bool simulated { get; set; } = true;
        [field: SerializeField] public RigidbodyConstraints2D constraints { get; set; }
        [field: SerializeField] public Vector2 centerOfMass { get; set; }
        /// <summary>The forces and torques added since the last ResetForces (recorded only).</summary>
        public Vector2 totalForce { get; set; }
        public float totalTorque { get; set; }
        bool sleeping;

        public bool isKinematic { get => bodyType == RigidbodyType2D.Kinematic; set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        public bool freezeRotation
        {
            get => (constraints & RigidbodyConstraints2D.FreezeRotation) != 0;
            set => constraints = value ? constraints | RigidbodyConstraints2D.FreezeRotation : constraints & ~RigidbodyConstraints2D.FreezeRotation;
        }
        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }
        public float rotation
        {
            get => transform.eulerAngles.z;
            set { var e = transform.eulerAngles; transform.eulerAngles = new Vector3(e.x, e.y, value); }
        }
        /// <summary>
        /// The rotation is set at once. In Unity, MoveRotation takes effect during the next physics
        /// step.
        /// </summary>
        public void MoveRotation(float angle) => rotation = angle;
        /// <summary>
        /// The mode is ignored and velocity never changes: an impulse is summed into totalForce
        /// just like a force. Unity applies an impulse to the velocity at once and integrates
        /// forces during the physics step.
        /// </summary>
        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force) { totalForce += force; sleeping = false; }
        public void AddRelativeForce(Vector2 relativeForce, ForceMode2D mode = ForceMode2D.Force) => AddForce(GetRelativeVector(relativeForce), mode);
        public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode = ForceMode2D.Force)
        {
            AddForce(force, mode);
            var arm = position - (Vector2)transform.TransformPoint(centerOfMass);
            totalTorque += arm.x * force.y - arm.y * force.x;
        }
        public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force) { totalTorque += torque; sleeping = false; }

        public Vector2 GetRelativeVector(Vector2 relativeVector) => Quaternion.Euler(0f, 0f, rotation) * relativeVector;

        public void Sleep() => sleeping = true;
        public void WakeUp() => sleeping = false;
        public bool IsSleeping() => sleeping;
        public bool IsAwake() => !sleeping;
    }
}
