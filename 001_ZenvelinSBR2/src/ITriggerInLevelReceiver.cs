/*
 * Contract notified with the TriggerInLevel that was executed.
 */
namespace Zenvelin.SBR2
{
    public interface ITriggerInLevelReceiver
    {
        void TriggerExecuted(TriggerInLevel triggerInLevel);
    }
}
