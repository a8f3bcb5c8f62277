using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using Zenvelin.Helpers;
using Zenvelin.SBR2.server;
using UnityEngine;

namespace Zenvelin.SBR2
{
    public class Shop
    {
        public RefreshingShop RefreshingShop;
        public List<StarterPack> StarterPacks;

        /// <summary>
        /// Days of play below this count form the start period, in which starter packs show until
        /// any is bought; after it they show only on the day windows in ShouldShowStarterPacks.
        /// </summary>
        protected int startPeriod = 10;

        public Shop(RefreshingShopData refreshingShopData, SaveGame saveGame)
        {
            RefreshingShop = new RefreshingShop(refreshingShopData);
            StarterPacks = createStarterPacks(saveGame);
        }

        /// <summary>
        /// Walks backwards so RemoveAt does not shift the indices still to be visited.
        /// </summary>
        public void RemovePurchasedStarterPacks(SaveGame saveGame)
        {
            if (StarterPacks != null && StarterPacks.Count > 0)
            {
                for (int i = StarterPacks.Count - 1; i >= 0; i--)
                {
                    if (saveGame.HasPurchased(StarterPacks[i].PackConfig.InAppPurchase))
                    {
                        StarterPacks.RemoveAt(i);
                    }
                }
            }
        }

        public bool HasSpecialDeals(SaveGame saveGame)
        {
            return StarterPacks != null && StarterPacks.Count > 0 && ShouldShowStarterPacks(saveGame);
        }

        /// <summary>
        /// Builds at most one pack per Start1..Start3 not yet purchased, in that order; a pack
        /// whose ability points cannot be spread is dropped, and outside the show window the list
        /// is empty.
        /// </summary>
        protected List<StarterPack> createStarterPacks(SaveGame saveGame)
        {
            List<StarterPack> packs = new List<StarterPack>();

            if (ShouldShowStarterPacks(saveGame))
            {
                if (!saveGame.HasPurchased(InAppPurchase.Start1))
                {
                    var pack = new StarterPack(Config.GetStarterPackConfig(InAppPurchase.Start1), saveGame);
                    if (pack.IsValid)
                        packs.Add(pack);
                }
                if (!saveGame.HasPurchased(InAppPurchase.Start2))
                {
                    var pack = new StarterPack(Config.GetStarterPackConfig(InAppPurchase.Start2), saveGame);
                    if (pack.IsValid)
                        packs.Add(pack);
                }
                if (!saveGame.HasPurchased(InAppPurchase.Start3))
                {
                    var pack = new StarterPack(Config.GetStarterPackConfig(InAppPurchase.Start3), saveGame);
                    if (pack.IsValid)
                        packs.Add(pack);
                }
            }

            return packs;
        }

        protected bool inStartPeriod(SaveGame saveGame)
        {
            return saveGame.DaysPlayed < startPeriod;
        }

        /// <summary>
        /// Inside the start period, true only while no starter pack has been bought; after it,
        /// purchases are not checked here and the result depends only on the day in a repeating
        /// 100-day cycle.
        /// </summary>
        public bool ShouldShowStarterPacks(SaveGame saveGame)
        {
            if (inStartPeriod(saveGame))
            {
                return !saveGame.HasPurchasedStarterPack();
            }

            int cycle3Days = 100;
            // Counts days since the start period ended, wrapped to 0..99. With startPeriod 10,
            // DaysPlayed 23 gives 13 (shown) and DaysPlayed 123 gives 13 again in the next cycle.
            int daysAfterStart = (saveGame.DaysPlayed - startPeriod) % cycle3Days;

            // Each window is (low, high], so this one covers days 13 to 16; the later ones cover
            // 30, 50, 76 to 79, 84 and 98 to 99.
            if (daysAfterStart > 12 && daysAfterStart <= 16)
            {
                return true;
            }

            if (daysAfterStart > 29 && daysAfterStart <= 30)
            {
                return true;
            }

            if (daysAfterStart > 49 && daysAfterStart <= 50)
            {
                return true;
            }

            if (daysAfterStart > 75 && daysAfterStart <= 79)
            {
                return true;
            }

            if (daysAfterStart > 83 && daysAfterStart <= 84)
            {
                return true;
            }

            if (daysAfterStart > 97 && daysAfterStart <= 99)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns null when the pack is not in the list, for example after
        /// RemovePurchasedStarterPacks has taken it out.
        /// </summary>
        public StarterPack getStarterPack(InAppPurchase iap)
        {
            return StarterPacks.FirstOrDefault(p => p.PackConfig.InAppPurchase == iap);
        }

        public class InAppPurchaseResult
        {
            public bool Success;
            public ResourceBundle Resources;
            public List<Item> Items;
            public List<AbilityAmount> AbilityPoints;

            public InAppPurchaseResult(bool success, ResourceBundle resources, List<Item> items, List<AbilityAmount> abilityPoints)
            {
                this.Success = success;
                // A null bundle becomes an empty bundle, so callers can read Resources without a
                // null check.
                this.Resources = resources == null ? new ResourceBundle(0, 0, 0, 0, 0, 0, 0) : resources;
                this.Items = items;
                this.AbilityPoints = abilityPoints;
            }
        }

        public async Task<InAppPurchaseResult> BuyIAP(InAppPurchase iap, CanvasLoadingScreen loadingScreen, SaveGameProvider saveGameProvider, CancellationToken ct)
        {
            InAppPurchaseResult result = new InAppPurchaseResult(false, new ResourceBundle(0, 0, 0, 0, 0, 0, 0), null, null);

            loadingScreen.Show();
            loadingScreen.SetText(Localize.Term("Purchasing.."), "");
            await Awaiters.NextFrame;

            // Success is set to false before the branch, so the grant block below is never entered
            // and the method only shows and hides the loading screen, returning a failed result.
            result.Success = false;

            if(result.Success)
            {
                switch (iap)
                {
                    case InAppPurchase.Gems75:
                    case InAppPurchase.Gems420:
                    case InAppPurchase.Gems1000:
                    case InAppPurchase.Gems3000:
                    case InAppPurchase.Gems7000:
                    case InAppPurchase.AdRemoval:
                        // Every case in this group, AdRemoval included, credits the configured gem
                        // value before recording the purchase.
                        saveGameProvider.SaveGame.AddResource(Resource.Gem, Config.InAppPurchases[iap].ValueInGems);
                        saveGameProvider.SaveGame.AddPurchase(iap);
                        result.Success = saveGameProvider.Persist();
                        // Upload is attempted only after a local save succeeded, and is skipped
                        // offline; a failed upload turns the whole result into a failure.
                        if (result.Success && !ServerAPI.OfflineMode)
                        {
                            result.Success = await saveGameProvider.Upload(ct, false, "Gems purchased");
                        }
                        result.Resources = new ResourceBundle(new ResourceAmount(Resource.Gem, Config.InAppPurchases[iap].ValueInGems));
                        result.Items = null;
                        break;

                    case InAppPurchase.Start1:
                    case InAppPurchase.Start2:
                    case InAppPurchase.Start3:
                        // Relies on the pack still being in StarterPacks; a null here would throw
                        // at the resource grant.
                        StarterPack starterPack = getStarterPack(iap);

                        saveGameProvider.SaveGame.AddResources(starterPack.Resources);
                        // Ability points are granted from the spread chosen when the pack was
                        // built, so the player gets the same abilities that were shown.
                        if (starterPack.AbilityPoints > 0)
                        {
                            foreach (var ability in starterPack.Abilities)
                            {
                                saveGameProvider.SaveGame.AddAbilityPoints(ability.Mechanic, ability.Amount);
                            }
                        }
                        saveGameProvider.SaveGame.AddPurchase(iap);
                        result.Success = saveGameProvider.Persist();
                        if (result.Success && !ServerAPI.OfflineMode)
                        {
                            result.Success = await saveGameProvider.Upload(ct, false, "Starter pack purchased");
                        }

                        result.Resources = starterPack.Resources;
                        result.Items = new List<Item>();
                        result.AbilityPoints = starterPack.Abilities;

                        starterPack = null;
                        break;

                    default:
                        result.Success = false;
                        throw new Exception("IAP return value unhandled for item '" + iap + "'!");
                }

                // Reached after gems or items were already added to the save, so a failure here
                // means the purchase was billed but not fully stored.
                if (!result.Success)
                {
                    string purchaseReceipt = "TODO: IAP reference";
                    throw new Exception("Purchase billed but it could not be handled by the game.\nPlease contact SUPPORT immediately, reference: '" + purchaseReceipt + "'!\n");
                }
            }

            loadingScreen.Hide();
            return result;
        }

        /// <summary>
        /// Returns true if success.
        /// </summary>
        public bool BuyPaint(Mechanic mechanic, SaveGameProvider saveGameProvider, bool upload = true)
        {
            SaveGame saveGame = saveGameProvider.SaveGame;
            Config.ShopPaintConfig config = Config.GetShopPaintConfig(mechanic);

            // The price is checked before anything is removed, so a shortfall leaves the save
            // untouched.
            if (saveGame.HasResource(config.Price))
            {
                // remove resources
                saveGame.RemoveResource(config.Price);

                // add paint
                Item paint = ItemFactory.Instance.CreateItem(config.Mechanic, ItemQuality.Common, 1, 1, 1, false);
                saveGame.Inventory.AddNewItem(paint);

                saveGameProvider.Persist();

                if (upload)
                {
                    saveGameProvider.Upload("Paint purchased in the shop.");
                }

                return true;
            }
            else
            {
                Debug.LogWarning("BuyPaint() Not enough resources to buy the paint!");
                return false;
            }
        }

        public bool BuyResourceForGems(ResourceAmount resourceAmount, SaveGameProvider saveGameProvider, int costOverride = -1, bool upload = true)
        {
            bool result;

            // A negative costOverride means no override: the gem cost comes from ExchangeResource,
            // which signals failure with a negative value. With an override of 0 or more, exactly
            // that many gems are charged.
            if (costOverride < 0)
            {
                result = (saveGameProvider.SaveGame.ExchangeResource(resourceAmount, Resource.Gem) >= 0);
            }
            else
            {
                if(saveGameProvider.SaveGame.HasResource(Resource.Gem, costOverride))
                {
                    saveGameProvider.SaveGame.RemoveResource(Resource.Gem, costOverride);
                    saveGameProvider.SaveGame.AddResource(resourceAmount.Resource, resourceAmount.Amount);
                    result = true;
                }
                else
                {
                    result = false;
                }
            }

            if (result)
            {
                saveGameProvider.Persist();
                if (upload)
                {
                    saveGameProvider.Upload(false, null, "Resource purchased in shop.");
                }
            }

            return result;
        }

        public List<AbilityAmount> BuyAbilityPoints(ResourceAmount resourceAmount, SaveGameProvider saveGameProvider, int costOverride = -1, bool upload = true)
        {
            // The points are spread before any gems are charged; if no ability can be upgraded the
            // list is empty and nothing is charged.
            var pointDistribution = ExpandAbilityPoints(saveGameProvider.SaveGame, resourceAmount.Amount);

            if (pointDistribution.Count > 0)
            {
                bool success;
                if (costOverride < 0)
                {
                    success = (saveGameProvider.SaveGame.ExchangeResource(resourceAmount, Resource.Gem) >= 0);
                }
                else
                {
                    if (saveGameProvider.SaveGame.HasResource(Resource.Gem, costOverride))
                    {
                        saveGameProvider.SaveGame.RemoveResource(Resource.Gem, costOverride);
                        success = true;
                    }
                    else
                    {
                        success = false;
                    }
                }

                if (success)
                {
                    foreach (var pointAmount in pointDistribution)
                    {
                        saveGameProvider.SaveGame.AddAbilityPoints(pointAmount.Mechanic, pointAmount.Amount);
                    }
                    saveGameProvider.Persist();
                    if (upload)
                    {
                        saveGameProvider.Upload(false, null, "Ability points purchased in shop.");
                    }
                }
            }

            // The caller receives the spread even when the gem charge failed, so an empty list is
            // not the only failure case; only a non-empty list with enough gems was actually
            // granted.
            return pointDistribution;
        }

        /// <summary>
        /// Returns the total amount of objects added (0 on failure).
        /// </summary>
        public int BuyConsumeable(Mechanic mechanic, SaveGameProvider saveGameProvider, bool upload = true)
        {
            var config = Config.GetShopConsumeableConfig(mechanic);
            if(config == null)
            {
                return 0;
            }

            // A negative return means not enough resources, and no consumable is added.
            if(saveGameProvider.SaveGame.RemoveResource(config.Price) < 0)
            {
                return 0;
            }

            saveGameProvider.SaveGame.AddToConsumeable(mechanic, config.Amount);

            saveGameProvider.Persist();

            if (upload)
            {
                saveGameProvider.Upload(false, null, "Consumeable purchased in shop.");
            }

            return config.Amount;
        }

        public static List<AbilityAmount> ExpandAbilityPoints(SaveGame saveGame, int numOfPointsToSpread)
        {
            // Uses one ability per 20 points, rounded down, with at least one: 45 points gives 2
            // abilities and 10 points gives 1.
            return ExpandAbilityPoints(saveGame, numOfPointsToSpread, UnityEngine.Mathf.Max(1, UnityEngine.Mathf.FloorToInt(numOfPointsToSpread / 20f))); // avg 20 points per ability
        }

        public static List<AbilityAmount> ExpandAbilityPoints(SaveGame saveGame, int numOfPointsToSpread, int numOfAbilities)
        {
            List<AbilityAmount> pointDistribution = new List<AbilityAmount>();

            List<Mechanic> upgradeableAbilityMechanics = Config.GetUpgradeableAbilityMechanics(saveGame);

            if (upgradeableAbilityMechanics.Count > 0)
            {
                upgradeableAbilityMechanics.Shuffle();

                // Picks a random subset of at most numOfAbilities upgradeable abilities.
                upgradeableAbilityMechanics = upgradeableAbilityMechanics.Take(UnityEngine.Mathf.Min(numOfAbilities, upgradeableAbilityMechanics.Count)).ToList();

                int pointsForAbility;
                int currentAbility = 0;
                while (numOfPointsToSpread > 0)
                {
                    // Each step hands out 15 to 29 points (the upper bound of the int Range is
                    // excluded), capped by what is left, and cycles through the chosen abilities.
                    // So 45 points could go 20, 25, or 29, 16; an ability may receive several
                    // entries.
                    pointsForAbility = UnityEngine.Mathf.Min(numOfPointsToSpread, UnityEngine.Random.Range(15, 30));

                    numOfPointsToSpread -= pointsForAbility;

                    pointDistribution.Add(new AbilityAmount(upgradeableAbilityMechanics[currentAbility], pointsForAbility));

                    currentAbility = (currentAbility + 1) % upgradeableAbilityMechanics.Count;
                }
            }
            else
            {
                UnityEngine.Debug.LogError("No ability found to add the points too!");
                pointDistribution = new List<AbilityAmount>();
            }

            return pointDistribution;
        }

    }

    public class StarterPack
    {
        public bool IsValid;
        public ResourceBundle Resources { get => PackConfig.Resources; }
        public Config.StarterPackConfig PackConfig;
        public List<AbilityAmount> Abilities;
        public int AbilityPoints 
        {
            get
            {
                if (Abilities == null || Abilities.Count == 0)
                    return 0;
                return Abilities.Sum(a => a.Amount);
            }
        }

        public StarterPack(Config.StarterPackConfig config, SaveGame saveGame)
        {
            PackConfig = config;
            // A pack with no ability points is always valid; one with points is valid only if they
            // could be given to at least one ability.
            if (PackConfig.AbilityPoints > 0) 
            {
                Abilities = Shop.ExpandAbilityPoints(saveGame, config.AbilityPoints);
                IsValid = Abilities.Count > 0;
            }
            else
            {
                IsValid = true;
            }
        }

        public override string ToString()
        {
            return "StarterPack(" + PackConfig.InAppPurchase + "): " + PackConfig.ToString();
        }
    }
}
