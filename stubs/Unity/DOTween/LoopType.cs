// Stand-in for DOTween (Demigiant): the LoopType enum (how a tween repeats).
namespace DG.Tweening
{
    public enum LoopType
    {
        Restart,
        Yoyo,
        Incremental
    }
}
