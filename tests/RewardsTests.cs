/*
 * Checks rewards at two levels. Rewards.ShowLevelReward is driven as a chain of UiRewards screens,
 * and the static calculations are tested on their own: CalcRewardForLevel, ConsumeReward,
 * CalcDailyReward and the RepeatingReward daily chest. The UI facts boot the game and step through
 * the screens with PlayThrough, then compare wallet, inventory and daily-chest totals with
 * baselines taken before. The calculation facts build a SaveGame, Inventory and RepeatingReward
 * directly, so no boot or shared asset is involved there. The SaveGame and Data properties read
 * the shared assets on each access, so every step sees the state the previous step left.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Zenvelin.SBR2;

namespace Zenvelin.Tests
{
    public class RewardsTests : GameTest
    {
        /// <summary>
        /// Read through the shared provider on every access, so changes made by the running game
        /// are visible.
        /// </summary>
        static SaveGame SaveGame => SerializedDefaults.SharedAsset<SaveGameProvider>().SaveGame;
        static RuntimeData Data => SerializedDefaults.SharedAsset<RuntimeDataProvider>().Data;

        /// <summary>Continues each reward screen as it comes (the summary through its ad double once), naming the screens in order.</summary>
        List<string> PlayThrough(Rewards rewards)
        {
            // Screen names are recorded without the UiRewards prefix; for example,
            // UiRewardsSummary is recorded as Summary.
            var shown = new List<string>();
            bool doubled = false;
            while (true)
            {
                UiRewardsBase screen = null;
                // The lambda both tests and assigns. It stops once the reward is finished or any
                // rewards screen exists, and it keeps that screen for the steps below.
                Until(() => rewards.Finished || (screen = Object.FindObjectsOfType<UiRewardsBase>().FirstOrDefault()) != null);
                // A finished reward with no screen left ends the walk.
                if (screen == null) return shown;
                shown.Add(screen.GetType().Name.Substring("UiRewards".Length));
                // A summary whose double button is visible is doubled at most once. Later
                // summaries continue like any other screen.
                if (screen is UiRewardsSummary summary && summary.DoubleBtn.gameObject.activeInHierarchy && !doubled)
                    doubled = Do("click DoubleBtn") == "";
                else if (shown.Count % 2 == 0)
                    Do("key Return");
                else
                    Do("click ContinueBtn");
                // The same screen object can be shown again for the next step, so the loop waits
                // until it is either hidden or reset to unfinished.
                Until(() => !screen.gameObject.activeSelf || !screen.Finished);  // hidden, or shown again with the next one
            }
        }

        [Fact]
        public void ALevelRewardWalksThroughEveryScreenThenTheAdDoubleAndTheDailyChest()
        {
            BootFirstStart();
            var rewards = Game().Rewards;
            // Unlocking level 2-1-1 past the tutorial lets this reward count toward the daily
            // chest and grants level 2's Boost point.
            SaveGame.UnlockLevel(2, 1, 1);
            // One step short of the goal, so this level reward fills the daily chest and opens it
            // at the end.
            Data.DailyReward.Progress = RuntimeData.DailyRewardProgressGoal - 1;
            // Baselines, so each total below is checked as a change from them.
            int keys = SaveGame.GetResource(Resource.Key), coins = SaveGame.GetResource(Resource.Coin), items = Data.Inventory.CountItems(), epics = Data.Inventory.CountItemsOfQuality(ItemQuality.Epic), rockets = SaveGame.GetConsumeableCount(Mechanic.RocketsFullAtStart);
            var factory = ItemFactory.Instance;
            // The chest costs 1 key, the last constructor argument, which the RequiredKeys checks
            // read back.
            var chest = new RewardBundle(new ItemReward(factory.CreateItem(Mechanic.Glider, ItemQuality.Rare, 1, 1, 1, false)), null,
                new ResourceBundle(xp: 120, coins: 300, gems: 10), new MapReward(factory.CreateItem(Mechanic.Map, ItemQuality.Common, 1, 1, 2, false)),
                new ConsumeableReward(new MechanicAmount(Mechanic.RocketsFullAtStart, 2)), 1);

            rewards.ShowLevelReward(new LevelReward(new ResourceBundle(xp: 5, coins: 20), chest, true), true, Rewards.PresentAs.Chest, allowRewardDoublingWithAds: true);
            var shown = PlayThrough(rewards);

            // Sixteen screens come in a fixed order: the reward, then the ad double of the chest,
            // then the daily chest. Any daily item screens follow them.
            Assert.Equal(new[] { "LevelImmediate", "Chest", "Item", "Maps", "Consumeable", "Resource", "Summary", "LevelUp", "AbilityPoints",
                "Chest", "Consumeable", "Resource", "Resource", "Resource", "Summary",   // the ad's double as a gift: consumables, gems, XP and coins again
                "Chest" }, shown.Take(16));                               // the daily chest: one epic item, unless a map was drawn (dropped)
            // Either 0 or 1, depending on whether the daily chest held an epic item.
            int dailyItems = shown.Count - 16;
            // Take on a one-element array allows exactly zero or one trailing Item screen.
            Assert.Equal(new[] { "Item" }.Take(dailyItems), shown.Skip(16));
            // The chest and its doubled copy each cost 1 key.
            Assert.Equal(keys - 2, SaveGame.GetResource(Resource.Key));        // the double is a copy of the chest, key price and all
            // The 20 immediate coins plus the chest's 300 twice: 20 + 600.
            Assert.Equal(coins + 20 + 2 * 300, SaveGame.GetResource(Resource.Coin));
            // An absolute total: the starting save holds no XP, so 5 + 240 = 245.
            Assert.Equal(5 + 2 * 120, SaveGame.GetResource(Resource.XP));
            Assert.Equal(rockets + 2 * 2, SaveGame.GetConsumeableCount(Mechanic.RocketsFullAtStart));
            Assert.Equal(1, SaveGame.GetAbilityPoints(Mechanic.Boost));           // level 2's point
            Assert.Equal(items + 2 + dailyItems, Data.Inventory.CountItems());     // glider, map, daily epic
            Assert.Equal(epics + dailyItems, Data.Inventory.CountItemsOfQuality(ItemQuality.Epic));
            // Opening the daily chest resets its progress and starts its recharge wait.
            Assert.Equal(0, Data.DailyReward.Progress);
            Assert.True(Data.DailyReward.NeedsMoreTime());
        }

        [Fact]
        public void AChestShortOfKeysAsksForTheGemsOfAllItsKeys()
        {
            BootFirstStart();
            // Empty keys and gems force both the out-of-keys and the out-of-gems dialogs.
            SaveGame.SetResource(Resource.Key, 0);
            SaveGame.SetResource(Resource.Gem, 0);
            var chest = new RewardBundle(null, null, new ResourceBundle(coins: 100), null, null, 6);   // 6 keys: 3 gems
            Game().Rewards.ShowLevelReward(new LevelReward(null, chest, true), true, Rewards.PresentAs.Chest);
            Until(() => Dialog<DialogOutOfKeys>() != null);
            Do("click ButtonYes");
            Until(() => Dialog<DialogOutOfGems>() != null);
            // At 2 keys per gem, the 6 missing keys come to 3 gems, shown with their icon text.
            Assert.Equal(Config.ResourceAndAmountToStringWithIcon(Resource.Gem, 3), Dialog<DialogOutOfGems>().MissingTf.text);
        }

        [Fact]
        public void LevelRewardsSplitTheConfiguredAmountsAndConsumingPaysKeysOrShrinksTheChest()
        {
            // A save game created in memory and initialized: no provider and no file are involved.
            var saveGame = ScriptableObject.CreateInstance<SaveGame>();
            saveGame.Init();                                                 // 50 gems, 500 coins, 5 keys, no XP
            var inventory = new Inventory(new InventoryData());
            var daily = new RepeatingReward(RepeatingReward.RewardType.DailyChest, 0, 3, 0);
            var level = Config.GetLevelConfig(1, 0, 2);
            var config = Config.GetReward(1, 0, 2);

            var won = Rewards.CalcRewardForLevel(new RaceResult { LevelConfig = level, Success = true, FirstRaceSuccess = true });
            // Integer division, so a configured 200 XP gives 10 now and 190 in the chest.
            Assert.Equal(config.XP / 20, won.ImmediateReward.GetResource(Resource.XP));       // 5% now, the rest in the chest
            Assert.Equal(config.XP, won.ImmediateReward.GetResource(Resource.XP) + won.Chest.Resources.GetResource(Resource.XP));
            Assert.Equal(config.Coins, won.ImmediateReward.GetResource(Resource.Coin) + won.Chest.Resources.GetResource(Resource.Coin));
            Assert.Equal(Config.KeysPerLevelRace, won.Chest.RequiredKeys);
            Assert.Equal(Mechanic.BoosterDurationPlus, won.Chest.Items.Items.Single().Mechanic);  // the level's fixed first-win item
            // A lost race gives a chest that needs no key and has no items. It holds 7 % of the
            // configured XP, rounded to the nearest whole number.
            var lost = Rewards.CalcRewardForLevel(new RaceResult { LevelConfig = level, Success = false });
            Assert.Equal((0, false), (lost.Chest.RequiredKeys, lost.Chest.HasItems()));
            Assert.Equal(Mathf.RoundToInt(config.XP * 0.07f), lost.Chest.Resources.GetResource(Resource.XP));

            // With a key: paid, everything granted, and 260 XP crosses levels 2 (a Boost point) and 3 (a point at random).
            won.Chest.Resources.Resources[Resource.XP] = 260;
            // Taking the gems out of the chest keeps the wallet totals below exact.
            won.Chest.Resources.ConsumeResource(Resource.Gem);                // paid at random; none here
            Rewards.ConsumeReward(won.Chest, true, saveGame, inventory, daily, out bool forceChestFinished, out bool showDaily, out int xpGained, out int xpTotal);
            Assert.False(forceChestFinished || showDaily);                   // the daily chest counts only past 1-2-1
            // The single key is paid (5 to 4), and all 260 XP land on a save that started at 0.
            Assert.Equal((4, 260, 260, 260), (saveGame.GetResource(Resource.Key), xpGained, xpTotal, saveGame.GetResource(Resource.XP)));
            Assert.Equal(1, inventory.CountItems());
            Assert.True(saveGame.GetAbilityPoints(Mechanic.Boost) >= 1);
            // Exactly two ability points across all abilities: one for each level crossed.
            Assert.Equal(2, Config.Abilities.Sum(a => saveGame.GetAbilityPoints(a.Mechanic)));

            // Without keys: no items, no gems, the rest halved (rounded up), and the chest is not opened.
            saveGame.SetResource(Resource.Key, 0);
            int coins = saveGame.GetResource(Resource.Coin);
            // Unlocking 2-1-1 passes the 1-2-1 mark, so this consumption moves the daily chest.
            saveGame.UnlockLevel(2, 1, 1);
            // Built without a key count; the checks below expect it to be treated as short of
            // keys.
            var chest = new RewardBundle(new ItemReward(ItemFactory.Instance.CreateItem(Mechanic.Glider, ItemQuality.Rare, 1, 1, 1, false)), null, new ResourceBundle(coins: 101, gems: 10), null);
            Rewards.ConsumeReward(chest, true, saveGame, inventory, daily, out forceChestFinished, out showDaily, out xpGained, out xpTotal);
            Assert.True(forceChestFinished && showDaily);
            // 101 coins halved and rounded up is 51. The 10 gems and the glider are not granted,
            // so gems stay at 50 and items at 1. Daily progress goes from 0 to 1.
            Assert.Equal((coins + 51, 50, 1, 1), (saveGame.GetResource(Resource.Coin), saveGame.GetResource(Resource.Gem), inventory.CountItems(), daily.Progress));

            var dailyChest = Rewards.CalcDailyReward(saveGame);
            Assert.Equal(0, dailyChest.RequiredKeys);
            // Assert.All passes on an empty list, which covers the case where a map was drawn and
            // the chest holds no item.
            Assert.All(dailyChest.Items.Items, i => Assert.Equal(ItemQuality.Epic, i.ItemQuality));   // one, or none when a map was drawn
            Assert.InRange(dailyChest.Items.Count(), 0, 1);
        }

        [Fact]
        public void TheDailyChestFillsWithLevelsUnlocksAndThenWaitsHalfADay()
        {
            var daily = new RepeatingReward(RepeatingReward.RewardType.DailyChest, 0, 3, 0);   // no start time stored: now
            Assert.False(daily.NeedsMoreTime() || daily.CanBeUnlocked());
            // With a goal of 3, three increases succeed and the fourth is refused.
            Assert.Equal(new[] { true, true, true, false }, Enumerable.Range(0, 4).Select(_ => daily.TryToIncreaseProgress()));
            Assert.Equal(1f, daily.ProgressRatio);
            Assert.True(daily.CanBeUnlocked());

            daily.Unlock();
            Assert.Equal(0, daily.Progress);
            // Right after unlocking, the wait is the full recharge time, less up to 5 s for the
            // test's own run time.
            Assert.InRange(daily.GetSecondsUntilNextReward(), Config.DailyChestRechargeDurationInSec - 5, Config.DailyChestRechargeDurationInSec);
            Assert.False(daily.TryToIncreaseProgress() || daily.CanBeUnlocked());

            // Kept in the save game and read back by the runtime data.
            var saveGame = ScriptableObject.CreateInstance<SaveGame>();
            saveGame.Init();
            saveGame.DailyRewardNextStartTimestamp = daily.NextRewardStartTimestamp;
            saveGame.DailyRewardProgress = 2;
            var data = ScriptableObject.CreateInstance<RuntimeData>();
            data.Load(saveGame);
            // After loading, the goal comes from RuntimeData.DailyRewardProgressGoal, and the
            // stored progress of 2 and the future start time are kept.
            Assert.Equal((2, RuntimeData.DailyRewardProgressGoal), (data.DailyReward.Progress, data.DailyReward.ProgressGoal));
            Assert.True(data.DailyReward.NeedsMoreTime());

            // Reset lifts the recharge wait, so progress can grow again.
            daily.Reset();
            Assert.True(daily.TryToIncreaseProgress());
        }
    }
}
