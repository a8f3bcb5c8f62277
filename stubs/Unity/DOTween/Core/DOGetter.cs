// Stand-in for DOTween (Demigiant): the getter delegate a tween reads its start value from.
namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
}
