// Stand-in for DOTween (Demigiant): the AxisConstraint enum that limits a vector tween to one axis
// (used by DOLocalMoveY, DOAnchorPosX/Y).
namespace DG.Tweening
{
    public enum AxisConstraint
    {
        None = 0,
        X = 2,
        Y = 4,
        Z = 8,
        W = 16
    }
}
