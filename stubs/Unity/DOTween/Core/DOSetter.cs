// Stand-in for DOTween (Demigiant): the setter delegate a tween writes its value through.
namespace DG.Tweening.Core
{
    public delegate void DOSetter<in T>(T pNewValue);
}
