// Stand-in for DOTween (Demigiant): the options of a float tween.
namespace DG.Tweening.Plugins.Options
{
    public struct FloatOptions : IPlugOptions
    {
        public bool snapping;
    }
}
