// Stand-in for DOTween (Demigiant): the options of a Vector2/Vector3 tween (one-axis constraint,
// snapping to whole numbers).
namespace DG.Tweening.Plugins.Options
{
    public struct VectorOptions : IPlugOptions
    {
        public AxisConstraint axisConstraint;
        public bool snapping;
    }
}
