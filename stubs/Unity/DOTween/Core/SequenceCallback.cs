// Stand-in for DOTween (Demigiant): a callback placed at a time position inside a Sequence
// (AppendCallback, InsertCallback, PrependCallback).
namespace DG.Tweening.Core
{
    internal sealed class SequenceCallback : ABSSequentiable
    {
        internal readonly TweenCallback callback;
    }
}
