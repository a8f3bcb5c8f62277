using System.Linq;
using UnityEngine;
using Xunit;
using Zenvelin.Player;
using Zenvelin.SBR2;

namespace Zenvelin.Tests
{
    public class ShopTests : GameTest
    {
        static SaveGameProvider Provider => SerializedDefaults.SharedAsset<SaveGameProvider>();
        static SaveGame SaveGame => Provider.SaveGame;
        static Shop Shop => SerializedDefaults.SharedAsset<RuntimeDataProvider>().Data.Shop;

        void BootToMenu()
        {
            BootFirstStart();
            Until(() => Game().IsALevelLoaded);
            Game().RequestMenu(UiMainMenuTabBar.TabId.Regions, false, SBR2.Game.GameState.Racing, null);
            Until(() => !Game().IsALevelLoaded);
        }

        [Fact]
        public void WithTooFewGemsASlotOffersAGemPackThatTheStoreLeavesUnpaid()
        {
            BootToMenu();
            SaveGame.SetResource(Resource.Gem, 20);
            Do("click InventoryTabBtn");
            Until(() => GameObject.Find("Btn Slot Bike3") != null);
            Do("click Btn Slot Bike3");
            Until(() => Dialog<DialogUnlockSlot>() != null);
            Do("click ButtonYes");
            Until(() => Dialog<DialogOutOfGems>() != null);
            PlayerHost.Click(Dialog<DialogOutOfGems>().ButtonYes.gameObject);
            Until(() => Dialog<DialogOutOfGems>() == null && Dialog<DialogUnlockSlot>() == null);
            Assert.Equal(20, SaveGame.GetResource(Resource.Gem));
            Assert.False(SaveGame.Inventory.IsSlotUnlocked(SlotCategory.Bike3));
        }

        [Fact]
        public void GemsBuyResourcesAndConsumablesAndTheRefreshingShopSellsItsItems()
        {
            BootToMenu();
            // Resources and consumables cost gems, and nothing is taken without enough of them.
            SaveGame.SetResource(Resource.Gem, 30);
            int coins = SaveGame.GetResource(Resource.Coin);
            Assert.True(Shop.BuyResourceForGems(new ResourceAmount(Resource.Coin, 100), Provider, costOverride: 20, upload: false));
            Assert.Equal(coins + 100, SaveGame.GetResource(Resource.Coin));
            // The last 10 gems buy three boosters; then nothing more is sold or taken.
            Assert.Equal(3, Shop.BuyConsumeable(Mechanic.BoosterFullAtStart, Provider, upload: false));
            Assert.Equal(0, SaveGame.GetResource(Resource.Gem));
            Assert.Equal(0, Shop.BuyConsumeable(Mechanic.BoosterFullAtStart, Provider, upload: false));
            Assert.Equal(3, SaveGame.GetConsumeableCount(Mechanic.BoosterFullAtStart));

            // The shop filled itself on its timer at boot; a bought item moves to the inventory and its slot is restocked.
            var shop = Shop.RefreshingShop;
            var offer = shop.Items.First(i => i != null);
            SaveGame.SetResource(offer.Price.Resource, 0);
            Assert.False(shop.BuyItem(offer, Provider, upload: false));
            SaveGame.SetResource(offer.Price.Resource, offer.Price.Amount);
            Assert.True(shop.BuyItem(offer, Provider, upload: false));
            Assert.Contains(offer.Item, SaveGame.Inventory.GetItemList());
            Assert.Equal(0, SaveGame.GetResource(offer.Price.Resource));
            Assert.DoesNotContain(offer, shop.Items);
        }
    }
}
