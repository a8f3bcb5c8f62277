/*
 * Runs a rotating shop that offers up to three randomly generated items and a set of map packs,
 * with prices computed from the player's progress. RefreshingShop.Refresh stamps the save's
 * refresh time, clears the per-session purchase state, rerolls item slots in order 0, 1, 2, and
 * then draws one map pack for each configured slot. Buying a refresh, an item or a map pack
 * charges the save first. Item and map pack purchases then add the result to the inventory and
 * reroll or reprice only that slot, and every purchase persists and can upload through
 * SaveGameProvider. RefreshingShopData is the snapshot form: it holds ItemData copies and map
 * packs so SetDeserializedData can rebuild a shop, and the session fields are not part of it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Zenvelin.Helpers;
using Zenvelin.SBR2.server;
using static Zenvelin.SBR2.Config;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Snapshot form of one shop item: the item's data, not a live Item, together with its price.
    /// </summary>
    [System.Serializable]
    public class RefreshingShopItemData
    {
        public ItemData Item;
        public ResourceAmount Price;

        public RefreshingShopItemData(ItemData item, ResourceAmount price)
        {
            this.Item = item;
            this.Price = price;
        }
    }

    [System.Serializable]
    public class RefreshingShopData
    {
        public List<RefreshingShopItemData> Items;
        public List<RefreshingShopMapPack> MapPacks;

        /// <summary>
        /// Copies each live item through its GetSerializableData and each map pack into a new
        /// RefreshingShopMapPack. A null or empty input list gives an empty list, never null.
        /// </summary>
        public RefreshingShopData(List<RefreshingShopItem> items, List<RefreshingShopMapPack> mapPacks)
        {
            Items = new List<RefreshingShopItemData>();
            if (items != null && items.Count > 0)
            {
                foreach (var i in items)
                {
                    Items.Add(i.GetSerializableData());
                }
            }

            MapPacks = new List<RefreshingShopMapPack>();
            if (mapPacks != null && mapPacks.Count > 0)
            {
                foreach (var mp in mapPacks)
                {
                    MapPacks.Add(new RefreshingShopMapPack(mp.MapPackConfig, mp.Price));
                }
            }
        }

        /// <summary>
        /// Empties both lists and then sets them to null. SetDeserializedData enumerates both
        /// lists, so a cleared object must not be handed to it afterward.
        /// </summary>
        public void Clear()
        {
            if (Items != null)
            {
                Items.Clear();
            }
            Items = null;

            if (MapPacks != null)
            {
                MapPacks.Clear();
            }
            MapPacks = null;
        }
    }

    /// <summary>
    /// Live shop entry, which holds a real Item instead of ItemData. The ItemData constructor
    /// rebuilds the Item from that data.
    /// </summary>
    public class RefreshingShopItem
    {
        public Item Item;
        public ResourceAmount Price;

        public RefreshingShopItem(Item item, ResourceAmount price)
        {
            this.Item = item;
            this.Price = price;
        }

        public RefreshingShopItem(ItemData itemData, ResourceAmount price)
        {
            SetSerializableData(itemData, price);
        }

        public RefreshingShopItemData GetSerializableData()
        {
            // Needs Item to be set, because its data is read here to build the snapshot entry.
            return new RefreshingShopItemData(this.Item.GetSerializableData(), this.Price);
        }

        public void SetSerializableData(ItemData itemData, ResourceAmount price)
        {
            this.Item = new Item(itemData);
            this.Price = price;
        }
    }

    [System.Serializable]
    public class RefreshingShopMapPack
    {
        public MapPackConfig MapPackConfig;
        public ResourceAmount Price;

        public RefreshingShopMapPack(MapPackConfig mapPackConfig, ResourceAmount price)
        {
            this.MapPackConfig = mapPackConfig;
            this.Price = price;
        }
    }

    /// <summary>
    /// Shop state: item slots kept contiguous from index 0, one map pack per configured slot, and
    /// purchase flags that last only for the session.
    /// </summary>
    public class RefreshingShop
    {
        public List<RefreshingShopItem> Items;
        public List<RefreshingShopMapPack> MapPacks;

        /// <summary>
        /// Per-session purchase tracking. Refresh clears it, and RefreshingShopData does not carry
        /// it.
        /// </summary>
        [NonSerialized]
        public List<int> PurchasedFromItemSlotsInThisSession;
        [NonSerialized]
        public bool PurchasedExclusiveDecoItemInThisSession;
        [NonSerialized]
        public bool PurchasedExclusiveItemInThisSession;
        /// <summary>
        /// Set by BuyRefresh and cleared only by a Refresh called with refreshDueToTimer. While it
        /// is set, a refresh costs Coin instead of MetalParts.
        /// </summary>
        [NonSerialized]
        public bool PurchasedRefreshWithCoinsInThisSession;

        /// <summary>
        /// Creates the empty lists; the public snapshot constructor chains to this one before
        /// filling them.
        /// </summary>
        private RefreshingShop()
        {
            Items = new List<RefreshingShopItem>();
            MapPacks = new List<RefreshingShopMapPack>();
            PurchasedFromItemSlotsInThisSession = new List<int>();
        }

        /// <summary>
        /// Converts the remaining wait from seconds into hours of the Time resource and converts
        /// that into the chosen currency, rounding up. For example, 1800 seconds becomes 0.5 hours
        /// of Time, which is then priced in MetalParts, or in Coin once a refresh was bought this
        /// session.
        /// </summary>
        public ResourceAmount GetRefreshPrice(int secondsLeftToWait)
        {
            Resource resource = PurchasedRefreshWithCoinsInThisSession ? Resource.Coin : Resource.MetalParts;
            return new ResourceAmount(resource, Config.ConvertResourceCeiled((float)secondsLeftToWait / 3600f, Resource.Time, resource));
        }

        /// <summary>
        /// Refresh all items and prices.
        /// </summary>
        /// <param name="saveGame"></param>
        /// <param name="maxDifficulty"></param>
        /// <param name="maxRegion"></param>
        /// <param name="maxLevel"></param>
        /// <param name="refreshDueToTimer"></param>
        public void Refresh(SaveGame saveGame, int maxDifficulty, int maxRegion, int maxLevel, bool refreshDueToTimer = false)
        {
            // saveGame may be null, as Reset passes. In that case no timestamp is written and the
            // item rolls get a null inventory.
            if (saveGame != null)
            {
                saveGame.LastShopRefreshTimestamp = Utils.GetTimestamp();
            }

            PurchasedFromItemSlotsInThisSession.Clear();
            PurchasedExclusiveDecoItemInThisSession = false;
            PurchasedExclusiveItemInThisSession = false;

            if(refreshDueToTimer)
            {
                PurchasedRefreshWithCoinsInThisSession = false;
            }

            refreshItems(saveGame?.Inventory, maxDifficulty, maxRegion, maxLevel);
            refreshMapPacks(maxDifficulty, maxRegion, maxLevel);
        }

        /// <summary>
        /// Refreshes the items.
        /// 1 slot -> Common
        /// 2 slots -> Common+Rare
        /// 3 slots -> Common+Rare+Epic
        /// </summary>
        protected void refreshItems(Inventory inventory, int maxDifficulty, int maxRegion, int maxLevel, int fillOnlySlotIndex = -1)
        {
            // if we refill all slots then clear them
            if (fillOnlySlotIndex == -1)
            {
                // Slots are filled strictly in order, and a slot is tried only when every earlier
                // slot got an item. If slot 0 yields nothing, Items stays empty and slots 1 and 2
                // are skipped, which keeps refreshItemSlot from hitting its throw.
                Items.Clear();

                // fill slot 0
                refreshItemSlot(0, inventory, maxDifficulty, maxRegion, maxLevel);

                // fill slot 1
                if (Items.Count >= 1)
                {
                    refreshItemSlot(1, inventory, maxDifficulty, maxRegion, maxLevel);
                }

                // fill slot 2
                if (Items.Count >= 2)
                {
                    refreshItemSlot(2, inventory, maxDifficulty, maxRegion, maxLevel);
                }
            }
            // otherwise refill just the specified slot
            else
            {
                // A single-slot refill needs fillOnlySlotIndex to be at most Items.Count. BuyItem
                // passes an index that already exists, so the item there is replaced in place.
                refreshItemSlot(fillOnlySlotIndex, inventory, maxDifficulty, maxRegion, maxLevel);
            }
        }

        /// <summary>
        /// Rolls one item for slotIndex and writes it into that position. Returns false, leaving
        /// Items unchanged, when the factory creates nothing.
        /// </summary>
        protected bool refreshItemSlot(int slotIndex, Inventory inventory, int maxDifficulty, int maxRegion, int maxLevel)
        {
            RefreshingShopItem item = null;

            RefreshingShopItemConfig slotConfig = RefreshingShopItemConfigs[slotIndex];
            RefreshingShopItemConfig finalConfig;
            // Draws an index weighted 0.7/0.15/0.15. Index 0 keeps the slot's own config; 1 picks
            // an exclusive deco config and any other value picks an exclusive item config, both
            // limited to the slot's quality.
            int exclusiveChance = Utils.RandomResultForRatios(0.7f, 0.15f, 0.15f);
            if (exclusiveChance == 0)
            {
                finalConfig = slotConfig;
            }
            else if (exclusiveChance == 1)
            {
                // Always looks up configs with slot 1 and the slot's quality. pickItemConfig
                // throws if no config matches.
                finalConfig = pickItemConfig(RefreshingShopExclusiveDecoConfigs, 1, slotConfig.ItemQuality);
            }
            else
            {
                finalConfig = pickItemConfig(RefreshingShopExclusiveItemConfigs, 1, slotConfig.ItemQuality);
            }

            // create the item
            Item createdItem = ItemFactory.Instance.CreateItemForShop(this.Items, finalConfig, inventory, maxDifficulty, maxRegion, maxLevel);

            if (createdItem != null)
            {
                // get price for item
                ResourceAmount price = ItemFactory.GetItemBuyingPrice(createdItem.ItemQuality, maxDifficulty, maxRegion, maxLevel);

                // boost price with coins
                if (price.Resource == Resource.Coin)
                {
                    // The Coin price is multiplied by max(1, max(0, new power - best owned power
                    // of the same mechanic) * total upgrades). For example, power 12 against a
                    // best of 10 with 5 upgrades gives 2*5 = 10, so the price is ×10. An item that
                    // is weaker, or has no owned item to compare with, keeps ×1.
                    var bestItemWithMechanic = inventory?.GetBestItemWithMechanic(createdItem.Mechanic);
                    float statisticsPowerAdvantage = Mathf.Max(1, Mathf.Max(0, Config.CalcItemPower(createdItem) - (bestItemWithMechanic == null ? 0 : Config.CalcItemPower(bestItemWithMechanic))) * Config.GetTotalNumOfUpgrades());
                    price.Amount = Mathf.CeilToInt(price.Amount * (statisticsPowerAdvantage));
                }
                else if (slotIndex == 0 && createdItem.ItemQuality != ItemQuality.Legendary && price.Resource != Resource.Coin)
                {
                    // A slot 0 item that is not Legendary and has a non-Coin price is converted to
                    // Coin at a rounded rate. It does not get the power boost, because that branch
                    // only applies to prices that were already in Coin.
                    price = new ResourceAmount(Resource.Coin, Config.ConvertResourceRounded(price.Amount, price.Resource, Resource.Coin));
                }

                // create and add shop item
                item = new RefreshingShopItem(createdItem, price);
            }

            if (item != null)
            {
                // Replaces an existing slot, or appends when slotIndex is exactly the next free
                // index.
                if (slotIndex < Items.Count)
                {
                    Items[slotIndex] = item;
                }
                else if (slotIndex == Items.Count)
                {
                    Items.Add(item);
                }
                else
                {
                    throw new Exception("RefreshingShop: Can not add new item to slotIndex " + slotIndex + " because the Items list is only " + Items.Count + " items long.");
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns a item config for the given slot.
        /// </summary>
        protected Config.RefreshingShopItemConfig pickItemConfig(List<RefreshingShopItemConfig> itemConfigs, int slot, ItemQuality? forceItemQuality = null)
        {
            // find all refreshing shop item configs for this slot
            var slotItems = itemConfigs.Where(r => r.Slot == slot && (!forceItemQuality.HasValue || (forceItemQuality.HasValue && r.ItemQuality == forceItemQuality.Value))).ToList();

            // build chance list
            Config.RefreshingShopItemConfig finalConfig = null;
            // A single match is returned without rolling. With several matches, a weighted draw is
            // made across the sum of LikelyhoodOfAppearance. With no match, the method throws.
            if (slotItems.Count == 1)
            {
                finalConfig = slotItems[0];
            }
            else if (slotItems.Count > 1)
            {
                // For weights 2, 1, 1 the sum is 4. A roll of 2.5 misses [0,2], so cum becomes 2,
                // and it hits [2,3], picking the second config. A roll on a boundary goes to the
                // earlier config.
                float random = UnityEngine.Random.Range(0f, slotItems.Sum(c => c.LikelyhoodOfAppearance));
                float cum = 0f;
                foreach (var rsic in slotItems)
                {
                    if (random >= cum && random <= cum + rsic.LikelyhoodOfAppearance)
                    {
                        finalConfig = rsic;
                        break;
                    }
                    cum += rsic.LikelyhoodOfAppearance;
                }
            }
            else
            {
                throw new Exception("RefreshingShop.refreshItems(): no finalConfig found for slot " + slot);
            }

            return finalConfig;
        }

        protected void refreshMapPacks(int maxDifficulty, int maxRegion, int maxLevel)
        {
            // Builds one pack for each slot number from 1 to the highest Slot in the map pack
            // configs. Configs with Slot 0 or below are never drawn, and a slot with no config
            // throws.
            MapPacks.Clear();

            int maxSlots = Config.RefreshingShopMapPackConfigs.Max(r => r.Slot);
            for (int slot = 1; slot <= maxSlots; slot++)
            {
                var slotItems = Config.RefreshingShopMapPackConfigs.Where(r => r.Slot == slot).ToList();

                RefreshingShopMapPack pack = null;

                Config.MapPackConfig finalConfig = null;
                if (slotItems.Count == 1)
                {
                    finalConfig = slotItems[0];
                }
                else if (slotItems.Count > 1)
                {
                    // decide / pick final map
                    float random = UnityEngine.Random.Range(0f, 1f);
                    // The roll here is in [0,1], not across the summed weights as in
                    // pickItemConfig, so each slot's LikelyhoodOfAppearance values are read as
                    // fractions of 1.
                    float cum = 0f;
                    foreach (var rsic in slotItems)
                    {
                        // For a player at difficulty and region 1 or below, the first Legendary
                        // config reached is taken. An earlier config in the list can still win if
                        // the roll falls in its range first.
                        if ((maxDifficulty <= 1 && maxRegion <= 1) && (rsic.ItemQuality == ItemQuality.Legendary))
                        {
                            finalConfig = rsic;
                            break;
                        }

                        if (random >= cum && random <= cum + rsic.LikelyhoodOfAppearance)
                        {
                            finalConfig = rsic;
                            break;
                        }
                        cum += rsic.LikelyhoodOfAppearance;
                    }
                }
                else
                {
                    throw new Exception("RefreshingShop.refreshMaps(): no finalConfig found for slot " + slot);
                }
                
                // build item and set price
                ResourceAmount price = ItemFactory.GetItemBuyingPrice(finalConfig.ItemQuality, maxDifficulty, maxRegion, maxLevel);
                // Pack price is the base price for its quality × Maps ×
                // RefreshingShopMapPackPriceMultiplier, rounded up. For example, base 100, 3 maps
                // and a multiplier of 0.8 give 240.
                price.Amount = Mathf.CeilToInt(price.Amount * finalConfig.Maps * Config.RefreshingShopMapPackPriceMultiplier);
                pack = new RefreshingShopMapPack(finalConfig, price);

                MapPacks.Add(pack);
            }
        }

        /// <summary>
        /// Prices the refresh from the seconds left until the next timed refresh. Refresh is called
        /// without refreshDueToTimer so it does not clear the coin flag, and the flag is then set
        /// so the next bought refresh this session costs Coin. Refresh also resets the save's
        /// refresh timestamp.
        /// </summary>
        public bool BuyRefresh(SaveGameProvider saveGameProvider, bool upload = false)
        {
            var saveGame = saveGameProvider.SaveGame;

            ResourceAmount refreshPrice = GetRefreshPrice(Config.GetSecondsUntilNextShopRefresh(saveGameProvider.SaveGame));
            if (saveGame.HasResource(refreshPrice))
            {
                saveGame.RemoveResource(refreshPrice);

                Refresh(saveGame, saveGame.GetMaxDifficulty(), saveGame.GetMaxRegion(), saveGame.GetMaxLevel());
                PurchasedRefreshWithCoinsInThisSession = true;

                saveGameProvider.Persist();

                // upload
                if (upload)
                {
                    saveGameProvider.Upload(false, null, "Refresh purchased in refreshing shop.");
                }

                return true;
            }
            else
            {
                UnityEngine.Debug.LogWarning("Not enough resources to buy the refresh.");
            }

            return false;
        }

        public bool BuyItem(RefreshingShopItem item, SaveGameProvider saveGameProvider, bool upload = true)
        {
            // Finds the config list used to compute how many slot indices to scan; the item must
            // be in Items for this list to be returned.
            var configs = getConfigsListWhichHasItem(item);

            var saveGame = saveGameProvider.SaveGame;
            int index = -1;
            int maxIndex = configs.Max(r => r.Slot);
            // Scans indices below the highest configured item slot number and compares entries by
            // reference. An item that is not found leaves index at -1, so the method returns
            // false.
            for (int i = 0; i < maxIndex; i++)
            {
                if (this.Items[i] != null && this.Items[i] == item)
                {
                    if (saveGame.HasResource(item.Price))
                    {
                        // remove the item cost
                        saveGame.RemoveResource(item.Price);

                        // add new item
                        saveGame.Inventory.AddNewItem(item.Item);
                        
                        index = i;
                    }
                    else
                    {
                        UnityEngine.Debug.LogWarning("Not enough resources to buy this item!");
                        return false;
                    }
                }
            }

            if (index > -1)
            {
                // Rerolls only the bought slot. If the reroll produces no item, refreshItemSlot
                // leaves the slot as it was.
                refreshItems(saveGameProvider.SaveGame.Inventory, saveGame.GetMaxDifficulty(), saveGame.GetMaxRegion(), saveGame.GetMaxLevel(), index);

                saveGameProvider.Persist();

                // upload
                if(upload)
                {
                    saveGameProvider.Upload(false, null, "Item purchased in refreshing shop.");
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns Items when it holds the entry by reference, otherwise null.
        /// </summary>
        protected List<RefreshingShopItem> getListWhichHasItem(RefreshingShopItem item)
        {
            if (this.Items.Contains(item))
            {
                return this.Items;
            }

            return null;
        }
        /// <summary>
        /// Returns the item config list when the entry is in Items, otherwise null.
        /// </summary>
        protected List<RefreshingShopItemConfig> getConfigsListWhichHasItem(RefreshingShopItem item)
        {
            if (this.Items.Contains(item))
            {
                return Config.RefreshingShopItemConfigs;
            }

            return null;
        }

        /// <summary>
        /// Returns the map items added to the inventory. The list is empty when the pack is not
        /// found or cannot be afforded.
        /// </summary>
        public List<Item> BuyMapPack(RefreshingShopMapPack mapPack, SaveGameProvider saveGameProvider, bool upload = true)
        {
            List<Item> addedItems = new List<Item>();

            var saveGame = saveGameProvider.SaveGame;
            int index = -1;
            int maxIndex = RefreshingShopMapPackConfigs.Max(r => r.Slot);
            // MapPacks holds one entry for each slot from 1 to the highest Slot, so list index i
            // holds slot i+1, and the scan covers indices below that highest Slot.
            for (int i = 0; i < maxIndex; i++)
            {
                if (this.MapPacks[i] != null && this.MapPacks[i] == mapPack)
                {
                    if (saveGame.HasResource(mapPack.Price))
                    {
                        // remove the mapPack cost
                        saveGame.RemoveResource(mapPack.Price);

                        index = i;

                        // add new maps
                        addedItems = expandMapPack(mapPack.MapPackConfig, saveGame.GetMaxDifficulty(), saveGame.GetMaxRegion(), saveGame.GetMaxLevel());
                        foreach (var item in addedItems)
                        {
                            saveGame.Inventory.AddNewItem(item);
                        }
                    }
                    else
                    {
                        UnityEngine.Debug.LogWarning("BuyMapPack() Not enough resources to buy!");
                        return addedItems;
                    }
                }
            }

            if (index > -1)
            {
                // build an altered version of the mapPack with a new price
                ResourceAmount price = ItemFactory.GetItemBuyingPrice(this.MapPacks[index].MapPackConfig.ItemQuality, saveGame.GetMaxDifficulty(), saveGame.GetMaxRegion(), saveGame.GetMaxLevel());
                price.Amount = Mathf.CeilToInt(price.Amount * this.MapPacks[index].MapPackConfig.Maps * Config.RefreshingShopMapPackPriceMultiplier);
                var newMapPack = new RefreshingShopMapPack(this.MapPacks[index].MapPackConfig, price);
                this.MapPacks[index] = newMapPack;

                saveGameProvider.Persist();

                // upload
                if (upload)
                {
                    saveGameProvider.Upload(false, null, "MapPack purchased in refreshing shop.");
                }

                return addedItems;
            }

            return addedItems;
        }

        /// <summary>
        /// Picks levels around the player's highest level and turns MapsBefore + MapsAfter of them
        /// into Map items at the pack's quality.
        /// </summary>
        protected List<Item> expandMapPack(MapPackConfig config, int maxDifficulty, int maxRegion, int maxLevel)
        {
            List<Item> items = new List<Item>();

            // get levels
            List<LevelConfig> levels = new List<LevelConfig>();

            int totalMaps = config.MapsBefore + config.MapsAfter;
            int maxMapsBefore = config.MapsBefore;
            int maxMapsAfter = config.MapsAfter;

            var levelsBelow = Config.GetDefaultLevelConfigsBelow(maxDifficulty, maxRegion, maxLevel);
            // Reversed before the front of the list is taken.
            levelsBelow.Reverse();
            var levelsAbove = Config.GetDefaultLevelConfigsAbove(maxDifficulty, maxRegion, maxLevel, true);

            // not enough level Below? then take more maps from Above
            if (levelsBelow.Count < maxMapsBefore)
            {
                // A shortfall on one side is moved to the other. For example, with MapsBefore 2,
                // MapsAfter 1, one level below and five above, maxMapsAfter becomes 2. The pool is
                // then 1 level below plus 4 above, shuffled, and the first 3 become maps. The
                // second check uses the already raised maxMapsAfter.
                maxMapsAfter += (maxMapsBefore - levelsBelow.Count);
            }
            // not enough maps above? take maps from below
            if (levelsAbove.Count < maxMapsAfter)
            {
                maxMapsBefore += (maxMapsAfter - levelsAbove.Count);
            }

            // Take 3x as many levels Below
            levels.AddRange(levelsBelow.Take(maxMapsBefore * 3));
            // Take 2x as many levels Above
            levels.AddRange(levelsAbove.Take(maxMapsAfter * 2));

            // Shuffled so the chosen maps are not always the levels nearest the player.
            levels.Shuffle();

            // If the pool has fewer than totalMaps levels, an error is logged and an empty list is
            // returned.
            if (levels.Count < totalMaps)
            {
                UnityEngine.Debug.LogError("expandMapPack: not enough levels found for maps");

                return items;
            }
            else
            {
                for (int i = 0; i < totalMaps; i++)
                {
                    int diff = levels[i].Difficulty;
                    int regi = levels[i].Region;
                    int leve = levels[i].Level;
                    // Each map drops at the chosen level's difficulty, region and level, with the
                    // pack's quality.
                    var item = ItemFactory.Instance.CreateItem(Mechanic.Map, config.ItemQuality, maxDifficulty, maxRegion, maxLevel, false, new MapDropConfig(diff, 0, regi, 0, leve, 0, config.ItemQuality));

                    items.Add(item);
                }

                return items;
            }
        }

        /// <summary>
        /// Starts from empty lists, then loads the snapshot.
        /// </summary>
        public RefreshingShop(RefreshingShopData data) : this()
        {
            SetDeserializedData(data);
        }

        /// <summary>
        /// Rerolls without a save, so no timestamp is written and there is no inventory to compare
        /// against. Progress is fixed at difficulty 1, region 0, level 1.
        /// </summary>
        public void Reset()
        {
            Items.Clear();
            Refresh(null, 1, 0, 1);
        }

        /// <summary>
        /// Rebuilds every item as a new Item from its stored ItemData and every pack as a new
        /// instance. Both lists in data must be non-null.
        /// </summary>
        public void SetDeserializedData(RefreshingShopData data)
        {
            this.Items.Clear();
            foreach (var shopItemData in data.Items)
            {
                this.Items.Add(new RefreshingShopItem(shopItemData.Item, shopItemData.Price));
            }

            this.MapPacks.Clear();
            foreach (var mapPack in data.MapPacks)
            {
                this.MapPacks.Add(new RefreshingShopMapPack(mapPack.MapPackConfig, mapPack.Price));
            }
        }

        public RefreshingShopData GetSerializableData()
        {
            return new RefreshingShopData(this.Items, this.MapPacks);
        }
    }
}
