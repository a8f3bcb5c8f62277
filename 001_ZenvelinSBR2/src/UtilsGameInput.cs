/*
 * Finds the keyboard key that triggers a given mechanic by locating the inventory slot that holds
 * it and mapping that slot to one of the key codes on Game. Action slots map straight to their
 * action keys, while control slots are resolved through the item sitting in them.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zenvelin.SBR2
{
    public static class UtilsGameInput
    {
        public static KeyCode GetKeyForMechanic(Mechanic mechanic, Inventory inventory)
        {
            var slot = inventory.GetSlotOfMechanic(mechanic);

            if (slot != null)
            {
                if (slot.Category == SlotCategory.Action0)
                {
                    return Game.KeyAction0;
                }
                else if (slot.Category == SlotCategory.Action1)
                {
                    return Game.KeyAction1;
                }
                else if (slot.Category == SlotCategory.Action2)
                {
                    return Game.KeyAction2;
                }
                else if (slot.Category == SlotCategory.Control0 ||
                         slot.Category == SlotCategory.Control1 ||
                         slot.Category == SlotCategory.Control2 ||
                         slot.Category == SlotCategory.Control3)
                {
                    // For control slots the key depends on the mechanic of the item in the slot,
                    // not on the slot's index. Forward tilt maps to the right tilt key and
                    // backward tilt maps to the left tilt key.
                    var item = inventory.GetItemInSlot(slot.Category);
                    if (item != null && item.Mechanic == Mechanic.SpeedLeft)
                    {
                        return Game.KeySpeedLeft;
                    }
                    else if (item != null && item.Mechanic == Mechanic.SpeedRight)
                    {
                        return Game.KeySpeedRight;
                    }
                    else if (item != null && item.Mechanic == Mechanic.TiltForward)
                    {
                        return Game.KeyTiltRight;
                    }
                    else if (item != null && item.Mechanic == Mechanic.TiltBackward)
                    {
                        return Game.KeyTiltLeft;
                    }
                }
            }

            // Reached when no slot holds the mechanic, when the slot has another category, or when
            // the control slot is empty or its item has any other mechanic.
            return KeyCode.None;
        }
    }
}
