// Stand-in for DOTween (Demigiant): the RotateMode enum of the rotation shortcuts. Fast takes the
// shortest way; the others rotate by the full euler difference.
namespace DG.Tweening
{
    public enum RotateMode
    {
        Fast,
        FastBeyond360,
        WorldAxisAdd,
        LocalAxisAdd
    }
}
