/*
 * Four choices for how an active state is handled on reset.
 */
namespace Zenvelin.SBR2
{
    public enum ActivateOnResetBehaviour
    {
        DoNothing,
        RetainCurrentState,
        ForceDisable,
        ForceEnable
    }
}
