using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Zenvelin.SBR2;

namespace Zenvelin.Tests
{
    public class RewardsTests : GameTest
    {
        static SaveGame SaveGame => SerializedDefaults.SharedAsset<SaveGameProvider>().SaveGame;
        static RuntimeData Data => SerializedDefaults.SharedAsset<RuntimeDataProvider>().Data;

        /// <summary>Continues each reward screen as it comes (the summary through its ad double once), naming the screens in order.</summary>
        List<string> PlayThrough(Rewards rewards)
        {
            var shown = new List<string>();
            bool doubled = false;
            while (true)
            {
                UiRewardsBase screen = null;
                Until(() => rewards.Finished || (screen = Object.FindObjectsOfType<UiRewardsBase>().FirstOrDefault()) != null);
                if (screen == null) return shown;
                shown.Add(screen.GetType().Name.Substring("UiRewards".Length));
                if (screen is UiRewardsSummary summary && summary.DoubleBtn.gameObject.activeInHierarchy && !doubled)
                    doubled = Do("click DoubleBtn") == "";
                else if (shown.Count % 2 == 0)
                    Do("key Return");
                else
                    Do("click ContinueBtn");
                Until(() => !screen.gameObject.activeSelf || !screen.Finished);  // hidden, or shown again with the next one
            }
        }

        [Fact]
        public void ALevelRewardWalksThroughEveryScreenThenTheAdDoubleAndTheDailyChest()
        {
            BootFirstStart();
            var rewards = Game().Rewards;
            SaveGame.UnlockLevel(2, 1, 1);
            Data.DailyReward.Progress = RuntimeData.DailyRewardProgressGoal - 1;
            int keys = SaveGame.GetResource(Resource.Key), coins = SaveGame.GetResource(Resource.Coin), items = Data.Inventory.CountItems(), epics = Data.Inventory.CountItemsOfQuality(ItemQuality.Epic);
            var factory = ItemFactory.Instance;
            var chest = new RewardBundle(new ItemReward(factory.CreateItem(Mechanic.Glider, ItemQuality.Rare, 1, 1, 1, false)), null,
                new ResourceBundle(xp: 120, coins: 300, gems: 10), new MapReward(factory.CreateItem(Mechanic.Map, ItemQuality.Common, 1, 1, 2, false)),
                new ConsumeableReward(new MechanicAmount(Mechanic.RocketsFullAtStart, 2)), 1);

            rewards.ShowLevelReward(new LevelReward(new ResourceBundle(xp: 5, coins: 20), chest, true), true, Rewards.PresentAs.Chest, allowRewardDoublingWithAds: true);
            var shown = PlayThrough(rewards);

            Assert.Equal(new[] { "LevelImmediate", "Chest", "Item", "Maps", "Consumeable", "Resource", "Summary", "LevelUp", "AbilityPoints",
                "Chest", "Resource", "Resource", "Resource", "Summary",   // the ad's double as a gift: gems, XP and coins again
                "Chest", "Item" }, shown);                                // the daily chest: one epic item
            Assert.Equal(keys - 2, SaveGame.GetResource(Resource.Key));        // the double is a copy of the chest, key price and all
            Assert.Equal(coins + 20 + 2 * 300, SaveGame.GetResource(Resource.Coin));
            Assert.Equal(5 + 2 * 120, SaveGame.GetResource(Resource.XP));
            Assert.Equal(1, SaveGame.GetAbilityPoints(Mechanic.Boost));           // level 2's point
            Assert.Equal(items + 3, Data.Inventory.CountItems());                  // glider, map, daily epic
            Assert.Equal(epics + 1, Data.Inventory.CountItemsOfQuality(ItemQuality.Epic));
            Assert.Equal(0, Data.DailyReward.Progress);
            Assert.True(Data.DailyReward.NeedsMoreTime());
        }
    }
}
