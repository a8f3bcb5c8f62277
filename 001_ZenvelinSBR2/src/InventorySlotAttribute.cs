using System;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// The inventory slot an item of a Mechanic member goes into, with the slot data's extra
    /// number (0 unless given, -1 on many items).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class InventorySlotAttribute : Attribute
    {
        public readonly SlotCategory Slot;
        public readonly int Value;

        public InventorySlotAttribute(SlotCategory slot, int value = 0)
        {
            Slot = slot;
            Value = value;
        }
    }
}
