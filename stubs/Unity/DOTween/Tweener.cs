// Stand-in for DOTween (Demigiant): Tweener, a tween of one value between a start and an end
// (the base of TweenerCore), which can be turned into a From tween.
namespace DG.Tweening
{
    public abstract class Tweener : Tween
    {
        internal bool hasManuallySetStartValue;

        // From(): the current value becomes the end, the given end (plus the current value when
        // relative) the start, and the target jumps to the start at once.
        internal abstract void SetFrom(bool relative);
    }
}
