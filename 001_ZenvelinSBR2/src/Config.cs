/*
 * Holds the game's static tuning tables and the lookups that turn raw numbers into game values.
 * Ability points become levels, progress and mechanic values by walking each ability's tier costs
 * as a running sum, and the unlock and max-level checks are built on that walk. Item levels,
 * qualities and difficulties convert into each other through fixed tables, and item and map drop
 * configs are matched against a difficulty, region and level triple. Level ids are built and
 * parsed as underscore-joined triples, and the level-order comparisons and searches run over the
 * shared Levels array. All state is static and shared; Levels, ItemDrops, Events and Mechanics
 * have to be filled before their lookups run, because a null table makes them throw.
 */
using Zenvelin.InputSystem;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenvelin.SBR2
{
    public static partial class Config
    {
        /// <summary>
        /// Ability tier tables, one entry per Mechanic, each with four parallel arrays indexed by
        /// tier. GetAbilityConfig takes the first entry whose Mechanic matches, so a second entry
        /// for the same Mechanic would never be found. The order of this array is also the order
        /// that GetMechanicConfigsForAbilities and GetUpgradeableAbilityMechanics return. The
        /// methods below read each entry's Mechanic, UgradePoints and UgradeValues. Each tier cost
        /// is added to a running sum, so tier i is reached once the points total covers the costs
        /// of tiers 0 to i.
        /// </summary>
        public static readonly AbilityConfig[] Abilities = new AbilityConfig[]
        {
            new AbilityConfig( // Boost
                mechanic: Mechanic.Boost,
                pointsUnit: "Level",
                pointsUnitGain: "Levels",
                pointsUnitLose: "Levels",
                values: new float[]{      0,      5,     10,     20 },
                displayValues: new float[]{ 0,      5,     10,     20 },
                upgradeValues: new int[]{ 0,      5,     10, int.MaxValue },
                upgradePoints: new int[]{ 0,      1,     2,      3}
            ),
            new AbilityConfig( // WheelLeeds
                mechanic: Mechanic.WheelLeeds,
                pointsUnit: "Times",
                pointsUnitGain: "Times",
                pointsUnitLose: "Times",
                values: new float[]{      0,      3,      6,      12 },
                displayValues: new float[]{ 0,      3,      5,      12 },
                upgradeValues: new int[]{ 0,      3,      6, int.MaxValue},
                upgradePoints: new int[]{ 0,      1,      2,      3}
            ),
            new AbilityConfig( // Charge
                mechanic: Mechanic.Charge,
                pointsUnit: "%",
                pointsUnitGain: "%",
                pointsUnitLose: "%",
                values: new float[]{     0,      3.25f,  6.5f,   13 },
                displayValues: new float[]{0,      3.25f,  6.5f,   13 },
                upgradeValues: new int[]{0,      3,      6, int.MaxValue},
                upgradePoints: new int[]{0,      1,       2,    3}
            ),
            new AbilityConfig( // Traction
                mechanic: Mechanic.Traction,
                pointsUnit: "%",
                pointsUnitGain: "%",
                pointsUnitLose: "%",
                values: new float[]{      0,      3.25f,  4f,     8 },
                displayValues: new float[]{ 0,      3.25f,  4f,     8 },
                upgradeValues: new int[]{ 0,      1,      3, int.MaxValue},
                upgradePoints: new int[]{ 0,      1,      2,      3}
            ),
        };

        public static string AudioEffectsBusId;
        public static string AudioMusicPlaylistControllerId;
        public static string AudioMusicPlaylistId;
        public static readonly BonusConfig[] Bonuses;
        /// <summary>
        /// GetEventConfig returns the first entry matching both type and timing, so a duplicate
        /// pair resolves to the earlier entry.
        /// </summary>
        public static readonly List<EventConfig> Events;
        public static readonly Dictionary<ItemQuality, int> ItemQualities;
        /// <summary>
        /// Multiplied in GetTotalNumOfUpgrades by the number of Boost value steps.
        /// </summary>
        public const int ItemMaxNumOfUpgrades = 3;
        public const float ItemLastButOneValueReductionMultiplier = 0.4f;
        public const float UpgradePercentagePerItemLevel = 0.4f;
        public const float DifficultyProgressPercentagePerItemLevel = 0.4f;
        /// <summary>
        /// Scanned in declaration order by GetItemDropsForLevel and HasFixedItems; an entry with
        /// IsDisabled set never matches a level.
        /// </summary>
        public static readonly ItemDropConfig[] ItemDrops;
        public static LegalParagraph[] LegalDemoParagraphs;
        public static LegalParagraph[] LegalParagraphs;
        public static LevelBtnDecoConfig[] LevelBtnDecoConfigs;
        public const int CoinLevelDurationInSec = 180;
        public const int ShardLevelDurationInSec = 180;
        /// <summary>
        /// Ordered table of all levels. GetLevelConfig returns the first entry matching a
        /// difficulty, region and level triple. IsLevelAbove and GetClosestLevelConfig depend on
        /// the position of entries in this array, not only on their numbers.
        /// </summary>
        public static LevelConfig[] Levels;
        /// <summary>
        /// Read with the indexer in GetMechanicConfigsForAbilities, so every Mechanic in Abilities
        /// needs a key here or that call throws KeyNotFoundException.
        /// </summary>
        public static readonly Dictionary<Mechanic, MechanicConfig> Mechanics;
        public static readonly PlayerLevelConfig[] PlayerLevels;
        public const int GemsPerEuro = 100;
        public const float ItemCoinSellMultiplier = 0.05f;
        public const float ItemUpgradePriceMultiplier = 1.75f;
        public const float ItemUpgradeShardMultiplier = 0.4f;
        /// <summary>
        /// 3600 seconds, one hour.
        /// </summary>
        public const int KeyRechargeDurationInSec = 3600;
        /// <summary>
        /// 43200 seconds, twelve hours.
        /// </summary>
        public const int DailyChestRechargeDurationInSec = 43200;
        public const int MaxRechargingKeys = 10;
        public static readonly ResourceConfig[] Resources;
        public static int ShardRewardVariance;
        public static float CoinScaleBaseValue;
        public static float NoKeyRewardMultiplier;
        public static int GemsPerVideo;
        public static int KeysPerVideo;
        public static int VideoEveryNthRace;
        public static int VideoEveryNthMinute;
        /// <summary>
        /// Same value as the default loopAfter argument of CalcLoopedDifficulty, which does not
        /// read this constant.
        /// </summary>
        public const int DifficultiesLoopAfter = 3;
        /// <summary>
        /// Inclusive upper bound for the random difficulty drawn in GetRandomLevelConfig; MaxRegion
        /// plays the same role for the region.
        /// </summary>
        public static int MaxDifficulty;
        public static int MaxRegion;
        public static int KeysPerLevelRace;
        public static int KeysPerLevelCoinOrShard;
        public static int GemsPerMapLevelWithoutMapMin;
        public static int GemsPerMapLevelWithoutMapMax;
        public static int CoinsPerMapLevelWithoutMapMin;
        public static int CoinsPerMapLevelWithoutMapMax;
        public static readonly RewardConfig[] Rewards;
        public static readonly Dictionary<InAppPurchase, InAppPurchaseConfig> InAppPurchases;
        public static List<StarterPackConfig> StarterPackConfigs;
        public static readonly Dictionary<ShopResourcePack, ShopResourcePackConfig> ShopResourcePacks;
        /// <summary>
        /// 1800 seconds, thirty minutes.
        /// </summary>
        public const int RefreshingShopDelayInSeconds = 1800;
        public static readonly List<RefreshingShopItemConfig> RefreshingShopItemConfigs;
        public const float RefreshingShopMapPackPriceMultiplier = 0.95f;
        public static readonly List<MapPackConfig> RefreshingShopMapPackConfigs;
        public static readonly List<RefreshingShopItemConfig> RefreshingShopExclusiveItemConfigs;
        public static readonly List<RefreshingShopItemConfig> RefreshingShopExclusiveDecoConfigs;
        public static readonly List<ShopPaintConfig> ShopPaintConfigs;
        public static readonly List<ShopChestConfig> ShopChests;
        public static readonly List<ShopFreebieConfig> ShopFreebies;
        public static readonly List<ShopSlotConfig> SlotUnlockCosts;
        public static readonly List<ShopConsumeableConfig> ShopConsumeables;
        public static bool Debug;
        public static bool UseFakeIAP;
        public static bool FakeIAPResult;
        public static bool Log;
        public static bool OfflineMode;
        public static bool IsPremium;
        public static bool IsDemo;
        public static LevelConfig DemoEndLevel;
        public const string GameVersion = "1.0.0";
        public const string BundleIdentifierWithEndingDot = "com.example.sbr2.";
        public static int TargetFPS;
        public const int MaxItems = 100;
        public const int MaxItemsInSlots = 15;
        public const string GameTag = "game";
        public static string _versionHash;
        public static Color ColorWhiteText;
        public static Color ColorWhiteTextRed;
        public static Color ColorBrownBtn;
        public static Color ColorGreyBtn;
        public static Color ColorYellowText;
        public static string ColorGreenTextOnBlackHex;
        public static string ColorRedTextOnBlackHex;
        public static string TextGem;
        public static string TextCoin;
        public static string TextShard;
        public static string TextKey;
        public static string TextMap;
        public static string TextXP;
        public static string TextPower;
        public static string TextChallengeMedal;
        public static string TextArrowLeft;
        public static string TextArrowRight;

        /// <summary>
        /// Returns the shared Abilities array itself, not a copy, so a change to an element through
        /// the result is seen by every other lookup.
        /// </summary>
        public static AbilityConfig[] GetAbilities()
        {
            return Abilities;
        }

        /// <summary>
        /// Linear search that returns null when no entry has this Mechanic. The methods below
        /// handle that null either by returning a default value or by throwing.
        /// </summary>
        public static AbilityConfig GetAbilityConfig(Mechanic mechanic)
        {
            return Abilities.FirstOrDefault(a => a.Mechanic == mechanic);
        }

        /// <summary>
        /// Converts a running point total to the highest tier whose cumulative cost it covers,
        /// counting tiers from 1. For tier costs {0,1,2,3} the running sums are 0, 1, 3 and 6, so 0
        /// points give level 1, 4 points give level 3, and 6 or more give level 4. A first tier
        /// costing 0 makes any non-negative total at least level 1. A negative total or an unknown
        /// Mechanic gives 0. The loop never breaks, so the last tier whose sum is reached wins.
        /// </summary>
        public static int GetPossibleAbilityLevelForPoints(Mechanic mechanic, int pointsTotal)
        {
            int level = 0;

            AbilityConfig abilityConfig = GetAbilityConfig(mechanic);
            if (abilityConfig != null)
            {
                int accumulatedPoints = 0;
                for (int i = 0; i < abilityConfig.UgradePoints.Length; i++)
                {
                    accumulatedPoints += abilityConfig.UgradePoints[i];
                    if (pointsTotal >= accumulatedPoints)
                    {
                        level = i + 1;
                    }
                }
            }

            return level;
        }

        /// <summary>
        /// The currently unlocked level. This may not be the maximum level which you can unlock (you may need to collect more points first).
        /// </summary>
        public static int GetUnlockedAbilityLevel(SaveGame saveGame, Mechanic mechanic)
        {
            return saveGame.GetAbilityLevel(mechanic);
        }

        /// <summary>
        /// Returns the cost of the tier the total falls into, which is the first tier whose running
        /// sum is at least pointsTotal. For costs {0,1,2,3}, 0 points stop at tier 0 and return 0.
        /// Both 2 and 3 points stop at sum 3 in tier 2 and return 2, because the comparison
        /// includes equality. Totals above the full sum keep the last tier cost, here 3. An unknown
        /// Mechanic returns int.MaxValue, and an empty cost array throws on the Length - 1 index.
        /// </summary>
        public static int GetAbilityLevelUpgradePoints(Mechanic mechanic, int pointsTotal)
        {
            int points = int.MaxValue;

            AbilityConfig abilityConfig = GetAbilityConfig(mechanic);
            if (abilityConfig != null)
            {
                points = abilityConfig.UgradePoints[abilityConfig.UgradePoints.Length - 1];

                // If we are below the last level (max level).
                int accumulatedPoints = 0;
                for (int i = 0; i < abilityConfig.UgradePoints.Length; i++)
                {
                    accumulatedPoints += abilityConfig.UgradePoints[i];
                    if (accumulatedPoints >= pointsTotal)
                    {
                        points = abilityConfig.UgradePoints[i];
                        break;
                    }
                }
            }

            return points;
        }

        /// <summary>
        /// Returns a value between 0 and 1 so the user can see the progress from the level before the current upgrade point (0%) until the next upgrade point (100%)
        /// where the next ability level becomes achievable.
        /// <para/>
        /// If the given points are larger than the sum of all needed points then the 100% are returned.
        /// </summary>
        public static float GetAbilityLevelProgress(Mechanic mechanic, int pointsTotal, bool returnOneOnLevelUp = true)
        {
            // The loop stops at the first tier whose running sum reaches pointsTotal. The
            // missingPoints value computed below is pointsTotal minus the sum of all earlier
            // tiers, i.e. what has been gathered inside that tier. For costs {0,1,2,3} and 2
            // points, sums 0 and 1 are below 2 and tier 2 reaches 3, so missingPoints is 2 - 3 + 2
            // = 1 and the result is 0.5. With 3 points missingPoints equals the tier cost 2, so
            // the boundary branch returns 1. An unknown Mechanic returns 0.
            float progress = 0f;

            AbilityConfig abilityConfig = GetAbilityConfig(mechanic);
            if (abilityConfig != null)
            {
                int accumulatedPoints = 0;
                for (int i = 0; i < abilityConfig.UgradePoints.Length; i++)
                {
                    accumulatedPoints += abilityConfig.UgradePoints[i];
                    // The last tier also takes the points above the sum of all tiers.
                    if (accumulatedPoints >= pointsTotal || i == abilityConfig.UgradePoints.Length - 1)
                    {
                        int missingPoints = pointsTotal - accumulatedPoints + abilityConfig.UgradePoints[i];
                        // Landing exactly on a tier boundary (or beyond the last one) makes the
                        // gathered points reach the tier cost; this is reported as a full bar, or
                        // as an empty bar for the next tier when returnOneOnLevelUp is false.
                        if (missingPoints >= abilityConfig.UgradePoints[i])
                        {
                            if (returnOneOnLevelUp == false)
                            {
                                return 0;
                            }
                            return 1;
                        }
                        else
                        {
                            // Only reached when missingPoints is below the tier cost. For a
                            // non-negative total missingPoints is at least 0, so the cost here is
                            // above 0 and the division is never by zero.
                            progress = ((float)missingPoints) / ((float)abilityConfig.UgradePoints[i]);
                            break;
                        }
                    }
                }
            }

            return progress;
        }

        /// <summary>
        /// Returns the points collected towards the next ability level.
        /// </summary>
        public static int GetAbilityLevelProgressInPoints(Mechanic mechanic, int pointsTotal)
        {
            // Uses the same walk as GetAbilityLevelUpgradePoints but with a strict comparison, so
            // a total landing exactly on a running sum counts as 0 points into the following tier.
            // For costs {0,1,2,3}, 2 points first fall below sum 3 and give 2 - 3 + 2 = 1, while 3
            // points first fall below sum 6 and give 3 - 6 + 3 = 0. Totals of 6 or more never fall
            // below a sum and keep the last tier cost, 3, a full last tier. An unknown Mechanic
            // returns 0.
            int progressInPoints = 0;

            AbilityConfig abilityConfig = GetAbilityConfig(mechanic);
            if (abilityConfig != null)
            {
                progressInPoints = abilityConfig.UgradePoints[abilityConfig.UgradePoints.Length - 1];

                // If we are below the last level (max level).
                int accumulatedPoints = 0;
                for (int i = 0; i < abilityConfig.UgradePoints.Length; i++)
                {
                    accumulatedPoints += abilityConfig.UgradePoints[i];
                    if (accumulatedPoints > pointsTotal)
                    {
                        progressInPoints = pointsTotal - accumulatedPoints + abilityConfig.UgradePoints[i];
                        break;
                    }
                }
            }

            return progressInPoints;
        }

        /// <summary>
        /// True once the total covers the sum of all tier costs, e.g. 6 for costs {0,1,2,3}. Unlike
        /// the lookups above, an unknown Mechanic throws instead of returning a default.
        /// </summary>
        public static bool AreAbilityPointsAtMaxLevel(Mechanic mechanic, int pointsTotal)
        {
            AbilityConfig abilityConfig = GetAbilityConfig(mechanic);
            if (abilityConfig != null)
            {
                return pointsTotal >= abilityConfig.UgradePoints.Sum();
            }
            else
            {
                throw new Exception("Config.AreAbilityPointsAtMaxLevel(): Config.Abilities does not contain a config for '" + mechanic + "'.");
            }
        }

        /// <summary>
        /// Keeps the order of Abilities and relies on the Mechanics indexer, which throws
        /// KeyNotFoundException for an ability whose Mechanic has no MechanicConfig.
        /// </summary>
        public static List<MechanicConfig> GetMechanicConfigsForAbilities()
        {
            return Abilities.Select(a => Mechanics[a.Mechanic]).ToList();
        }

        public static float GetMechanicValueForAbility(Mechanic mechanic, int pointsTotal)
        {
            AbilityConfig abilityConfig = GetAbilityConfig(mechanic);
            if (abilityConfig != null)
            {
                // The level can be as high as the tier count, so it indexes UgradeValues directly,
                // capped at the last entry of that array.
                int abilityLevel = GetPossibleAbilityLevelForPoints(mechanic, pointsTotal);
                return abilityConfig.UgradeValues[Mathf.Min(abilityLevel, abilityConfig.UgradeValues.Length - 1)];
            }
            // -1 marks a Mechanic without an ability config.
            return -1f;
        }

        public static bool HasUpgradeableAbilities(SaveGame saveGame)
        {
            return GetUpgradeableAbilityMechanics(saveGame).Count > 0;
        }

        /// <summary>
        /// An ability counts as upgradeable while its saved points are below the sum of its tier
        /// costs. The unlocked level is not consulted, so an ability whose points are full is left
        /// out even if some of its levels are still locked.
        /// </summary>
        public static List<Mechanic> GetUpgradeableAbilityMechanics(SaveGame saveGame)
        {
            return GetMechanicConfigsForAbilities()
                .Where(a => !AreAbilityPointsAtMaxLevel(a.Mechanic, saveGame.GetAbilityPoints(a.Mechanic)))
                .Select(m => m.Mechanic).ToList();
        }

        public static bool CanUnlockNewAbilityLevel(AbilityData abilityData)
        {
            return CanUnlockNewAbilityLevel(abilityData.Mechanic, abilityData.Level, abilityData.Points);
        }

        /// <summary>
        /// Both checks are needed: the level must still be below the tier count, and the points
        /// must already cover a higher tier than the saved level. For costs {0,1,2,3}, level 1 with
        /// 1 point gives possible level 2, so the result is true. Level 2 with 2 points gives
        /// possible level 2, so the result stays false until 3 points are reached.
        /// </summary>
        public static bool CanUnlockNewAbilityLevel(Mechanic mechanic, int level, int points)
        {
            return !IsAbilityAtMaxLevel(mechanic, level)
                && GetPossibleAbilityLevelForPoints(mechanic, points) > level;
        }

        /// <summary>
        /// The highest level equals the number of tiers, so with four tiers levels 0 to 3 are below
        /// the maximum and 4 or above is at it. Throws for a Mechanic without an ability config.
        /// </summary>
        public static bool IsAbilityAtMaxLevel(Mechanic mechanic, int level)
        {
            AbilityConfig abilityConfig = GetAbilityConfig(mechanic);
            if (abilityConfig != null)
            {
                return level >= abilityConfig.UgradePoints.Length;
            }
            else
            {
                throw new Exception("IsAbilityAtMaxLevel(): Config.Abilities does not contain a config for '" + mechanic + "'.");
            }
        }

        public static bool IsAbilityAtMaxLevel(AbilityData abilityData)
        {
            return IsAbilityAtMaxLevel(abilityData.Mechanic, abilityData.Level);
        }

        // 0 -> 0 (unlocked and added by default)
        // 1 -> first ability level -> first item level
        public static int AbilityLevelToItemLevel(int abilityLevel)
        {
            // Indexed by ability level: level 1 maps to item level 3, level 2 to 5, level 3 to 7
            // and level 4 to 8. Levels of 0 or below return 0 through the guard below. A level
            // above 4 runs past the table and throws IndexOutOfRangeException.
            int[] conversion = new int[]
            {
                0, 
                3,
                5,
                7,
                8
            };

            if (abilityLevel > 0)
            {
                return conversion[abilityLevel];
            }

            return 0;
        }

        /// <summary>
        /// Values is read with a zero-based index, so item level 3 (ability level 1) reads
        /// Values[2]. Ability level 0 or below returns -1 without touching the mechanic config.
        /// </summary>
        public static float AbilityLevelToMechanicValue(int abilityLevel, Mechanic mechanic)
        {
            int itemLevel = AbilityLevelToItemLevel(abilityLevel);
            if(itemLevel > 0)
            {
                return GetMechanicConfig(mechanic).Values[itemLevel - 1];
            }
            return -1;
        }

        public static string ChallengeToLocalizedString(ChallengeType challenge)
        {
            // Builds the term key from the enum name, e.g. Balls2 becomes ChallengeBalls2.
            return Localize.Term("Challenge" + challenge.ToString());
        }

        /// <param name="progress">Range 0.0 - total</param>
        /// <param name="total">How many challenges in total</param>
        /// <returns>The formatted progress string</returns>
        public static string FormatChallengeProgress(float progress, int total)
        {
            // Mathf.RoundToInt rounds halves to the even integer, so both 2.5 and 1.5 out of 3
            // show as 2 / 3.
            return Mathf.RoundToInt(progress) + " / " + total;
        }

        /// <summary>
        /// Counts by rebuilding the challenge list, so the result is 3 for a Normal level and 0 for
        /// any other level type.
        /// </summary>
        public static int GetChallengeCount(ChallengeConfig config)
        {
            return GetChallenges(config.Difficulty, config.Region, config.Level).Count;
        }

        public static int GetChallengeCount(int difficulty, int region, int level)
        {
            return GetChallenges(difficulty, region, level).Count;
        }

        public static List<ChallengeConfig> GetChallenges(int difficulty, int region, int level)
        {
            return GetChallenges(GetLevelConfig(difficulty, region, level));
        }

        /// <summary>
        /// Only Normal levels get challenges, always the same three types in the order Balls1,
        /// Balls2, Balls3, with -1, 180 and 300 as the third constructor argument. Other level
        /// types return an empty list, never null.
        /// </summary>
        public static List<ChallengeConfig> GetChallenges(LevelConfig levelConfig)
        {
            List<ChallengeConfig> configs = new List<ChallengeConfig>();

            if (LevelConfig.GetLevelType(levelConfig) == LevelType.Normal)
            {
                configs.Add(new ChallengeConfig(levelConfig, ChallengeType.Balls1, -1));
                configs.Add(new ChallengeConfig(levelConfig, ChallengeType.Balls2, 3 * 60));
                configs.Add(new ChallengeConfig(levelConfig, ChallengeType.Balls3, 5 * 60));
            }

            return configs;
        }

        public static EventConfig GetEventConfig(EventType type, EventTimingType timing)
        {
            // First throws InvalidOperationException when no event matches both the type and the
            // timing.
            return Events.First(e => e.Type == type && e.Timing == timing);
        }

        public static RewardBundle GetEventReward(EventType type, EventTimingType timing, int rank)
        {
            var eventConfig = GetEventConfig(type, timing);
            return eventConfig.GetReward(rank);
        }

        public static bool IsInventorySlotInitiallyUnlocked(SlotCategory category)
        {
            // Only Bike3, Bike4 and Bike5 start locked; the discard arm makes every other
            // SlotCategory value start unlocked.
            return category switch
            {
                SlotCategory.Bike3 => false,
                SlotCategory.Bike4 => false,
                SlotCategory.Bike5 => false,
                _ => true
            };
        }

        /// <summary>
        /// Each difficulty step raises the level by 2 for the same quality, so Epic at one
        /// difficulty equals Common at the next. Difficulty 1 gives Common 1, Rare 2 and Epic 3,
        /// difficulty 2 gives 3, 4 and 5, and difficulty 3 or higher gives 5, 6 and 7. Legendary
        /// gives 8. Any other quality falls back to the Common value of its difficulty, and a
        /// negative difficulty with a non-Legendary quality returns 1.
        /// </summary>
        public static int CalcItemLevel(int difficulty, ItemQuality itemQuality)
        {
            if (difficulty == 0) // Tutorial => only Common quality.
            {
                return 1;
            }
            else if (difficulty == 1 && itemQuality == ItemQuality.Common)
            {
                return 1;
            }
            else if (difficulty == 1 && itemQuality == ItemQuality.Rare)
            {
                return 2;
            }
            else if (difficulty == 1 && itemQuality == ItemQuality.Epic)
            {
                return 3;
            }
            else if (difficulty == 2 && itemQuality == ItemQuality.Common)
            {
                return 3;
            }
            else if (difficulty == 2 && itemQuality == ItemQuality.Rare)
            {
                return 4;
            }
            else if (difficulty == 2 && itemQuality == ItemQuality.Epic)
            {
                return 5;
            }
            else if (difficulty >= 3 && itemQuality == ItemQuality.Common)
            {
                return 5;
            }
            else if (difficulty >= 3 && itemQuality == ItemQuality.Rare)
            {
                return 6;
            }
            else if (difficulty >= 3 && itemQuality == ItemQuality.Epic)
            {
                return 7;
            }
            else if (itemQuality == ItemQuality.Legendary)
            {
                // Reached only after the difficulty 0 branch, so a Legendary item at difficulty 0
                // gets level 1, not 8.
                return 8;
            }
            else if (difficulty == 1)
            {
                return 1;
            }
            else if (difficulty == 2)
            {
                return 3;
            }
            else if (difficulty >= 3)
            {
                return 5;
            }

            return 1;
        }

        /// <summary>
        /// Inverse of CalcItemLevel for difficulties 1 to 3. Only the level and quality pairs that
        /// CalcItemLevel produces map back, so level 4 Rare gives 2 while level 4 Common gives -1.
        /// Level 1 Common gives 1, not 0, although CalcItemLevel also yields 1 at difficulty 0.
        /// Difficulties above 3 collapse to 3.
        /// </summary>
        public static int CalcItemDifficulty(int itemLevel, ItemQuality itemQuality)
        {
            if (itemLevel == 1 && itemQuality == ItemQuality.Common)
                return 1;
            else if (itemLevel == 2 && itemQuality == ItemQuality.Rare)
                return 1;
            else if (itemLevel == 3 && itemQuality == ItemQuality.Epic)
                return 1;
            else if (itemLevel == 3 && itemQuality == ItemQuality.Common)
                return 2;
            else if (itemLevel == 4 && itemQuality == ItemQuality.Rare)
                return 2;
            else if (itemLevel == 5 && itemQuality == ItemQuality.Epic)
                return 2;
            else if (itemLevel == 5 && itemQuality == ItemQuality.Common)
                return 3;
            else if (itemLevel == 6 && itemQuality == ItemQuality.Rare)
                return 3;
            else if (itemLevel == 7 && itemQuality == ItemQuality.Epic)
                return 3;
            else if (itemLevel == 8 && itemQuality == ItemQuality.Legendary)
                return 3;

            return -1;
        }

        /// <summary>
        /// Levels 3 and 5 are each shared by two qualities, and returnBetterQuality picks Epic over
        /// Common for them. The first chain handles 1, 2 and Epic 3, the second handles Common 3, 4
        /// and Epic 5, and the third handles the rest. Levels outside 1 to 8, including 0 and 9,
        /// return Common, whereas ItemLevelToItemQuality returns Legendary for anything above 7.
        /// </summary>
        public static ItemQuality CalcItemQuality(int itemLevel, bool returnBetterQuality)
        {
            if (itemLevel == 1)
            {
                return ItemQuality.Common;
            }
            else if (itemLevel == 2)
            {
                return ItemQuality.Rare;
            }
            else if (itemLevel == 3)
            {
                if (returnBetterQuality)
                {
                    return ItemQuality.Epic;
                }
                // else skip this and continue after block
            }

            if (itemLevel == 3 && returnBetterQuality == false)
            {
                return ItemQuality.Common;
            }
            else if (itemLevel == 4)
            {
                return ItemQuality.Rare;
            }
            else if (itemLevel == 5)
            {
                if (returnBetterQuality)
                {
                    return ItemQuality.Epic;
                }
                // else skip this and continue after block
            }

            if (itemLevel == 5 && returnBetterQuality == false)
            {
                return ItemQuality.Common;
            }
            else if (itemLevel == 6)
            {
                return ItemQuality.Rare;
            }
            else if (itemLevel == 7)
            {
                return ItemQuality.Epic;
            }
            else if (itemLevel == 8)
            {
                return ItemQuality.Legendary;
            }
            else
            {
                return ItemQuality.Common;
            }
        }

        /// <summary>
        /// Values outside the four named qualities fall back to "Common", the same as Common
        /// itself.
        /// </summary>
        public static string GetItemQualityAsString(ItemQuality quality)
        {
            switch (quality)
            {
                case ItemQuality.Common:
                    return "Common";
                case ItemQuality.Rare:
                    return "Rare";
                case ItemQuality.Epic:
                    return "Epic";
                case ItemQuality.Legendary:
                    return "Legendary";
            }

            return "Common";
        }

        /// <summary>
        /// The English quality name from GetItemQualityAsString doubles as the localization term
        /// key.
        /// </summary>
        public static string ItemQualityToLocalizedString(ItemQuality quality)
        {
            return Localize.Term(GetItemQualityAsString(quality));
        }

        /// <summary>
        /// Returns the enum's underlying integer, so the result follows the declared values of
        /// ItemQuality.
        /// </summary>
        public static int GetItemQualityAsInt(ItemQuality itemQuality)
        {
            return (int)itemQuality;
        }

        /// <param name="itemLevel"></param>
        /// <param name="preferBetterQuality">If true there are intentionally two quality tiers for the given level (and this method will return the better tier)</param>
        /// <returns></returns>
        public static ItemQuality ItemLevelToItemQuality(int itemLevel, bool preferBetterQuality = true)
        {
            // Same mapping as CalcItemQuality for levels 2 to 7, but every level of 1 or below
            // gives Common and every level of 8 or above gives Legendary.
            if (itemLevel <= 1)
            {
                return ItemQuality.Common;
            }
            else if (itemLevel == 2)
            {
                return ItemQuality.Rare;
            }
            else if (itemLevel == 3)
            {
                if (preferBetterQuality)
                {
                    return ItemQuality.Epic;
                }
                else
                {
                    return ItemQuality.Common;
                }
            }
            else if (itemLevel == 4)
            {
                return ItemQuality.Rare;
            }
            else if (itemLevel == 5)
            {
                if (preferBetterQuality)
                {
                    return ItemQuality.Epic;
                }
                else
                {
                    return ItemQuality.Common;
                }
            }
            else if (itemLevel == 6)
            {
                return ItemQuality.Rare;
            }
            else if (itemLevel == 7)
            {
                return ItemQuality.Epic;
            }
            else
                return ItemQuality.Legendary;
        }

        /// <summary>
        /// Runs the item's power through CalcItemPower and then DenormalizePower before formatting,
        /// so the shown number is the denormalized value.
        /// </summary>
        public static string ItemPowerToStringWithIcon(Item item, string separator = "", bool withSign = false)
        {
            return ItemPowerToStringWithIcon(DenormalizePower(CalcItemPower(item)), separator, withSign);
        }

        public static string ItemPowerToStringWithIcon(int power, string separator = "", bool withSign = false)
        {
            // The separator goes between the sprite tag and the number, e.g. " " leaves a space
            // after the icon; withSign is handed to UtilsGame.FormatNumber.
            return "<sprite name=\"Power\" tint=1>" + separator + UtilsGame.FormatNumber(power, withSign);
        }

        public static List<ItemDropConfig> GetItemDropsForLevel(LevelConfig levelConfig, SaveGame saveGame = null, bool ignoreFixed = false)
        {
            return GetItemDropsForLevel(levelConfig.Difficulty, levelConfig.Region, levelConfig.Level, saveGame, ignoreFixed);
        }

        /// <summary>
        /// Keeps the order of ItemDrops. With ignoreFixed set, matching configs that have
        /// IsRatio100Percent set are left out.
        /// </summary>
        public static List<ItemDropConfig> GetItemDropsForLevel(int difficulty, int region, int level, SaveGame saveGame = null, bool ignoreFixed = false)
        {
            List<ItemDropConfig> list = new List<ItemDropConfig>();
            foreach (var config in ItemDrops)
            {
                if (LevelMatchesItemDropConfig(difficulty, region, level, config) == true)
                {
                    if (ignoreFixed == true)
                    {
                        if (config.IsDisabled == true || config.IsRatio100Percent == false)
                        {
                            list.Add(config);
                        }
                    }
                    else
                    {
                        list.Add(config);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Stricter than LevelMatchesItemDropConfig. Difficulty and region must be equal, the
        /// OrAbove flags and RegionType are not applied, and the level is not looked at. Any
        /// enabled config for the pair with IsRatio100Percent set counts.
        /// </summary>
        public static bool HasFixedItems(int difficulty, int region)
        {
            return ItemDrops.Where(i => i.IsDisabled == false
                                        && i.Difficulty == difficulty 
                                        && i.Region == region 
                                        && i.IsRatio100Percent == true
                                    ).Count() > 0;
        }

        public static bool LevelConfigMatchesItemDropConfig(LevelConfig levelConfig, ItemDropConfig itemDropConfig)
        {
            return LevelMatchesItemDropConfig(levelConfig.Difficulty, levelConfig.Region, levelConfig.Level, itemDropConfig);
        }

        /// <summary>
        /// All three parts must match. Difficulty matches exactly or, with OrAboveDifficulty, any
        /// higher difficulty. Region matches the same way with OrAboveRegion, or always when
        /// RegionType is All. For Coin, Shard and Item levels only a config with the same LevelType
        /// matches, so a config with LevelType All does not apply to them. A Normal level matches a
        /// config with the same Level number.
        /// </summary>
        public static bool LevelMatchesItemDropConfig(int difficulty, int region, int level, ItemDropConfig itemDropConfig)
        {
            if (itemDropConfig.IsDisabled == true)
            {
                return false;
            }

            LevelType levelType = LevelConfig.GetLevelType(level);

            // E.g. difficulty 3 against a config with Difficulty 2 matches when OrAboveDifficulty
            // is set and fails without it.
            bool difficultyMatches = difficulty == itemDropConfig.Difficulty
                                  || (difficulty > itemDropConfig.Difficulty && itemDropConfig.OrAboveDifficulty == true);
            bool regionMatches = region == itemDropConfig.Region
                                  || (region > itemDropConfig.Region && itemDropConfig.OrAboveRegion == true)
                                  || itemDropConfig.RegionType == LevelType.All;
            bool levelMatches = false; // by default a extra levels won't match some ItemDropConfig (must always be explicitly stated by ItemDropConfig.Level)
            if (levelType == LevelType.Coin || levelType == LevelType.Shard || levelType == LevelType.Item)
            {
                if (levelType == itemDropConfig.LevelType)
                    levelMatches = true;
            }
            else if ((levelType == LevelType.Normal && level == itemDropConfig.Level)
                        || itemDropConfig.LevelType == LevelType.All)
            {
                levelMatches = true;
            }

            return difficultyMatches && regionMatches && levelMatches;
        }

        public static bool LevelMatchesMapDropConfig(LevelConfig levelConfig, MapDropConfig mapDropConfig)
        {
            return LevelMatchesMatchesMapDropConfig(levelConfig.Difficulty, levelConfig.Region, levelConfig.Level, mapDropConfig);
        }

        /// <summary>
        /// A value of -2 in Difficulty, Region or Level matches anything. Otherwise the sign of the
        /// matching BelowEqualAbove field chooses the comparison: 0 needs equality, a negative
        /// value accepts values up to and including the config value, and a positive one accepts
        /// values from it upward. Because &amp;&amp; binds tighter than ||, each line is one
        /// complete alternative. For example, Difficulty 2 with DifficultyBelowEqualAbove 1 matches
        /// difficulties 2 and 3 but not 1.
        /// </summary>
        public static bool LevelMatchesMatchesMapDropConfig(int difficulty, int region, int level, MapDropConfig mapDropConfig)
        {
            bool difficultyMatches = mapDropConfig.Difficulty == -2
                                  || (difficulty == mapDropConfig.Difficulty && mapDropConfig.DifficultyBelowEqualAbove == 0)
                                  || difficulty <= mapDropConfig.Difficulty && mapDropConfig.DifficultyBelowEqualAbove < 0
                                  || difficulty >= mapDropConfig.Difficulty && mapDropConfig.DifficultyBelowEqualAbove > 0;

            bool regionMatches = mapDropConfig.Region == -2
                                  || (region == mapDropConfig.Region && mapDropConfig.RegionBelowEqualAbove == 0)
                                  || region <= mapDropConfig.Region && mapDropConfig.RegionBelowEqualAbove < 0
                                  || region >= mapDropConfig.Region && mapDropConfig.RegionBelowEqualAbove > 0;

            // Only Normal levels can match, so every other level type returns false whatever the
            // config says.
            bool levelMatches = false;
            if (LevelConfig.GetLevelType(level) == LevelType.Normal)
            {
                levelMatches = mapDropConfig.Level == -2
                                      || (level == mapDropConfig.Level && mapDropConfig.LevelBelowEqualAbove == 0)
                                      || level <= mapDropConfig.Level && mapDropConfig.LevelBelowEqualAbove < 0
                                      || level >= mapDropConfig.Level && mapDropConfig.LevelBelowEqualAbove > 0;
            }

            return difficultyMatches && regionMatches && levelMatches;
        }

        /// <summary>
        /// For example, a Boost config with 8 values would give 3 * 7 = 21 upgrades.
        /// </summary>
        public static int GetTotalNumOfUpgrades()
        {
            return ItemMaxNumOfUpgrades * (GetMechanicConfig(Mechanic.Boost).Values.Length - 1);
        }

        public static LevelBtnDecoConfig GetLevelBtnDecoConfig(int difficulty, int region, int level)
        {
            // Returns null when no deco config claims the level; the first match wins if several
            // do.
            return LevelBtnDecoConfigs.FirstOrDefault(l => l.IsLevel(difficulty, region, level));
        }

        public static LevelBtnDecoConfig GetLevelBtnDecoConfig(LevelConfig levelConfig)
        {
            return LevelBtnDecoConfigs.FirstOrDefault(l => l.IsLevel(levelConfig.Difficulty, levelConfig.Region, levelConfig.Level));
        }

        /// <summary>
        /// Maps any non-negative difficulty onto 1 to loopAfter in a cycle. With loopAfter 3, 1
        /// gives (1 + 2) % 3 + 1 = 1, 3 gives 5 % 3 + 1 = 3, 4 gives 6 % 3 + 1 = 1, and 0 gives 3.
        /// A loopAfter of 0 divides by zero and throws.
        /// </summary>
        public static int CalcLoopedDifficulty(int difficulty, int loopAfter = 3)
        {
            return ((difficulty + (loopAfter - 1)) % loopAfter) + 1;
        }

        /// <summary>
        /// Linear scan of Levels that returns the first exact match, or null when the triple is not
        /// in the table.
        /// </summary>
        public static LevelConfig GetLevelConfig(int difficulty, int region, int level)
        {
            foreach (var config in Levels)
            {
                if (difficulty == config.Difficulty
                    && region == config.Region
                    && level == config.Level)
                {
                    return config;
                }
            }

            return null;
        }

        /// <summary>
        /// Tries up to 20 random triples. Random.Next excludes its upper bound, hence the + 1, so
        /// each part is drawn from 1 to its maximum inclusive. Any draw can return null, and after
        /// 20 failed draws the result is level 1, 1, 1, which is itself null if that entry is
        /// absent.
        /// </summary>
        public static LevelConfig GetRandomLevelConfig(System.Random rnd)
        {
            int tries = 20;
            LevelConfig levelConfig = null;
            while (tries-- > 0 && levelConfig == null)
            {
                levelConfig = GetLevelConfig(rnd.Next(1, MaxDifficulty + 1), rnd.Next(1, MaxRegion + 1), rnd.Next(1, MaxLevel + 1));
            }

            if (levelConfig == null)
            {
                levelConfig = GetLevelConfig(1, 1, 1);
            }

            return levelConfig;
        }

        /// <summary>
        /// Returns null both when the id cannot be parsed and when the parsed triple has no
        /// LevelConfig.
        /// </summary>
        public static LevelConfig GetLevelConfig(string levelId)
        {
            if (ExtractLevelInfoFromLevelId(levelId, out int diff, out int region, out int level))
            {
                return GetLevelConfig(diff, region, level);
            }

            return null;
        }

        /// <summary>
        /// E.g. difficulty 2, region 3, level 5 and version 1 give lvl_2_3_5_1. The parts are
        /// joined with underscores so that ExtractLevelInfoFromLevelId can split them again.
        /// </summary>
        public static string CreateLevelId(int difficulty, int region, int level, int levelVersion)
        {
            return "lvl_" + difficulty + "_" + region + "_" + level + "_" + levelVersion;
        }

        /// <summary>
        /// Reads the second, third and fourth underscore-separated parts as difficulty, region and
        /// level, ignoring the prefix and the version, so lvl_2_3_5_1 yields 2, 3 and 5. An id with
        /// fewer than four parts, or a part that is not an int, throws inside the try and ends with
        /// false. A null id throws at Split, before the try.
        /// </summary>
        public static bool ExtractLevelInfoFromLevelId(string levelId, out int difficulty, out int region, out int level)
        {
            string[] parts = levelId.Split(new string[] { "_" }, StringSplitOptions.None);
            try
            {
                difficulty = int.Parse(parts[1]);
                region = int.Parse(parts[2]);
                level = int.Parse(parts[3]);
                return true;
            }
            catch (Exception)
            {
                
            }

            // Overwrites any output parsed before the failure, so a false result never leaves a
            // partial triple.
            difficulty = int.MinValue;
            region = int.MinValue;
            level = int.MinValue;
            return false;
        }

        public static string GetLevelId(LevelConfig levelConfig)
        {
            return levelConfig.GetLevelId();
        }

        public static string GetLevelId(LevelData levelData)
        {
            // Throws NullReferenceException when the saved triple has no LevelConfig, since the
            // lookup then returns null.
            return GetLevelConfig(levelData.Difficulty, levelData.Region, levelData.Level).GetLevelId();
        }

        /// <summary>
        /// Returns true if the Level is above a given limit level.
        /// </summary>
        public static bool IsLevelAbove(int difficulty, int region, int level, int difficultyLimit, int regionLimit, int levelLimit)
        {
            // Difficulty and region are compared numerically first. Inside the same region the
            // order of Levels decides, not the level numbers: the scan returns true if the limit
            // entry comes first, false if the tested entry does, and false when neither is in the
            // table. E.g. if Levels lists level 7 before level 3 in a region, level 3 counts as
            // above level 7.
            if (difficulty == difficultyLimit && region == regionLimit && level == levelLimit)
                return false;

            // Difficulty
            if (difficulty > difficultyLimit)
                return true;
            if (difficulty < difficultyLimit)
                return false;

            // Region
            if (region > regionLimit)
                return true;
            if (region < regionLimit)
                return false;

            for (int i = 0; i < Levels.Length; i++)
            {
                if (Levels[i].Difficulty == difficultyLimit && Levels[i].Region == regionLimit && Levels[i].Level == levelLimit)
                {
                    return true;
                }

                if (Levels[i].Difficulty == difficulty && Levels[i].Region == region && Levels[i].Level == level)
                {
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true if the Level is above a given limit level.
        /// </summary>
        public static bool IsDefaultLevelAbove(int difficulty, int region, int level, int difficultyLimit, int regionLimit, int levelLimit, bool ignoreTutorial = true)
        {
            // Purely numeric comparison of the triples, difficulty first, then region, then level;
            // the position in Levels plays no part. Levels of 0 or below, and region 0 while
            // ignoreTutorial is set, are never above anything, but these guards apply only to the
            // tested triple, not to the limit. E.g. 2, 1, 1 is above 1, 5, 9 because difficulty is
            // compared first.
            if (difficulty == difficultyLimit && region == regionLimit && level == levelLimit)
                return false;

            if (level <= 0)
                return false;

            if ((region == 0) && ignoreTutorial)
                return false;

            // Difficulty
            if (difficulty > difficultyLimit)
                return true;
            if (difficulty < difficultyLimit)
                return false;

            // Region
            if (region > regionLimit)
                return true;
            if (region < regionLimit)
                return false;

            // Level
            if (level > levelLimit)
                return true;

            return false;
        }

        /// <summary>
        /// Returns true if the Level is below a given limit level.
        /// </summary>
        public static bool IsDefaultLevelBelow(int difficulty, int region, int level, int difficultyLimit, int regionLimit, int levelLimit, bool ignoreTutorial = true)
        {
            if (level <= 0)
                return false;

            if ((region == 0) && ignoreTutorial)
                return false;

            // IsDefaultLevelAbove returns false for an equal triple, so this returns true for the
            // limit itself: 1, 2, 3 counts as below 1, 2, 3. The guards above repeat those of
            // IsDefaultLevelAbove because negating its false would otherwise turn tutorial and
            // non-positive levels into true.
            return !IsDefaultLevelAbove(difficulty, region, level, difficultyLimit, regionLimit, levelLimit, ignoreTutorial);
        }

        public static LevelConfig GetClosestLevelConfig(int difficulty, int region, int level, LevelType levelType, int maxLevelsToSearch = 10)
        {
            // Stays 0 when the requested triple is not in Levels, so the search then checks only
            // the first entry.
            int regularLevelIndex = 0;
            for (int i = 0; i < Levels.Length; i++)
            {
                if (difficulty == Levels[i].Difficulty && region == Levels[i].Region && level == Levels[i].Level)
                {
                    regularLevelIndex = i;
                    break;
                }
            }

            // Caps the backward walk so regularLevelIndex - i never drops below 0. It checks the
            // start entry itself and up to maxLevelsToSearch earlier ones, e.g. index 12 with the
            // default 10 checks entries 12 down to 2.
            int min = Mathf.Min(regularLevelIndex, maxLevelsToSearch);
            for (int i = 0; i <= min; i++)
            {
                // Difficulty and region have to equal the requested level, so this finds the
                // nearest earlier entry in the same region with the requested LevelType.
                if (difficulty == Levels[regularLevelIndex - i].Difficulty 
                    && region == Levels[regularLevelIndex - i].Region 
                    && levelType == Levels[regularLevelIndex - i].LevelType)
                {
                    return Levels[regularLevelIndex - i];
                }
            }

            return null;
        }

        public static List<LevelConfig> GetLevelConfigsForRegion(int difficulty, int region)
        {
            // The order of Levels is kept. An empty result is treated as an error and throws, so
            // callers never get an empty list.
            List<LevelConfig> levelConfigs = Levels.Where(l => l.Difficulty == difficulty && l.Region == region).ToList();
            if (levelConfigs.Count == 0)
            {
                throw new Exception($"Config.GetRegularLevelConfigsForRegion(): No LevelConfigs found for difficulty: {difficulty}, region: {region}");
            }
            return levelConfigs;
        }

        /// <summary>
        /// Returns all default levels below the given level. By default the tutorial levels are ignored and not counted.<para/>
        /// </summary>
        public static List<LevelConfig> GetDefaultLevelConfigsBelow(int difficulty, int region, int level, bool ignoreTutorial = true)
        {
            // Keeps the order of Levels. Because IsDefaultLevelBelow is inclusive, the result
            // contains the given level itself when it is in the table and passes the guards.
            List<LevelConfig> levelConfigs = Levels.Where(l => IsDefaultLevelBelow(l.Difficulty, l.Region, 
                                                                                    l.Level, difficulty, region, level,
                                                                                    ignoreTutorial)
                                                                                            ).ToList();
            return levelConfigs;
        }

        /// <summary>
        /// Returns all default levels above the given level. By default the tutorial levels are ignored and not counted.<para/>
        /// </summary>
        public static List<LevelConfig> GetDefaultLevelConfigsAbove(int difficulty, int region, int level, bool ignoreTutorial = true)
        {
            // Strictly above, so the given level is left out. The tutorial and non-positive guards
            // apply to each candidate as in IsDefaultLevelAbove.
            List<LevelConfig> levelConfigs = Levels.Where(l => IsDefaultLevelAbove(l.Difficulty, l.Region,
                                                                                    l.Level, difficulty, region, level,
                                                                                    ignoreTutorial)
                                                                                            ).ToList();
            return levelConfigs;
        }
    }
}
