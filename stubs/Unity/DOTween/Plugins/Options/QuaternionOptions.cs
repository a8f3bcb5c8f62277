// Stand-in for DOTween (Demigiant): the options of a rotation tween (Quaternion driven by euler
// angles).
namespace DG.Tweening.Plugins.Options
{
    public struct QuaternionOptions : IPlugOptions
    {
        public RotateMode rotateMode;
    }
}
