/*
 * Fills every Config table in one static constructor, which the runtime runs once, before Config
 * is first used. The order matters: Levels is built first because DemoEndLevel and the reward loop
 * both read it, and the reward loop also calls GetTotalRegionNr for each level. Mechanics goes
 * from an array into a dictionary, then gains a valueless entry for every enum value from
 * DecoDrop1 to Paint20. The helpers V and NoValue give each mechanic its eight per-level values.
 * Any exception here, such as a duplicate dictionary key, surfaces as a
 * TypeInitializationException and leaves Config unusable.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Deco = Zenvelin.SBR2.UiLevelButton.LevelBtnDeco;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// The game's data: the tables and values that Config.cs declares.
    /// </summary>
    public static partial class Config
    {
        /// <summary>
        /// Takes no parameters and cannot be called directly; the first access to any Config member
        /// triggers it.
        /// </summary>
        static Config()
        {
            AudioEffectsBusId = "Effects";
            AudioMusicPlaylistControllerId = "PlaylistController";
            AudioMusicPlaylistId = "Music";

            Debug = false;
            UseFakeIAP = false;
            FakeIAPResult = false;
            Log = true;
            OfflineMode = false;
            IsPremium = false;
            IsDemo = false;
            TargetFPS = 60;

            // These match the Levels table below, whose difficulties run from 1 to 3 and whose
            // regions run from 0 to 2, with region 0 only at difficulty 1.
            MaxDifficulty = 3;
            MaxRegion = 2;
            ShardRewardVariance = 2;
            CoinScaleBaseValue = 1f;
            NoKeyRewardMultiplier = 0.5f;
            GemsPerVideo = 5;
            KeysPerVideo = 1;
            VideoEveryNthRace = 4;
            VideoEveryNthMinute = 10;
            KeysPerLevelRace = 1;
            KeysPerLevelCoinOrShard = 1;
            GemsPerMapLevelWithoutMapMin = 1;
            GemsPerMapLevelWithoutMapMax = 3;
            CoinsPerMapLevelWithoutMapMin = 20;
            CoinsPerMapLevelWithoutMapMax = 60;

            // Colour components run from 0 to 1, so 0.545 is about 139 out of 255.
            ColorWhiteText = Color.white;
            ColorWhiteTextRed = new Color(1f, 0.55f, 0.5f);
            ColorBrownBtn = new Color(0.545f, 0.306f, 0.184f);
            ColorGreyBtn = new Color(0.45f, 0.45f, 0.45f);
            ColorYellowText = new Color(1f, 0.835f, 0.2f);
            // Kept as hex text rather than as Color values, unlike the fields above.
            ColorGreenTextOnBlackHex = "#5FD35F";
            ColorRedTextOnBlackHex = "#C8360A";

            // TextMeshPro sprite tags; each name has to exist in the sprite asset that the text
            // uses.
            TextGem = "<sprite name=\"Gem\">";
            TextCoin = "<sprite name=\"Coin\">";
            TextShard = "<sprite name=\"Shard\">";
            TextKey = "<sprite name=\"Key\">";
            TextMap = "<sprite name=\"Map\">";
            TextXP = "<sprite name=\"XP\">";
            // tint=1 makes this one sprite take the colour of the surrounding text.
            TextPower = "<sprite name=\"Power\" tint=1>";
            TextChallengeMedal = "<sprite name=\"ChallengeMedal\">";
            TextArrowLeft = "<sprite name=\"ArrowLeft\">";
            TextArrowRight = "<sprite name=\"ArrowRight\">";

            // Difficulty 1 region 0 is the tutorial. Every other region: four levels in a row,
            // the second also unlocking a coin (-3), shard (-4) or item (-2) level below it; the
            // last level unlocks the next region (999).
            Levels = new LevelConfig[]
            {
                new LevelConfig(1, 0, 1, new Vector2Int(0, 1), 2),
                new LevelConfig(1, 0, 2, new Vector2Int(1, 1), 3),
                new LevelConfig(1, 0, 3, new Vector2Int(2, 1), 4),
                new LevelConfig(1, 0, 4, new Vector2Int(3, 1), 5),
                new LevelConfig(1, 0, 5, new Vector2Int(4, 1), 6),
                new LevelConfig(1, 0, 6, new Vector2Int(5, 1), 999),

                new LevelConfig(1, 1, 1, new Vector2Int(0, 1), 2),
                new LevelConfig(1, 1, 2, new Vector2Int(1, 1), 3, -3),
                new LevelConfig(1, 1, -3, new Vector2Int(1, 0)),
                new LevelConfig(1, 1, 3, new Vector2Int(2, 1), 4),
                new LevelConfig(1, 1, 4, new Vector2Int(3, 1), 999),

                new LevelConfig(1, 2, 1, new Vector2Int(0, 1), 2),
                new LevelConfig(1, 2, 2, new Vector2Int(1, 1), 3, -2),
                new LevelConfig(1, 2, -2, new Vector2Int(1, 0)),
                new LevelConfig(1, 2, 3, new Vector2Int(2, 1), 4),
                new LevelConfig(1, 2, 4, new Vector2Int(3, 1), 999),

                new LevelConfig(2, 1, 1, new Vector2Int(0, 1), 2),
                new LevelConfig(2, 1, 2, new Vector2Int(1, 1), 3, -4),
                new LevelConfig(2, 1, -4, new Vector2Int(1, 0)),
                new LevelConfig(2, 1, 3, new Vector2Int(2, 1), 4),
                new LevelConfig(2, 1, 4, new Vector2Int(3, 1), 999),

                new LevelConfig(2, 2, 1, new Vector2Int(0, 1), 2),
                new LevelConfig(2, 2, 2, new Vector2Int(1, 1), 3, -3),
                new LevelConfig(2, 2, -3, new Vector2Int(1, 0)),
                new LevelConfig(2, 2, 3, new Vector2Int(2, 1), 4),
                new LevelConfig(2, 2, 4, new Vector2Int(3, 1), 999),

                new LevelConfig(3, 1, 1, new Vector2Int(0, 1), 2),
                new LevelConfig(3, 1, 2, new Vector2Int(1, 1), 3, -2),
                new LevelConfig(3, 1, -2, new Vector2Int(1, 0)),
                new LevelConfig(3, 1, 3, new Vector2Int(2, 1), 4),
                new LevelConfig(3, 1, 4, new Vector2Int(3, 1), 999),

                new LevelConfig(3, 2, 1, new Vector2Int(0, 1), 2),
                new LevelConfig(3, 2, 2, new Vector2Int(1, 1), 3, -4),
                new LevelConfig(3, 2, -4, new Vector2Int(1, 0)),
                new LevelConfig(3, 2, 3, new Vector2Int(2, 1), 4),
                new LevelConfig(3, 2, 4, new Vector2Int(3, 1), 999),
            };
            // Looked up from Levels, so it must come after the table; (1, 1, 4) is the last level
            // of difficulty 1 region 1, the one that unlocks 999.
            DemoEndLevel = GetLevelConfig(1, 1, 4);

            // One reward per level, in the order of Levels, growing with the progress: coin
            // levels pay coins, shard levels shards, item levels items.
            var rewards = new List<RewardConfig>();
            // Position in Levels, counting tutorial and side levels too: the 36 entries give index
            // 0 to 35, so xp runs from 50 to 400 and the reward's level number (index + 1) from 1
            // to 36.
            int index = 0;
            foreach (var l in Levels)
            {
                // For a level whose total region number is 2, coinScale is 2 and coins is
                // RoundToInt(80) = 80; a coin level then pays 320 coins and every other type pays
                // 80.
                float coinScale = 1f + 0.5f * GetTotalRegionNr(l.Difficulty, l.Region);
                int xp = 50 + 10 * index;
                int coins = Mathf.RoundToInt(40 * coinScale);
                // Shards depend only on the difficulty (5, 10 or 15); a shard level multiplies
                // them by four, so difficulty 2 gives 40.
                int shards = 5 * l.Difficulty;
                // l.LevelType picks the shape of the reward. Coin and shard levels get keys and no
                // gem chance, item levels a 0.25 gem chance, and any other type a 0.1 chance. The
                // integer after shards is 0, 2 or 1 respectively.
                switch (l.LevelType)
                {
                    case LevelType.Coin:
                        // Only the coin total is multiplied here; xp and shards stay at the shared
                        // values.
                        rewards.Add(new RewardConfig(l.Difficulty, l.Region, l.Level, LevelType.Coin, index + 1, coinScale, xp, coins * 4, shards, 0, keys: KeysPerLevelCoinOrShard));
                        break;
                    case LevelType.Shard:
                        rewards.Add(new RewardConfig(l.Difficulty, l.Region, l.Level, LevelType.Shard, index + 1, coinScale, xp, coins, shards * 4, 0, keys: KeysPerLevelCoinOrShard));
                        break;
                    case LevelType.Item:
                        // Item levels keep the base coins and shards and add gems: 5 at a
                        // likelihood of 0.25.
                        rewards.Add(new RewardConfig(l.Difficulty, l.Region, l.Level, LevelType.Item, index + 1, coinScale, xp, coins, shards, 2, gems: 5, gemLikelyhood: 0.25f));
                        break;
                    default:
                        // Anything that is not Coin, Shard or Item is stored as Default, whatever
                        // its actual type.
                        rewards.Add(new RewardConfig(l.Difficulty, l.Region, l.Level, LevelType.Default, index + 1, coinScale, xp, coins, shards, 1, gems: 5, gemLikelyhood: 0.1f));
                        break;
                }
                // Incremented for every level, so side levels take a step in the xp and
                // level-number sequence just like main ones.
                index++;
            }
            // Rewards has the same order and length as Levels, one entry per level.
            Rewards = rewards.ToArray();

            // Each mechanic gets eight values from V; for example, V(10.5f, 0.5f) gives 10.5 to 14
            // in steps of 0.5. Entries without a third argument use the constructor's default for
            // it.
            var mechanics = new MechanicConfig[]
            {
                new MechanicConfig(Mechanic.SpeedRight, V(1f, 0.05f), 0.02f),
                new MechanicConfig(Mechanic.SpeedLeft, V(1f, 0.05f), 0.02f),
                new MechanicConfig(Mechanic.TiltForward, V(1f, 0.05f), 0.02f),
                new MechanicConfig(Mechanic.TiltBackward, V(1f, 0.05f), 0.02f),
                new MechanicConfig(Mechanic.Brake, V(1f, 0.1f), 0.05f),
                new MechanicConfig(Mechanic.Jump, V(10.5f, 0.5f), 0.2f),
                new MechanicConfig(Mechanic.Boost, V(1.5f, 0.25f), 0.1f),
                new MechanicConfig(Mechanic.Rocket, V(1f, 1f)),
                new MechanicConfig(Mechanic.ForceField, V(2.5f, 0.5f), 0.2f),
                new MechanicConfig(Mechanic.Size, V(2.5f, 0.5f), 0.2f),
                new MechanicConfig(Mechanic.Glider, V(1.5f, 0.25f), 0.1f),
                new MechanicConfig(Mechanic.Dash, V(10.5f, 1.5f), 0.5f),
                new MechanicConfig(Mechanic.Teleport, V(5.5f, 0.5f), 0.2f),
                new MechanicConfig(Mechanic.Stop, V(1f, 1f)),
                new MechanicConfig(Mechanic.Bounce, V(1.5f, 0.25f), 0.1f),
                new MechanicConfig(Mechanic.Jetpack, V(10.5f, 1.5f), 0.5f),
                new MechanicConfig(Mechanic.Eject, V(10.5f, 1.5f), 0.5f),
                new MechanicConfig(Mechanic.NoCrashHelmet, V(1f, 1f)),
                new MechanicConfig(Mechanic.Magnet, V(2.5f, 0.5f), 0.2f),
                new MechanicConfig(Mechanic.Freeze, V(1.5f, 0.25f), 0.1f),
                new MechanicConfig(Mechanic.Gravity, V(0.55f, 0.05f), 0.02f),
                new MechanicConfig(Mechanic.TimeMachine, V(1f, 1f)),
                new MechanicConfig(Mechanic.CoinsPlusPercentage, V(5f, 5f)),
                new MechanicConfig(Mechanic.XPPlusPercentage, V(5f, 5f)),
                new MechanicConfig(Mechanic.GemsPlusPercentage, V(5f, 5f)),
                new MechanicConfig(Mechanic.ShardsPlusPercentage, V(5f, 5f)),
                new MechanicConfig(Mechanic.TournamentChipsPlusPercentage, V(5f, 5f)),
                new MechanicConfig(Mechanic.JumpForcePlus, V(0.5f, 0.25f), 0.1f),
                new MechanicConfig(Mechanic.JumpInAir, V(0.15f, 0.05f), 0.02f),
                new MechanicConfig(Mechanic.BoosterFullAtStart, V(1f, 1f)),
                new MechanicConfig(Mechanic.BoosterRewardForStuntsPlus, V(5f, 5f)),
                new MechanicConfig(Mechanic.BoosterRewardPlusPercentage, V(5f, 5f)),
                new MechanicConfig(Mechanic.BoosterDuration, V(2.5f, 0.25f), 0.1f),
                new MechanicConfig(Mechanic.BoosterDurationPlus, V(0.25f, 0.25f), 0.1f),
                new MechanicConfig(Mechanic.BoosterExtraImpulseForce, V(5.5f, 1.5f), 0.5f),
                new MechanicConfig(Mechanic.GravityImmunity, V(1.5f, 0.5f), 0.2f),
                new MechanicConfig(Mechanic.GliderForceX, V(5.5f, 0.5f), 0.2f),
                new MechanicConfig(Mechanic.GliderForceY, V(5.5f, 0.5f), 0.2f),
                new MechanicConfig(Mechanic.GliderExtraForceX, V(0.5f, 0.25f), 0.1f),
                new MechanicConfig(Mechanic.GliderExtraForceY, V(0.5f, 0.25f), 0.1f),
                new MechanicConfig(Mechanic.GliderSpeedIncrease, V(0.5f, 0.25f), 0.1f),
                new MechanicConfig(Mechanic.RocketsFullAtStart, V(1f, 1f)),
                new MechanicConfig(Mechanic.RocketSlowMotion, V(0.5f, 0.25f), 0.1f),
                new MechanicConfig(Mechanic.JetpackDuration, V(2.5f, 0.5f), 0.2f),
                new MechanicConfig(Mechanic.JetpackFullAtStart, V(1f, 1f)),
                new MechanicConfig(Mechanic.JetpackDurationPlus, V(0.5f, 0.25f), 0.1f),
                new MechanicConfig(Mechanic.JetpackRewardPlusPercentage, V(5f, 5f)),
                new MechanicConfig(Mechanic.TeleportDistance, V(5.5f, 0.5f), 0.2f),
                new MechanicConfig(Mechanic.TeleportDistancePlus, V(0.5f, 0.25f), 0.1f),
                new MechanicConfig(Mechanic.TeleportSlowMotion, V(0.5f, 0.25f), 0.1f),
                new MechanicConfig(Mechanic.TeleportFullAtStart, V(1f, 1f)),
                new MechanicConfig(Mechanic.MagnetRadiusPlus, V(0.5f, 0.25f), 0.1f),
                new MechanicConfig(Mechanic.FreezeImmunity, V(1.5f, 0.5f), 0.2f),
                new MechanicConfig(Mechanic.BikeMaxVelocity, V(1.05f, 0.05f), 0.02f),
                new MechanicConfig(Mechanic.BikeMaxMotorTorque, V(1.05f, 0.05f), 0.02f),
                new MechanicConfig(Mechanic.BikeMoveRotation, V(1.05f, 0.05f), 0.02f),
                new MechanicConfig(Mechanic.BikeMoveRotationPlus, V(1f, 1f)),
                new MechanicConfig(Mechanic.BikeTorqueForce, V(1.05f, 0.05f), 0.02f),
                new MechanicConfig(Mechanic.Map, NoValue()),
                new MechanicConfig(Mechanic.MagnetRadiusPlusExtra, V(0.5f, 0.25f), 0.1f),
                new MechanicConfig(Mechanic.ForceFieldDurationExtra, V(0.5f, 0.25f), 0.1f),
                new MechanicConfig(Mechanic.CloudWheels, V(1.5f, 0.25f), 0.1f),
                new MechanicConfig(Mechanic.WheelLeeds, V(1.5f, 1.5f), 0.5f),
                new MechanicConfig(Mechanic.Charge, V(1.5f, 1.5f), 0.5f),
                new MechanicConfig(Mechanic.Traction, V(1f, 1f)),
            };
            // Keyed by mechanic, so each mechanic may appear only once: Dictionary.Add throws on a
            // duplicate key, and that fails the whole constructor.
            Mechanics = new Dictionary<Mechanic, MechanicConfig>();
            foreach (var m in mechanics)
            {
                Mechanics.Add(m.Mechanic, m);
            }
            // Decorations and paints have no value.
            for (var m = Mechanic.DecoDrop1; m <= Mechanic.Paint20; m++)
            {
                // Every enum value from DecoDrop1 through Paint20 gets eight -1 values; any value
                // in that range that is also in the array above would throw here.
                Mechanics.Add(m, new MechanicConfig(m, NoValue()));
            }

            // Not keyed by resource alone: Item appears once per quality and Consumeable once per
            // mechanic, and those four mechanics match ShopConsumeables.
            Resources = new ResourceConfig[]
            {
                new ResourceConfig(Resource.Gem, 50, 1f),
                new ResourceConfig(Resource.XP, 0, 0.01f),
                new ResourceConfig(Resource.Coin, 500, 0.05f),
                new ResourceConfig(Resource.Key, 5, 0.5f),
                new ResourceConfig(Resource.Shard, 0, 0.1f),
                new ResourceConfig(Resource.Token, 0, 0.1f),
                new ResourceConfig(Resource.Chip, 0, 0.1f),
                new ResourceConfig(Resource.CapabilityPoint, 0, 2f),
                new ResourceConfig(Resource.Time, 0, 10f), // per hour
                new ResourceConfig(Resource.Item, 0, 10f, itemQuality: ItemQuality.Common),
                new ResourceConfig(Resource.Item, 0, 25f, itemQuality: ItemQuality.Rare),
                new ResourceConfig(Resource.Item, 0, 60f, itemQuality: ItemQuality.Epic),
                new ResourceConfig(Resource.Item, 0, 150f, itemQuality: ItemQuality.Legendary),
                new ResourceConfig(Resource.Consumeable, 0, 3f, consumeableMechanic: Mechanic.BoosterFullAtStart),
                new ResourceConfig(Resource.Consumeable, 0, 3f, consumeableMechanic: Mechanic.RocketsFullAtStart),
                new ResourceConfig(Resource.Consumeable, 0, 3f, consumeableMechanic: Mechanic.TeleportFullAtStart),
                new ResourceConfig(Resource.Consumeable, 0, 3f, consumeableMechanic: Mechanic.JetpackFullAtStart),
            };

            // The last entry caps the levels (XP past it counts as level 1 in GetPlayerLevelConfigForXp).
            PlayerLevels = new PlayerLevelConfig[]
            {
                new PlayerLevelConfig(0, 1, 0, null),
                new PlayerLevelConfig(100, 2, 1, Mechanic.Boost),
                new PlayerLevelConfig(250, 3, 1, null),
                new PlayerLevelConfig(500, 4, 1, null),
                new PlayerLevelConfig(900, 5, 1, null),
                new PlayerLevelConfig(1400, 6, 1, null),
                new PlayerLevelConfig(2000, 7, 1, null),
                new PlayerLevelConfig(3000, 8, 1, null),
                new PlayerLevelConfig(4500, 9, 1, null),
                new PlayerLevelConfig(6500, 10, 1, null),
                new PlayerLevelConfig(int.MaxValue, 11, 0, null),
            };

            // The positional true, true arguments sit where the rare Teleport line names
            // orAboveDifficulty and orAboveRegion. The LevelType.All ratios add up to 0.9 at
            // difficulty 1 (0.15 + 7 × 0.1 + 0.05), and to 1.0 once the two difficulty 2 entries
            // at 0.05 join.
            ItemDrops = new ItemDropConfig[]
            {
                // Difficulty 0: the starter items.
                new ItemDropConfig(0, 0, 0, Mechanic.Boost, ItemQuality.Common, 1f),
                // Tutorial levels: one fixed item each.
                new ItemDropConfig(1, 0, 2, Mechanic.BoosterDurationPlus, ItemQuality.Common, 1f),
                new ItemDropConfig(1, 0, 3, Mechanic.JumpForcePlus, ItemQuality.Common, 1f),
                new ItemDropConfig(1, 0, 4, Mechanic.Map, ItemQuality.Common, 1f, mapDropConfig: new MapDropConfig(1, 0, 0, 0, 4, 0, ItemQuality.Common)),
                new ItemDropConfig(1, 0, 5, Mechanic.Glider, ItemQuality.Common, 1f),
                // Item levels: a fixed rare item.
                new ItemDropConfig(1, 1, 0, Mechanic.Teleport, ItemQuality.Rare, 1f, orAboveDifficulty: true, orAboveRegion: true, levelType: LevelType.Item),
                // Every other level: random items by ratio; a map is for the level raced.
                new ItemDropConfig(1, 1, 0, Mechanic.Glider, ItemQuality.Common, 0.15f, true, true, levelType: LevelType.All),
                new ItemDropConfig(1, 1, 0, Mechanic.Rocket, ItemQuality.Common, 0.1f, true, true, levelType: LevelType.All),
                new ItemDropConfig(1, 1, 0, Mechanic.Teleport, ItemQuality.Common, 0.1f, true, true, levelType: LevelType.All),
                new ItemDropConfig(1, 1, 0, Mechanic.Jetpack, ItemQuality.Common, 0.1f, true, true, levelType: LevelType.All),
                new ItemDropConfig(1, 1, 0, Mechanic.BoosterDurationPlus, ItemQuality.Common, 0.1f, true, true, levelType: LevelType.All),
                new ItemDropConfig(1, 1, 0, Mechanic.JumpForcePlus, ItemQuality.Common, 0.1f, true, true, levelType: LevelType.All),
                new ItemDropConfig(1, 1, 0, Mechanic.GliderExtraForceX, ItemQuality.Common, 0.1f, true, true, levelType: LevelType.All),
                new ItemDropConfig(1, 1, 0, Mechanic.MagnetRadiusPlus, ItemQuality.Common, 0.05f, true, true, levelType: LevelType.All),
                new ItemDropConfig(1, 1, 0, Mechanic.Map, ItemQuality.Common, 0.1f, true, true, levelType: LevelType.All),
                new ItemDropConfig(2, 1, 0, Mechanic.Dash, ItemQuality.Common, 0.05f, true, true, levelType: LevelType.All),
                new ItemDropConfig(2, 1, 0, Mechanic.ForceField, ItemQuality.Common, 0.05f, true, true, levelType: LevelType.All),
            };

            // The weights 60, 28, 10 and 2 add up to 100, so Legendary has a weight of 2 in 100.
            ItemQualities = new Dictionary<ItemQuality, int>
            {
                { ItemQuality.Common, 60 },
                { ItemQuality.Rare, 28 },
                { ItemQuality.Epic, 10 },
                { ItemQuality.Legendary, 2 },
            };

            // Gems gets half the percentage of the other three bonuses: 5 against 10.
            Bonuses = new BonusConfig[]
            {
                new BonusConfig(Mechanic.CoinsPlusPercentage, 10f),
                new BonusConfig(Mechanic.XPPlusPercentage, 10f),
                new BonusConfig(Mechanic.ShardsPlusPercentage, 10f),
                new BonusConfig(Mechanic.GemsPlusPercentage, 5f),
            };

            // Each key is repeated as the config's first argument, so the two must name the same
            // purchase.
            InAppPurchases = new Dictionary<InAppPurchase, InAppPurchaseConfig>
            {
                { InAppPurchase.Gems1, new InAppPurchaseConfig(InAppPurchase.Gems1, 75, 0.99f) },
                { InAppPurchase.Gems2, new InAppPurchaseConfig(InAppPurchase.Gems2, 420, 4.99f) },
                { InAppPurchase.Gems3, new InAppPurchaseConfig(InAppPurchase.Gems3, 1000, 9.99f) },
                { InAppPurchase.Gems4, new InAppPurchaseConfig(InAppPurchase.Gems4, 3000, 24.99f) },
                { InAppPurchase.Gems5, new InAppPurchaseConfig(InAppPurchase.Gems5, 7000, 49.99f) },
                { InAppPurchase.Gems6, new InAppPurchaseConfig(InAppPurchase.Gems6, 15000, 99.99f) },
                { InAppPurchase.Start1, new InAppPurchaseConfig(InAppPurchase.Start1, 300, 2.99f) },
                { InAppPurchase.Start2, new InAppPurchaseConfig(InAppPurchase.Start2, 700, 5.99f) },
                { InAppPurchase.Start3, new InAppPurchaseConfig(InAppPurchase.Start3, 1500, 11.99f) },
                { InAppPurchase.AdRemoval, new InAppPurchaseConfig(InAppPurchase.AdRemoval, 100, 3.99f) },
            };

            // Start1 to Start3 also appear in InAppPurchases; the coin contents rise from 2000 to
            // 5000 to 10000.
            StarterPackConfigs = new List<StarterPackConfig>
            {
                new StarterPackConfig(InAppPurchase.Start1, new ResourceBundle(coins: 2000, gems: 100, keys: 5), 20),
                new StarterPackConfig(InAppPurchase.Start2, new ResourceBundle(coins: 5000, gems: 250, keys: 10), 40),
                new StarterPackConfig(InAppPurchase.Start3, new ResourceBundle(coins: 10000, gems: 500, keys: 20), 60),
            };

            // The second number grows more slowly than the amount: 1000 coins pair with 20 and
            // 5000 with 90, 5 keys with 3 and 20 with 10.
            ShopResourcePacks = new Dictionary<ShopResourcePack, ShopResourcePackConfig>
            {
                { ShopResourcePack.Coins1, new ShopResourcePackConfig(new ResourceAmount(Resource.Coin, 1000), 20) },
                { ShopResourcePack.Coins2, new ShopResourcePackConfig(new ResourceAmount(Resource.Coin, 5000), 90) },
                { ShopResourcePack.Shards1, new ShopResourcePackConfig(new ResourceAmount(Resource.Shard, 100), 10) },
                { ShopResourcePack.Shards2, new ShopResourcePackConfig(new ResourceAmount(Resource.Shard, 500), 45) },
                { ShopResourcePack.Keys1, new ShopResourcePackConfig(new ResourceAmount(Resource.Key, 5), 3) },
                { ShopResourcePack.Keys2, new ShopResourcePackConfig(new ResourceAmount(Resource.Key, 20), 10) },
            };

            // Three item slots (indexed by slot - 1); the exclusive offers need slot 1 in every
            // quality of those slots.
            RefreshingShopItemConfigs = new List<RefreshingShopItemConfig>
            {
                new RefreshingShopItemConfig(1, ItemQuality.Common, 1f),
                new RefreshingShopItemConfig(2, ItemQuality.Rare, 1f),
                new RefreshingShopItemConfig(3, ItemQuality.Epic, 1f),
            };
            // The same three qualities as the regular slots, all naming CloudWheels.
            RefreshingShopExclusiveItemConfigs = new List<RefreshingShopItemConfig>
            {
                new RefreshingShopItemConfig(1, ItemQuality.Common, 1f, Mechanic.CloudWheels),
                new RefreshingShopItemConfig(1, ItemQuality.Rare, 1f, Mechanic.CloudWheels),
                new RefreshingShopItemConfig(1, ItemQuality.Epic, 1f, Mechanic.CloudWheels),
            };
            // Each quality maps to its own decoration, from DecoShop1 to DecoShop3.
            RefreshingShopExclusiveDecoConfigs = new List<RefreshingShopItemConfig>
            {
                new RefreshingShopItemConfig(1, ItemQuality.Common, 1f, Mechanic.DecoShop1),
                new RefreshingShopItemConfig(1, ItemQuality.Rare, 1f, Mechanic.DecoShop2),
                new RefreshingShopItemConfig(1, ItemQuality.Epic, 1f, Mechanic.DecoShop3),
            };
            // Map packs: slots 1 and 2, weights per slot summing to 1.
            RefreshingShopMapPackConfigs = new List<MapPackConfig>
            {
                new MapPackConfig(1, ItemQuality.Common, 1, 2, 0.7f),
                new MapPackConfig(1, ItemQuality.Rare, 1, 2, 0.3f),
                new MapPackConfig(2, ItemQuality.Epic, 2, 3, 0.8f),
                new MapPackConfig(2, ItemQuality.Legendary, 1, 1, 0.2f),
            };

            // Built by a loop rather than a literal, so every enum value between Paint1 and
            // Paint20 gets an entry.
            ShopPaintConfigs = new List<ShopPaintConfig>();
            for (var m = Mechanic.Paint1; m <= Mechanic.Paint20; m++)
            {
                // Every paint gets the same price: 20 gems.
                ShopPaintConfigs.Add(new ShopPaintConfig(m, new ResourceAmount(Resource.Gem, 20)));
            }

            // A Rare chest and an Epic chest; both have 3 as their second argument, and the Epic
            // chest's last value is 2.5 times the Rare one's.
            ShopChests = new List<ShopChestConfig>
            {
                new ShopChestConfig(ItemQuality.Rare, 3, 60),
                new ShopChestConfig(ItemQuality.Epic, 3, 150),
            };

            // All three share the DailyFreebie1 slot, with weights 1, 1 and 0.2; 86400 is one day
            // in seconds.
            ShopFreebies = new List<ShopFreebieConfig>
            {
                new ShopFreebieConfig(ShopFreebieSlot.DailyFreebie1, new ResourceAmount(Resource.Coin, 200), 86400, 1f),
                new ShopFreebieConfig(ShopFreebieSlot.DailyFreebie1, new ResourceAmount(Resource.Key, 2), 86400, 1f),
                new ShopFreebieConfig(ShopFreebieSlot.DailyFreebie1, new ResourceAmount(Resource.Gem, 5), 86400, 0.2f),
            };

            // Bike3, Bike4 and Bike5 (the last is the regular price).
            SlotUnlockCosts = new List<ShopSlotConfig>
            {
                new ShopSlotConfig(50, 50),
                new ShopSlotConfig(75, 25),
                new ShopSlotConfig(100),
            };

            // The same four mechanics as the Consumeable resources, each at 10 gems.
            ShopConsumeables = new List<ShopConsumeableConfig>
            {
                new ShopConsumeableConfig(Mechanic.BoosterFullAtStart, new ResourceAmount(Resource.Gem, 10), 3),
                new ShopConsumeableConfig(Mechanic.RocketsFullAtStart, new ResourceAmount(Resource.Gem, 10), 3),
                new ShopConsumeableConfig(Mechanic.TeleportFullAtStart, new ResourceAmount(Resource.Gem, 10), 3),
                new ShopConsumeableConfig(Mechanic.JetpackFullAtStart, new ResourceAmount(Resource.Gem, 10), 3),
            };

            // Each paragraph carries a full key and a short key; only the analytics and ads
            // paragraphs set a flag.
            LegalParagraphs = new LegalParagraph[]
            {
                new LegalParagraph("LegalTermsOfService", "LegalTermsOfServiceShort"),
                new LegalParagraph("LegalPrivacy", "LegalPrivacyShort"),
                new LegalParagraph("LegalAnalytics", "LegalAnalyticsShort", analytics: true),
                new LegalParagraph("LegalAds", "LegalAdsShort", ads: true),
            };
            // LegalDemo has a single key; the privacy paragraph is the same as in the full list.
            LegalDemoParagraphs = new LegalParagraph[]
            {
                new LegalParagraph("LegalDemo"),
                new LegalParagraph("LegalPrivacy", "LegalPrivacyShort"),
            };

            // One decoration per non-tutorial region, all on level 1; region 0 of difficulty 1 has
            // none.
            LevelBtnDecoConfigs = new LevelBtnDecoConfig[]
            {
                new LevelBtnDecoConfig(1, 1, 1, Deco.Beach),
                new LevelBtnDecoConfig(1, 2, 1, Deco.Forest),
                new LevelBtnDecoConfig(2, 1, 1, Deco.Fall),
                new LevelBtnDecoConfig(2, 2, 1, Deco.Spring),
                new LevelBtnDecoConfig(3, 1, 1, Deco.Winter),
                new LevelBtnDecoConfig(3, 2, 1, Deco.Cloud),
            };

            // Each event has three integers and three bundles, so the two arrays have the same
            // length; the tournament pays chips where the other events pay coins.
            Events = new List<EventConfig>
            {
                new EventConfig(EventType.Event, EventTimingType.Daily, new int[] { 1, 3, 10 },
                    new ResourceBundle[] { new ResourceBundle(coins: 1000, gems: 20), new ResourceBundle(coins: 500, gems: 10), new ResourceBundle(coins: 200) }),
                new EventConfig(EventType.Event, EventTimingType.Weekly, new int[] { 1, 3, 10 },
                    new ResourceBundle[] { new ResourceBundle(coins: 5000, gems: 100), new ResourceBundle(coins: 2500, gems: 50), new ResourceBundle(coins: 1000) }),
                new EventConfig(EventType.Tournament, EventTimingType.Weekly, new int[] { 1, 3, 10 },
                    new ResourceBundle[] { new ResourceBundle(chips: 100, gems: 100), new ResourceBundle(chips: 50, gems: 50), new ResourceBundle(chips: 20) }),
            };
        }

        /// <summary>
        /// Eight values, one per item level: first, first + step, ...
        /// </summary>
        static float[] V(float first, float step)
        {
            // Eight entries, for indexes 0 to 7: V(1.5f, 0.25f) gives 1.5, 1.75 and so on up to
            // 3.25.
            return Enumerable.Range(0, 8).Select(i => first + step * i).ToArray();
        }

        /// <summary>
        /// Eight "no value" markers.
        /// </summary>
        static float[] NoValue()
        {
            // Eight copies of -1, the same length as the output of V.
            return Enumerable.Repeat(-1f, 8).ToArray();
        }
    }
}
