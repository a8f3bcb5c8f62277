using System;
using System.Collections.Generic;

namespace Zenvelin.SBR2
{
    [Serializable]
    public class Item
    {
        /// <summary>
        /// Starts as -1, which slot data reads as having no item, until an inventory id is
        /// assigned.
        /// </summary>
        public int InventoryId;

        public bool Locked;

        /// <summary>
        /// Item level as in X in "+X Boost (Item Level 999)" but only for the inventory
        /// and characte level. Needed to unlock items.
        /// </summary>
        public int ItemLevel;

        public ItemQuality ItemQuality;

        protected MechanicCategory category;
        public MechanicCategory Category => category;

        /// <summary>
        /// Will be set when generating random items OR defined by BikesConfig.
        /// NOTE: Can only be set by the ctor and therfore will remain the same even if mechanicInfo is changed due to an upgrade. 
        ///       They are always refering to the stock Mechanic name, e.g. "+30% Acceleration" will always be "Acceleration no matter the value".
        /// 
        /// It's 2 numbers separated by a comma.The first index refers to the prefix name, the second number to the suffix name.
        /// </summary>
        protected int[] nameParts = new int[] { -1, -1 };

        /// <summary>
        /// API Note: Always use "this.Mechanic" instead and "MechanicValue"
        ///           instead of this as this "reference" will changes during
        ///           inventory startup while generating missing items.
        /// </summary>
        protected MechanicInfo mechanicInfo;
        public MechanicInfo MechanicInfo => mechanicInfo;

        /// <summary>
        /// How often this item was upgraded. Starts out with 0.
        /// </summary>
        public int Upgrades;

        /// <summary>
        /// Some items can have bonuses. These are items added by the player as runes.
        /// </summary>
        public MechanicInfo[] Bonuses;

        /// <summary>
        /// A map is shaped like an item and this is just informative (and not actually used to match map IDs)
        /// while the "Seed" is the unique identifier for a map.
        /// NOTE: This is Null for other items! 
        /// </summary>
        public ItemMap Map;

        /// <summary>
        /// Visuals are only used if present. They override the models given by the bike config.
        /// NOTE: This is Null for other items! 
        /// </summary>
        public List<Mechanic> Visuals;

        public Mechanic Mechanic => this.MechanicInfo.Mechanic;

        public float MechanicValue => this.MechanicInfo.Value;

        /// <param name="nameParts">Index 0 (new int[] {0, 10}) for prefix and index 1 for suffix names.</param>
        public Item(int[] nameParts, int itemLevel, ItemQuality itemQuality, MechanicCategory category, Mechanic mechanic, float mechanicValue, MechanicInfo[] bonuses, ItemMap map = null, List<Mechanic> visuals = null)
        {
            this.InventoryId = -1;
            this.Locked = false;
            this.nameParts = nameParts;
            this.ItemLevel = itemLevel;
            this.ItemQuality = itemQuality;
            this.category = category;
            this.mechanicInfo = new MechanicInfo(mechanic, mechanicValue);
            this.Bonuses = bonuses;
            this.Upgrades = 0;

            this.Map = map;
            this.Visuals = visuals;
        }

        /// <summary>
        /// The chained constructor builds a new MechanicInfo and then SetDeserializedData swaps in
        /// the saved one, so the saved object is the one kept.
        /// </summary>
        public Item(ItemData data) : this(data.NameParts, data.ItemLevel, data.ItemQuality, data.Category, data.MechanicInfo.Mechanic, data.MechanicInfo.Value, data.Bonuses, data.Map, data.Visuals)
        {
            SetDeserializedData(data);
        }

        /// <summary>
        /// Changes the level of the item. E.g. when getting a best in slot/unique item
        /// we would want to have a high level for that.
        /// </summary>
        public void SetItemLevelAndQuality(int itemLevel, ItemQuality itemQuality)
        {
            this.ItemLevel = itemLevel;
            this.ItemQuality = itemQuality;
        }

        public void SetMechanicValue(float value)
        {
            // This changes the current MechanicInfo object itself, so any other holder of the same
            // object sees the new value.
            mechanicInfo.Value = value;
        }

        public void Upgrade(int upgrade, MechanicInfo upgradedMechanicInfo)
        {
            this.Upgrades = upgrade;
            // The given info replaces the current one rather than being copied. Upgrades is set to
            // the given count, not increased.
            this.mechanicInfo = upgradedMechanicInfo;
        }

        public bool HasBonuses()
        {
            return Bonuses != null && Bonuses.Length > 0;
        }

        public void SetLocked(bool locked)
        {
            Locked = locked;
        }

        public bool IsLocked()
        {
            return Locked;
        }

        public void SetDeserializedData(ItemData data)
        {
            InventoryId = data.InventoryId;
            ItemLevel = data.ItemLevel;
            // Locked is saved as an int. Only 1 reads as locked, and any other value reads as
            // unlocked.
            Locked = data.Locked == 1;
            ItemQuality = data.ItemQuality;
            category = data.Category;
            mechanicInfo = data.MechanicInfo;
            Bonuses = data.Bonuses;
            Upgrades = data.Upgrades;
            Map = data.Map;
            Visuals = data.Visuals;
            if (data.NameParts == null || data.NameParts.Length < 2)
            {
                // This also writes back into the given data object.
                data.NameParts = new int[] { -1, -1 };
            }
            nameParts = data.NameParts;
        }

        public ItemData GetSerializableData()
        {
            return new ItemData(nameParts, InventoryId, Locked ? 1 : 0, ItemLevel, ItemQuality, category, mechanicInfo, Bonuses, Upgrades, Map, Visuals);
        }

        public int GetPrefixIndex()
        {
            return nameParts[0];
        }

        public int GetSuffixIndex()
        {
            return nameParts[1];
        }

        public string GetName()
        {
            // A negative index leaves that name part out. With prefix 2 and suffix -1 the name is
            // "<prefix> <mechanic>".
            if (GetPrefixIndex() >= 0 && GetSuffixIndex() >= 0)
            {
                return Config.MechanicToPrefixAsLocalizedString(Mechanic, ItemQuality, GetPrefixIndex())
                     + " " + Config.MechanicToLocalizedString(Mechanic, false)
                     + " " + Config.MechanicToSuffixAsLocalizedString(Mechanic, ItemQuality, GetSuffixIndex());
            }
            else if (GetPrefixIndex() >= 0 && GetSuffixIndex() < 0)
            {
                return Config.MechanicToPrefixAsLocalizedString(Mechanic, ItemQuality, GetPrefixIndex())
                     + " " + Config.MechanicToLocalizedString(Mechanic, false);
            }
            else if (GetPrefixIndex() < 0 && GetSuffixIndex() >= 0)
            {
                return Config.MechanicToLocalizedString(Mechanic, false)
                     + " " + Config.MechanicToSuffixAsLocalizedString(Mechanic, ItemQuality, GetSuffixIndex());
            }

            return Config.MechanicToLocalizedString(Mechanic, false);
        }

        public string GetNameDebug()
        {
            return Mechanic.ToString() + " (" + ItemLevel.ToString() + ")";
        }

        public override string ToString()
        {
            // Map items show their map info in place of the value, upgrades and bonuses.
            if (Mechanic == Mechanic.Map)
            {
                return string.Format("Item (ItemLevel: {0}, ItemQuality: {1}, Mechanic: {2}, Map: {3}, )", ItemLevel, ItemQuality, Mechanic, Map);
            }

            string bonuses = "";
            if (Bonuses != null && Bonuses.Length > 0)
            {
                for (int i = 0; i < Bonuses.Length; i++)
                {
                    bonuses += Bonuses[i] + ",";
                }
                // This drops the trailing comma added after the last bonus.
                bonuses = bonuses.Substring(0, bonuses.Length - 1);
            }
            else
            {
                bonuses = "none";
            }

            return string.Format("Item (ItemLevel: {0}, ItemQuality: {1}, Mechanic: {2} [{3}], Upgrades: {4}, Bonuses : {5})", ItemLevel, ItemQuality, Mechanic, MechanicValue, Upgrades, bonuses);
        }
    }

    [Serializable]
    public class ItemData
    {
        /// <summary>
        /// Index 0 (new int[] {0, 10}) for prefix and index 1 for suffix names.
        /// </summary>
        public int[] NameParts;

        public int InventoryId;
        /// <summary>
        /// 1 means locked and 0 means unlocked, matching what GetSerializableData writes.
        /// </summary>
        public int Locked;
        public int ItemLevel;
        public ItemQuality ItemQuality;
        public MechanicCategory Category;
        public MechanicInfo MechanicInfo;
        public MechanicInfo[] Bonuses;
        public int Upgrades;
        public ItemMap Map;
        public List<Mechanic> Visuals;

        public ItemData(int[] nameParts, int inventoryId, int locked, int itemLevel, ItemQuality itemQuality, MechanicCategory category, MechanicInfo mechanicInfo, MechanicInfo[] bonuses, int upgrades, ItemMap map, List<Mechanic> visuals)
        {
            NameParts = nameParts;
            InventoryId = inventoryId;
            Locked = locked;
            ItemLevel = itemLevel;
            ItemQuality = itemQuality;
            Category = category;
            MechanicInfo = mechanicInfo;
            Bonuses = bonuses;
            Upgrades = upgrades;
            Map = map;
            Visuals = visuals;
        }
    }
}
