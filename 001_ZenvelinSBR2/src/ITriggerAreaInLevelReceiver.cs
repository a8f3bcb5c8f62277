/*
 * Contract notified when a TriggerAreaInLevel is entered and when it is exited.
 */
using UnityEngine;

public interface ITriggerAreaInLevelReceiver
{
    void TriggerAreaEnter(TriggerAreaInLevel triggerAreaInLevel);
    void TriggerAreaExit(TriggerAreaInLevel triggerAreaInLevel);
}
