// Stand-in for DOTween (Demigiant): the base of everything a Sequence can hold (tweens and
// callbacks), with its time position inside the sequence.
namespace DG.Tweening.Core
{
    public abstract class ABSSequentiable
    {
        internal float sequencedPosition;
        internal float sequencedEndPosition;
    }
}
