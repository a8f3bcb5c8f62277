/*
 * Checks SaveGame and the Config tables directly, without booting: creation, saving to a file and
 * loading it back, CSV export, resets, ability tiers, wallet exchanges, level unlocking and XP
 * thresholds. Fresh gives an initialized save in memory, and most checks count from its starting
 * wallet of 50 gems, 500 coins and 5 keys. Draws replaces the random source, so a random level
 * pick becomes a fixed sequence that can be followed step by step. The file fact needs a set
 * order: set the file name, link the inventory, shop and runtime data, then persist, load and
 * delete.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Zenvelin.SBR2;

namespace Zenvelin.Tests
{
    /// <summary>The save game, its wallet, abilities and level progress, and the Config tables they read, through their public calls (no boot).</summary>
    public class SaveGameTests : GameTest
    {
        /// <summary>A random source that hands out the given draws in turn.</summary>
        class Draws : System.Random
        {
            /// <summary>
            /// Draws are handed out first in, first out. A seventh draw from six given values would
            /// make Dequeue throw.
            /// </summary>
            readonly System.Collections.Generic.Queue<int> draws;
            public Draws(params int[] draws) { this.draws = new System.Collections.Generic.Queue<int>(draws); }
            /// <summary>
            /// Only this overload is replaced, and it ignores its bounds, so a test decides each
            /// value exactly.
            /// </summary>
            public override int Next(int minValue, int maxValue) => draws.Dequeue();
        }

        /// <summary>
        /// Init fills in the starting values; every wallet and level check below depends on it.
        /// </summary>
        static SaveGame Fresh()
        {
            var saveGame = ScriptableObject.CreateInstance<SaveGame>();
            saveGame.Init();
            return saveGame;
        }

        [Fact]
        public void TheSaveGameIsCreatedSavedToItsFileLoadedAgainAndDeleted()
        {
            var provider = SerializedDefaults.SharedAsset<SaveGameProvider>();
            // Set before the first read of provider.SaveGame, which creates or loads the save
            // under that name.
            provider.FileName = "save.json";
            var saveGame = provider.SaveGame;                     // no file yet: a new, initialized save game
            Assert.True(saveGame.Initialized);
            Assert.True(saveGame.CreatedAt > 0);
            Assert.Equal(new[] { 50, 500, 5 }, new[] { Resource.Gem, Resource.Coin, Resource.Key }.Select(saveGame.GetResource));
            Assert.Equal(Config.Abilities.Length, saveGame.Abilities.Count);
            Assert.True(saveGame.IsLevelUnlocked(1, 0, 1));

            // Assert.Throws matches the exact type, so an unlinked Persist must throw
            // System.Exception itself.
            Assert.Throws<System.Exception>(() => provider.Persist());   // the inventory and shop must be linked first
            var data = ScriptableObject.CreateInstance<RuntimeData>();
            data.Load(saveGame);
            data.DailyReward.Progress = 2;
            saveGame.LinkInventory(new Inventory(new InventoryData()));
            saveGame.LinkRefreshingShop(new RefreshingShop(saveGame.RefreshingShopData));
            saveGame.LinkRuntimeData(data);
            data.Inventory = saveGame.Inventory;
            saveGame.Name = "Rider";
            saveGame.TermsOfServiceAccepted = true;
            saveGame.AddResource(Resource.Coin, 25);
            saveGame.AddPurchase(InAppPurchase.Start1);
            saveGame.KeyboardAction1 = KeyCode.J;
            saveGame.CompleteTutorial(SaveGame.Tutorial.Controls);
            Assert.True(provider.Persist());
            // Increment counts successful saves and reads 1 after the first.
            Assert.Equal(1, saveGame.Increment);

            var loaded = ScriptableObject.CreateInstance<SaveGame>();
            loaded.Load("save.json");
            // 500 starting coins plus 25 gives 525. The daily progress of 2 comes from the linked
            // runtime data.
            Assert.Equal(("Rider", true, 525, 2, KeyCode.J, saveGame.CreatedAt), (loaded.Name, loaded.TermsOfServiceAccepted, loaded.GetResource(Resource.Coin), loaded.DailyRewardProgress, loaded.KeyboardAction1, loaded.CreatedAt));
            Assert.True(loaded.HasPurchased(InAppPurchase.Start1) && loaded.HasPurchasedStarterPack() && !loaded.HasPurchased(InAppPurchase.Start2));
            Assert.True(loaded.IsTutorialCompleted(SaveGame.Tutorial.Controls));
            Assert.Contains(KeyCode.J, loaded.GetListOfAssignedKeyboardKeys());
            loaded.ResetKeyboardKeysToDefault();
            Assert.Equal(SaveGame.KeyboardDefaultAction1, loaded.KeyboardAction1);

            // One column a value, in the header's order.
            var header = saveGame.ToCSVHeader().Split(',');
            var row = saveGame.ToCSVContent().Split(',');
            Assert.Equal(header.Length, row.Length);
            Assert.Equal("525", row[System.Array.IndexOf(header, "Coin")]);
            Assert.Equal("2", row[System.Array.IndexOf(header, "DailyRewardProgress")]);

            // A partial reset keeps who the player is and what they agreed to; a full one (Init of a reset save) does not.
            saveGame.Reset();
            // Coins return to 500 and purchases are cleared, while the name and terms acceptance
            // stay.
            Assert.Equal(("Rider", true, 500, false), (saveGame.Name, saveGame.TermsOfServiceAccepted, saveGame.GetResource(Resource.Coin), saveGame.HasPurchased(InAppPurchase.Start1)));
            saveGame.Reset(resetInitializationData: true);
            Assert.Equal(("", false, false), (saveGame.Name, saveGame.TermsOfServiceAccepted, saveGame.Initialized));

            string file = SaveGame.GetPersistentFilePath("save.json");
            Assert.True(File.Exists(file));
            Assert.True(provider.Delete());
            Assert.False(File.Exists(file));
            // After Delete the provider hands out a new save with starting coins.
            Assert.NotSame(saveGame, provider.SaveGame);
            Assert.Equal(500, provider.SaveGame.GetResource(Resource.Coin));
        }

        [Fact]
        public void AbilityLevelsUnlockOnlyWithTheirPointsUpToTheLastTier()
        {
            // Boost's tiers cost 0, 1, 2 and 3 points.
            Assert.Equal(new[] { 1, 2, 2, 3, 3, 3, 4 }, Enumerable.Range(0, 7).Select(p => Config.GetPossibleAbilityLevelForPoints(Mechanic.Boost, p)));
            // 2 points sit halfway between the thresholds at 1 and 3.
            Assert.Equal(0.5f, Config.GetAbilityLevelProgress(Mechanic.Boost, 2));
            Assert.Equal(1f, Config.GetAbilityLevelProgress(Mechanic.Boost, 7));       // above all tiers: full
            Assert.Equal(1, Config.GetAbilityLevelProgressInPoints(Mechanic.Boost, 2));
            Assert.Equal(5, Config.AbilityLevelToItemLevel(2));

            var saveGame = Fresh();
            Assert.Equal((0, 0), (saveGame.GetAbilityLevel(Mechanic.Boost), saveGame.GetAbilityPoints(Mechanic.Boost)));
            Assert.True(saveGame.UnlockAbilityLevel(Mechanic.Boost));        // the first level is free
            Assert.False(saveGame.UnlockAbilityLevel(Mechanic.Boost));
            Assert.True(!saveGame.CanUnlockNewAbilityLevel(Mechanic.Boost) && saveGame.CanUnlockAnyNewAbilityLevel());   // the others' first levels
            // Returns the requested change without storing it, so the next call starts from 0 and
            // lands on 6.
            Assert.Equal(-5, saveGame.AddAbilityPoints(Mechanic.Boost, -5));  // not stored
            Assert.Equal(6, saveGame.AddAbilityPoints(Mechanic.Boost, 6));
            Assert.True(Config.AreAbilityPointsAtMaxLevel(Mechanic.Boost, 6));
            Assert.DoesNotContain(Mechanic.Boost, Config.GetUpgradeableAbilityMechanics(saveGame));
            // Unlocks repeat until refused. With 6 points that stops at level 4.
            while (saveGame.UnlockAbilityLevel(Mechanic.Boost)) { }
            Assert.Equal(4, saveGame.GetAbilityLevel(Mechanic.Boost));
            Assert.True(saveGame.IsAbilityAtMaxLevel(Mechanic.Boost) && saveGame.IsAbilityUnlocked(Mechanic.Boost));
            Assert.False(saveGame.IsAbilityUnlocked(Mechanic.Traction));
            Assert.Equal(6, saveGame.GetAbilityData(Mechanic.Boost).Points);  // unlocking spends no points
        }

        [Fact]
        public void TheWalletSpendsOnlyWhatItHoldsAndBuysTheRestWithGems()
        {
            var saveGame = Fresh();                                          // 50 gems, 500 coins, 5 keys
            // Taking 600 from 500 coins returns the shortfall of -100. The balance after both
            // calls is 400, and the negative SetResource leaves it unchanged.
            Assert.Equal(-100, saveGame.AddResource(Resource.Coin, -600));
            Assert.Equal(400, saveGame.RemoveResource(Resource.Coin, -100));
            saveGame.SetResource(Resource.Coin, -1);
            Assert.Equal(400, saveGame.GetResource(Resource.Coin));

            // A gem is worth 20 coins or 2 keys; a conversion is rounded and never below 1.
            Assert.Equal(5, Config.ConvertResourceRounded(50, Resource.Coin, Resource.Key));
            Assert.Equal(1, Config.ConvertResourceRounded(3, Resource.Coin, Resource.Gem));
            Assert.Equal(500, Config.GetItemPrice(ItemQuality.Rare, Resource.Coin));
            // Buys 4 keys for 2 gems and returns the new key total: 5 + 4 = 9.
            Assert.Equal(9, saveGame.ExchangeResource(Resource.Key, 4));     // 2 gems
            Assert.Equal(-1, saveGame.ExchangeResource(Resource.Key, 200));  // 100 gems: refused, nothing changes
            Assert.Equal((48, 9), (saveGame.GetResource(Resource.Gem), saveGame.GetResource(Resource.Key)));

            var target = new ResourceBundle(coins: 600);
            // 600 wanted minus 400 held leaves 200 coins, which is 10 gems at 20 coins each.
            Assert.Equal(200, saveGame.CalcMissingResources(target).GetResource(Resource.Coin));
            Assert.Equal(10, saveGame.CalcResourcesNeededToTopUp(target));
            Assert.True(saveGame.TopUpResources(target));                    // buys the 200 coins missing
            Assert.Equal((38, 600), (saveGame.GetResource(Resource.Gem), saveGame.GetResource(Resource.Coin)));
            // 100 coins are 5 gems and 2 keys are 1 gem, so gems go from 38 to 32, coins to 700
            // and keys to 11.
            Assert.True(saveGame.ExchangeResources(new ResourceBundle(coins: 100, keys: 2)));   // 5 + 1 gems
            Assert.Equal((32, 700, 11), (saveGame.GetResource(Resource.Gem), saveGame.GetResource(Resource.Coin), saveGame.GetResource(Resource.Key)));
            // 1000 - 700 = 300 missing coins, which is 15 gems.
            Assert.Equal(15, saveGame.CalcMissingResourceRounded(Resource.Coin, 1000, Resource.Gem));
            // 1300 missing coins would need 65 gems, and 1000 coins would need 50; only 32 are
            // held, so both are refused and nothing is spent.
            Assert.False(saveGame.CanTopUpResources(new ResourceBundle(coins: 2000)) || saveGame.ExchangeResources(new ResourceBundle(coins: 1000)));
            Assert.Equal(32, saveGame.GetResource(Resource.Gem));

            // Paid in coins (a key is 10), the coins are checked and spent, whatever the gems.
            saveGame.SetResource(Resource.Gem, 0);
            Assert.True(saveGame.CanExchangeResource(Resource.Key, 1, Resource.Coin));
            // Topping up to 13 keys from 11 costs 20 coins, and buying 2 more keys costs another
            // 20, so 700 - 40 = 660 coins and 15 keys.
            Assert.True(saveGame.TopUpResources(new ResourceBundle(keys: 13), Resource.Coin) && saveGame.ExchangeResources(new ResourceBundle(keys: 2), Resource.Coin));
            Assert.Equal((0, 660, 15), (saveGame.GetResource(Resource.Gem), saveGame.GetResource(Resource.Coin), saveGame.GetResource(Resource.Key)));
            saveGame.SetResource(Resource.Gem, 32);
            saveGame.SetResource(Resource.Coin, 0);
            Assert.False(saveGame.CanExchangeResource(Resource.Key, 1, Resource.Coin));

            var bundle = new ResourceBundle(xp: 3, coins: 40, gems: 1);
            // At 100 XP to a gem, the bundle is worth 3.03 gems, rounded to 3.
            Assert.Equal(3, bundle.GetTotalValueInResRounded(Resource.Gem)); // 0.03 + 2 + 1
            bundle.Multiply(0.5f);                                           // rounded up
            // Halving rounds up: 1.5 XP becomes 2 and 0.5 gems become 1.
            Assert.Equal((2, 20, 1), (bundle.GetResource(Resource.XP), bundle.GetResource(Resource.Coin), bundle.GetResource(Resource.Gem)));
            Assert.Equal(new ResourceAmount(Resource.Gem, 1), bundle.ConsumeOneResource());   // gems first
        }

        [Fact]
        public void LevelProgressUnlocksFinishesAndOrdersLevelsByTheCatalogue()
        {
            var saveGame = Fresh();
            Assert.Equal((1, 0, 1), (saveGame.GetMaxDifficulty(), saveGame.GetMaxRegion(), saveGame.GetMaxLevel()));
            saveGame.FinishLevel(1, 0, 1);
            saveGame.UnlockLevel(1, 1, 2);
            // A negative level number names a coin level, placed below level 2 of region 1-1.
            saveGame.UnlockLevel(1, 1, -3);                                  // the coin level below level 2
            Assert.True(saveGame.IsLevelFinished(1, 0, 1) && saveGame.IsLevelUnlocked(1, 1, -3) && saveGame.IsRegionUnlocked(1, 1));
            Assert.False(saveGame.IsLevelFinished(1, 1, 2) || saveGame.IsDifficultyUnlocked(2) || saveGame.IsLevelUnlocked(1, 1, 3));
            // The coin level does not raise the maximum level; the maximum stays 1-1-2.
            Assert.Equal((1, 1, 2), (saveGame.GetMaxDifficulty(), saveGame.GetMaxRegion(), saveGame.GetMaxLevel()));
            saveGame.UnlockLevel(2, 1, 1);
            Assert.Equal((2, 1, 1), (saveGame.GetMaxDifficulty(), saveGame.GetMaxRegion(), saveGame.GetMaxLevel()));

            var challenges = Config.GetChallenges(1, 1, 2);
            Assert.Equal(3, challenges.Count);
            Assert.Empty(Config.GetChallenges(1, 1, -3));
            saveGame.CompleteLevelChallenge(challenges[1]);
            // Completing the same challenge twice counts it once.
            saveGame.CompleteLevelChallenge(challenges[1]);
            var data = saveGame.GetLevelData(1, 1, 2);
            Assert.True(data.HasCompletetedChallenge(ChallengeType.Balls2) && !data.HasCompletetedAllChallenges());
            Assert.Equal(1, data.NumOfCompletedChallenges());

            Assert.Equal(LevelType.Coin, Config.GetLevelConfig(1, 1, -3).LevelType);
            Assert.Equal(5, Config.GetLevelConfigsForRegion(1, 1).Count);
            Assert.True(Config.IsLevelAbove(1, 1, -3, 1, 1, 2));            // after level 2 in the catalogue
            Assert.False(Config.IsLevelAbove(1, 1, 2, 1, 1, -3) || Config.IsLevelAbove(1, 2, 1, 1, 2, 1));
            // Difficulty outranks region and level, so 2-1-1 is after 1-2-4. The coin level
            // compares as equal to level 2, even though IsLevelAbove places it after.
            Assert.Equal((1, -1, 0), (Config.CompareLevel(2, 1, 1, 1, 2, 4), Config.CompareLevel(1, 1, 1, 1, 1, 2), Config.CompareLevel(1, 1, -3, 1, 1, 2)));

            // Each attempt takes three draws as difficulty, region and level. The first triple is
            // rejected and the second is used.
            var drawn = Config.GetRandomLevelConfig(new Draws(1, 1, 6, 1, 2, 3));   // no level 1-1-6: drawn again
            Assert.Equal((1, 2, 3), (drawn.Difficulty, drawn.Region, drawn.Level));
        }

        [Fact]
        public void ThePlayerLevelFollowsTheXpThresholds()
        {
            // The thresholds include 100 XP for level 2, 250 for level 3 and 6500 for level 10.
            // Level 10 is the cap, even near int.MaxValue.
            Assert.Equal(new[] { 1, 1, 2, 3, 9, 10, 10 }, new[] { 0, 99, 100, 250, 6499, 6500, int.MaxValue - 1 }.Select(Config.GetPlayerLevelForXp));
            Assert.True(Config.IsPlayerLevelUp(260, 200));                   // 60 -> 260 XP: level 1 -> 3
            // 100 to 240 XP stays at level 2, and a gain of 0 is no level-up.
            Assert.False(Config.IsPlayerLevelUp(240, 100) || Config.IsPlayerLevelUp(100, 0));
            // (175 - 100) / (250 - 100) = 0.5.
            Assert.Equal(0.5f, Config.GetPlayerLevelProgressForXp(175));      // halfway from 100 to 250
            Assert.Equal(Mechanic.Boost, Config.GetPlayerLevelConfigForLevel(2).CapabilityMechanic);
            // Level 99 lies beyond the table and returns a config for level 1 with no capability
            // points.
            Assert.Equal((1, 0), (Config.GetPlayerLevelConfigForLevel(99).PlayerLevel, Config.GetPlayerLevelConfigForLevel(99).CapabilityPoints));
        }
    }
}
