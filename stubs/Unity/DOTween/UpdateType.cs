// Stand-in for DOTween (Demigiant): the UpdateType enum. The stand-in advances Normal, Late
// and Fixed tweens in the same step after LateUpdate; Manual tweens are not advanced.
namespace DG.Tweening
{
    public enum UpdateType
    {
        Normal,
        Late,
        Fixed,
        Manual
    }
}
