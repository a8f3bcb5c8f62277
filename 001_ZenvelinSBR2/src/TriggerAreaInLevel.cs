/*
 * Turns 2D trigger contacts into enter and exit calls on ITriggerAreaInLevelReceiver components.
 * The trigger callbacks only record state: an entering object on a matching layer has its first
 * receiver stored and a flag set, and that receiver leaving sets a second flag. Update turns the
 * flags into calls, first to the stored receiver and then to every receiver found on the
 * receiversInLevel objects, passing this area in each call. The last-sent fields stop the same
 * event from repeating. Rewind reads and writes all of this state, plus whether Trigger2D's object
 * is active.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenvelin.Helpers;

public class TriggerAreaInLevel : MonoBehaviour, ITrigger2DReceiver, Zenvelin.IRewindable
{
    /// <summary>
    /// Rewind saves and restores whether this object's GameObject is active.
    /// </summary>
    public Trigger2D Trigger2D;

    [System.NonSerialized]
    public GameObject Other;

    public enum TriggerKey
    {
        Trigger,
        SlowMotion,
        Freeze,
    }

    public TriggerKey Key;
    public float FloatValue;
    public string StringValue;

    /// <summary>
    /// These objects are searched for receiver components on each enter and exit, and null entries
    /// are skipped.
    /// </summary>
    public GameObject[] receiversInLevel;

    public LayerMask triggerLayers;

    /// <summary>
    /// One scratch list is reused by every component lookup, so no lookup allocates a new list.
    /// </summary>
    protected List<ITriggerAreaInLevelReceiver> tmpValidReceivers = new List<ITriggerAreaInLevelReceiver>(10);

    /// <summary>
    /// Only the first receiver found on the most recent entering object is kept, and a later enter
    /// by another object replaces it.
    /// </summary>
    protected ITriggerAreaInLevelReceiver dynamicReceiver;

    protected bool dynamicReceiverEntered;
    protected bool dynamicReceiverLeft;


    /// <summary>
    /// These fields hold the receiver each event was last sent to, and each is cleared when the
    /// opposite event is handled.
    /// </summary>
    protected ITriggerAreaInLevelReceiver lastDynamicReceiverForEnter;
    protected ITriggerAreaInLevelReceiver lastDynamicReceiverForExit;

    /// <summary>
    /// Handling is deferred to Update, so both flags can be set in one frame; enter is handled
    /// first. Example: A enters, so enter fires and lastExit becomes null. A enters again, but
    /// lastEnter is A, so nothing fires. A leaves, so exit fires, lastExit becomes A, and lastEnter
    /// and dynamicReceiver become null.
    /// </summary>
    public void Update()
    {
        if (dynamicReceiverEntered)
        {
            dynamicReceiverEntered = false;

            if (dynamicReceiver != lastDynamicReceiverForEnter)
            {
                lastDynamicReceiverForEnter = dynamicReceiver;
                OnTriggerAreaEnter();
            }

            // Clearing this lets a later exit of this receiver fire.
            lastDynamicReceiverForExit = null;
        }

        if (dynamicReceiverLeft)
        {
            dynamicReceiverLeft = false;
            // The null check keeps OnTriggerAreaExit from being called without a receiver.
            if (dynamicReceiver != null && dynamicReceiver != lastDynamicReceiverForExit)
            {
                lastDynamicReceiverForExit = dynamicReceiver;
                OnTriggerAreaExit();
            }

            // Resetting these means the next enter, even by the same receiver, fires again.
            lastDynamicReceiverForEnter = null;
            dynamicReceiver = null;
        }
    }

    /// <summary>
    /// Expects dynamicReceiver to be set, since it is called before the level receivers.
    /// </summary>
    protected virtual void OnTriggerAreaEnter()
    {
        dynamicReceiver.TriggerAreaEnter(this);

        foreach (var receiverHolder in receiversInLevel)
        {
            if (receiverHolder != null)
            {
                tmpValidReceivers.Clear();
                Utils.GetScriptsWithInterfaceNonAlloc<ITriggerAreaInLevelReceiver>(ref tmpValidReceivers, receiverHolder);
                foreach (var receiver in tmpValidReceivers)
                {
                    receiver.TriggerAreaEnter(this);
                }
                tmpValidReceivers.Clear();
            }
        }
    }

    /// <summary>
    /// Mirrors OnTriggerAreaEnter with exit calls. Update clears dynamicReceiver only after this
    /// returns.
    /// </summary>
    protected virtual void OnTriggerAreaExit()
    {
        dynamicReceiver.TriggerAreaExit(this);

        foreach (var receiverHolder in receiversInLevel)
        {
            if (receiverHolder != null)
            {
                tmpValidReceivers.Clear();
                Utils.GetScriptsWithInterfaceNonAlloc<ITriggerAreaInLevelReceiver>(ref tmpValidReceivers, receiverHolder);
                foreach (var receiver in tmpValidReceivers)
                {
                    receiver.TriggerAreaExit(this);
                }
                tmpValidReceivers.Clear();
            }
        }
    }

    public void OnCustomTriggerEnter2D(Trigger2D trigger, Collider2D other)
    {
        if (other.gameObject != null)
        {
            // Example: an object on layer 8 gives 1 << 8 = 256, which passes only if bit 8 is set
            // in the mask.
            if ((triggerLayers.value & (1 << other.gameObject.layer)) != 0) // test if "other" object is in the layer mask
            {
                tmpValidReceivers.Clear();
                Utils.GetScriptsWithInterfaceNonAlloc<ITriggerAreaInLevelReceiver>(ref tmpValidReceivers, other.gameObject);

                if (tmpValidReceivers.Count > 0)
                {
                    // An object with no receiver is ignored and leaves the currently tracked
                    // receiver unchanged.
                    dynamicReceiver = tmpValidReceivers[0];
                    dynamicReceiverEntered = true;
                    tmpValidReceivers.Clear();
                }
            }
        }
    }

    /// <summary>
    /// This is part of ITrigger2DReceiver and does nothing.
    /// </summary>
    public void OnCustomTriggerStay2D(Trigger2D trigger, Collider2D other)
    {
    }

    public void OnCustomTriggerExit2D(Trigger2D trigger, Collider2D other)
    {
        // Only the tracked receiver leaving sets this; Update then drops it.
        if ((triggerLayers.value & (1 << other.gameObject.layer)) != 0) // test if "other" object is in the layer mask
        {
            // The list is filled without clearing first, so it relies on every other use leaving
            // it empty.
            Utils.GetScriptsWithInterfaceNonAlloc<ITriggerAreaInLevelReceiver>(ref tmpValidReceivers, other.gameObject);
            if (tmpValidReceivers.Contains(dynamicReceiver))
                dynamicReceiverLeft = true;
            tmpValidReceivers.Clear();
        }
    }

    /// <summary>
    /// State must be a RewindableTriggerAreaInLevelRecord; any other type makes data null and the
    /// field reads throw. Pending flags are restored too, so an event recorded but not yet handled
    /// fires on the next Update.
    /// </summary>
    public virtual void RewindSetState(object state)
    {
        var data = state as RewindableTriggerAreaInLevelRecord;

        dynamicReceiver =  data.DynamicReceiver;
        dynamicReceiverEntered =  data.DynamicReceiverEntered;
        dynamicReceiverLeft =  data.DynamicReceiverLeft;
        lastDynamicReceiverForEnter =  data.LastDynamicReceiverForEnter;
        lastDynamicReceiverForExit =  data.LastDynamicReceiverForExit;

        Trigger2D.gameObject.SetActive(data.Trigger2DIsActive);
    }

    /// <summary>
    /// The record holds references to the receivers, not copies of them.
    /// </summary>
    public virtual object RewindGetState()
    {
        return new RewindableTriggerAreaInLevelRecord(
                dynamicReceiver,
                dynamicReceiverEntered,
                dynamicReceiverLeft,
                lastDynamicReceiverForEnter,
                lastDynamicReceiverForExit,
                Trigger2D.gameObject.activeSelf
        );
    }


    /// <summary>
    /// Holds one snapshot, with fields in the same order as the constructor parameters.
    /// </summary>
    public class RewindableTriggerAreaInLevelRecord
    {
        public ITriggerAreaInLevelReceiver DynamicReceiver;
        public bool DynamicReceiverEntered;
        public bool DynamicReceiverLeft;
        public ITriggerAreaInLevelReceiver LastDynamicReceiverForEnter;
        public ITriggerAreaInLevelReceiver LastDynamicReceiverForExit;
        public bool Trigger2DIsActive;

        public RewindableTriggerAreaInLevelRecord(
            ITriggerAreaInLevelReceiver dynamicReceiver,
            bool dynamicReceiverEntered,
            bool dynamicReceiverLeft,
            ITriggerAreaInLevelReceiver lastDynamicReceiverForEnter,
            ITriggerAreaInLevelReceiver lastDynamicReceiverForExit,
            bool trigger2DIsActive
        )
        {
            DynamicReceiver =  dynamicReceiver;
            DynamicReceiverEntered =  dynamicReceiverEntered;
            DynamicReceiverLeft =  dynamicReceiverLeft;
            LastDynamicReceiverForEnter =  lastDynamicReceiverForEnter;
            LastDynamicReceiverForExit =  lastDynamicReceiverForExit;
            Trigger2DIsActive =  trigger2DIsActive;
        }

        /// <summary>
        /// Builds multi-line text listing every field, with each receiver shown through its own
        /// ToString.
        /// </summary>
        public override string ToString()
        {
            return
                " * RewindableTriggerAreaInLevelRecord" + "\n" +
                "    - DynamicReceiver: " + DynamicReceiver + "\n" +
                "    - DynamicReceiverEntered: " + DynamicReceiverEntered + "\n" +
                "    - DynamicReceiverLeft: " + DynamicReceiverLeft + "\n" +
                "    - LastDynamicReceiverForEnter: " + LastDynamicReceiverForEnter + "\n" +
                "    - LastDynamicReceiverForExit: " + LastDynamicReceiverForExit + "\n" +
                "    - Trigger2DIsActive: " + Trigger2DIsActive + "\n" +
                "";
        }
    }
}
