/*
 * Holds one slot of a given slot category, whether it is unlocked, and at most one item. SetItem
 * admits an item only if the slot is unlocked and the item's mechanic category equals the one its
 * slot category maps to. Saving goes through InventorySlotData, which keeps the item as its
 * InventoryId, with -1 meaning empty. Loading finds the item by that id in a list of loaded items.
 * The two static maps convert between slot and mechanic categories, and the reverse map throws
 * where one mechanic category spans several slots.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

namespace Zenvelin.SBR2
{
    public class InventorySlot
    {
        /// <summary>
        /// These change only through the constructors, SetItem and SetDeserializedData, so outside
        /// code reads them through the properties below.
        /// </summary>
        protected SlotCategory category;
        protected Item item;
        public bool Unlocked;

        public SlotCategory Category => category;
        public Item Item => item;

        /// <summary>
        /// API Note: Use inventory.GetItemSlot() to create a new slot.
        /// </summary>
        public InventorySlot(SlotCategory category, Item item, bool unlocked)
        {
            this.category = category;
            this.item = item;
            Unlocked = unlocked;
        }

        /// <summary>
        /// The items passed in must already carry their InventoryIds, since the saved slot refers
        /// to its item only by that id.
        /// </summary>
        public InventorySlot(InventorySlotData data, List<Item> itemsWithValidInventoryIds)
        {
            SetDeserializedData(data, itemsWithValidInventoryIds);
        }

        public bool SetItem(Item item)
        {
            // Null clears the slot even when it is locked; the lock and category checks apply only
            // to non-null items.
            if (item == null)
            {
                this.item = null;
                return true;
            }

            // Category mis-match
            if (!Unlocked || item.Category != SlotCategoryToMechanicCategory(Category))
            {
                // On rejection the slot keeps its current item and only logs, so callers must
                // check the false result.
                Debug.LogError("ItemSlot: The item could not be assigend to the slot (item category: " + item.Category + ", slot category: " + Category + ", item mechanik: " + item.Mechanic + ", slot unlocked: " + Unlocked + ").");
                return false;
            }

            this.item = item;
            return true;
        }

        /// <summary>
        /// Many slot categories map to one mechanic category, e.g. Bike0 through Bike5 all give
        /// Bike, so a Bike item fits any of those six slots; slot categories not listed give
        /// Undefined.
        /// </summary>
        public static MechanicCategory SlotCategoryToMechanicCategory(SlotCategory slotCategory)
        {
            switch (slotCategory)
            {
                case SlotCategory.Action0:
                case SlotCategory.Action1:
                case SlotCategory.Action2:
                    return MechanicCategory.Active;

                case SlotCategory.Bike0:
                case SlotCategory.Bike1:
                case SlotCategory.Bike2:
                case SlotCategory.Bike3:
                case SlotCategory.Bike4:
                case SlotCategory.Bike5:
                    return MechanicCategory.Bike;

                case SlotCategory.Control0:
                case SlotCategory.Control1:
                case SlotCategory.Control2:
                case SlotCategory.Control3:
                    return MechanicCategory.Controls;

                case SlotCategory.Ability:
                    return MechanicCategory.Ability;

                case SlotCategory.Consumeable:
                    return MechanicCategory.Consumeable;

                case SlotCategory.Map:
                    return MechanicCategory.Map;

                case SlotCategory.Decoration:
                    return MechanicCategory.Decoration;

                case SlotCategory.Paint:
                    return MechanicCategory.Paint;

                default:
                    return MechanicCategory.Undefined;
            }
        }

        /// <summary>
        /// Only categories with a single slot map back; Bike, Active, Helmet, Suit, Controls, Bonus
        /// and any unlisted value throw because the slot index cannot be derived from the category
        /// alone.
        /// </summary>
        public static SlotCategory MechanicCategoryToSlotCategory(MechanicCategory mechanicCategory)
        {
            switch (mechanicCategory)
            {
                case MechanicCategory.Ability:
                    return SlotCategory.Ability;

                case MechanicCategory.Consumeable:
                    return SlotCategory.Consumeable;

                case MechanicCategory.Paint:
                    return SlotCategory.Paint;

                case MechanicCategory.Map:
                    return SlotCategory.Map;

                case MechanicCategory.Decoration:
                    return SlotCategory.Decoration;

                case MechanicCategory.Bike:

                // These category cannot be mapped directly. We need the index for that.
                case MechanicCategory.Active:
                case MechanicCategory.Helmet:
                case MechanicCategory.Suit:
                case MechanicCategory.Controls:
                case MechanicCategory.Bonus:
                default:
                    throw new System.Exception("InventorySlot: MechanicCategoryToSlotCategory() " + mechanicCategory + " is ambiguous.");
            }
        }

        public void SetDeserializedData(InventorySlotData data, List<Item> itemsWithValidInventoryIds)
        {
            Unlocked = data.Unlocked;
            category = data.Category;

            if (data.HasItem())
            {
                // First item with the saved id wins; if none matches, the slot silently ends up
                // empty instead of failing.
                item = itemsWithValidInventoryIds.FirstOrDefault(i => i.InventoryId == data.ItemInventoryId);
            } 
            else
            {
                item = null;
            }
        }

        public InventorySlotData GetSerializableData()
        {
            // An item whose InventoryId is still -1, as set by the Item constructor, is saved the
            // same way as an empty slot.
            return new InventorySlotData(Unlocked, category, item);
        }
    }

    [Serializable]
    public class InventorySlotData
    {
        public bool Unlocked;
        public SlotCategory Category;

        /// <summary>
        /// The id of the item this slot has. -1 means empty.
        /// </summary>
        public int ItemInventoryId;

        public InventorySlotData(bool unlocked, SlotCategory sategory, Item item)
        {
            Unlocked = unlocked;
            Category = sategory;

            if (item != null)
            {
                ItemInventoryId = item.InventoryId;
            } 
            else
            {
                ItemInventoryId = -1;
            }
        }

        public bool HasItem()
        {
            // Any negative id reads as empty, not only -1.
            return ItemInventoryId >= 0;
        }
    }
}
