// Stand-in for DOTween (Demigiant): the LogBehaviour enum passed to DOTween.Init.
namespace DG.Tweening
{
    public enum LogBehaviour
    {
        Default,
        Verbose,
        ErrorsOnly
    }
}
