// Stand-in for DOTween (Demigiant): the interface of a plugin's per-tween options.
namespace DG.Tweening.Plugins.Options
{
    public interface IPlugOptions
    {
    }
}
