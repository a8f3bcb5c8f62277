// Stand-in for UnityEngine's 2D joints: plain state (bodies, anchors, motors, limits as set),
// no simulation; reaction forces are zero and joints never break.
namespace UnityEngine
{
    public struct JointMotor2D { public float motorSpeed { get; set; } public float maxMotorTorque { get; set; } }
    public struct JointSuspension2D { public float dampingRatio { get; set; } public float frequency { get; set; } public float angle { get; set; } }
    public struct JointAngleLimits2D { public float min { get; set; } public float max { get; set; } }
    public enum JointLimitState2D { Inactive = 0, LowerLimit = 1, UpperLimit = 2, EqualLimits = 3 }
    public enum JointBreakAction2D { Ignore = 0, CallbackOnly = 1, Disable = 2, Destroy = 3 }

    public class Joint2D : Behaviour
    {
        [field: SerializeField] public Rigidbody2D connectedBody { get; set; }
        [field: SerializeField] public bool enableCollision { get; set; }
        [field: SerializeField] public float breakForce { get; set; } = Mathf.Infinity;
        [field: SerializeField] public float breakTorque { get; set; } = Mathf.Infinity;
        [field: SerializeField] public JointBreakAction2D breakAction { get; set; } = JointBreakAction2D.Destroy;
        public Rigidbody2D attachedRigidbody => GetComponent<Rigidbody2D>();
        public Vector2 reactionForce => Vector2.zero;
        public float reactionTorque => 0f;
        public Vector2 GetReactionForce(float timeStep) => Vector2.zero;
        public float GetReactionTorque(float timeStep) => 0f;
    }

    public class AnchoredJoint2D : Joint2D
    {
        [field: SerializeField] public Vector2 anchor { get; set; }
        [field: SerializeField] public Vector2 connectedAnchor { get; set; }
        [field: SerializeField] public bool autoConfigureConnectedAnchor { get; set; } = true;
    }

    public sealed class HingeJoint2D : AnchoredJoint2D
    {
        [field: SerializeField] public bool useMotor { get; set; }
        [field: SerializeField] public bool useLimits { get; set; }
        [field: SerializeField] public JointMotor2D motor { get; set; } = new JointMotor2D { maxMotorTorque = 10000f };
        [field: SerializeField] public JointAngleLimits2D limits { get; set; } = new JointAngleLimits2D { max = 359f };
        public float referenceAngle => 0f;
        public float jointAngle => 0f;
        public float jointSpeed => 0f;
        public JointLimitState2D limitState => JointLimitState2D.Inactive;
        public float GetMotorTorque(float timeStep) => 0f;
    }

    public sealed class WheelJoint2D : AnchoredJoint2D
    {
        [field: SerializeField] public bool useMotor { get; set; }
        [field: SerializeField] public JointMotor2D motor { get; set; } = new JointMotor2D { maxMotorTorque = 10000f };
        [field: SerializeField] public JointSuspension2D suspension { get; set; } = new JointSuspension2D { dampingRatio = 0.7f, frequency = 2f, angle = 90f };
        public float jointTranslation => 0f;
        public float jointLinearSpeed => 0f;
        public float jointSpeed => 0f;
        public float jointAngle => 0f;
        public float GetMotorTorque(float timeStep) => 0f;
    }

    public sealed class DistanceJoint2D : AnchoredJoint2D
    {
        [field: SerializeField] public float distance { get; set; } = 1f;
        [field: SerializeField] public bool autoConfigureDistance { get; set; } = true;
        [field: SerializeField] public bool maxDistanceOnly { get; set; }
    }
}
