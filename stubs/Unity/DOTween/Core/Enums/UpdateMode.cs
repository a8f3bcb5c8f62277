// Stand-in for DOTween (Demigiant): the internal UpdateMode of a position change. Update is a
// step of the loop (fires start, step and interval callbacks); Goto is a jump (Goto, Rewind,
// Complete), which fires only update and complete callbacks.
namespace DG.Tweening.Core.Enums
{
    internal enum UpdateMode
    {
        Update,
        Goto
    }
}
