/*
 * Drives the on-screen presentation of game rewards as a state machine and applies them to the
 * save game, inventory and daily reward. A level reward starts at LevelImmediate and a generic
 * reward at Chest. From there the states run Item, Maps, Consumeable, Resource, Summary, LevelUp,
 * Ability and PreEnd, then return to Idle. Each state drains one part of the reward bundle through
 * its UI panel and moves on once that panel reports Finished. The static ConsumeReward does the
 * actual granting of keys, items, resources, XP and ability points. A request made while a run is
 * active is queued in scheduledRewards, as are reward doubling and daily rewards, and each queued
 * entry starts its own run after the current one ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Zenvelin.Helpers;

namespace Zenvelin.SBR2
{
    public class Rewards : MonoBehaviour
    {
        /// <summary>
        /// Panel for consumables, shown one at a time by the Consumeable state.
        /// </summary>
        public UiRewardsConsumeable UiRewardsConsumeable;
        public UiRewardsMaps UiRewardsMaps;

        /// <summary>
        /// Progress of the optional rewarded ad that doubles rewards from the summary screen: 0 not
        /// started, 1 playing, 2 succeeded, 3 failed or canceled. It is reset to 0 each time the
        /// summary is entered.
        /// </summary>
        protected int summaryDoubleRewardAdState = 0;

        public delegate void OnFinishedDelegate();
        /// <summary>
        /// Raised by tryToEnd once the last queued reward has been shown and the machine is paused.
        /// </summary>
        public OnFinishedDelegate OnFinished;

        public RuntimeDataProvider RuntimeDataProvider;
        public SaveGameProvider SaveGameProvider;
        public Zenvelin.InputSystem.InputMatrixProvider InputMatrixProvider;

        /// <summary>
        /// Set to false when a run starts and to true only when no scheduled rewards remain;
        /// WaitToFinish polls it.
        /// </summary>
        [NonSerialized] public bool Finished;

        public UiRewardsWaitOverlay UiRewardsWaitOverlay;
        public UiRewardsChest UiRewardsChest;
        public UiRewardsLevelImmediate UiRewardsLevelImmediate;
        public UiRewardsItem UiRewardsItem;
        public UiRewardsResource UiRewardsResource;
        public UiRewardsSummary UiRewardsSummary;
        public UiRewardsLevelUp UiRewardsLevelUp;
        public UiRewardsAbilityPoints UiRewardsAbilityPoints;

        /// <summary>
        /// Optional extra panel shown in PreEnd. It is set only by a direct ShowGenericRewards call
        /// and cleared after it has been shown once.
        /// </summary>
        protected UiRewardsExtra uiPreEnd;

        public enum RewardState
        {
            Idle,
            LevelImmediate,
            Chest,
            Item,
            Maps,
            Consumeable,
            Resource,
            Summary,
            LevelUp,
            Ability,
            PreEnd
        }

        public enum PresentAs
        {
            None,
            Chest,
            Gift
        }

        /// <summary>
        /// Holds every parameter of a ShowGenericRewards call so that tryToEnd can replay it later.
        /// There is no slot for an extra PreEnd panel, so a queued reward is replayed without one.
        /// </summary>
        public class ScheduledReward
        {
            public RewardBundle Reward;
            public bool PersistRewards;
            public PresentAs PresentAs;
            public bool PresentEachResource;
            public bool AllowRewardDoublingWithAds;
            public string SummaryTitle;
            public string SummaryText;

            public ScheduledReward(RewardBundle reward, bool persistRewards, PresentAs presentAs, bool presentEachResource, bool allowRewardDoublingWithAds, string summaryTitle = null, string summaryText = null)
            {
                Reward = reward;
                PersistRewards = persistRewards;
                PresentAs = presentAs;
                PresentEachResource = presentEachResource;
                AllowRewardDoublingWithAds = allowRewardDoublingWithAds;
                SummaryTitle = summaryTitle;
                SummaryText = summaryText;
            }
        }

        /// <summary>
        /// Created in Awake. Update drives it every frame, and each state's enter, update and exit
        /// callbacks schedule the next state.
        /// </summary>
        [NonSerialized] public SimpleStateMachine<RewardState, object> stateMachine;

        /// <summary>
        /// FIFO queue of rewards waiting to be presented. tryToEnd takes the first entry each time
        /// a run reaches its end.
        /// </summary>
        protected List<ScheduledReward> scheduledRewards = new List<ScheduledReward>();

        /// <summary>
        /// Exactly one of levelRewards and genericRewards is non-null during a run;
        /// getCurrentReward picks the bundle from whichever is set.
        /// </summary>
        protected LevelReward levelRewards;
        protected RewardBundle genericRewards;
        /// <summary>
        /// Snapshot of the reward taken in chestEnter after it was consumed and before the
        /// presentation states drain it, so the summary can still list everything.
        /// </summary>
        protected RewardBundle consumedRewardsForSummary;
        /// <summary>
        /// Second snapshot from chestEnter. If the summary ad succeeds, tryToEnd queues it again as
        /// a Gift without items, maps or abilities.
        /// </summary>
        protected RewardBundle rewardCopyForDoubleReward;
        protected RepeatingReward repeatingReward;
        /// <summary>
        /// XP values reported by ConsumeReward. They are passed on to the LevelUp state and zeroed
        /// in summaryExit.
        /// </summary>
        protected int playerLevelXpTotalForSummary;
        protected int playerLevelXpGainedForSummary;
        protected bool showDailyRewardInNextSummary;
        protected string titleForSummary;
        protected string textForSummary;
        /// <summary>
        /// Copies of the arguments of the ShowLevelReward or ShowGenericRewards call that started
        /// the current run.
        /// </summary>
        protected bool persistRewards;
        protected PresentAs presentAs;
        protected bool presentEachResource;
        protected bool allowRewardDoublingWithAds;
        /// <summary>
        /// Set in summaryUpdate when the rewarded ad completes successfully; read and reset by
        /// tryToEnd.
        /// </summary>
        protected bool doubleResourceRewards;

        #region Ability
        /// <summary>
        /// ABILITIES
        /// </summary>
        private void abilityEnter(RewardState comingFromState, object[] data)
        {
            // Reset first, so that abilityUpdate waits for this showing to be dismissed and does
            // not react to the previous one.
            UiRewardsAbilityPoints.Finished = false;

            var reward = getCurrentReward();
            if (reward.HasAbilities())
            {
                // Removes one entry from the reward's abilities, so repeated entries into this
                // state work through them one by one.
                var abilities = reward.Abilities.ConsumeOneAbility();

                // Show UiRewardsAbility with current amount.
                UiRewardsAbilityPoints.Show(abilities, SaveGameProvider.SaveGame.GetAbilityData(abilities.Mechanic));
                UiRewardsAbilityPoints.SetActiveAndInput(true);
            }
            else
            {
                // With no abilities left the run moves to PreEnd. Calling Update processes the
                // change right away instead of waiting for the next frame's Update.
                stateMachine.ScheduleStateChange(RewardState.PreEnd);
                stateMachine.Update();
            }
        }

        private void abilityUpdate(int framesInUpdate)
        {
            if (UiRewardsAbilityPoints.Finished)
            {
                if (!getCurrentReward().HasAbilities())
                {
                    // When the snapshot reports more than one ability entry, an ability summary is
                    // shown. The false argument makes summaryEnter take its ShowAbilities branch.
                    // Otherwise the state re-enters itself, finds nothing left and goes on to
                    // PreEnd.
                    if (consumedRewardsForSummary.Abilities.Count() > 1)
                    {
                        stateMachine.ScheduleStateChange(RewardState.Summary, new object[] { false });
                    }
                    else
                    {
                        stateMachine.ScheduleStateChange(RewardState.Ability);
                    }
                }
                else
                {
                    // More abilities remain, so the state re-enters to show the next one.
                    stateMachine.ScheduleStateChange(RewardState.Ability);
                }
            }
        }

        private void abilityExit(RewardState goingToState, object[] data)
        {
            UiRewardsAbilityPoints.SetActiveAndInput(false);
        }
        #endregion

        #region Chest

        /// <summary>
        /// CHEST
        /// </summary>
        protected async void chestEnter(RewardState comingFromState, object[] data)
        {
            // This method is async void, so the state machine does not wait for it. While the key
            // dialogs are awaited, chestUpdate keeps seeing Finished false and the state stays at
            // Chest.
            UiRewardsChest.Finished = false;

            var reward = getCurrentReward();
            if (reward != null)
            {
                UiRewardsWaitOverlay.SetActiveAndInput(true);

                // In premium mode a player who lacks the required keys gets 100 keys first, so the
                // purchase dialogs below are skipped.
                if (!SaveGameProvider.SaveGame.HasResource(Resource.Key, reward.RequiredKeys))
                {
                    if (Config.IsPremium)
                    {
                        SaveGameProvider.SaveGame.AddResource(Resource.Key, 100);
                    }
                }

                // Ends up true when the player still lacks keys, or when ConsumeReward reports the
                // no-key path. It makes the chest panel count as done at once.
                bool forceChestFinished;

                // Not enough keys.
                if (!SaveGameProvider.SaveGame.HasResource(Resource.Key, reward.RequiredKeys))
                {
                    object inputBlocker = new object();
                    // A fresh object serves as the identity of this modal input block, and the
                    // same object is used to pop it again afterwards.
                    InputMatrixProvider.InputMatrix.Push(UiStack.Modal, inputBlocker);

                    var tokenSource = new CancellationTokenSource();
                    CancellationToken ct = tokenSource.Token;
                    try
                    {
                        // The dialog is told the gem price of a single key, converted and rounded
                        // by Config. A true result means the player chose to buy keys with gems.
                        if (await outOfKeysDialog(ct, Config.ConvertResourceRounded(new ResourceAmount(Resource.Key, 1), Resource.Gem)))
                        {
                            if (SaveGameProvider.SaveGame.CanExchangeResource(Resource.Key, reward.RequiredKeys, Resource.Gem))
                            {
                                SaveGameProvider.SaveGame.ExchangeResource(Resource.Key, reward.RequiredKeys, Resource.Gem);
                            }
                            else
                            {
                                // Not enough gems for the exchange: the player is offered gems for
                                // the shortfall, and the exchange is retried only if that dialog
                                // returns true and the gems now suffice.
                                int missingGems = SaveGameProvider.SaveGame.CalcMissingResourceRounded(Resource.Key, reward.RequiredKeys, Resource.Gem);
                                if (await Main.Instance.OutOfGemsDialog(ct, missingGems))
                                {
                                    if (SaveGameProvider.SaveGame.CanExchangeResource(Resource.Key, reward.RequiredKeys, Resource.Gem))
                                    {
                                        SaveGameProvider.SaveGame.ExchangeResource(Resource.Key, reward.RequiredKeys, Resource.Gem);
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        // Canceling in finally signals the token to any dialog task still holding
                        // it, whether the dialogs returned normally or threw.
                        tokenSource.Cancel();
                    }

                    InputMatrixProvider.InputMatrix.Pop(UiStack.Modal, inputBlocker);
                }

                // Checked again after the dialogs, because the player may have bought keys in the
                // meantime. This value is used only when persistRewards is false, since
                // ConsumeReward overwrites it otherwise.
                forceChestFinished = !SaveGameProvider.SaveGame.HasResource(Resource.Key, reward.RequiredKeys);

                if (persistRewards)
                {
                    // Only a level reward with LevelSuccess set may advance the daily reward; a
                    // generic reward always passes false. ConsumeReward also changes the reward in
                    // place: keys are taken, abilities from level-ups are added, and the no-key
                    // path clears items, removes gems and multiplies the rest.
                    ConsumeReward(reward, (isLevelReward() ? levelRewards.LevelSuccess : false),
                        SaveGameProvider.SaveGame, 
                        RuntimeDataProvider.Data.Inventory, 
                        RuntimeDataProvider.Data.DailyReward,
                        out forceChestFinished, // output
                        out showDailyRewardInNextSummary, // out
                        out playerLevelXpGainedForSummary,
                        out playerLevelXpTotalForSummary);
                }

                if (forceChestFinished)
                {
                    // Marks the chest panel finished up front, so chestUpdate can move on to Item
                    // without the player opening the chest.
                    UiRewardsChest.Finished = true;
                }

                if (persistRewards)
                {
                    SaveGameProvider.Persist();
                    SaveGameProvider.Upload("Consume Rewards in chestEnter()");
                }

                // Store for summary and skip if no keys available
                consumedRewardsForSummary = reward.Copy();
                rewardCopyForDoubleReward = reward.Copy();

                UiRewardsWaitOverlay.SetActiveAndInput(false);

                // Continue
                if (presentAs != PresentAs.None)
                {
                    UiRewardsChest.SetActiveAndInput(true);
                    UiRewardsChest.Show(reward, presentAs);
                }
                else
                {
                    stateMachine.ScheduleStateChange(RewardState.Item);
                }

            }
            else
            {
                // Reached when getCurrentReward returns null, which can happen when levelRewards
                // has no Chest bundle.
                throw new Exception("Rewards.chestEnter(): Chest rewards state entered without any reward info!");
            }
        }


        /// <summary>
        /// Consume immediate rewards and give them directly to the player.
        /// </summary>
        public static void ConsumeImmediateReward(LevelReward levelReward, SaveGame saveGame)
        {
            // Only the resources of the immediate part are granted here. Nothing is persisted; the
            // caller decides when to save.
            if (levelReward.ImmediateReward != null)
            {
                foreach (var entry in levelReward.ImmediateReward.Resources)
                {
                    saveGame.AddResource(entry.Key, entry.Value);
                }
            }
        }

        /// <summary>
        /// Consume the given reward and add it to the given saveGame and inventory.
        /// - Resources are added immediately to the save game (no visual presentation).
        /// - Items are only added to the inventory.
        /// - If a chest is given then the chest must have already been removed from the inventory before this method call.
        /// Make sure to call saveGameProvider.Persist() after this method if you want to save the rewards to disk.
        /// </summary>
        public static void ConsumeReward(RewardBundle reward, bool increaseDailyReward, SaveGame saveGame, Inventory inventory, RepeatingReward dailyReward)
        {
            // Overload for callers that need no details; all four outputs are discarded.
            ConsumeReward(reward, increaseDailyReward, saveGame, inventory, dailyReward, out _, out _, out _, out _);
        }

        /// <summary>
        /// Same as ConsumeReward but with more output details.
        /// </summary>
        public static void ConsumeReward(RewardBundle reward, bool increaseDailyReward, SaveGame saveGame, Inventory inventory, RepeatingReward dailyReward, out bool forceChestFinished, out bool showDailyRewardInNextSummary, out int playerLevelXpGained, out int playerLevelXpTotal)
        {
            // Consume reward key.
            if (saveGame.HasResource(Resource.Key, reward.RequiredKeys))
            {
                // Enough keys: the chest's key cost is paid and the reward is granted as
                // configured.
                saveGame.RemoveResource(Resource.Key, reward.RequiredKeys);
                forceChestFinished = false;
            }
            // If no key is available then better keep the rewards for an extra gem price.
            else
            {
                // Remove all items since they are too valuable and might result in the player
                // destroking things and gaining an actual unfair advantage.
                reward.Items.Clear();

                // Gems are removed from the bundle on the no-key path, so this chest grants no
                // gems at all.
                reward.Resources.ConsumeResource(Resource.Gem);

                // This is to force that the player must buy the key.
                // Most of the items will become resources and most of the other reward resources
                // will be boosted so that the price of a gem becomes affordable.
                reward.Resources.Multiply(Config.NoKeyRewardMultiplier);

                // Tells the caller that the chest must not wait for an opening step, because no
                // key was paid.
                forceChestFinished = true;
            }

            // Items
            if (reward.HasItems())
            {
                foreach (var item in reward.Items.Items)
                {
                    inventory.AddNewItem(item);
                }
            }

            // Maps
            if (reward.HasMaps())
            {
                foreach (var item in reward.Maps.Maps)
                {
                    inventory.AddNewItem(item);
                }
            }

            // Consumeables
            if (reward.HasConsumeables())
            {
                foreach (var consumeable in reward.Consumeables.Consumeables)
                {
                    saveGame.AddToConsumeable(consumeable.Mechanic, consumeable.Amount);
                }
            }

            // The player level is measured before and after adding resources. A difference shows
            // whether the XP in this reward caused one or more level-ups.
            int initialPlayerLevel = Config.GetPlayerLevelForXp(saveGame.GetResource(Resource.XP));

            // Resources
            if (reward.HasResources())
            {
                foreach (var entry in reward.Resources.Resources)
                {
                    saveGame.AddResource(entry.Key, entry.Value);
                }
            }

            // Example: if the added XP moves the player from level 3 to level 5, the loop below
            // handles the configs for levels 4 and 5.
            int newPlayerLevel = Config.GetPlayerLevelForXp(saveGame.GetResource(Resource.XP));

            // Repeating reward
            if (increaseDailyReward && Config.IsLevelAbove(saveGame.GetMaxDifficulty(), saveGame.GetMaxRegion(), saveGame.GetMaxLevel(), 1, 2, 1))
            {
                dailyReward.TryToIncreaseProgress();
                showDailyRewardInNextSummary = true;
            }
            else
            {
                showDailyRewardInNextSummary = false;
            }

            // XP for summary
            playerLevelXpGained = reward.Resources.GetResource(Resource.XP);
            playerLevelXpTotal = saveGame.GetResource(Resource.XP);

            // Ability (if we just leveled up add points)
            if (initialPlayerLevel < newPlayerLevel)
            {
                for (int currentLevel = initialPlayerLevel + 1; currentLevel <= newPlayerLevel; currentLevel++)
                {
                    var playerLevelConfig = Config.GetPlayerLevelConfigForLevel(currentLevel);
                    // Levels whose config gives no capability points are skipped.
                    if (playerLevelConfig.CapabilityPoints > 0)
                    {
                        // A config that names a mechanic gets the points added to that mechanic.
                        // Otherwise they go to one ability chosen at random among those not yet at
                        // their max level, and if every ability is maxed the points are dropped
                        // with a warning.
                        if (playerLevelConfig.CapabilityMechanic.HasValue)
                        {
                            reward.Abilities.AddPoints(playerLevelConfig.CapabilityMechanic.Value, playerLevelConfig.CapabilityPoints);
                        }
                        // random
                        else
                        {
                            var notMaxedOut = Config.Abilities
                                .Where((a) => 
                                {
                                    return Config.AreAbilityPointsAtMaxLevel(a.Mechanic, saveGame.GetAbilityPoints(a.Mechanic)) == false;
                                }).ToArray();

                            if (notMaxedOut.Length > 0)
                            {
                                int randomIndex = UnityEngine.Random.Range(0, notMaxedOut.Length);
                                var chosenOne = notMaxedOut[randomIndex];

                                reward.Abilities.AddPoints(chosenOne.Mechanic, playerLevelConfig.CapabilityPoints);
                            }
                            else
                            {
                                Debug.LogWarning("Not more ability points to give. Player has maxed out the ability points.");
                            }
                        }
                    }
                }
            }

            // Actually add points to save game.
            if (reward.HasAbilities())
            {
                // Grants every ability entry in the bundle, including any the reward already had
                // before the level-up points were added.
                foreach (var entry in reward.Abilities.Mechanics)
                {
                    saveGame.AddAbilityPoints(entry.Key, entry.Value);
                }
            }
        }

        protected async Task<bool> outOfKeysDialog(CancellationToken ct, int gemsPerKey)
        {
            return await DialogOutOfKeys.Spawn(ct, gemsPerKey);
        }

        /// <summary>
        /// Polled every frame. It moves on once the chest panel, or chestEnter's forced finish,
        /// reports Finished.
        /// </summary>
        protected void chestUpdate(int framesInUpdate)
        {
            if (UiRewardsChest.Finished)
            {
                stateMachine.ScheduleStateChange(RewardState.Item);
            }
        }

        protected void chestExit(RewardState goingToState, object[] data)
        {
            UiRewardsChest.SetActiveAndInput(false);
        }
        #endregion

        #region Consumeable
        /// <summary>
        /// CONSUMEABLES
        /// </summary>
        protected void consumeableEnter(RewardState comingFromState, object[] data)
        {
            UiRewardsConsumeable.Finished = false;

            var reward = getCurrentReward();
            // Consumables are taken one per entry into this state. consumeableUpdate re-enters the
            // state until none remain, then moves to Resource.
            if (reward.HasConsumeables())
            {
                var consumeable = reward.Consumeables.ConsumeOneConsumeable();
                UiRewardsConsumeable.Show(consumeable.Mechanic, consumeable.Amount);

                UiRewardsConsumeable.SetActiveAndInput(true);
            }
            else
            {
                stateMachine.ScheduleStateChange(RewardState.Resource);
                stateMachine.Update();
            }
        }

        protected void consumeableUpdate(int framesInUpdate)
        {
            if (UiRewardsConsumeable.Finished)
            {
                if (getCurrentReward().HasConsumeables())
                {
                    stateMachine.ScheduleStateChange(RewardState.Consumeable);

                }
                else
                {
                    stateMachine.ScheduleStateChange(RewardState.Resource);
                }
            }
        }

        protected void consumeableExit(RewardState goingToState, object[] data)
        {
            UiRewardsConsumeable.SetActiveAndInput(false);
        }
        #endregion

        #region Item
        /// <summary>
        /// ITEM
        /// </summary>
        protected void itemEnter(RewardState comingFromState, object[] data)
        {
            UiRewardsItem.Finished = false;

            var reward = getCurrentReward();
            if (reward.HasItems())
            {
                // Takes one item out of the live reward. itemUpdate always re-enters this state,
                // and it is this branch that ends the loop once no items remain.
                Item item = reward.Items.ConsumeOneItem();

                UiRewardsItem.Show(item);
                UiRewardsItem.SetActiveAndInput(true);
            }
            else
            {
                // No items left: moves on to Maps at once.
                stateMachine.ScheduleStateChange(RewardState.Maps);
                stateMachine.Update();
            }
        }

        protected void itemUpdate(int framesInUpdate)
        {
            if (UiRewardsItem.Finished)
            {
                // Repeat until all items a gone
                stateMachine.ScheduleStateChange(RewardState.Item);
            }
        }

        protected void itemExit(RewardState goingToState, object[] data)
        {
            UiRewardsItem.SetActiveAndInput(false);
        }
        #endregion

        #region LevelImmediate
        /// <summary>
        /// LEVEL IMMEDIATE
        /// </summary>
        protected void levelImmediateEnter(RewardState comingFromState, object[] data)
        {
            // if there is no immediate reward then we can skip this state
            if (levelRewards.ImmediateReward != null)
            {
                ConsumeImmediateReward(levelRewards, SaveGameProvider.SaveGame);

                // UiRewardsLevelImmediate is responsible for showing the amounts AND playing tallys etc.
                UiRewardsLevelImmediate.Finished = false;
                UiRewardsLevelImmediate.SetActiveAndInput(true);
                UiRewardsLevelImmediate.Show(levelRewards.ImmediateReward);
            }
            else
            {
                // Nothing to show: marking the panel finished lets levelImmediateUpdate move on to
                // Chest on the next update.
                UiRewardsLevelImmediate.Finished = true;
            }
        }

        protected void levelImmediateUpdate(int framesInUpdate)
        {
            if (UiRewardsLevelImmediate.Finished)
            {
                stateMachine.ScheduleStateChange(RewardState.Chest);
            }
        }

        protected void levelImmediateExit(RewardState goingToState, object[] data)
        {
            UiRewardsLevelImmediate.SetActiveAndInput(false);
        }
        #endregion


        #region LevelUp
        private void levelUpEnter(RewardState comingFromState, object[] data)
        {
            // Arguments from the Summary state, in order XP gained then XP total; note that
            // IsPlayerLevelUp takes them in the reverse order.
            int playerLevelXPGainedForLevel = (int)data[0];
            int playerLevelXPtotalForLevel = (int)data[1];

            bool playerLeveledUp = Config.IsPlayerLevelUp(playerLevelXPtotalForLevel, playerLevelXPGainedForLevel);

            UiRewardsLevelUp.Finished = false;

            if (playerLeveledUp)
            {
                UiRewardsLevelUp.SetActiveAndInput(true);

                // The panel is given the live reward, which by this point the earlier states have
                // already drained of items, maps, consumables and resources.
                var reward = getCurrentReward();
                UiRewardsLevelUp.Show(reward, playerLeveledUp, playerLevelXPGainedForLevel, playerLevelXPtotalForLevel);
            }
            else
            {
                // No level-up: continues at once with ability presentation.
                stateMachine.ScheduleStateChange(RewardState.Ability);
                stateMachine.Update();
            }
        }

        private void levelUpUpdate(int framesInUpdate)
        {
            if (UiRewardsLevelUp.Finished)
            {
                stateMachine.ScheduleStateChange(RewardState.Ability);
            }
        }

        private void levelUpExit(RewardState goingToState, object[] data)
        {
            UiRewardsLevelUp.SetActiveAndInput(false);
        }
        #endregion

        #region Maps
        /// <summary>
        /// MAP
        /// </summary>
        protected void mapsEnter(RewardState comingFromState, object[] data)
        {
            UiRewardsMaps.Finished = false;

            var reward = getCurrentReward();
            if (reward.HasMaps())
            {
                // All maps are taken out in one call and shown together in a single panel, unlike
                // items, which are shown one at a time.
                List<Item> maps = reward.Maps.ConsumeAllMaps();

                UiRewardsMaps.Show(maps);
                UiRewardsMaps.SetActiveAndInput(true);
            }
            else
            {
                stateMachine.ScheduleStateChange(RewardState.Consumeable);
                stateMachine.Update();
            }
        }

        protected void mapsUpdate(int framesInUpdate)
        {
            if (UiRewardsMaps.Finished)
            {
                stateMachine.ScheduleStateChange(RewardState.Consumeable);
            }
        }

        protected void mapsExit(RewardState goingToState, object[] data)
        {
            UiRewardsMaps.SetActiveAndInput(false);
        }
        #endregion



        #region PreEnd
        private void preEndEnter(RewardState comingFromState, object[] data)
        {
            // On the first pass the extra panel, if any, is shown. After it finishes, preEndUpdate
            // clears uiPreEnd and re-enters Ability. With no abilities left that leads back here,
            // and this time the run ends through tryToEnd.
            if (uiPreEnd != null)
            {
                uiPreEnd.Show(getCurrentReward());
            }
            else
            {
                tryToEnd();
            }
        }

        private void preEndUpdate(int framesInUpdate)
        {
            // Only reached while uiPreEnd is set, because the null case leaves this state through
            // tryToEnd.
            if (uiPreEnd.Finished)
            {
                uiPreEnd.Hide();
                uiPreEnd = null;
                stateMachine.ScheduleStateChange(RewardState.Ability);
            }
        }

        private void preEndExit(RewardState goingToState, object[] data)
        {
            // intentionally left blank
        }
        #endregion

        /// <summary>
        /// Similar to preEnd but happens after all other states.
        /// </summary>
        private void tryToEnd()
        {
            // Returning to Idle first matters: ShowGenericRewards, called below for the next
            // queued reward, would otherwise queue that reward again instead of starting it.
            stateMachine.ScheduleStateChange(RewardState.Idle);
            stateMachine.Update();

            // Double reward
            if (doubleResourceRewards)
            {
                rewardCopyForDoubleReward.Items.Clear();
                rewardCopyForDoubleReward.Maps.Clear();
                rewardCopyForDoubleReward.Abilities.Clear();
                // duplicate rewards without items
                scheduledRewards.Add(new ScheduledReward(rewardCopyForDoubleReward, persistRewards: true, presentAs: PresentAs.Gift, presentEachResource: true, allowRewardDoublingWithAds: false));
                doubleResourceRewards = false;
                rewardCopyForDoubleReward = null;
            }

            // schedule daily reward (must be added to scheduledRewards, since it was not known at time of level
            RepeatingReward dailyReward = RuntimeDataProvider.Data.DailyReward;
            // A daily reward that becomes unlockable during this run is unlocked now and queued
            // behind any doubled reward.
            if (dailyReward != null)
            {
                if (dailyReward.CanBeUnlocked())
                {
                    dailyReward.Unlock();
                    scheduledRewards.Add(new ScheduledReward(CalcDailyReward(SaveGameProvider.SaveGame), persistRewards: true, presentAs: PresentAs.Gift, presentEachResource: true, allowRewardDoublingWithAds: false));
                }
            }

            // Show scheduled rewards
            if (scheduledRewards.Count > 0)
            {
                // Starts the oldest queued reward; any rewards left stay queued until later runs
                // end.
                var scheduledReward = scheduledRewards[0];
                scheduledRewards.RemoveFirst();

                var reward = scheduledReward.Reward;
                var persistRewards = scheduledReward.PersistRewards;
                var presentAs = scheduledReward.PresentAs;
                var presentEachResource = scheduledReward.PresentEachResource;
                var allowRewardDoublingWithAds = scheduledReward.AllowRewardDoublingWithAds;
                ShowGenericRewards(reward, persistRewards, presentAs, presentEachResource, scheduledReward.SummaryTitle, scheduledReward.SummaryText, null, allowRewardDoublingWithAds);
            }
            else
            {
                // Nothing more to show: the machine is paused, Finished is set and listeners are
                // notified.
                stateMachine.IsPaused = true;
                Finished = true;

                if (OnFinished != null)
                {
                    OnFinished();
                }
            }
        }


        #region Resource
        /// <summary>
        /// RESOURCE
        /// </summary>
        protected void resourceEnter(RewardState comingFromState, object[] data)
        {
            UiRewardsResource.Finished = false;

            var reward = getCurrentReward();

            // Computed from the save game's XP, which already includes this reward's XP when it
            // was persisted in chestEnter. A level-up suppresses one-by-one resource display, so
            // the summary and LevelUp states cover it instead.
            bool playerLeveledUpWithReward = Config.IsPlayerLevelUp(SaveGameProvider.SaveGame.GetResource(Resource.XP), reward.Resources.GetResource(Resource.XP));

            // Gems are always shown on their own panel first, whatever presentEachResource says.
            if (reward.HasResource(Resource.Gem))
            {
                var gems = reward.Resources.ConsumeResource(Resource.Gem);
                UiRewardsResource.Show(Resource.Gem, gems);
                UiRewardsResource.SetActiveAndInput(true);
            }
            else if (
                // if present each resource
                (!playerLeveledUpWithReward && presentEachResource && reward.HasResources()) 
                ||
                // if no summary will be shown, then present each resource
                (!playerLeveledUpWithReward && titleForSummary == null && textForSummary == null 
                    && !consumedRewardsForSummary.HasItems() 
                    && !consumedRewardsForSummary.HasAbilities()
                    && reward.HasResources())
                )
            {
                ResourceAmount amount = reward.Resources.ConsumeOneResource();
                UiRewardsResource.Show(amount.Resource, amount.Amount);
                UiRewardsResource.SetActiveAndInput(true);
            }
            else
            {
                // All remaining resources are dropped from the live bundle because the summary,
                // built from the snapshot, lists them instead.
                reward.Resources.Clear();
                stateMachine.ScheduleStateChange(RewardState.Summary, new object[] { true });
                stateMachine.Update();
            }
        }

        protected void resourceUpdate(int framesInUpdate)
        {
            if (UiRewardsResource.Finished)
            {
                // Only presentEachResource loops back. Without it, after one gem or
                // single-resource panel the run goes to the summary even if resources remain in
                // the live bundle.
                if (presentEachResource && getCurrentReward().HasResources())
                {
                    // multiple resources -> repeat
                    stateMachine.ScheduleStateChange(RewardState.Resource);
                }
                else
                {
                    bool forceOpenSummarPage = true;
                    stateMachine.ScheduleStateChange(RewardState.Summary, new object[] { forceOpenSummarPage });
                }
            }
        }

        protected void resourceExit(RewardState goingToState, object[] data)
        {
            UiRewardsResource.SetActiveAndInput(false);
        }
        #endregion

        #region Summary
        /// <summary>
        /// SUMMARY
        /// </summary>
        protected void summaryEnter(RewardState comingFromState, object[] data)
        {
            // UiRewardsSummary is responsible for showing the amounts AND playing tallys etc.
            bool showEvenIfOnlyOneReward = (bool)data[0];
                
            UiRewardsSummary.Finished = false;
            UiRewardsSummary.Double = false;
            summaryDoubleRewardAdState = 0;

            // Items
            if (showEvenIfOnlyOneReward)
            {
                if (consumedRewardsForSummary.HasItems()
                    || consumedRewardsForSummary.HasResources()
                    )
                {
                    // Show when there is more than 1 reward to show or if custom text or title is set.
                    if (consumedRewardsForSummary.Count() > 1 
                        || titleForSummary != null
                        || textForSummary != null)
                    {
                        UiRewardsSummary.SetActiveAndInput(true);

                        // The daily reward is shown at most once: the flag is cleared here and
                        // again in summaryExit.
                        RepeatingReward dailyReward = showDailyRewardInNextSummary ? RuntimeDataProvider.Data.DailyReward : null;
                        showDailyRewardInNextSummary = false;

                        UiRewardsSummary.ShowItemsResourcesAndXp(consumedRewardsForSummary, dailyReward, playerLevelXpGainedForSummary, playerLevelXpTotalForSummary, titleForSummary, textForSummary, 
                            allowButton: allowRewardDoublingWithAds && AdMediator.Instance.IsRewardedAdAvailable());

                        // Title and text are cleared so that a later ability summary in the same
                        // run does not repeat them.
                        titleForSummary = null;
                        textForSummary = null;

                        return;
                    }
                }

                // Here the XP fields still hold the values from chestEnter. After a summary has
                // been shown, summaryExit zeroes them, so the LevelUp that follows an ability
                // summary receives zeros.
                stateMachine.ScheduleStateChange(RewardState.LevelUp, new object[] { playerLevelXpGainedForSummary, playerLevelXpTotalForSummary });
                stateMachine.Update();
            }
            else
            {
                UiRewardsSummary.SetActiveAndInput(true);
                UiRewardsSummary.ShowAbilities(consumedRewardsForSummary);
            }
        }

        protected void summaryUpdate(int obj)
        {
            if (UiRewardsSummary.Finished)
            {
                if (UiRewardsSummary.Double)
                {
                    // on enter
                    if (summaryDoubleRewardAdState == 0)
                    {
                        AdMediator.Instance.OnError += summaryOnAdError;
                        AdMediator.Instance.OnRewardedAdCanceled += summaryOnRewardedAdCanceled;
                        AdMediator.Instance.OnRewardedAdFinishedSuccessfully += summaryOnRewardedAdFinishedSuccessfully;

                        // The resource and amount passed to ShowRewardedVideo do not affect the
                        // doubling; only the outcome callbacks matter here.
                        AdMediator.Instance.ShowRewardedVideo(Resource.Gem, 1);
                        summaryDoubleRewardAdState = 1;
                    }
                    // on exit
                    else if (summaryDoubleRewardAdState > 1) // 0 = init, 1 = playing, 2 = success, 3 = failed
                    {
                        AdMediator.Instance.OnError -= summaryOnAdError;
                        AdMediator.Instance.OnRewardedAdCanceled -= summaryOnRewardedAdCanceled;
                        AdMediator.Instance.OnRewardedAdFinishedSuccessfully -= summaryOnRewardedAdFinishedSuccessfully;

                        if (summaryDoubleRewardAdState == 2)
                        {
                            doubleResourceRewards = true;
                        }
                        else
                        {
                            doubleResourceRewards = false;
                        }
                    }
                }

                // The run continues when no doubling was requested, or once the ad has a final
                // outcome.
                if (!UiRewardsSummary.Double || summaryDoubleRewardAdState > 1)
                {
                    stateMachine.ScheduleStateChange(RewardState.LevelUp, new object[] { playerLevelXpGainedForSummary, playerLevelXpTotalForSummary });
                    stateMachine.Update();
                }
            }
        }

        protected void summaryExit(RewardState goingToState, object[] data)
        {
            // Zeroed on exit, so values from this reward cannot carry into a later summary or
            // LevelUp.
            playerLevelXpGainedForSummary = 0;
            playerLevelXpTotalForSummary = 0;
            showDailyRewardInNextSummary = false;
            UiRewardsSummary.SetActiveAndInput(false);
        }

        /// <summary>
        /// Errors and cancellations are treated alike: state 3 leaves doubleResourceRewards false.
        /// </summary>
        protected void summaryOnAdError(string error)
        {
            summaryDoubleRewardAdState = 3;
        }

        protected void summaryOnRewardedAdCanceled(Resource rewardType, int amount, int adId)
        {
            summaryDoubleRewardAdState = 3;
        }

        protected void summaryOnRewardedAdFinishedSuccessfully(Resource rewardType, int amount, int adId)
        {
            summaryDoubleRewardAdState = 2;
        }
        #endregion

        protected void Awake()
        {
            // The state list is fixed here. Idle has no callbacks, and the machine starts in Idle,
            // waiting for ShowLevelReward or ShowGenericRewards.
            stateMachine = new SimpleStateMachine<RewardState, object>(nameof(Rewards));
            // Every state change is logged through the state machine.
            stateMachine.DebugLogStateChanges = true;
            stateMachine.AddState(RewardState.Idle);
            stateMachine.AddState(RewardState.LevelImmediate, levelImmediateEnter, levelImmediateUpdate, levelImmediateExit);
            stateMachine.AddState(RewardState.Chest, chestEnter, chestUpdate, chestExit);
            stateMachine.AddState(RewardState.Item, itemEnter, itemUpdate, itemExit);
            stateMachine.AddState(RewardState.Maps, mapsEnter, mapsUpdate, mapsExit);
            stateMachine.AddState(RewardState.Consumeable, consumeableEnter, consumeableUpdate, consumeableExit);
            stateMachine.AddState(RewardState.Resource, resourceEnter, resourceUpdate, resourceExit);
            stateMachine.AddState(RewardState.Summary, summaryEnter, summaryUpdate, summaryExit);
            stateMachine.AddState(RewardState.LevelUp, levelUpEnter, levelUpUpdate, levelUpExit);
            stateMachine.AddState(RewardState.Ability, abilityEnter, abilityUpdate, abilityExit);
            stateMachine.AddState(RewardState.PreEnd, preEndEnter, preEndUpdate, preEndExit);

            stateMachine.ChangeImmediately(RewardState.Idle);
        }

        protected void Update()
        {
            // Guards against frames that run before Awake has created the machine.
            if (stateMachine != null)
            {
                stateMachine.Update();
            }
        }

        protected RewardBundle getCurrentReward()
        {
            // Level rewards take precedence; each Show method nulls the other source, so only one
            // is set during a run.
            if (levelRewards != null)
            {
                return levelRewards.Chest;
            }
            else if (genericRewards != null)
            {
                return genericRewards;
            }
            // Thrown when a state runs outside a started run, meaning neither Show method has set
            // a source.
            throw new Exception("Rewards.getCurrentReward(): Neither level nor generic reward found!");
        }

        protected bool isLevelReward()
        {
            return levelRewards != null;
        }

        protected bool isGenericReward()
        {
            return genericRewards != null;
        }

        public void ShowLevelReward(LevelReward levelReward, bool persistRewards, PresentAs presentAs, bool presentEachResource = false, string summaryTitle = null, string summaryText = null, bool allowRewardDoublingWithAds = false)
        {
            // Unlike ShowGenericRewards, this method refuses to queue a request and throws when a
            // run is active.
            if (stateMachine.State != RewardState.Idle)
            {
                throw new Exception($"Rewards.ShowLevelRewards(): The current state should be 'Idle' but it is '{stateMachine.State}', therefore we can not start giving rewards.");
            }

            Finished = false;
            this.persistRewards = persistRewards;
            this.presentAs = presentAs;
            this.presentEachResource = presentEachResource;
            this.allowRewardDoublingWithAds = allowRewardDoublingWithAds;
            // The snapshot is cleared; chestEnter sets it again before any state reads it.
            consumedRewardsForSummary = null;

            levelRewards = levelReward;
            genericRewards = null;

            titleForSummary = summaryTitle;
            textForSummary = summaryText;

            doubleResourceRewards = false;

            stateMachine.IsPaused = false;
            // Starts at LevelImmediate so the immediate part is granted and shown before the
            // chest.
            stateMachine.ScheduleStateChange(RewardState.LevelImmediate);
        }

        /// <summary>
        /// Grants the immediate part and the chest with no UI and with no checks on state. Daily
        /// progress advances only for a successful level, and the result is persisted and uploaded
        /// at once.
        /// </summary>
        public void ConsumeLevelRewardsWithoutShowing(LevelReward levelReward)
        {
            Rewards.ConsumeImmediateReward(levelReward, SaveGameProvider.SaveGame);
            Rewards.ConsumeReward(levelReward.Chest, levelReward.LevelSuccess, SaveGameProvider.SaveGame, RuntimeDataProvider.Data.Inventory, RuntimeDataProvider.Data.DailyReward);

            SaveGameProvider.Persist();
            SaveGameProvider.Upload("Consume Level Reward without showing.");
        }

        /// <summary>
        /// Present the given reward to the player.
        /// - If another reward is still being presented then the new rewards will be scheduled and presented later.
        ///   The paramters of this method will be stored in such a case and restored later.
        /// - When the rewards are persised or presented with a given timer additional rewards might spawn additional rewards (like the daily rewards).
        /// - Those newly spawned rewards will also be scheduled and later.
        /// </summary>
        /// <param name="rewards"></param>
        /// <param name="persistRewards"></param>
        /// <param name="presentAs"></param>
        /// <param name="presentEachResource"></param>
        /// <param name="summaryTitle"></param>
        /// <param name="summaryText"></param>
        /// <param name="extraUiPreEnd"></param>
        /// <param name="allowRewardDoublingWithAds"></param>
        public void ShowGenericRewards(RewardBundle rewards, bool persistRewards, PresentAs presentAs, bool presentEachResource = false, string summaryTitle = null, string summaryText = null, UiRewardsExtra extraUiPreEnd = null, bool allowRewardDoublingWithAds = false)
        {
            if (stateMachine.State != RewardState.Idle)
            {
                // A run is active, so the request is queued with all its parameters and started by
                // tryToEnd after the current run.
                Debug.LogWarning($"Rewards.ShowGenericRewards(): The current state should be 'Idle' but it is '{stateMachine.State}', therefore we can not start giving rewards.");
                scheduledRewards.Add(new ScheduledReward(rewards, persistRewards, presentAs, presentEachResource, allowRewardDoublingWithAds, summaryTitle, summaryText));
                return;
            }

            Finished = false;
            this.persistRewards = persistRewards;
            this.presentAs = presentAs;
            this.presentEachResource = presentEachResource;
            this.allowRewardDoublingWithAds = allowRewardDoublingWithAds;
            consumedRewardsForSummary = null;

            levelRewards = null;
            genericRewards = rewards;

            titleForSummary = summaryTitle;
            textForSummary = summaryText;

            // Only set here, so only a generic reward started directly, not a queued one, can have
            // an extra PreEnd panel.
            uiPreEnd = extraUiPreEnd;

            doubleResourceRewards = false;

            stateMachine.IsPaused = false;
            // Generic rewards skip LevelImmediate and begin with the chest step.
            stateMachine.ScheduleStateChange(RewardState.Chest);
        }

        /// <summary>
        /// Wait until all rewards (including scheduled ones) have been consumed and the reward sequence is Finished.
        /// </summary>
        public async Task WaitToFinish(CancellationToken ct)
        {
            // Checks once per frame. Cancellation ends the wait quietly without throwing, so
            // callers must check Finished or the token themselves.
            while (Finished == false && ct.IsCancellationRequested == false)
            {
                await Awaiters.NextFrame;
            }
        }

        /// <summary>
        /// Generate a new reward for the given race results.
        /// </summary>
        public static LevelReward CalcRewardForLevel(RaceResult raceResult)
        {
            // The reward configuration is looked up by the level's difficulty, region and level,
            // and a missing entry is an error.
            var rewardPath = Config.GetReward(raceResult.LevelConfig.Difficulty, raceResult.LevelConfig.Region, raceResult.LevelConfig.Level);

            if (rewardPath == null)
            {
                throw new Exception($"Rewards.CalcRewardForLevel(): no reward config found for: {raceResult.LevelConfig}");
            }

            if (raceResult.Success)
            {
                MapReward mapReward = null;
                ItemReward itemReward = null;

                // Items
                int itemsCount = rewardPath.Items;

                // Item creation gets a discount flag whenever this was not the first successful
                // race of the level. Created items are then split: maps go to a MapReward,
                // everything else to an ItemReward, and each is created only if needed.
                List<Item> items = ItemFactory.Instance.CreateItems(raceResult.LevelConfig, itemsCount, true, null, applyDiscount: !raceResult.FirstRaceSuccess);
                if (items != null && items.Count > 0)
                {
                    foreach (var item in items)
                    {
                        // Maps
                        if (item.Mechanic == Mechanic.Map)
                        {
                            if (mapReward == null)
                                mapReward = new MapReward();
                            mapReward.AddMap(item);
                        }
                        // Normal items
                        else
                        {
                            if (itemReward == null)
                                itemReward = new ItemReward();
                            itemReward.AddItem(item);
                        }
                    }
                }

                // Resources
                int shardsVariance = UtilsGame.ApplyVariance(rewardPath.Shards, Config.ShardRewardVariance);
                int gems = Zenvelin.Helpers.Utils.RandomResult(rewardPath.GemLikelyhood) ? rewardPath.Gems : 0;

                if (Config.IsPremium)
                {
                    // remove gems (since the player already bought himself out and should get no more gems)
                    gems = 0;
                }

                // On success, 5 percent of XP, coins and shards, floored, is paid immediately, and
                // the chest gets exactly the remainder. Example: 1000 XP gives 50 immediate and
                // 950 in the chest.
                float immediateMultiplayer = 0.05f;

                var immediateResources = new ResourceBundle(
                    Mathf.FloorToInt(rewardPath.XP * immediateMultiplayer),
                    Mathf.FloorToInt(rewardPath.Coins * immediateMultiplayer),
                    Mathf.FloorToInt(shardsVariance * immediateMultiplayer),
                    0, 0, 0, 0);

                // Gems, tokens, chips and keys go only into the chest part; none of them is paid
                // immediately.
                var resources = new ResourceBundle(
                    rewardPath.XP - immediateResources.GetResource(Resource.XP),                    // xp
                    rewardPath.Coins - immediateResources.GetResource(Resource.Coin),               // coins
                    shardsVariance - immediateResources.GetResource(Resource.Shard),                // shards
                    gems,                                                                           // gems
                    rewardPath.Tokens,                                                              // tokens
                    rewardPath.Chips,                                                               // chips
                    rewardPath.Keys                                                                 // keys
                );

                return new LevelReward(immediateResources, new RewardBundle(itemReward, null, resources, mapReward), raceResult.Success);
            }
            else
            {
                int shardsVariance = UtilsGame.ApplyVariance(rewardPath.Shards, Config.ShardRewardVariance);

                // A failed race pays roughly 3 percent immediately (floored) and about 7 percent
                // in the chest (rounded), with no items, gems, tokens, chips or keys. Example:
                // 1000 XP gives 70 XP in the chest.
                float immediateMultiplayer = 0.03f;

                var immediateResources = new ResourceBundle(
                    Mathf.FloorToInt(rewardPath.XP * immediateMultiplayer),
                    Mathf.FloorToInt(rewardPath.Coins * immediateMultiplayer),
                    Mathf.FloorToInt(shardsVariance * immediateMultiplayer),
                    0, 0, 0, 0);

                float multiplayer = 0.07f;
                var resources = new ResourceBundle(
                    Mathf.RoundToInt(rewardPath.XP * multiplayer),
                    Mathf.RoundToInt(rewardPath.Coins * multiplayer),
                    Mathf.RoundToInt(shardsVariance * multiplayer),
                    0, 0, 0, 0);

                return new LevelReward(immediateResources, new RewardBundle(null, null, resources, 0), raceResult.Success);
            }
        }

        public static RewardBundle CalcDailyReward(SaveGame saveGame)
        {
            // The daily reward is based on the closest default level config to the player's
            // furthest progress. A missing config is an error.
            LevelConfig levelConfig = Config.GetClosestLevelConfig(saveGame.GetMaxDifficulty(), saveGame.GetMaxRegion(), saveGame.GetMaxLevel(), LevelType.Default, 10);
            if (levelConfig == null)
            {
                throw new Exception($"Rewards.CalcDailyReward(): no level config found for: {saveGame.GetMaxDifficulty()}, {saveGame.GetMaxRegion()}, {saveGame.GetMaxLevel()}");
            }

            ItemReward itemReward = null;

            // Items
            List<Item> items = ItemFactory.Instance.CreateItems(levelConfig, 1, true, ItemQuality.Epic);
            if (items != null && items.Count > 0)
            {
                itemReward = new ItemReward(items);
            }

            return new RewardBundle(itemReward, null, null, 0);
        }

    }
}
