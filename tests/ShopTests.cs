using System.Linq;
using System.Threading;
using System.Threading.Tasks;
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


        [Fact]
        public void StarterPacksShowInTheStartPeriodAndStayUnpaidAndGemsBuyPaintAndAbilityPoints()
        {
            BootToMenu();
            // A new player is offered all three packs, each with its ability points spread.
            Assert.True(Shop.HasSpecialDeals(SaveGame));
            Assert.Equal(3, Shop.StarterPacks.Count);
            Assert.All(Shop.StarterPacks, p => Assert.Equal(p.PackConfig.AbilityPoints, p.AbilityPoints));
            // The store leaves the purchase unpaid: nothing is granted and the loading screen goes away.
            int gems = SaveGame.GetResource(Resource.Gem);
            var result = Await(Shop.BuyIAP(InAppPurchase.Start1, Host.Main.LoadingScreen, Provider, CancellationToken.None));
            Assert.False(result.Success);
            Assert.Equal(gems, SaveGame.GetResource(Resource.Gem));
            Assert.False(SaveGame.HasPurchased(InAppPurchase.Start1) || Host.Main.LoadingScreen.gameObject.activeSelf);
            // A bought pack leaves the list and ends the start period's offer; later only the day windows show packs.
            SaveGame.AddPurchase(InAppPurchase.Start1);
            Shop.RemovePurchasedStarterPacks(SaveGame);
            Assert.Null(Shop.getStarterPack(InAppPurchase.Start1));
            Assert.Equal(2, Shop.StarterPacks.Count);
            Assert.False(Shop.ShouldShowStarterPacks(SaveGame));
            Assert.Equal(new[] { false, true, true, false, true }, new[] { 22, 23, 26, 27, 123 }.Select(d => { SaveGame.DaysPlayed = d; return Shop.ShouldShowStarterPacks(SaveGame); }));

            // Paint costs 20 gems; short of them nothing is taken or added.
            SaveGame.SetResource(Resource.Gem, 19);
            int items = SaveGame.Inventory.CountItems();
            Assert.False(Shop.BuyPaint(Mechanic.Paint3, Provider, upload: false));
            SaveGame.SetResource(Resource.Gem, 20);
            Assert.True(Shop.BuyPaint(Mechanic.Paint3, Provider, upload: false));
            Assert.Equal((0, items + 1), (SaveGame.GetResource(Resource.Gem), SaveGame.Inventory.CountItems()));
            Assert.Contains(SaveGame.Inventory.GetItemList(), i => i.Mechanic == Mechanic.Paint3);
            var saved = ScriptableObject.CreateInstance<SaveGame>();       // and saved at once
            saved.Load(Provider.FileName);
            Assert.Equal((0, items + 1), (saved.GetResource(Resource.Gem), new Inventory(saved.InventoryData).CountItems()));

            // Ability points: the spread comes back either way, but only paid points are added.
            int points = SaveGame.GetAbilities().Sum(a => a.Points);
            SaveGame.SetResource(Resource.Gem, 10);
            var spread = Shop.BuyAbilityPoints(new ResourceAmount(Resource.CapabilityPoint, 45), Provider, costOverride: 20, upload: false);
            Assert.Equal((45, points, 10), (spread.Sum(a => a.Amount), SaveGame.GetAbilities().Sum(a => a.Points), SaveGame.GetResource(Resource.Gem)));
            SaveGame.SetResource(Resource.Gem, 20);
            spread = Shop.BuyAbilityPoints(new ResourceAmount(Resource.CapabilityPoint, 45), Provider, costOverride: 20, upload: false);
            Assert.Equal((45, points + 45, 0), (spread.Sum(a => a.Amount), SaveGame.GetAbilities().Sum(a => a.Points), SaveGame.GetResource(Resource.Gem)));
        }

        [Fact]
        public void MapPacksAndRefreshesAreSoldAndTheShopRefreshesOnItsTimerWhenTheMenuOpens()
        {
            BootFirstStart();
            Until(() => Game().IsALevelLoaded);
            var shop = Shop.RefreshingShop;

            // A map pack short of its price is not sold; paid, its maps go to the inventory and the slot gets a new pack.
            var pack = shop.MapPacks[0];
            int items = SaveGame.Inventory.CountItems();
            SaveGame.SetResource(pack.Price.Resource, pack.Price.Amount - 1);
            Assert.Empty(shop.BuyMapPack(pack, Provider, upload: false));
            Assert.Same(pack, shop.MapPacks[0]);
            SaveGame.SetResource(pack.Price.Resource, pack.Price.Amount);
            var maps = shop.BuyMapPack(pack, Provider, upload: false);
            Assert.Equal(pack.MapPackConfig.MapsBefore + pack.MapPackConfig.MapsAfter, maps.Count);
            Assert.All(maps, m => Assert.Equal(Mechanic.Map, m.Mechanic));
            Assert.Equal((items + maps.Count, 0), (SaveGame.Inventory.CountItems(), SaveGame.GetResource(pack.Price.Resource)));
            Assert.NotSame(pack, shop.MapPacks[0]);

            // A refresh costs metal parts for the time left, then coins for the rest of the session.
            var price = shop.GetRefreshPrice(Config.GetSecondsUntilNextShopRefresh(SaveGame));
            Assert.Equal(Resource.MetalParts, price.Resource);
            var offer = shop.Items[0];
            SaveGame.SetResource(Resource.MetalParts, price.Amount);
            Assert.True(shop.BuyRefresh(Provider));
            Assert.Equal(0, SaveGame.GetResource(Resource.MetalParts));
            Assert.DoesNotContain(offer, shop.Items);
            Assert.Equal(Resource.Coin, shop.GetRefreshPrice(Config.RefreshingShopDelayInSeconds).Resource);
            SaveGame.SetResource(Resource.Coin, 0);
            offer = shop.Items[0];
            Assert.False(shop.BuyRefresh(Provider));
            Assert.False(Config.CheckRefreshingShopTimestamp(shop, Provider));
            Assert.Same(offer, shop.Items[0]);

            // Once the time is up, switching to the menu refreshes the shop and refreshes cost metal parts again.
            SaveGame.LastShopRefreshTimestamp -= Config.RefreshingShopDelayInSeconds;
            Game().RequestMenu(UiMainMenuTabBar.TabId.Regions, false, SBR2.Game.GameState.Racing, null);
            Until(() => !Game().IsALevelLoaded);
            Assert.DoesNotContain(offer, shop.Items);
            Assert.Equal(Resource.MetalParts, shop.GetRefreshPrice(1).Resource);
            Assert.True(Config.GetSecondsUntilNextShopRefresh(SaveGame) > Config.RefreshingShopDelayInSeconds - 60);

            // A reset, which has no save game, stocks the shop anew for the first level.
            offer = shop.Items[0];
            shop.Reset();
            Assert.NotEmpty(shop.Items);
            Assert.DoesNotContain(offer, shop.Items);
        }

        [Fact]
        public void TheConfirmDialogShowsACostShortInRedAndOffersTopUpsAndRemembersNotToAskAboutRefreshes()
        {
            BootToMenu();
            // Short of gems: the cost is red, and Yes offers gems, which the store leaves unpaid, so the answer is no.
            SaveGame.SetResource(Resource.Gem, 5);
            var answer = Host.Main.ShopConfirmDialog(CancellationToken.None, new ResourceAmount(Resource.Gem, 10), new ResourceAmount(Resource.Coin, 500), null, null, null);
            Until(() => Dialog<DialogShopConfirm>() != null);
            var dialog = Dialog<DialogShopConfirm>();
            Assert.Equal(Config.ColorWhiteTextRed, dialog.CostTf.color);
            Assert.True(dialog.CoinsCtn.activeSelf && !dialog.RefreshShopCtn.activeSelf);
            PlayerHost.Click(dialog.ButtonYes.gameObject);
            Until(() => Dialog<DialogOutOfGems>() != null);
            PlayerHost.Click(Dialog<DialogOutOfGems>().ButtonNo.gameObject);
            Assert.False(Await(answer));

            // Short of coins for a map pack: Yes asks for the coins; declined, the answer is no.
            SaveGame.SetResource(Resource.Coin, 0);
            answer = Host.Main.ShopConfirmDialog(CancellationToken.None, new ResourceAmount(Resource.Coin, 300), null, null, Shop.RefreshingShop.MapPacks[0], null);
            Until(() => Dialog<DialogShopConfirm>() != null);
            Assert.True(Dialog<DialogShopConfirm>().MapPackCtn.activeSelf);
            PlayerHost.Click(Dialog<DialogShopConfirm>().ButtonYes.gameObject);
            Until(() => Dialog<DialogOutOfResources>() != null);
            Do("key Escape");
            Assert.False(Await(answer));
            Assert.Null(Dialog<DialogShopConfirm>());

            // A refresh the player can afford: not asking again is saved at once and the next refresh is not asked.
            SaveGame.SetResource(Resource.MetalParts, 10);
            answer = Host.Main.ShopConfirmDialog(CancellationToken.None, new ResourceAmount(Resource.MetalParts, 10), null, null, null, null, refreshShop: true);
            Until(() => Dialog<DialogShopConfirm>() != null);
            Assert.Equal(Config.ColorWhiteText, Dialog<DialogShopConfirm>().CostTf.color);
            Do("click DoNotAskAgainBtn");
            Assert.True(Dialog<DialogShopConfirm>().RefreshDoNotCheckAgainCbx.Checked);
            var saved = ScriptableObject.CreateInstance<SaveGame>();
            saved.Load(Provider.FileName);
            Assert.True(saved.ShopRefreshDoNotAskAgain);
            PlayerHost.Click(Dialog<DialogShopConfirm>().ButtonYes.gameObject);
            Assert.True(Await(answer));
            answer = Host.Main.ShopConfirmDialog(CancellationToken.None, new ResourceAmount(Resource.MetalParts, 10), null, null, null, null, refreshShop: true);
            Assert.True(answer.IsCompleted && Await(answer));
            Assert.Null(Dialog<DialogShopConfirm>());
        }
    }
}
