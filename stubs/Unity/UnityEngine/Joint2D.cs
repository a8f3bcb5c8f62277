// Stand-in for UnityEngine's 2D joints: plain state (bodies, anchors, motors, limits as set),
// no simulation.
namespace UnityEngine
{
    public struct JointMotor2D { public float motorSpeed { get; set; } public float maxMotorTorque { get; set; } }
    public struct JointSuspension2D { public float dampingRatio { get; set; } public float frequency { get; set; } public float angle { get; set; } }

    /// <summary>
    /// Empty here; Unity's Joint2D also carries connectedBody, break force and torque, and
    /// constrains bodies during physics simulation.
    /// </summary>
    public class Joint2D : Behaviour
    {
    }

    public class AnchoredJoint2D : Joint2D
    {
        [field: SerializeField] public Vector2 anchor { get; set; }
    }

    public sealed class HingeJoint2D : AnchoredJoint2D
    {
    }

    public sealed class WheelJoint2D : AnchoredJoint2D
    {
        [field: SerializeField] public bool useMotor { get; set; }
        [field: SerializeField] public JointMotor2D motor { get; set; } = new JointMotor2D { maxMotorTorque = 10000f };
        [field: SerializeField] public JointSuspension2D suspension { get; set; } = new JointSuspension2D { dampingRatio = 0.7f, frequency = 2f, angle = 90f };
    }

    public sealed class DistanceJoint2D : AnchoredJoint2D
    {
    }
}
