/*
 * Static helpers on the partial Config class that turn resources into display text, convert
 * amounts between resources through each config's gem value, choose rewards and progress values
 * for a difficulty, region and level, and run the timers for key recharge, video offers, shop
 * freebies and shop refreshes. Display text comes from localized terms or from rich-text sprite
 * tags. All resource conversions go through ConvertResource, which divides one config's
 * ValueInGems by another's. Timers keep Unix-style timestamps on the save game: an unset value
 * (zero or less) is filled in first, and the remaining time is then the configured delay minus the
 * elapsed seconds. CheckKeysAndTimestamp, CalcVideoOfferReward and the shop timer methods change
 * the save game as they run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenvelin.Helpers;

namespace Zenvelin.SBR2
{
    public static partial class Config
    {
        /// <summary>
        /// Cuts off the last character of BundleIdentifierWithEndingDot, so a value ending in a dot
        /// comes back without that dot.
        /// </summary>
        public static string BundleIdentifier { get { return BundleIdentifierWithEndingDot.Substring(0, BundleIdentifierWithEndingDot.Length - 1); } }

        /// <summary>
        /// Picks the singular term only when the absolute amount is exactly 1. So 1 and -1 give the
        /// singular, and 0, 2 or -5 give the plural. Time always gives one term whatever the
        /// amount, and any resource not listed falls back to the Coin term.
        /// </summary>
        public static string ResourceToLocalizedString(Resource resource, int amount)
        {
            // Taking the absolute value lets negative amounts choose the same wording as positive
            // ones, for example -3 gives the plural term.
            amount = Mathf.Abs(amount);
            switch (resource)
            {
                case Resource.Gem:
                    if (amount == 1)
                        return Localize.Term("Gem");
                    else
                        return Localize.Term("Gems");
                case Resource.XP:
                    if (amount == 1)
                        return Localize.Term("ExperiencePoint");
                    else
                        return Localize.Term("ExperiencePoints");
                case Resource.Coin:
                    if (amount == 1)
                        return Localize.Term("Coin");
                    else
                        return Localize.Term("Coins");
                case Resource.Key:
                    if (amount == 1)
                        return Localize.Term("Ticket");
                    else
                        return Localize.Term("Tickets");
                case Resource.Shard:
                    if (amount == 1)
                        return Localize.Term("MetalShard");
                    else
                        return Localize.Term("MetalShards");
                case Resource.Token:
                    if (amount == 1)
                        return Localize.Term("Token");
                    else
                        return Localize.Term("Tokens");
                case Resource.Chip:
                    if (amount == 1)
                        return Localize.Term("Chip");
                    else
                        return Localize.Term("Chips");
                case Resource.CapabilityPoint:
                    if (amount == 1)
                        return Localize.Term("AbilityPoint");
                    else
                        return Localize.Term("AbilityPoints");
                case Resource.Item:
                    if (amount == 1)
                        return Localize.Term("Item");
                    else
                        return Localize.Term("Items");
                case Resource.Consumeable:
                    if (amount == 1)
                        return Localize.Term("Consumeable");
                    else
                        return Localize.Term("Consumeables");
                case Resource.Time:
                    return Localize.Term("TimeInMin");
                // Falls back to Coin wording, so a resource with no case still shows readable text
                // instead of throwing.
                default:
                    return Localize.Term("Coin");
            }
        }

        /// <summary>
        /// Unpacks the ResourceAmount and hands it to the overload that takes the resource and
        /// amount separately.
        /// </summary>
        public static string ResourceAndAmountToLocalizedStringWithName(ResourceAmount resourceAmount, string separator = " ", bool nameFirst = false, bool resourcesMissing = false)
        {
            return Config.ResourceAndAmountToLocalizedStringWithName(resourceAmount.Resource, resourceAmount.Amount, separator, nameFirst, resourcesMissing);
        }

        /// <summary>
        /// The amount is used twice: first to pick singular or plural wording, then by
        /// UtilsGame.CombineNameAndAmount, which handles ordering, the separator and the
        /// missing-resources styling.
        /// </summary>
        public static string ResourceAndAmountToLocalizedStringWithName(Resource resource, int amount, string separator = " ", bool nameFirst = false, bool resourcesMissing = false)
        {
            return UtilsGame.CombineNameAndAmount(ResourceToLocalizedString(resource, amount), amount, separator, nameFirst, resourcesMissing);
        }

        /// <summary>
        /// Unpacks the ResourceAmount for the overload below, with the same defaults: icon first, a
        /// space separator, no missing styling.
        /// </summary>
        public static string ResourceAndAmountToStringWithIcon(ResourceAmount resourceAmount, string separator = " ", bool iconFirst = true, bool resourcesMissing = false)
        {
            return Config.ResourceAndAmountToStringWithIcon(resourceAmount.Resource, resourceAmount.Amount, separator, iconFirst, resourcesMissing);
        }

        /// <summary>
        /// Builds a rich-text sprite tag named by ResourceToString(resource) and joins it to
        /// UtilsGame.FormatNumber(amount) with the separator. iconFirst sets the order.
        /// resourcesMissing wraps only the number in a color tag, never the sprite.
        /// </summary>
        public static string ResourceAndAmountToStringWithIcon(Resource resource, int amount, string separator = " ", bool iconFirst = true, bool resourcesMissing = false)
        {
            if (iconFirst)
            {
                if (resourcesMissing)
                    return "<sprite name=\"" + Config.ResourceToString(resource) + "\">" + separator + "<color=#C8360A>" + UtilsGame.FormatNumber(amount) + "</color>";
                else
                    return "<sprite name=\"" + Config.ResourceToString(resource) + "\">" + separator + UtilsGame.FormatNumber(amount);
            }
            else
            {
                if (resourcesMissing)
                    return "<color=#C8360A>" + UtilsGame.FormatNumber(amount) + "</color>" + separator + "<sprite name=\"" + Config.ResourceToString(resource) + "\">";
                else
                    return UtilsGame.FormatNumber(amount) + separator + "<sprite name=\"" + Config.ResourceToString(resource) + "\">";
            }
        }

        /// <summary>
        /// Linear search that returns the first config whose Resource matches, or the default value
        /// when none does. For Item and Consumeable, several entries can share the resource, so
        /// this returns whichever is listed first.
        /// </summary>
        public static ResourceConfig GetResourceConfig(Resource resource)
        {
            return Config.Resources.FirstOrDefault((r) =>
            {
                return r.Resource == resource;
            });
        }

        /// <summary>
        /// Narrows the search to Consumeable entries for one mechanic. It returns the first match
        /// or the default value.
        /// </summary>
        public static ResourceConfig GetConsumeableResourceConfig(Mechanic mechanic)
        {
            return Config.Resources.FirstOrDefault((r) =>
            {
                return r.Resource == Resource.Consumeable && r.ConsumeableMechanic == mechanic;
            });
        }

        /// <summary>
        /// Narrows the search to Item entries of one quality. It returns the first match or the
        /// default value.
        /// </summary>
        public static ResourceConfig GetItemResourceConfig(ItemQuality itemQuality)
        {
            return Config.Resources.FirstOrDefault((r) =>
            {
                return r.Resource == Resource.Item && r.ItemQuality == itemQuality;
            });
        }

        public static int ConvertResourceRounded(ResourceAmount resourceAmount, Resource to)
        {
            return ConvertResourceRounded(resourceAmount.Amount, resourceAmount.Resource, to);
        }

        /// <summary>
        /// The result is never below 1: converting 0.2 of a resource into itself gives 1, not 0.
        /// Converting between the same resource skips ConvertResource, so it works even when that
        /// resource has no config.
        /// </summary>
        public static int ConvertResourceRounded(float amount, Resource from, Resource to)
        {
            if (from == to)
                return Mathf.Max(1, Mathf.RoundToInt(amount));

            return Mathf.Max(1, Mathf.RoundToInt(Config.ConvertResource(amount, from, to)));
        }

        /// <summary>
        /// Same as the rounded version but takes the ceiling, so a converted 2.1 becomes 3 here and
        /// 2 there. The floor of 1 still applies.
        /// </summary>
        public static int ConvertResourceCeiled(float amount, Resource from, Resource to)
        {
            if (from == to)
                return Mathf.Max(1, Mathf.CeilToInt(amount));

            return Mathf.Max(1, Mathf.CeilToInt(Config.ConvertResource(amount, from, to)));
        }

        /// <summary>
        /// Leaves the rounding rules for whole bundles to ResourceBundle.GetTotalValueInResRounded.
        /// </summary>
        public static int ConvertResourcesRounded(ResourceBundle resources, Resource to)
        {
            return resources.GetTotalValueInResRounded(to);
        }

        /// <summary>
        /// Converts through gem value as amount times fromValue divided by toValue. For example,
        /// 500 of a resource worth 0.01 gems, converted into one worth 1 gem, gives 5. If several
        /// configs share a resource, the loop keeps the last one's value.
        /// </summary>
        public static float ConvertResource(float amount, Resource from, Resource to)
        {
            // -1 marks a resource as not found. A config whose ValueInGems is zero or negative
            // also fails the check below and leads to the exception.
            float fromFactor = -1f;
            float toFactor = -1f;

            foreach (var resourceConfig in Config.Resources)
            {
                if (resourceConfig.Resource == from)
                    fromFactor = resourceConfig.ValueInGems;
                if (resourceConfig.Resource == to)
                    toFactor = resourceConfig.ValueInGems;
            }

            if (fromFactor > 0 && toFactor > 0)
            {
                return amount * fromFactor / toFactor;
            }

            throw new Exception("Config.ConvertResource(): resources not found!");
        }

        /// <summary>
        /// Finds the first Item config of the given quality, takes its gem value and converts it
        /// from Gem into the target resource. Unlike ConvertResourceRounded, this plain rounding
        /// has no floor of 1, so a very cheap item can be priced at 0.
        /// </summary>
        public static int GetItemPrice(ItemQuality quality, Resource resource)
        {
            var itemResourceConfig = Config.Resources.FirstOrDefault((r) =>
            {
                return r.Resource == Resource.Item && r.ItemQuality == quality;
            });

            var gemValue = itemResourceConfig.ValueInGems;
            return Mathf.RoundToInt(ConvertResource(gemValue, Resource.Gem, resource));
        }

        /// <summary>
        /// Returns the seconds untill the next key.
        /// </summary>
        public static int GetSecondsUntilNextKey(SaveGameProvider savegameProvider)
        {
            // An unset timestamp is set to now, so the first query starts a full recharge period
            // instead of counting from a zero timestamp.
            if (savegameProvider.SaveGame.LastKeyTimestamp <= 0)
            {
                savegameProvider.SaveGame.LastKeyTimestamp = Zenvelin.Helpers.Utils.GetTimestamp();
            }

            // This can go negative once more than one period has passed. For example, a duration
            // of 600 with 650 seconds elapsed gives -50. Callers that display it clamp with
            // Mathf.Max(0, ...).
            var diffInSec = Config.KeyRechargeDurationInSec - Zenvelin.Helpers.Utils.GetTimestampDiff(savegameProvider.SaveGame.LastKeyTimestamp);

            return diffInSec;
        }

        /// <summary>
        /// Checks elapsed timestamp and adjusts the key count and timestamp accordingly.<br />
        /// Returns the seconds untill next key will be fully reloaded.
        /// </summary>
        public static int CheckKeysAndTimestamp(SaveGameProvider savegameProvider)
        {
            if (savegameProvider.SaveGame.LastKeyTimestamp <= 0)
            {
                savegameProvider.SaveGame.LastKeyTimestamp = Zenvelin.Helpers.Utils.GetTimestamp();
            }

            // Nothing changes until at least one full recharge period has passed since the stored
            // timestamp.
            var diffInSec = Zenvelin.Helpers.Utils.GetTimestampDiff(savegameProvider.SaveGame.LastKeyTimestamp);
            if (diffInSec >= Config.KeyRechargeDurationInSec)
            {
                // Both values are ints, so the division already truncates. For example, a duration
                // of 600 with 1500 seconds elapsed gives 2 new keys and 300 seconds left over.
                int newKeys = Mathf.FloorToInt(diffInSec / Config.KeyRechargeDurationInSec);
                int remainingSec = diffInSec % Config.KeyRechargeDurationInSec;

                // Moving the timestamp back by the leftover seconds keeps partial progress toward
                // the next key, so with 300 seconds left over the next key is due 300 seconds from
                // now.
                savegameProvider.SaveGame.LastKeyTimestamp = Zenvelin.Helpers.Utils.GetTimestamp(0, 0, -remainingSec);

                var numOfKeysOld = savegameProvider.SaveGame.GetResource(Resource.Key);
                // Keys are granted only while below MaxRechargingKeys, and never above it. With a
                // cap of 5, 4 keys and 2 earned, the count becomes 5. At or above the cap the
                // count stays the same, but the timestamp above still moves forward.
                if (numOfKeysOld < Config.MaxRechargingKeys)
                {
                    var numOfKeys = Mathf.Min(Config.MaxRechargingKeys, numOfKeysOld+newKeys);
                    savegameProvider.SaveGame.SetResource(Resource.Key, numOfKeys);
                }
                    
                // The method changes the save game in memory only. This warning is logged on every
                // call where at least one period has passed.
                UnityEngine.Debug.LogWarning("savegameProvider.Persist(); in CheckKeysAndTimestamp must not be called while RACING.");
            }

            // After a reset, the time elapsed equals the leftover seconds, so the result falls
            // between 1 and the duration. In the example above it is 600 - 300 = 300.
            return Config.GetSecondsUntilNextKey(savegameProvider);
        }

        /// <summary>
        /// Returns the timespan until next key formatted as "1 Hour 23 Min" or "1 Hour" or "2 Mins" or "12 Secs"
        /// </summary>
        public static string GetFormattedTimeUntilNextKey(SaveGameProvider savegameProvider)
        {
            // Negative overdue values show as zero. The remaining arguments are the unit terms
            // handed to UtilsGame.FormatTimeFullText.
            return UtilsGame.FormatTimeFullText
            (
                Mathf.Max(0, Config.GetSecondsUntilNextKey(savegameProvider)),
                false,
                "Days",
                "Day",
                "Hours",
                "Hour",
                "Minutes",
                "Minute",
                "Seconds",
                "Second"
            );
        }

        /// <summary>
        /// Matches on difficulty and region only, so it returns every level-type entry for that
        /// region in list order.
        /// </summary>
        public static List<RewardConfig> GetRewardsForRegion(int difficulty, int region)
        {
            return Config.Rewards.Where((reward) => RewardMatches(difficulty, region, reward)).ToList();
        }

        /// <summary>
        /// The first match in Config.Rewards order wins. So when both an "or above" entry and a
        /// specific entry would match, the one listed earlier decides. Returns null when nothing
        /// matches.
        /// </summary>
        public static RewardConfig GetReward(int difficulty, int region, int level)
        {
            foreach(RewardConfig reward in Config.Rewards)
            {
                if (RewardMatches(difficulty, region, level, reward))
                    return reward;
            }

            return null;
        }

        public static bool RewardMatches(int difficulty, int region, RewardConfig reward)
        {
            // Despite its name, this flag tests difficulty: it is an exact match, or a higher
            // queried difficulty when the reward has OrAboveDifficulty set.
            bool regionMatches = (difficulty == reward.Difficulty) || (difficulty > reward.Difficulty && reward.OrAboveDifficulty);
            // This flag tests region in the same way. For example, a reward for difficulty 2 (or
            // above) and region 3 (not or above) matches the query (4, 3) but not (4, 4).
            bool levelMatches = (region == reward.Region) || (region > reward.Region && reward.OrAboveRegion);

            return regionMatches && levelMatches;
        }

        public static bool RewardMatches(int difficulty, int region, int level, RewardConfig reward)
        {
            bool correctTile = Config.RewardMatches(difficulty, region, reward);

            // The level type depends only on the level number, as worked out by
            // LevelConfig.GetLevelType.
            LevelType levelType = LevelConfig.GetLevelType(level);
            bool correctLevelType = false;
            // Coin, Shard and Item levels match on type alone, so any reward of that type in a
            // matching region applies whatever its Level value.
            if (levelType == LevelType.Coin || levelType == LevelType.Shard || levelType == LevelType.Item)
            {
                if (levelType == reward.LevelType)
                    correctLevelType = true;
            }
            else if (levelType == LevelType.Default && level == reward.Level || reward.LevelType == LevelType.All)
            {
                correctLevelType = true;
            }

            return correctTile && correctLevelType;
        }


        /// <summary>
        /// Unlike GetReward, this throws instead of returning null when no reward config matches.
        /// </summary>
        public static float GetCurrentCoinScale(int difficulty, int region, int level)
        {
            var reward = Config.GetReward(difficulty, region, level);
            if (reward != null)
                return reward.CoinScale;

            throw new Exception("GetCurrentCoinScale(): now reward config for difficulty: " + difficulty + ", region: " + region + ", level: " + level);
        }

        /// <summary>
        /// Returns the share of this difficulty's Default entries that come at or before the given
        /// region and level. For example, if 7 of 20 such entries are earlier or equal, the result
        /// is 0.35. A difficulty with no Default entries gives 0.
        /// </summary>
        public static float GetProgressWithinDifficulty(int difficulty, int region, int level)
        {
            var numOfLevels = Config.Rewards.Count((l) => { return l.Difficulty == difficulty && l.LevelType == LevelType.Default; });
            if (numOfLevels > 0)
            {
                return Config.Rewards.Count((l) => { return l.Difficulty == difficulty && l.LevelType == LevelType.Default && (l.Region < region || (l.Region == region && l.Level <= level)); }) / (float)numOfLevels;
            }
            return 0f;
        }

        public static ResourceBundle CalcVideoOfferReward(SaveGame saveGame)
        {
            // Randomize the offer a bit (per race) compared to the nth race for less predictablity
            float rewardChance = 0.5f;

            // If there were enough races then propose a reward.
            var raceCount = saveGame.RaceCounter;
            // Halving the interval means that with VideoEveryNthRace at 10, every 5th race counts.
            bool inNthRace = (raceCount % Mathf.RoundToInt(Config.VideoEveryNthRace * rewardChance)) == 0;
            // Any offer shown less than 120 seconds ago blocks a new one, whatever the other
            // conditions say.
            bool withinRandomMinutes = Zenvelin.Helpers.Utils.GetTimestampDiff(saveGame.LastVideoOfferShownTimestamp) < 120;
            bool afterNMinutes = Zenvelin.Helpers.Utils.GetTimestampDiff(saveGame.LastVideoOfferShownTimestamp) > Config.VideoEveryNthMinute * 60;
            
            // No spam.
            if (withinRandomMinutes)
                return null;

            // constraints solved. Now check random chance
            bool pastDuration = afterNMinutes;
            // A qualifying race also needs the RandomResult check to pass. Once
            // VideoEveryNthMinute minutes have passed, the offer is made without the random check.
            if ((inNthRace || pastDuration) && (Zenvelin.Helpers.Utils.RandomResult(rewardChance, 0.0001f) || pastDuration))
            {
                // Keys are offered only while below the recharge cap. The RandomResult check uses
                // 0.7 when at most one key is held and 0.5 otherwise. If that check fails, or keys
                // are at the cap, gems are offered instead.
                bool isMissingKeys = saveGame.GetResource(Resource.Key) < Config.MaxRechargingKeys;
                bool keysAreLow = saveGame.GetResource(Resource.Key) <= 1;
                if (isMissingKeys && (keysAreLow ? Zenvelin.Helpers.Utils.RandomResult(0.7f, 0.0001f) : Zenvelin.Helpers.Utils.RandomResult(0.5f, 0.0001f)))
                {
                    // Both branches stamp the offer time, which restarts the 120-second block and
                    // the minute timer.
                    saveGame.LastVideoOfferShownTimestamp = Zenvelin.Helpers.Utils.GetTimestamp();
                    return new ResourceBundle(new ResourceAmount(Resource.Key, Config.KeysPerVideo));
                }
                else
                {
                    saveGame.LastVideoOfferShownTimestamp = Zenvelin.Helpers.Utils.GetTimestamp();
                    return new ResourceBundle(new ResourceAmount(Resource.Gem, Config.GemsPerVideo));
                }
            }

            return null;
        }

        /// <summary>
        /// Gives a single running region number with 1-based difficulties. For example, with
        /// MaxRegion 5, difficulty 3 and region 2 give 2 * 5 + 2 = 12.
        /// </summary>
        public static int GetTotalRegionNr(int difficulty, int region)
        {
            return (difficulty-1) * MaxRegion + region;
        }

        public static int MaxLevel
        {
            get
            {
                // LINQ Max throws InvalidOperationException when Config.Rewards is empty.
                return Config.Rewards.Select((r) => r.Level).Max();
            }
        }

        public static float GetTotalDifficultyFor(int difficulty, int region, int level)
        {
            // Reads TotalDifficulty from whichever reward GetReward picks first for this
            // difficulty, region and level.
            var reward = Config.GetReward(difficulty, region, level);
            return reward.TotalDifficulty;
        }

        /// <summary>
        /// Returns a value between 0 and 1. Zero is the first level and once reaching all levels of the 
        /// last difficulty the returned value will be "1f";
        /// </summary>
        public static float GetNormalizedTotalDifficultyFor(int difficulty, int region, int level)
        {
            // Walks Rewards in list order and returns the index of the first entry that is not
            // before the query, divided by the count. For example, index 10 of 40 gives 0.25. This
            // only tracks progress if Rewards is in ascending order.
            var maxLevels = Config.Rewards.Count();
            for (int i = 0; i < maxLevels; i++)
            {
                if (Config.CompareLevel(difficulty, region, level, Config.Rewards[i].Difficulty, Config.Rewards[i].Region, Config.Rewards[i].Level) <= 0)
                {
                    return i / (float)maxLevels;
                }
            }
            return 1f;
        }

        public static int CompareLevel(LevelConfig levelConfigA, LevelConfig levelConfigB)
        {
            return Config.CompareLevel
            (
                levelConfigA.Difficulty,
                levelConfigA.Region,
                levelConfigA.Level,
                levelConfigB.Difficulty,
                levelConfigB.Region,
                levelConfigB.Level
            );
        }

        /// <summary>
        /// Compares difficulty first, then region, then level, and returns 1, -1 or 0. Levels are
        /// compared only when both are positive, so (1, 2, 0) and (1, 2, 5) compare as equal.
        /// </summary>
        public static int CompareLevel(int difficulty, int region, int level, int secondDifficulty, int secondRegion, int secondLevel)
        {
            if (difficulty == secondDifficulty && region == secondRegion && level == secondLevel)
                return 0;

            if (difficulty > secondDifficulty)
                return 1;
            else if (difficulty < secondDifficulty)
                return -1;
            else
            {
                if (region > secondRegion)
                    return 1;
                else if (region < secondRegion)
                    return -1;
                else
                {
                    if (level > 0 && secondLevel > 0)
                    {
                        if (level > secondLevel)
                            return 1;
                        else if (level < secondLevel)
                            return -1;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Returns the IAP config with the amount closest (but higher) to the missing amount.
        /// </summary>
        public static InAppPurchaseConfig GetPurchaseConfigToCoverMissingAmount(Resource missingResource, int missingAmount)
        {
            // Only Gem shortfalls are handled. Any other resource goes straight to the exception.
            if (missingResource == Resource.Gem)
            {
                List<InAppPurchase> gemIAPs = new List<InAppPurchase>()
                {
                    InAppPurchase.Gems1,
                    InAppPurchase.Gems2,
                    InAppPurchase.Gems3,
                    InAppPurchase.Gems4,
                    InAppPurchase.Gems5,
                    InAppPurchase.Gems6
                };

                // Returns the first gem pack in enumeration order whose ValueInGems covers the
                // shortfall. It is the smallest such pack only if the packs come in ascending
                // value. Throws if none is large enough.
                foreach (var kvp in InAppPurchases)
                {
                    if (gemIAPs.Contains(kvp.Key) && kvp.Value.ValueInGems >= missingAmount)
                        return kvp.Value;
                }
            }



            throw new Exception("Config.GetPurchaseToCoverMissingAmount(): No IAP for missing Resource '"+ missingAmount +" "+ missingResource +"' found!");
        }


        public static string GetFormattedPrice(InAppPurchase iap)
        {
            // Puts "$ " before ValueInFiat using its default ToString, then lets
            // ReplaceCurrencySymbols adjust the symbol.
            return Zenvelin.Helpers.Utils.ReplaceCurrencySymbols("$ " + Config.InAppPurchases[iap].ValueInFiat.ToString());
        }

        public static InAppPurchaseConfig GetIAPConfig(InAppPurchase iap)
        {
            return Config.InAppPurchases[iap];
        }

        /// <summary>
        /// Returns null if no config was found.
        /// </summary>
        public static StarterPackConfig GetStarterPackConfig(InAppPurchase iap)
        {
            foreach (var config in StarterPackConfigs)
            {
                if (config.InAppPurchase == iap)
                    return config;
            }

            return null;
        }

        public static ShopResourcePackConfig GetShopResourcePackConfig(ShopResourcePack pack)
        {
            return Config.ShopResourcePacks[pack];
        }

        public static bool CheckFreebieTimestamp(SaveGame saveGame, ShopFreebieSlot freebieSlot = ShopFreebieSlot.DailyFreebie1)
        {
            // True once the countdown reaches zero or below. The slot defaults to DailyFreebie1.
            return Config.GetSecondsUntilNextFreebie(saveGame, freebieSlot) <= 0;
        }

        /// <summary>
        /// Returns zero or a negative number if reached. Max is <see cref="ShopFreebieConfig.DelayInSec"/>
        /// </summary>
        public static int GetSecondsUntilNextFreebie(SaveGame saveGame, ShopFreebieSlot freebieSlot)
        {
            // Only the first config for the slot sets the delay, even if
            // GetRandomShopFreebieConfig can pick other configs for the same slot.
            var freebieConf = Config.GetFirstShopFreebieConfig(freebieSlot);

            if (saveGame.LastShopFreebieTimestamp <= 0)
            {
                // An unset timestamp is placed one full delay in the past, so the first freebie is
                // available at once: the method returns 0.
                saveGame.LastShopFreebieTimestamp = Zenvelin.Helpers.Utils.GetTimestamp(0, 0, -freebieConf.DelayInSec);
            }

            return freebieConf.DelayInSec - Zenvelin.Helpers.Utils.GetTimestampDiff(saveGame.LastShopFreebieTimestamp);
        }

        /// <summary>
        /// Returns zero or a negative number if reached. Max is <see cref="Config.RefreshingShopDelayInSeconds"/>
        /// </summary>
        public static int GetSecondsUntilNextShopRefresh(SaveGame saveGame)
        {
            if (saveGame.LastShopRefreshTimestamp <= 0)
            {
                // As with freebies, an unset timestamp is backdated by the full delay, so the
                // first check finds the shop due for a refresh.
                saveGame.LastShopRefreshTimestamp = Zenvelin.Helpers.Utils.GetTimestamp(0, 0, -Config.RefreshingShopDelayInSeconds);
            }

            return Config.RefreshingShopDelayInSeconds - Zenvelin.Helpers.Utils.GetTimestampDiff(saveGame.LastShopRefreshTimestamp);
        }

        public static bool CheckRefreshingShopTimestamp(RefreshingShop refreshingShop, SaveGameProvider saveGameProvider)
        {
            SaveGame saveGame = saveGameProvider.SaveGame;
            if (Config.GetSecondsUntilNextShopRefresh(saveGame) <= 0)
            {
                // Refreshes using the save's highest difficulty, region and level, then persists
                // locally before uploading. Returns true only when a refresh took place.
                refreshingShop.Refresh(saveGame, saveGame.GetMaxDifficulty(), saveGame.GetMaxRegion(), saveGame.GetMaxLevel(), true);
                saveGameProvider.Persist();
                saveGameProvider.Upload(false, null, "Auto refresh refreshing shop due to timer.");
                return true;
            }

            return false;
        }


        /// <summary>
        /// Returns the timespan until next next refresh formatted as "1 Hour 23 Min" or "1 Hour" or "2 Mins" or "12 Secs"
        /// </summary>
        public static string GetFormattedTimeUntilNextShopRefresh(SaveGame saveGame)
        {
            // Negative values are clamped to zero, so an overdue refresh shows as zero time.
            return UtilsGame.FormatTimeFullText
            (
                Mathf.Max(0, Config.GetSecondsUntilNextShopRefresh(saveGame)),
                false,
                "Days",
                "Day",
                "Hours",
                "Hour",
                "Minutes",
                "Minute",
                "Seconds",
                "Second"
            );
        }

        /// <summary>
        /// Returns first matching or a new config if none found.
        /// </summary>
        public static MapPackConfig FindOrCreateMapPackConfig(ItemQuality quality, int numOfMaps)
        {
            foreach (var config in RefreshingShopMapPackConfigs)
            {
                if (config.ItemQuality == quality && config.Maps == numOfMaps)
                    return config;
            }

            // The fallback uses the requested quality and map count, with the other constructor
            // arguments set to -1, 0 and 0f. It is not added to RefreshingShopMapPackConfigs, so
            // every miss builds a new instance.
            return new MapPackConfig(-1, quality, 0, numOfMaps, 0f);
        }

        /// <summary>
        /// Returns the paint config for the given mechanic.
        /// </summary>
        public static ShopPaintConfig GetShopPaintConfig(Mechanic mechanic)
        {
            // LINQ First throws InvalidOperationException when no paint config has this mechanic.
            return Config.ShopPaintConfigs.First((p) => p.Mechanic == mechanic);
        }

        /// <summary>
        /// Returns first matching or null if none found.
        /// </summary>
        public static ShopFreebieConfig GetFirstShopFreebieConfig(ShopFreebieSlot freebieSlot)
        {
            foreach (var config in Config.ShopFreebies)
            {
                if (config.ShopFreebieSlot == freebieSlot)
                    return config;
            }
            return null;
        }

        /// <summary>
        /// Returns random match or null of none found.
        /// </summary>
        public static ShopFreebieConfig GetRandomShopFreebieConfig(ShopFreebieSlot freebieSlot)
        {
            var configs = Config.ShopFreebies.Where((f) => f.ShopFreebieSlot == freebieSlot).ToList();
            if (configs.Count > 0)
            {
                // RandomResultForRatios returns an index weighted by each config's
                // LikelyHoodRatio. A negative index is treated as no pick and leads to null.
                int randIndex = Zenvelin.Helpers.Utils.RandomResultForRatios(configs.Select((f) => f.LikelyHoodRatio).ToArray());
                if (randIndex >= 0)
                    return configs[randIndex];
            }
            return null;
        }

        public static ShopConsumeableConfig GetShopConsumeableConfig(Mechanic mechanic)
        {
            // LINQ First throws InvalidOperationException when no consumable config has this
            // mechanic.
            return Config.ShopConsumeables.First((k) => k.Mechanic == mechanic);
        }

        /// <summary>
        /// Returns the current short git hash. If not hash is availabe then "unknown" is returned.
        /// </summary>
        public static string GetVersionHash()
        {
            // Null means not loaded yet. Setting "unknown" before loading means a missing GitHash
            // asset is not looked up again on later calls.
            if (_versionHash == null)
            {
                _versionHash = "unknown";
                // Loads the TextAsset named GitHash from a Resources folder and returns its text
                // exactly as stored, without trimming.
                var hashRes = UnityEngine.Resources.Load<TextAsset>("GitHash");
                if (hashRes != null)
                    _versionHash = hashRes.text;
            }
            return _versionHash;


        }
    }
}
