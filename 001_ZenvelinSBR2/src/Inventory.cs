/*
 * Keeps the items a player owns and the items equipped into fixed slots, and converts both to and
 * from a serializable form. Owned items sit in one list per MechanicCategory and slots sit in an
 * array, both indexed by casting the enum value to int. SetItemInSlot only accepts items already
 * in those lists; it moves an item out of any other slot first and raises OnSlotItemsChanged.
 * Restoring builds the empty structure, then loads the item lists, then the slots, which find
 * their items in the matching category list. The lookup and count helpers scan the lists or slots
 * linearly, and static helpers sell or upgrade an item against a SaveGame's resources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenvelin.SBR2
{
    public class Inventory
    {
        /// <summary>
        /// Subscribers receive the whole inventory rather than the changed slot, so they must query
        /// the slots they care about.
        /// </summary>
        public delegate void OnSlotItemsChangedDelegate(Inventory inventory);
        /// <summary>
        /// A public multicast field that SetItemInSlot invokes after a slot's content changes; it
        /// is null-checked before each call, so having no subscribers is fine.
        /// </summary>
        public OnSlotItemsChangedDelegate OnSlotItemsChanged;

        // Non serializable fields
        protected List<Item>[] itemCategories = new List<Item>[Zenvelin.Helpers.Utils.EnumMaxValue(typeof(MechanicCategory)) + 1]; // all/unused items (category slot data is used to find the items)
        /// <summary>
        /// Both arrays have the highest enum value plus one entries, so casting any enum value to
        /// int gives a valid index. Indices that no enum value uses stay null after construction,
        /// which is why most loops below skip null entries.
        /// </summary>
        protected InventorySlot[] itemSlots = new InventorySlot[Zenvelin.Helpers.Utils.EnumMaxValue(typeof(SlotCategory)) + 1]; // assigned/active items, null values represent free (but possibly unlocked) slots

        /// <summary>
        /// Fills every enum-valued index with an empty item list and an empty slot whose unlocked
        /// state comes from Config. It is private, so inventories are only created through the
        /// deserializing constructor.
        /// </summary>
        private Inventory()
        {
            // creates lists & arrays (see above) for easier and faster access
            foreach (MechanicCategory mechanicCategory in Enum.GetValues(typeof(MechanicCategory)))
            {
                itemCategories[(int)mechanicCategory] = new List<Item>();
            }
            foreach (SlotCategory slotCategory in Enum.GetValues(typeof(SlotCategory)))
            {
                itemSlots[(int)slotCategory] = new InventorySlot(slotCategory, null, Config.IsInventorySlotInitiallyUnlocked(slotCategory));
            }
        }

        /// <summary>
        /// Constructor for deserializing. The deserialized cannot be of type SerializableInventory since
        /// the Inventory contains some non serializable fields.
        /// </summary>
        /// <param name="inventoryData"></param>
        public Inventory(InventoryData inventoryData)
        : this()
        {
            // The data is appended to the empty lists and default slots that this() has just
            // created.
            SetDeserializedData(inventoryData);
        }

        /// <summary>
        /// Clear current inventory and give the player the default items, assigned.
        /// </summary>
        public void Reset(ItemFactory itemFactory)
        {
            // Clearing first keeps the defaults from stacking onto existing items; Clear only
            // empties the slots, so slot unlock flags survive a reset.
            Clear();

            // The four starting control items are created through the factory passed in, not
            // through the shared instance used further down.
            Item item1 = itemFactory.CreateItem(Mechanic.SpeedRight, ItemQuality.Common, 1, 0, 1, true);
            Item item2 = itemFactory.CreateItem(Mechanic.SpeedLeft, ItemQuality.Common, 1, 0, 1, true);
            Item item3 = itemFactory.CreateItem(Mechanic.TiltForward, ItemQuality.Common, 1, 0, 1, true);
            Item item4 = itemFactory.CreateItem(Mechanic.TiltBackward, ItemQuality.Common, 1, 0, 1, true);

            // Each item must be added before it is slotted, because SetItemInSlot rejects items
            // that are not in the category lists; adding also gives them consecutive inventory
            // ids.
            AddNewItem(item1);
            AddNewItem(item2);
            AddNewItem(item3);
            AddNewItem(item4);
            // The mapping is crossed for the first two: SpeedLeft goes to Control0 and SpeedRight
            // to Control1.
            SetItemInSlot(SlotCategory.Control0, item2);
            SetItemInSlot(SlotCategory.Control1, item1);
            SetItemInSlot(SlotCategory.Control2, item3);
            SetItemInSlot(SlotCategory.Control3, item4);


            // equip default upgrades
            foreach (var itemDropConfig in Config.ItemDrops.Where(i => i.Difficulty == 0))
            {
                // Each drop config with Difficulty 0 becomes an item through ItemFactory.Instance.
                // SetItemToSlotByMechanic then places it in the first free unlocked slot of its
                // category, or replaces the first slot if none is free.
                var item = ItemFactory.Instance.CreateItem(itemDropConfig, 0, 0, false);
                AddNewItem(item);
                SetItemToSlotByMechanic(Config.MechanicToMechanicCategory(itemDropConfig.Mechanic), item);
            }
        }

        /// <summary>
        /// Runs in two passes, and the order matters: items are loaded before slots, because each
        /// slot is rebuilt from the item list of its category.
        /// </summary>
        public void SetDeserializedData(InventoryData data)
        {
            // Load the items into the correct lists first.
            foreach(var category in data.Items)
            {
                foreach (var itemData in category.Items)
                {
                    // The category index comes from the saved entry, so an item lands in whichever
                    // list it was saved under.
                    itemCategories[(int)category.MechanicCategory].Add(new Item(itemData));
                }
            }

            // Load and assign the data into the slots.
            foreach (var category in data.Slots)
            {
                // Slot categories are mapped back to the mechanic category whose list holds the
                // items that can be equipped there.
                MechanicCategory mechanicCategory = InventorySlot.SlotCategoryToMechanicCategory(category.SlotCategory);
                // Replaces the default slot made by the constructor. Slots missing from the data
                // keep their default empty state and Config-based unlock flag.
                itemSlots[(int)category.SlotCategory] = new InventorySlot(category.InventorySlot, itemCategories[(int)mechanicCategory]);
            }
        }

        /// <summary>
        /// Builds a fresh snapshot of both arrays; the returned object shares no lists with the
        /// inventory's own fields.
        /// </summary>
        public InventoryData GetSerializableData()
        {
            var data = new InventoryData();
            data.SetItems(itemCategories);
            data.SetSlots(itemSlots);
            return data;
        }

        /// <summary>
        /// Returns one more than the highest InventoryId across all lists, so an empty inventory
        /// yields 0. For example, ids 0, 3 and 5 give 6. Gaps are not reused, and removed items (id
        /// -1) are no longer in any list, so they do not count.
        /// </summary>
        protected int getNextInventoryId()
        {
            int maxId = -1;

            foreach(List<Item> category in itemCategories)
            {
                if (category != null)
                {
                    foreach (Item item in category)
                    {
                        if (item.InventoryId > maxId)
                        {
                            maxId = item.InventoryId;
                        }
                    }
                }
            }

            return maxId + 1;
        }

        /// <summary>
        /// Calculates a normalized value from 0 to 1 which represents the estimated
        /// "power" of the inventory. Only active and bike items are considered.
        /// </summary>
        /// <returns></returns>
        public float CalcAveragePower()
        {
            // Only equipped items count, and the sum is divided by a fixed 6 whatever the number
            // of filled slots. For example, two qualifying items of power 0.9 and 0.3 give 1.2 / 6
            // = 0.2.
            float power = 0;
            // Ony active and bike mechanics count towards power
            foreach (InventorySlot slot in itemSlots)
            {
                if (slot.Item != null && (slot.Item.Category == MechanicCategory.Active || slot.Item.Category == MechanicCategory.Bike))
                {
                    power += Config.CalcItemPower(slot.Item);
                }
            }
            return power / 6f;
        }

        /// <summary>
        /// Sums the sizes of all non-null category lists and reports whether any item exists.
        /// </summary>
        public bool HasItems()
        {
            int count = 0;
            foreach (List<Item> category in itemCategories)
            {
                if (category != null)
                {
                    count += category.Count;
                }
            }

            return count > 0;
        }

        /// <summary>
        /// Stops at the first Map item in any category.
        /// </summary>
        public bool HasMaps()
        {
            foreach (List<Item> category in itemCategories)
            {
                if (category != null)
                {
                    for (int i = 0; i < category.Count; i++)
                    {
                        if (category[i].Mechanic == Mechanic.Map)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Stops at the first item with the given mechanic, whether it is equipped or not.
        /// </summary>
        public bool HasMechanic(Mechanic mechanic)
        {
            foreach (List<Item> category in itemCategories)
            {
                if (category != null)
                {
                    for (int i = 0; i < category.Count; i++)
                    {
                        if (category[i].Mechanic == mechanic)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Matches the mechanic first; an exact quality match succeeds, and with orQualityAbove any
        /// item whose Config quality rank is at least the requested rank also succeeds. Without the
        /// flag, a better-quality item does not count.
        /// </summary>
        public bool HasItem(Mechanic mechanic, ItemQuality itemQuality, bool orQualityAbove = false)
        {
            foreach (List<Item> category in itemCategories)
            {
                if (category != null)
                {
                    for (int i = 0; i < category.Count; i++)
                    {
                        if (category[i].Mechanic == mechanic)
                        {
                            if (category[i].ItemQuality == itemQuality)
                            {
                                return true;
                            }
                            if (orQualityAbove && Config.GetItemQualityAsInt(category[i].ItemQuality) >= Config.GetItemQualityAsInt(itemQuality))
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Same quality test as the overload above, but across items of every mechanic.
        /// </summary>
        public bool HasItem(ItemQuality itemQuality, bool orQualityAbove = false)
        {
            foreach (List<Item> category in itemCategories)
            {
                if (category != null)
                {
                    for (int i = 0; i < category.Count; i++)
                    {
                        if (category[i].ItemQuality == itemQuality)
                        {
                            return true;
                        }
                        if (orQualityAbove && Config.GetItemQualityAsInt(category[i].ItemQuality) >= Config.GetItemQualityAsInt(itemQuality))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public bool HasMapForLevel(LevelConfig levelConfig)
        {
            // Forwards the level's difficulty, region and level to the numeric overload.
            return HasMapForLevel(levelConfig.Difficulty, levelConfig.Region, levelConfig.Level);
        }

        /// <summary>
        /// True as soon as one Map item's Map.Matches accepts the coordinates; quality is ignored
        /// here.
        /// </summary>
        public bool HasMapForLevel(int diffifulty, int region, int level)
        {
            foreach (List<Item> category in itemCategories)
            {
                if (category != null)
                {
                    for (int i = 0; i < category.Count; i++)
                    {
                        if (category[i].Mechanic == Mechanic.Map && category[i].Map.Matches(diffifulty, region, level))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Collects every matching map instead of stopping at the first, so the best one can be
        /// picked. It returns null when nothing matches.
        /// </summary>
        public Item GetMapForLevel(int difficulty, int region, int level)
        {
            List<Item> candidates = new List<Item>();
            foreach (List<Item> category in itemCategories)
            {
                if (category != null)
                {
                    for (int i = 0; i < category.Count; i++)
                    {
                        if (category[i].Mechanic == Mechanic.Map && category[i].Map.Matches(difficulty, region, level))
                        {
                            candidates.Add(category[i]);
                        }
                    }
                }
            }

            // We return the map with the highest quality.
            return candidates.OrderByDescending(i => (int)i.Map.ItemQuality).FirstOrDefault();
        }

        /// <summary>
        /// Removes all items from all lists, leaves all slots empty.
        /// </summary>
        public void Clear()
        {
            // Only SetItem(null) is called on the slots, without going through SetItemInSlot, so
            // OnSlotItemsChanged is not raised and unlock flags are left as they were.
            foreach (List<Item> category in itemCategories)
            {
                if (category != null)
                {
                    category.Clear();
                }
            }
            foreach (InventorySlot slot in itemSlots)
            {
                if (slot != null)
                {
                    slot.SetItem(null);
                }
            }
        }

        ///<summary>
        ///<para> - Sets inventory id to the next highest unused value. </para>
        ///<para> - Add to the correct item category. </para>
        ///</summary>
        public void AddNewItem(Item item)
        {
            // An item already in its category list is ignored and keeps its id. A new id is
            // computed before the add, so the item's own old id does not affect it. The list is
            // chosen by item.Category.
            if (!itemCategories[(int)item.Category].Contains(item))
            {
                item.InventoryId = getNextInventoryId();
                itemCategories[(int)item.Category].Add(item);
            }
        }

        /// <summary>
        /// Removes the item from all category lists. The item is not cleared and can therefore not be equipped anymore.
        /// The item is removed from all slots. The above operation works in all item categories.
        /// <para> - Sets inventory id to -1 (invalid). </para>
        /// </summary>
        public void RemoveItem(Item item)
        {
            // Unequips first, which raises OnSlotItemsChanged if the item was in a slot. It then
            // drops the item from every list that contains it and marks it with id -1.
            RemoveItemFromSlot(item);
            foreach (List<Item> category in itemCategories)
            {
                if (category != null && category.Contains(item))
                {
                    category.Remove(item);
                }
            }
            item.InventoryId = -1;
        }

        /// <summary>
        /// Removes the item from the slot of that item (if equipped at all).
        /// </summary>
        /// <param name="item"></param>
        public void RemoveItemFromSlot(Item item)
        {
            // Uses the slot's own category so that only the slot actually holding this item is
            // cleared.
            var slot = GetSlotOfItem(item);
            if (slot != null)
            {
                SetItemInSlot(slot.Category, null);
            }
        }

        /// <summary>
        /// A membership test across all category lists; SetItemInSlot uses it as its guard.
        /// </summary>
        public bool IsItemInInventory(Item item)
        {
            foreach (List<Item> category in itemCategories)
            {
                if (category != null && category.Contains(item))
                {
                    return true;
                }
            }
            return false;
        }

        public bool AssignMechanicToSlot(SlotCategory category, Mechanic mechanic)
        {
            // Takes the first owned item with the mechanic, in category-index then list order. If
            // none is owned the lookup returns null, so the slot is cleared and the call returns
            // true.
            return SetItemInSlot(category, GetFirstItemWithMechanic(mechanic));
        }

        public bool ClearSlot(SlotCategory category)
        {
            // Clearing an empty slot still returns true but raises no event.
            return SetItemInSlot(category, null);
        }

        /// <summary>
        /// Assigns the item to the next free slot of the given candidates.<br />
        /// If nothing is free it assigns it to the first slot of the list.
        /// </summary>
        /// <param name="mechanicCategory"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool SetItemToSlotByMechanic(MechanicCategory mechanicCategory, Item item)
        {
            // A null item returns false without touching any slot. Only the default branch returns
            // SetItemInSlot's result; the Active and Bike branches break and reach the final
            // return false even when the item was placed.
            if (item != null)
            {
                switch (mechanicCategory)
                {
                    case MechanicCategory.Active:
                        // Tries Action0, Action1, Action2 in order and takes the first that is
                        // both unlocked and empty. For example, with Action0 filled, Action1
                        // locked and Action2 empty, the item goes to Action2. If none qualifies,
                        // Action0's item is replaced, whether or not Action0 is unlocked.
                        if (IsSlotUnlocked(SlotCategory.Action0) && IsSlotEmpty(SlotCategory.Action0))
                        {
                            SetItemInSlot(SlotCategory.Action0, item);
                        }
                        else if (IsSlotUnlocked(SlotCategory.Action1) && IsSlotEmpty(SlotCategory.Action1))
                        {
                            SetItemInSlot(SlotCategory.Action1, item);
                        }
                        else if (IsSlotUnlocked(SlotCategory.Action2) && IsSlotEmpty(SlotCategory.Action2))
                        {
                            SetItemInSlot(SlotCategory.Action2, item);
                        }
                        else
                        {
                            SetItemInSlot(SlotCategory.Action0, item);
                        }
                        break;

                    case MechanicCategory.Bike:
                        // Same first-free rule over Bike0 to Bike5, falling back to replacing
                        // Bike0.
                        if (IsSlotUnlocked(SlotCategory.Bike0) && IsSlotEmpty(SlotCategory.Bike0))
                        {
                            SetItemInSlot(SlotCategory.Bike0, item);
                        }
                        else if (IsSlotUnlocked(SlotCategory.Bike1) && IsSlotEmpty(SlotCategory.Bike1))
                        {
                            SetItemInSlot(SlotCategory.Bike1, item);
                        }
                        else if (IsSlotUnlocked(SlotCategory.Bike2) && IsSlotEmpty(SlotCategory.Bike2))
                        {
                            SetItemInSlot(SlotCategory.Bike2, item);
                        }
                        else if (IsSlotUnlocked(SlotCategory.Bike3) && IsSlotEmpty(SlotCategory.Bike3))
                        {
                            SetItemInSlot(SlotCategory.Bike3, item);
                        }
                        else if (IsSlotUnlocked(SlotCategory.Bike4) && IsSlotEmpty(SlotCategory.Bike4))
                        {
                            SetItemInSlot(SlotCategory.Bike4, item);
                        }
                        else if (IsSlotUnlocked(SlotCategory.Bike5) && IsSlotEmpty(SlotCategory.Bike5))
                        {
                            SetItemInSlot(SlotCategory.Bike5, item);
                        }
                        else
                        {
                            SetItemInSlot(SlotCategory.Bike0, item);
                        }
                        break;

                    default:
                        // controls and awards
                        return SetItemInSlot(InventorySlot.MechanicCategoryToSlotCategory(mechanicCategory), item);
                }
            }
            return false;
        }

        public bool IsSlotEmpty(SlotCategory category)
        {
            // Both checks index the slot array directly, so the category must be a defined enum
            // value whose slot was created.
            return itemSlots[(int)category].Item == null;
        }

        public bool IsSlotUnlocked(SlotCategory category)
        {
            return itemSlots[(int)category].Unlocked;
        }

        /// <summary>
        /// The single path for changing a slot's content through the public API. It does not check
        /// the slot's unlocked flag, so callers that care must test IsSlotUnlocked first.
        /// </summary>
        public bool SetItemInSlot(SlotCategory category, Item item)
        {
            // Null skips the membership check because clearing is always allowed; a non-null item
            // that is not owned is logged and refused with false.
            if (item != null && !IsItemInInventory(item))
            {
                Debug.LogError($"Inventory: The item assigned to slot is not found in the inventory (item category: {item.Category}, item mechanik: {item.Mechanic}).");
                return false;
            }

            if (item == null)
            {
                // The event fires only when the clear actually removed something, so clearing an
                // empty slot is silent.
                bool wasOccupied = itemSlots[(int)category].Item != null;
                itemSlots[(int)category].SetItem(null);

                // Send on-slot-changed-event.
                if (wasOccupied && OnSlotItemsChanged != null)
                {
                    OnSlotItemsChanged.Invoke(this);
                }

                return true;
            }
            else
            {
                // Clear the slot of the item if it is assigned to it (we only allow one mechanic per slot).
                var itemOldSlot = GetSlotOfItem(item);
                // An item may occupy only one slot. Moving it clears its old slot first, which
                // raises its own event, so a move raises OnSlotItemsChanged twice. Re-assigning an
                // item to the slot it already occupies skips the clear.
                if (itemOldSlot != null && itemOldSlot.Category != category)
                {
                    ClearSlot(itemOldSlot.Category);
                }

                // The slot's SetItem result is returned, but the event below is raised whether or
                // not the slot accepted the item.
                bool success = itemSlots[(int)category].SetItem(item);

                // Send on-slot-changed-event.
                if (OnSlotItemsChanged != null)
                {
                    OnSlotItemsChanged.Invoke(this);
                }

                return success;
            }
        }

        /// <summary>
        /// Returns the live internal list, so changes made through it bypass AddNewItem's id
        /// assignment and duplicate check.
        /// </summary>
        public List<Item> GetItemsInCategory(MechanicCategory mechanicCategory)
        {
            return itemCategories[(int)mechanicCategory];
        }

        public List<Item> GetItemsInCategory(SlotCategory slotCategory)
        {
            // Resolves the slot to the mechanic category that supplies its items.
            return GetItemsInCategory(InventorySlot.SlotCategoryToMechanicCategory(slotCategory));
        }

        public List<Item> GetItemsInCategoryWhichAreNotInAnySlot(MechanicCategory category)
        {
            // Returns a new list; each candidate costs a full scan of the slots through
            // IsItemInSlots.
            return itemCategories[(int)category].Where(i => !IsItemInSlots(i)).ToList();
        }

        public List<Item> GetItemsInCategories(params MechanicCategory[] categories)
        {
            // Lists are concatenated in argument order, so naming a category twice repeats its
            // items.
            List<Item> items = new List<Item>();
            foreach (MechanicCategory category in categories)
            {
                items.AddRange(GetItemsInCategory(category));
            }
            return items;
        }

        public List<Item> GetItemList()
        {
            // A flattened copy of every owned item in category-index order.
            return itemCategories.Where(c => c != null).SelectMany(c => c).ToList();
        }

        /// <summary>
        /// Returns the first item carrying the id, or null. AddNewItem normally keeps ids unique.
        /// </summary>
        public Item GetItemByInventoryId(int inventoryId)
        {
            foreach (List<Item> category in itemCategories)
            {
                if (category != null)
                {
                    for (int i = 0; i < category.Count; i++)
                    {
                        if (category[i].InventoryId == inventoryId)
                        {
                            return category[i];
                        }
                    }
                }
            }

            return null;
        }

        public Item GetFirstItemWithMechanic(Mechanic mechanic)
        {
            foreach (List<Item> category in itemCategories)
            {
                if (category != null)
                {
                    for (int i = 0; i < category.Count; i++)
                    {
                        if (category[i].Mechanic == mechanic)
                        {
                            return category[i];
                        }
                    }
                }
            }

            return null;
        }
        
        /// <summary>
        /// Picks the highest MechanicValue and breaks ties by the higher ItemQuality enum value.
        /// For example, values 1.5, 2.0 and 2.0, where the last has the higher quality, select the
        /// last. The start value of -2 means an item whose value is -2 or lower is never chosen,
        /// and null is returned when no item matches.
        /// </summary>
        public Item GetBestItemWithMechanic(Mechanic mechanic)
        {
            Item result = null;
            float currentValue = -2;
            
            foreach (List<Item> category in itemCategories)
            {
                if (category != null)
                {
                    for (int i = 0; i < category.Count; i++)
                    {
                        if (category[i].Mechanic == mechanic)
                        {
                            float newValue = category[i].MechanicValue;
                            if (newValue > currentValue)
                            {
                                result = category[i];
                                currentValue = newValue;
                            }
                            else if (newValue == currentValue)
                            {
                                if (result != null)
                                {
                                    if (result.ItemQuality < category[i].ItemQuality)
                                    {
                                        result = category[i];
                                        currentValue = newValue;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// A comparator on MechanicValue that treats values within 0.001 of each other as equal.
        /// Otherwise it returns 1 when a's value is larger and -1 when it is smaller.
        /// </summary>
        protected static Func<Item, Item, int> funcCompareItemMechanicValuesDesc = delegate (Item a, Item b)
        {
            if (Mathf.Abs(a.MechanicValue - b.MechanicValue) < 0.001f)
                return 0;

            return a.MechanicValue > b.MechanicValue ? 1 : -1;
        };


        public List<Item> GetItemsWithMechanicOrderedByValueDesc(Mechanic mechanic)
        {
            // Wraps the non-alloc version with a fresh list.
            List<Item> items = new List<Item>();
            GetItemsWithMechanicOrderedByValueDescNonAlloc(mechanic, ref items);
            return items;
        }


        /// <summary>
        /// Appends to the caller's list without clearing it. Every item with the mechanic is
        /// inserted through InsertOrderedNonAlloc using the comparator above, so the list's order
        /// comes from that extension.
        /// </summary>
        public void GetItemsWithMechanicOrderedByValueDescNonAlloc(Mechanic mechanic, ref List<Item> items)
        {
            foreach (var categoryItems in itemCategories)
            {
                if (categoryItems != null)
                {
                    var count = categoryItems.Count;
                    for (int i = 0; i < count; i++)
                    {
                        var item = categoryItems[i];
                        if (item.Mechanic == mechanic)
                        {
                            items.InsertOrderedNonAlloc(item, funcCompareItemMechanicValuesDesc);
                        }
                    }
                }
            }
        }

        public Item GetItemInSlot(SlotCategory category)
        {
            return itemSlots[(int)category].Item;
        }

        public void SetSlotUnlocked(SlotCategory category, bool unlocked)
        {
            // Only flips the flag: an item already in a locked slot stays there and no event is
            // raised.
            itemSlots[(int)category].Unlocked = unlocked;
        }

        public Mechanic? GetMechanicInSlot(SlotCategory category)
        {
            // Null means the slot is empty; otherwise the equipped item's mechanic is returned.
            var item = itemSlots[(int)category].Item;
            if (item == null)
            {
                return null;
            }
            return item.Mechanic;
        }

        /// <summary>
        /// Populates the given list with the mechanics equipped in the item slots (excluding empty slots).
        /// <para />
        /// Will not remove any mechanics, will only add.
        /// <para />
        /// <para />
        /// Does the operation on all category slots.
        /// </summary>
        public void GetMechanicsInSlotsNonAlloc(List<Mechanic> mechanics, bool excludeControls = false)
        {
            // Appends one mechanic per filled slot without clearing the list, so a caller that
            // reuses a list must clear it first. With excludeControls, mechanics that Config
            // places in the Controls category are skipped.
            for (int i = 0; i < itemSlots.Length; i++)
            {
                if (itemSlots[i] != null && itemSlots[i].Item != null)
                {
                    if (!excludeControls || !Config.IsMechanicCategory(itemSlots[i].Item.Mechanic, MechanicCategory.Controls))
                    {
                        mechanics.Add(itemSlots[i].Item.Mechanic);
                    }
                }
            }
        }

        public InventorySlot GetSlotOfMechanic(Mechanic mechanic)
        {
            // Returns the first matching slot in SlotCategory index order, or null.
            foreach (InventorySlot slot in itemSlots)
            {
                if (slot.Item != null && slot.Item.Mechanic == mechanic)
                {
                    return slot;
                }
            }
            return null;
        }

        /// <summary>
        /// A matching item outside an action slot does not stop the scan, so a later action slot
        /// holding the same mechanic still returns its index. The result is -1 when no action slot
        /// holds the mechanic.
        /// </summary>
        public int GetSlotActionIndexOfMechanic(Mechanic mechanic)
        {
            foreach (InventorySlot slot in itemSlots)
            {
                if (slot.Item != null && slot.Item.Mechanic == mechanic)
                {
                    switch (slot.Category)
                    {
                        case SlotCategory.Action0:
                            return 0;
                        case SlotCategory.Action1:
                            return 1;
                        case SlotCategory.Action2:
                            return 2;
                        default:
                            break;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Only Bike0 to Bike2 map to 0 to 2; a mechanic equipped in Bike3, Bike4 or Bike5 yields
        /// -1.
        /// </summary>
        public int GetSlotBikeIndexOfMechanic(Mechanic mechanic)
        {
            foreach (InventorySlot slot in itemSlots)
            {
                if (slot.Item != null && slot.Item.Mechanic == mechanic)
                {
                    switch (slot.Category)
                    {
                        case SlotCategory.Bike0:
                            return 0;
                        case SlotCategory.Bike1:
                            return 1;
                        case SlotCategory.Bike2:
                            return 2;
                        default:
                            break;
                    }
                }
            }
            return -1;
        }


        /// <summary>
        /// An equipped item counts if its own mechanic matches or if any of its bonuses carries the
        /// mechanic.
        /// </summary>
        public bool IsMechanicInSlots(Mechanic mechanic)
        {
            for (int i = 0; i < itemSlots.Length; i++)
            {
                var slot = itemSlots[i];
                if (slot != null)
                {
                    if (slot.Item != null)
                    {
                        if (slot.Item.Mechanic == mechanic)
                        {
                            return true;
                        }

                        if (slot.Item.Bonuses != null)
                        {
                            for (int j = 0; j < slot.Item.Bonuses.Length; j++)
                            {
                                if (slot.Item.Bonuses[j].Mechanic == mechanic)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// Returns the item (if any) that is assigned to any slot and carries the given mechanic.
        /// Returns null if no item is in any slot with the given mechanic.
        /// </summary>
        /// <param name="mechanic"></param>
        /// <returns></returns>
        public Item GetItemInSlotsByMechanic(Mechanic mechanic, bool searchBonuses = false)
        {
            // Slots are scanned in index order and each slot checks its own mechanic before its
            // bonuses, so an earlier slot matching only through a bonus wins over a later slot
            // with a direct match. Bonuses are only consulted when searchBonuses is set.
            for (int i = 0; i < itemSlots.Length; i++)
            {
                var slot = itemSlots[i];
                if (slot != null)
                {
                    if (slot.Item != null)
                    {
                        if (slot.Item.Mechanic == mechanic)
                        {
                            return slot.Item;
                        }

                        if (searchBonuses && slot.Item.Bonuses != null)
                        {
                            for (int j = 0; j < slot.Item.Bonuses.Length; j++)
                            {
                                if (slot.Item.Bonuses[j].Mechanic == mechanic)
                                {
                                    return slot.Item;
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }

        public bool IsItemInSlots(Item item)
        {
            // True only if some slot holds this exact item; another item with the same mechanic
            // does not count.
            return GetSlotOfItem(item) != null;
        }

        public InventorySlot GetSlotOfItem(Item item)
        {
            // A null item has no slot; without this check the loop would match empty slots.
            if (item == null)
            {
                return null;
            }

            for (int i = 0; i < itemSlots.Length; i++)
            {
                if (itemSlots[i] != null)
                {
                    if (itemSlots[i].Item != null)
                    {
                        // Items are compared with ==, so a different item with the same mechanic
                        // does not match.
                        if (itemSlots[i].Item == item)
                        {
                            return itemSlots[i];
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns all items that are assigned to any slot.
        /// </summary>
        /// <returns></returns>
        public List<Item> GetItemsInSlots()
        {
            // Wraps the non-alloc overload with a fresh list.
            List<Item> items = new List<Item>();
            GetItemsInSlotsNonAlloc(items);
            return items;
        }

        /// <summary>
        /// Returns all items that are assigned to any slot and belong to ANY of the given mechanic categories<br />
        /// </summary>
        /// <returns></returns>
        public List<Item> GetItemsInSlots(params MechanicCategory[] mechanicCategories)
        {
            // One full slot scan per category; the result is grouped by argument order, and a
            // repeated category repeats its items.
            List<Item> items = new List<Item>();
            foreach (var item in mechanicCategories)
            {
                GetItemsInSlotsNonAlloc(items, item);
            }
            return items;
        }

        /// <summary>
        /// Same grouping as above, keyed by slot category instead of by item category.
        /// </summary>
        public List<Item> GetItemsInSlots(params SlotCategory[] slotCategories)
        {
            List<Item> items = new List<Item>();
            foreach (var item in slotCategories)
            {
                GetItemsInSlotsNonAlloc(items, item);
            }
            return items;
        }

        /// <summary>
        /// Does not empty the given list before filling it.
        /// </summary>
        /// <returns></returns>
        public void GetItemsInSlotsNonAlloc(List<Item> items)
        {
            // Collects the equipped items in slot-index order, skipping empty and unused slot
            // entries.
            for (int i = 0; i < itemSlots.Length; i++)
            {
                if (itemSlots[i] != null)
                {
                    if (itemSlots[i].Item != null)
                    {
                        items.Add(itemSlots[i].Item);
                    }
                }
            }
        }

        /// <summary>
        /// Only adds items that are assigned to slots which match the given category to the list.
        /// <para />
        /// Does not empty the list before filling it.
        /// </summary>
        /// <param name="items"></param>
        /// <param name="category"></param>
        public void GetItemsInSlotsNonAlloc(List<Item> items, SlotCategory slotCategory)
        {
            for (int i = 0; i < itemSlots.Length; i++)
            {
                if (itemSlots[i] != null)
                {
                    if (itemSlots[i].Item != null)
                    {
                        // Filters on the slot's own category, so at most one item is added per
                        // call.
                        if (itemSlots[i].Category == slotCategory)
                        {
                            items.Add(itemSlots[i].Item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only adds items that are assigned to slots which match the given category to the list.
        /// <para />
        /// Does not empty the list before filling it.
        /// </summary>
        /// <param name="items"></param>
        /// <param name="category"></param>
        public void GetItemsInSlotsNonAlloc(List<Item> items, MechanicCategory mechanicCategory)
        {
            for (int i = 0; i < itemSlots.Length; i++)
            {
                if (itemSlots[i] != null)
                {
                    if (itemSlots[i].Item != null)
                    {
                        // Filters on the item's category rather than the slot's, so only the item
                        // decides whether it is included.
                        if (itemSlots[i].Item.Category == mechanicCategory)
                        {
                            items.Add(itemSlots[i].Item);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Counts the items in the inventory
        /// </summary>
        /// <returns>The number of items</returns>
        public int CountItems()
        {
            // Sums the sizes of the category lists.
            return itemCategories.Select(c => c.Count).Sum();
        }

        public int CountItems(Func<Item, bool> compareFunc)
        {
            // Applies the predicate to every owned item, equipped or not.
            return itemCategories.SelectMany(c => c).Where(i => compareFunc.Invoke(i)).Count();
        }

        /// <summary>
        /// Counts the items with the specified item quality in the inventory
        /// </summary>
        /// <param name="itemQuality"></param>
        /// <returns>The number of items with the specified item quality</returns>
        public int CountItemsOfQuality(ItemQuality itemQuality)
        {
            // Counts exact quality matches only; higher qualities are not included.
            return itemCategories.Select(c => c.Where(i => i.ItemQuality == itemQuality).Count()).Sum();
        }

        /// <summary>
        /// Counts all available upgrades of all items.
        /// </summary>
        /// <returns></returns>
        public int CountItemUpgrades()
        {
            // Sums each item's Upgrades value across all categories.
            return itemCategories.Select(c => c.Select(i => i.Upgrades).Sum()).Sum();
        }

        /// <summary>
        /// Static, so the inventory is passed in. The selling price is credited resource by
        /// resource before the item is removed, which also unequips it and sets its id to -1. The
        /// bundle is returned so the caller can show what was paid.
        /// </summary>
        public static ResourceBundle SellItem(Item item, SaveGame saveGame, Inventory inventory)
        {
            // Add resources to the save game
            var bundle = ItemFactory.GetItemSellingPrice(item);
            foreach (var pair in bundle.Resources)
            {
                saveGame.AddResource(pair.Key, pair.Value);
            }

            // Remove item from inventory
            inventory.RemoveItem(item);

            return bundle;
        }

        /// <summary>
        /// The price depends on the save game's highest difficulty, region and level. Resources are
        /// only removed once HasResources confirms the whole bundle, so a refused upgrade changes
        /// neither the save game nor the item.
        /// </summary>
        public static bool UpgradeItem(Item item, SaveGame saveGame)
        {
            // Remove the upgrade price from the save game
            var bundle = ItemFactory.GetItemUpgradePrice(item, saveGame.GetMaxDifficulty(), saveGame.GetMaxRegion(), saveGame.GetMaxLevel());
            if (saveGame.HasResources(bundle))
            {
                foreach (var pair in bundle.Resources)
                {
                    saveGame.RemoveResource(pair.Key, pair.Value);
                }

                // Upgrades the item in place, including its mechanic values, after payment has
                // been taken.
                ItemFactory.UpgradeItem(item, upgradeMechanicValuesToo: true);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Keeps exactly one ability item equipped in the Ability slot and returns the equipped
        /// instance.
        /// </summary>
        public Item CreateOrUpdateAndEquipAbilityItem(AbilityData abilityData)
        {
            Item abilityItem = GetItemInSlot(SlotCategory.Ability);
            if (abilityItem != null)
            {
                // When the mechanic is the same, the equipped instance is updated in place, so its
                // id and slot stay the same; no slot event is raised on this path.
                if (abilityItem.Mechanic == abilityData.Mechanic)
                {
                    // Create a fresh item and copy its values into the equipped ability item.
                    Item item = ItemFactory.Instance.CreateAbilityItem(abilityData.Mechanic, abilityData.Level);
                    abilityItem.SetMechanicValue(item.MechanicValue);
                    abilityItem.SetItemLevelAndQuality(item.ItemLevel, item.ItemQuality);
                    return abilityItem;
                }
                else
                {
                    // A different ability is removed from the inventory completely, not just
                    // unequipped, before its replacement is created.
                    RemoveItem(abilityItem);
                }
            }

            Item newItem = ItemFactory.Instance.CreateAbilityItem(abilityData.Mechanic, abilityData.Level);
            AddNewItem(newItem);
            // Added first so that SetItemInSlot's ownership check passes; assigning it then raises
            // OnSlotItemsChanged.
            SetItemInSlot(SlotCategory.Ability, newItem);

            return newItem;
        }
    }

    /// <summary>
    /// A Unity-serializable mirror of the inventory that stores each category list and each slot as
    /// an entry tagged with its enum value, since arrays indexed by enum cannot be stored directly.
    /// </summary>
    [Serializable]
    public class InventoryData
    {
        [SerializeField]
        public List<ItemCategoryWithItemsData> Items;
        [SerializeField]
        public List<SlotCategoryWithSlotData> Slots;

        /// <summary>
        /// Starts with empty lists so a freshly built object can be passed to the Inventory
        /// constructor without null checks.
        /// </summary>
        public InventoryData()
        {
            Items = new List<ItemCategoryWithItemsData>();
            Slots = new List<SlotCategoryWithSlotData>();
        }

        /// <summary>
        /// Rebuilds the entries from scratch. Each non-null index becomes one entry tagged with the
        /// index cast back to MechanicCategory, and empty categories still produce an entry with no
        /// items.
        /// </summary>
        public void SetItems(List<Item>[] itemCategories)
        {
            Items = new List<ItemCategoryWithItemsData>();
            if (itemCategories != null && itemCategories.Length > 0)
            {
                for (int i = 0; i < itemCategories.Length; i++)
                {
                    if (itemCategories[i] != null)
                    {
                        var category = new ItemCategoryWithItemsData((MechanicCategory)i);
                        foreach (var item in itemCategories[i])
                        {
                            category.Items.Add(item.GetSerializableData());
                        }
                        Items.Add(category);
                    }
                }
            }
        }

        /// <summary>
        /// One entry per created slot, tagged by its index and holding the slot's own serializable
        /// data.
        /// </summary>
        public void SetSlots(InventorySlot[] slots)
        {
            Slots = new List<SlotCategoryWithSlotData>();
            if (slots != null && slots.Length > 0)
            {
                for (int i = 0; i < slots.Length; i++)
                {
                    if (slots[i] != null)
                    {
                        var category = new SlotCategoryWithSlotData((SlotCategory)i, slots[i].GetSerializableData());
                        Slots.Add(category);
                    }
                }
            }
        }

        /// <summary>
        /// Builds new Item objects from the saved data, flattened in entry order; they are separate
        /// from any inventory's items and have not been through AddNewItem.
        /// </summary>
        public List<Item> GetAllItemDatasAsItems()
        {
            var items = new List<Item>();

            if (Items != null && Items.Count > 0)
            {
                for (int i = 0; i < Items.Count; i++)
                {
                    if (Items[i] != null)
                    {
                        foreach (var itemData in Items[i].Items)
                        {
                            items.Add(new Item(itemData));
                        }
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// Pairs a category with the saved data of its items, so SetDeserializedData knows which
        /// list each item belongs in.
        /// </summary>
        [Serializable]
        public class ItemCategoryWithItemsData
        {
            public MechanicCategory MechanicCategory;
            public List<ItemData> Items;

            public ItemCategoryWithItemsData(MechanicCategory mechanicCategory)
            {
                MechanicCategory = mechanicCategory;
                Items = new List<ItemData>();
            }
        }

        /// <summary>
        /// Pairs a slot category with the saved slot data, so SetDeserializedData can rebuild the
        /// slot at the right index.
        /// </summary>
        [Serializable]
        public class SlotCategoryWithSlotData
        {
            public SlotCategory SlotCategory;
            public InventorySlotData InventorySlot;

            public SlotCategoryWithSlotData(SlotCategory slotCategory, InventorySlotData inventorySlot)
            {
                SlotCategory = slotCategory;
                InventorySlot = inventorySlot;
            }
        }
    }
}
