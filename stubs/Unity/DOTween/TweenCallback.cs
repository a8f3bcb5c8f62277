// Stand-in for DOTween (Demigiant): the TweenCallback delegate used for tween and sequence callbacks.
namespace DG.Tweening
{
    public delegate void TweenCallback();
}
