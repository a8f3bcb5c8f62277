using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Creates items from Config's tables: the level of an item follows from the difficulty and
    /// its quality, its value from the mechanic's values, qualities and bonuses come from the save
    /// game's pools. Also prices items for buying, selling and upgrading.
    /// </summary>
    public class ItemFactory
    {
        protected static ItemFactory instance;
        public static ItemFactory Instance
        {
            get
            {
                if (instance == null)
                    instance = new ItemFactory();
                return instance;
            }
        }

        protected SaveGameProvider saveGameProvider;

        /// <summary>
        /// Fills the save game's pools from Config (a pool keeps its draws while Config is unchanged).
        /// </summary>
        public void Init(SaveGameProvider saveGameProvider)
        {
            this.saveGameProvider = saveGameProvider;
            var saveGame = saveGameProvider.SaveGame;
            saveGame.ItemQualityPool.SetValues(Config.ItemQualities.SelectMany(q => Enumerable.Repeat((int)q.Key, q.Value)));
            saveGame.BonusIndexPool.SetValues(Enumerable.Range(0, Config.Bonuses.Length));
        }

        /// <param name="stock">A stock item has the plain value of its level, no name parts and no bonus.</param>
        /// <param name="mapDropConfig">For a map: the level it is for (else the given level).</param>
        public Item CreateItem(Mechanic mechanic, ItemQuality itemQuality, int difficulty, int region, int level, bool stock, Config.MapDropConfig mapDropConfig = null)
        {
            int itemLevel = Config.CalcItemLevel(difficulty, itemQuality);
            var mechanicConfig = Config.GetMechanicConfig(mechanic);
            float value = Config.CalcMechanicValueForItemLevel(mechanicConfig, itemLevel, !stock);

            int[] nameParts = new int[] { -1, -1 };
            MechanicInfo[] bonuses = null;
            if (!stock && Config.HasMechanicValue(mechanicConfig.Values))
            {
                nameParts[0] = Random.Range(0, Config.MechanicToPrefixesAsLocalizedStrings(mechanic, itemQuality).Length);
                if (itemQuality >= ItemQuality.Epic)
                    nameParts[1] = Random.Range(0, Config.MechanicToSuffixesAsLocalizedStrings(mechanic, itemQuality).Length);
                if (itemQuality == ItemQuality.Legendary)
                    bonuses = createBonuses();
            }

            ItemMap map = null;
            if (mechanic == Mechanic.Map)
            {
                if (mapDropConfig != null)
                    map = new ItemMap(mapDropConfig.Difficulty, mapDropConfig.Region, mapDropConfig.Level, itemQuality, Random.Range(1, int.MaxValue));
                else
                    map = new ItemMap(difficulty, region, level, itemQuality, Random.Range(1, int.MaxValue));
            }

            return new Item(nameParts, itemLevel, itemQuality, Config.MechanicToMechanicCategory(mechanic), mechanic, value, bonuses, map);
        }

        /// <summary>
        /// Creates the item a drop config names, for its difficulty.
        /// </summary>
        public Item CreateItem(Config.ItemDropConfig itemDropConfig, int region, int level, bool stock)
        {
            return CreateItem(itemDropConfig.Mechanic, itemDropConfig.ItemQuality, itemDropConfig.Difficulty, region, level, stock, itemDropConfig.MapDropConfig);
        }

        /// <summary>
        /// Creates up to count items that the level drops: first its fixed drops, then random ones
        /// by their ratios, each of a quality from the pool (at least the drop's quality). With a
        /// discount (a race already won) the fixed drops are left out and qualities are one lower.
        /// </summary>
        public List<Item> CreateItems(LevelConfig levelConfig, int count, bool addVariance, ItemQuality? forceItemQuality, bool applyDiscount = false)
        {
            var items = new List<Item>();
            var drops = Config.GetItemDropsForLevel(levelConfig);

            if (!applyDiscount)
            {
                foreach (var drop in drops.Where(d => d.IsRatio100Percent))
                {
                    if (items.Count >= count)
                        break;
                    items.Add(CreateItem(drop.Mechanic, forceItemQuality ?? drop.ItemQuality, levelConfig.Difficulty, levelConfig.Region, levelConfig.Level, !addVariance, drop.MapDropConfig));
                }
            }

            var randomDrops = drops.Where(d => !d.IsRatio100Percent).ToList();
            while (items.Count < count && randomDrops.Count > 0)
            {
                int index = Zenvelin.Helpers.Utils.RandomResultForRatios(randomDrops.Select(d => d.Ratio).ToArray());
                var drop = randomDrops[index >= 0 ? index : Random.Range(0, randomDrops.Count)];

                ItemQuality quality = forceItemQuality ?? drawItemQuality(drop.ItemQuality, applyDiscount);
                items.Add(CreateItem(drop.Mechanic, quality, levelConfig.Difficulty, levelConfig.Region, levelConfig.Level, !addVariance, drop.MapDropConfig));
            }

            return items;
        }

        /// <summary>
        /// Creates the item for a shop offer: the config's mechanic, or (if it names none or the
        /// player owns it already) a mechanic that drops in races and is not in the shop yet.
        /// Returns null if there is none.
        /// </summary>
        public Item CreateItemForShop(List<RefreshingShopItem> itemsInShop, Config.RefreshingShopItemConfig config, Inventory inventory, int maxDifficulty, int maxRegion, int maxLevel)
        {
            var inShop = itemsInShop.Where(i => i != null && i.Item != null).Select(i => i.Item.Mechanic).ToList();

            Mechanic? mechanic = config.Mechanic;
            if (mechanic.HasValue && (inShop.Contains(mechanic.Value) || (inventory != null && inventory.HasMechanic(mechanic.Value))))
                mechanic = null;

            if (!mechanic.HasValue)
            {
                var candidates = Config.ItemDrops
                    .Where(d => !d.IsDisabled && d.Difficulty >= 1 && d.Difficulty <= Mathf.Max(1, maxDifficulty) && d.Mechanic != Mechanic.Map && !inShop.Contains(d.Mechanic))
                    .Select(d => d.Mechanic).Distinct().ToList();
                if (candidates.Count == 0)
                    return null;
                mechanic = candidates[Random.Range(0, candidates.Count)];
            }

            return CreateItem(mechanic.Value, config.ItemQuality, Mathf.Max(1, maxDifficulty), maxRegion, maxLevel, false);
        }

        /// <summary>
        /// The item of an ability at the given ability level.
        /// </summary>
        public Item CreateAbilityItem(Mechanic mechanic, int abilityLevel)
        {
            int itemLevel = Config.AbilityLevelToItemLevel(abilityLevel);
            float value = Config.AbilityLevelToMechanicValue(abilityLevel, mechanic);
            return new Item(new int[] { -1, -1 }, itemLevel, Config.ItemLevelToItemQuality(itemLevel), MechanicCategory.Ability, mechanic, value, null);
        }

        /// <summary>
        /// Coins for the item's worth (Config.ItemCoinSellMultiplier of its price), more for each upgrade.
        /// </summary>
        public static ResourceBundle GetItemSellingPrice(Item item)
        {
            int coins = Mathf.Max(1, Mathf.CeilToInt(Config.GetItemPrice(item.ItemQuality, Resource.Coin) * Config.ItemCoinSellMultiplier * (1 + item.Upgrades)));
            return new ResourceBundle(coins: coins);
        }

        /// <summary>
        /// Coins and shards for the next upgrade; the price grows with the player's progress and
        /// the upgrades done. Free (empty) once the item is fully upgraded.
        /// </summary>
        public static ResourceBundle GetItemUpgradePrice(Item item, int maxDifficulty, int maxRegion, int maxLevel)
        {
            if (item.Upgrades >= Config.ItemMaxNumOfUpgrades)
                return new ResourceBundle();

            float basePrice = Config.GetItemPrice(item.ItemQuality, Resource.Coin) * Config.GetCurrentCoinScale(maxDifficulty, maxRegion, maxLevel);
            int coins = Mathf.CeilToInt(basePrice * Config.ItemUpgradePriceMultiplier * (item.Upgrades + 1));
            int shards = Config.ConvertResourceCeiled(coins * Config.ItemUpgradeShardMultiplier, Resource.Coin, Resource.Shard);
            return new ResourceBundle(coins: coins, shards: shards);
        }

        /// <summary>
        /// One more upgrade (up to Config.ItemMaxNumOfUpgrades); a scaleable value rises by
        /// Config.UpgradePercentagePerItemLevel of the step to the next item level (counts stay).
        /// </summary>
        public static void UpgradeItem(Item item, bool upgradeMechanicValuesToo)
        {
            if (item.Upgrades >= Config.ItemMaxNumOfUpgrades)
                return;

            float value = item.MechanicValue;
            var values = Config.GetMechanicConfig(item.Mechanic).Values;
            if (upgradeMechanicValuesToo && Config.AreMechanicValuesScaleable(values) && values.Length > 1)
            {
                int index = Mathf.Clamp(item.ItemLevel - 1, 0, values.Length - 1);
                float step = index < values.Length - 1
                    ? values[index + 1] - values[index]
                    : (values[index] - values[index - 1]) * Config.ItemLastButOneValueReductionMultiplier;
                value += Mathf.Max(0f, step) * Config.UpgradePercentagePerItemLevel;
            }

            item.Upgrade(item.Upgrades + 1, new MechanicInfo(item.Mechanic, value));
        }

        /// <summary>
        /// Legendary items are priced in gems, the others in coins scaled to the player's progress.
        /// </summary>
        public static ResourceAmount GetItemBuyingPrice(ItemQuality itemQuality, int maxDifficulty, int maxRegion, int maxLevel)
        {
            if (itemQuality == ItemQuality.Legendary)
                return new ResourceAmount(Resource.Gem, Config.GetItemPrice(itemQuality, Resource.Gem));

            int coins = Mathf.CeilToInt(Config.GetItemPrice(itemQuality, Resource.Coin) * Config.GetCurrentCoinScale(maxDifficulty, maxRegion, maxLevel));
            return new ResourceAmount(Resource.Coin, coins);
        }

        protected ItemQuality drawItemQuality(ItemQuality minQuality, bool applyDiscount)
        {
            int drawn = saveGameProvider == null ? -1 : saveGameProvider.SaveGame.ItemQualityPool.Draw();
            ItemQuality quality = drawn < 0 ? ItemQuality.Common : (ItemQuality)drawn;
            if (applyDiscount && quality > ItemQuality.Common)
                quality--;
            return quality < minQuality ? minQuality : quality;
        }

        protected MechanicInfo[] createBonuses()
        {
            int index = saveGameProvider == null ? -1 : saveGameProvider.SaveGame.BonusIndexPool.Draw();
            if (index < 0 || index >= Config.Bonuses.Length)
                return null;
            return new MechanicInfo[] { new MechanicInfo(Config.Bonuses[index].Mechanic, Config.Bonuses[index].Value) };
        }
    }
}
