// Stand-in for DOTween (Demigiant): the options of a Color tween (alphaOnly for the fades).
namespace DG.Tweening.Plugins.Options
{
    public struct ColorOptions : IPlugOptions
    {
        public bool alphaOnly;
    }
}
