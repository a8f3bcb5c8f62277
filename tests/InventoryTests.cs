/*
 * End-to-end inventory tests. Each boots the game to the menu, opens the inventory tab, and clicks
 * UI objects by name through the host's Do and Until commands. It then checks the live save game's
 * inventory, resources and on-screen labels. The scenarios cover equipping, upgrading with shards,
 * selling, unlocking a slot for gems, a top-up dialog that buys missing resources with gems, price
 * labels clearing on an empty slot, and the showroom scenery that moves only while the tab is
 * open.
 */
using UnityEngine;
using Xunit;
using Zenvelin.SBR2;

namespace Zenvelin.Tests
{
    public class InventoryTests : GameTest
    {
        /// <summary>
        /// This is the same save game the running game changes, so assertions read the current
        /// state directly.
        /// </summary>
        static SaveGame SaveGame => SerializedDefaults.SharedAsset<SaveGameProvider>().SaveGame;
        static Inventory Inventory => SaveGame.Inventory;
        /// <summary>
        /// GameObject.Find only returns active objects, so the named object must be shown. The
        /// first TMP_Text under it is read.
        /// </summary>
        static string Label(string name) => GameObject.Find(name).GetComponentInChildren<TMPro.TMP_Text>().text;

        void BootToInventory()
        {
            BootToMenu();
            Do("click InventoryTabBtn");
            // Slot buttons exist only once the tab has finished opening.
            Until(() => GameObject.Find("Btn Slot Action0") != null);
        }

        [Fact]
        public void TheInventoryTabEquipsUpgradesAndSellsTheStarterBoosterAndUnlocksASlotForGems()
        {
            BootToInventory();
            var booster = Inventory.GetItemInSlot(SlotCategory.Action0);
            // An occupied slot's label is "> " followed by the item's name. A slot that is not
            // unlocked reads "Locked".
            Assert.Equal("> " + booster.GetName(), Label("Btn Slot Action0"));
            Assert.EndsWith("Booster", booster.GetName());
            Assert.Equal("Locked", Label("Btn Slot Bike3"));

            // Equipping the item in its slot takes it off; equipping it in another slot puts it there.
            Do("click Btn Item 0");
            Do("click EquipBtn");
            Assert.Null(Inventory.GetItemInSlot(SlotCategory.Action0));
            Do("click Btn Slot Action1");
            Do("click Btn Item 0");
            Do("click EquipBtn");
            Assert.Same(booster, Inventory.GetItemInSlot(SlotCategory.Action1));
            Assert.Equal("> " + booster.GetName(), Label("Btn Slot Action1"));

            // An upgrade without shards asks for them; with them it costs 350 coins and 70 shards.
            Do("click UpgradeBtn");
            Until(() => Dialog<DialogOutOfResources>() != null);
            // Without shards the dialog appears and the upgrade count stays at 0.
            Assert.Equal(0, booster.Upgrades);
            Do("key Escape");
            Until(() => Dialog<DialogOutOfResources>() == null);
            SaveGame.SetResource(Resource.Shard, 100);
            Do("click UpgradeBtn");
            Until(() => booster.Upgrades == 1);
            // Shards go 100 − 70 = 30. Coins end at 150, so 150 + 350 = 500 coins were held before
            // the upgrade.
            Assert.Equal(150, SaveGame.GetResource(Resource.Coin));
            Assert.Equal(30, SaveGame.GetResource(Resource.Shard));
            Until(() => Dialog<DialogUpgradeInfo>() != null);
            Do("key Escape");
            Until(() => Dialog<DialogUpgradeInfo>() == null);

            // Selling pays its price and removes it from the slot and the inventory.
            Do("click Btn Item 0");
            // The coin balance and the selling price are read before the sale, so the new balance
            // can be checked as their sum.
            int coins = SaveGame.GetResource(Resource.Coin), price = ItemFactory.GetItemSellingPrice(booster).GetResource(Resource.Coin);
            Do("click SellBtn");
            Assert.Equal(coins + price, SaveGame.GetResource(Resource.Coin));
            Assert.Null(Inventory.GetItemInSlot(SlotCategory.Action1));
            Assert.Null(GameObject.Find("Btn Item 0"));

            // The first locked bike slot costs 50 gems, all the player has.
            Do("click Btn Slot Bike3");
            Until(() => Dialog<DialogUnlockSlot>() != null);
            Do("click ButtonYes");
            Until(() => Inventory.IsSlotUnlocked(SlotCategory.Bike3));
            // The unlock takes 50 gems and leaves 0, so the player held exactly 50.
            Assert.Equal(0, SaveGame.GetResource(Resource.Gem));
            Until(() => Label("Btn Slot Bike3") == "Empty");
        }

        [Fact]
        public void TheTopUpDialogBuysUpToTheWholePriceOfAnUpgradeAndOfAPremiumSlot()
        {
            BootToInventory();
            // The upgrade's 70 shards with 40 held: the top-up buys the other 30 for 3 gems.
            SaveGame.SetResource(Resource.Shard, 40);
            Do("click Btn Item 0");
            Do("click UpgradeBtn");
            Until(() => Dialog<DialogOutOfResources>() != null);
            Do("click ButtonYes");
            Until(() => Dialog<DialogOutOfResources>() == null);
            // 40 held + 30 bought = 70 shards, which the upgrade needs in full. Gems go 50 − 3 =
            // 47, which is one gem per ten shards.
            Assert.Equal((70, 47), (SaveGame.GetResource(Resource.Shard), SaveGame.GetResource(Resource.Gem)));

            // Premium: the 50-gem slot costs 1000 coins; with 400 held the top-up buys 600 for 30 gems and the slot unlocks.
            Config.IsPremium = true;
            try
            {
                SaveGame.SetResource(Resource.Coin, 400);
                Do("click Btn Slot Bike3");
                Until(() => Dialog<DialogUnlockSlot>() != null);
                Do("click ButtonYes");
                Until(() => Dialog<DialogOutOfResources>() != null);
                // Both the unlock dialog and this dialog are open, and both hold a ButtonYes. The
                // top-up's button is therefore clicked through its own reference rather than by
                // name.
                Zenvelin.Player.PlayerHost.Click(Dialog<DialogOutOfResources>().ButtonYes.gameObject);
                Until(() => Dialog<DialogUnlockSlot>() == null);
                Assert.True(Inventory.IsSlotUnlocked(SlotCategory.Bike3));
                // Coins go 400 + 600 − 1000 = 0. Gems carry over from the shard top-up: 47 − 30 =
                // 17, which is 20 coins per gem.
                Assert.Equal((0, 17), (SaveGame.GetResource(Resource.Coin), SaveGame.GetResource(Resource.Gem)));
            }
            finally { Config.IsPremium = false; }
        }

        [Fact]
        public void AnEmptySlotClearsThePreviousItemsPrices()
        {
            BootToInventory();
            Do("click Btn Item 0");
            Assert.NotEqual("", Label("SellPriceTf"));
            Assert.NotEqual("", Label("UpgradePriceTf"));
            Do("click Btn Slot Bike0");
            // Bike0 holds nothing, so both price labels must be empty strings rather than keep the
            // booster's prices.
            Assert.Equal(("", ""), (Label("SellPriceTf"), Label("UpgradePriceTf")));
        }

        [Fact]
        public void TheShowroomBikeRollsOnlyWhileTheInventoryTabIsOpen()
        {
            BootToInventory();
            var scenery = Object.FindObjectOfType<InventoryScenery>();
            float x = scenery.BikeAndCharacter.transform.position.x;
            Do("wait 2");
            float rolled = scenery.BikeAndCharacter.transform.position.x;
            // Over two seconds of play the showroom bike has moved to the right.
            Assert.True(rolled > x);
            // The two terrain pieces leapfrog so the ground never runs out ahead of the bike.
            Assert.Contains(scenery.Terrains, t => t.transform.position.x > rolled);
            Assert.True(scenery.CameraHolder.activeSelf);

            Do("click RegionsTabBtn");
            // Leaving the tab switches the showroom camera off. The bike's x then stays exactly
            // where it was.
            Assert.False(scenery.CameraHolder.activeSelf);
            float stopped = scenery.BikeAndCharacter.transform.position.x;
            Do("wait 1");
            Assert.Equal(stopped, scenery.BikeAndCharacter.transform.position.x);
        }
    }
}
