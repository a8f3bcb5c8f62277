#pragma warning disable 4014

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using System.Collections;

using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using Zenvelin.Helpers;
using Zenvelin.Helpers.SelectionHelper;
using Zenvelin.InputSystem;
using Zenvelin.SBR2.server;
using DarkTonic.MasterAudio;

using I2.Loc;
using Zenvelin.Helpers.Control;
using DG.Tweening;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Singleton reached through Instance by looking up the object tagged "main". It holds the
    /// inspector-assigned providers and UI references that Init and every handler below share.
    /// </summary>
    public class Main : MonoBehaviour
    {
        /// <summary>
        /// Static text built up while Init runs. Init resets it to "Init Start" before anything
        /// else. HandleException appends it to the stack trace of any exception whose trace
        /// mentions Main.Init.
        /// </summary>
        public static string InitLog;

        /// <summary>
        /// Marked NonSerialized, so Unity does not store it with the scene. This class only ever
        /// appends to it, through AddToSaveGameUploadLog.
        /// </summary>
        [NonSerialized] public string SaveGameUploadLog = "";

        /// <summary>
        /// Providers wired in the inspector. Their contents (user anchor, savegame, runtime data,
        /// input matrix, competition, recording libraries) are read, replaced and saved throughout
        /// Init and the handlers.
        /// </summary>
        public UserAnchorProvider UserAnchorProvider;
        public SaveGameProvider SaveGameProvider;
        public RuntimeDataProvider RuntimeDataProvider;
        public InputMatrixProvider InputMatrixProvider;
        public CompetitionProvider CompetitionProvider;
        public RecordingLibrariesProvider RecordingLibrariesProvider;

        /// <summary>
        /// Shows the init progress text. Init failures, onLevelStartRequested and HandleException
        /// also write persistent error text to it.
        /// </summary>
        public CanvasLoadingScreen LoadingScreen;
        /// <summary>
        /// Turned off by Init once the Menu scene is loaded, because the game controller brings its
        /// own camera.
        /// </summary>
        public Camera Camera;
        /// <summary>
        /// Shown or hidden by Update every frame, together with the build info, according to
        /// RuntimeData.ShowInGameHUDs.
        /// </summary>
        public UiFps UiFps;
        public UiBuildInfo UiBuildInfoAlwaysVisible;
        /// <summary>
        /// Shown by OnShowSyncResult, which OnSaveGameUploadComplete calls after each savegame
        /// upload.
        /// </summary>
        public UiSyncResult UiSyncResult;

        /// <summary>
        /// Assigned by Init from the additively loaded scenes. Each is null until its scene has
        /// finished loading.
        /// </summary>
        protected Game game;
        protected Menu menu;

        /// <summary>
        /// Non-null only while the key recharge coroutine runs. StartCheckKeyRechargeLoop and
        /// StopCheckKeyRechargeLoop check it so that at most one loop runs at a time.
        /// </summary>
        protected Coroutine checkKeyRechargeCoroutine = null;

        public Menu Menu { get { return menu; } }

        /// <summary>
        /// Built in Init from the savegame's refreshing shop data. SwitchToMenu hands its
        /// RefreshingShop to the timestamp check on every return to the menu.
        /// </summary>
        protected Shop shop;

        /// <summary>
        /// Cache behind the Instance property. It is filled on the first access.
        /// </summary>
        private static Main instance;

        #region Savegame Failed Messages

        /// <summary>
        /// Called from loadUserData in two cases: with offline true and a null request when no
        /// server is reachable, and with offline false and the failed request when the server
        /// reports an outdated game version.
        /// </summary>
        protected async Task<bool> savegameFailed(CancellationToken ct, bool offline, SaveGameGetRequest request)
        {
            return await DialogSaveGameFailed.Spawn(ct, offline, request);
        }

        /// <summary>
        /// Keeps respawning the demo intro dialog until it returns true, storing each answer in the
        /// savegame. Once the flag is set, later boots skip the loop entirely and return true at
        /// once.
        /// </summary>
        protected async Task<bool> demoStartMessageRead(CancellationToken ct)
        {
            while(!SaveGameProvider.SaveGame.IntroMessageRead)
            {
                var result = await DialogDemoStart.Spawn(ct);
                SaveGameProvider.SaveGame.IntroMessageRead = result;
            }
            return SaveGameProvider.SaveGame.IntroMessageRead;
        }

        /// <summary>
        /// An optional delay runs before the dialog opens: a delay of 0 or less skips the wait, and
        /// the callers here pass 0.1 seconds. The token source is cancelled in finally, so anything
        /// still tied to its token is stopped once the dialog returns or throws.
        /// </summary>
        public async Task<bool> DemoEndMessageDialog(float delay)
        {
            var tokenSource = new CancellationTokenSource();
            var ct = tokenSource.Token;

            try
            {
                if(delay > 0)
                {
                    await Awaiters.Seconds(delay);
                }
                var result = await DialogDemoEnd.Spawn(ct);
                return result;
            }
            finally
            {
                tokenSource.Cancel();
            }
        }

        /// <summary>
        /// Loops until the terms are accepted. Each refusal first shows the dialog saying
        /// acceptance is required, then asks again, so the method only returns once the stored flag
        /// is true.
        /// </summary>
        protected async Task<bool> termsOfServiceAccepted(CancellationToken ct)
        {
            while (!SaveGameProvider.SaveGame.TermsOfServiceAccepted)
            {
                var result = await DialogTermsOfService.Spawn(ct);
                SaveGameProvider.SaveGame.TermsOfServiceAccepted = result;

                if (!SaveGameProvider.SaveGame.TermsOfServiceAccepted)
                {
                    await DialogTermsOfServiceRequired.Spawn(ct);
                }
            }
            return SaveGameProvider.SaveGame.TermsOfServiceAccepted;
        }

        /// <summary>
        /// Reopens the name dialog for as long as it yields null or an empty string. The returned
        /// name is therefore never empty.
        /// </summary>
        protected async Task<string> chooseName(CancellationToken ct)
        {
            string result = null;
            while (string.IsNullOrEmpty(result))
            {
                result = await DialogChooseName.Spawn(ct);
            }
            return result;
        }

        /// <summary>
        /// On success, the name returned by the server is stored (it may differ from the one
        /// requested) and NameSynced is set. On failure, both keep their old values. Because Init
        /// clears NameSynced before calling this, a failed sync leaves it false and the sync is
        /// tried again on the next boot.
        /// </summary>
        protected async Task<string> syncNameWithServer(CancellationToken ct, string newName)
        {
            var nameSetData = await setPlayerNameOnServer(ct, UserAnchorProvider.UserAnchor.UniqueId, UserAnchorProvider.UserAnchor.PlayerKey, newName);
            if(nameSetData != null)
            {
                SaveGameProvider.SaveGame.Name = nameSetData.name;
                SaveGameProvider.SaveGame.NameSynced = true;
            }
            return SaveGameProvider.SaveGame.Name;
        }

        protected async Task<bool> tutorialCompletedMessage(CancellationToken ct)
        {
            return await DialogTutorialCompleted.Spawn(ct);
        }

        /// <summary>
        /// These public wrappers give other code a single place on Main to open dialogs. Each one
        /// passes the token through and returns whatever bool the dialog's Spawn yields.
        /// </summary>
        public async Task<bool> OutOfGemsDialog(CancellationToken ct, int missingGems)
        {
            return await DialogOutOfGems.Spawn(ct, missingGems);
        }

        public async Task<bool> OutOfResourcesDialog(CancellationToken ct, ResourceBundle requiredResources, DialogOutOfResources.Reason reason)
        {
            return await DialogOutOfResources.Spawn(ct, requiredResources, reason);
        }

        public async Task<bool> UnlockSlotDialog(CancellationToken ct, SlotCategory slotCategory)
        {
            return await DialogUnlockSlot.Spawn(ct, slotCategory);
        }

        /// <summary>
        /// Unlike the other wrappers, this one also passes SaveGameProvider into the dialog.
        /// refreshShop defaults to false.
        /// </summary>
        public async Task<bool> ShopConfirmDialog(CancellationToken ct, ResourceAmount cost, ResourceAmount? resource, RefreshingShopItem itemInShop, RefreshingShopMapPack mapPack, Mechanic? consumeable, bool refreshShop = false)
        {
            return await DialogShopConfirm.Spawn(ct, SaveGameProvider, cost, resource, itemInShop, mapPack, consumeable, refreshShop);
        }

        public async Task<bool> TutorialBoosterIntroDialog(CancellationToken ct)
        {
            return await DialogTutorialBoosterIntro.Spawn(ct);
        }

        public async Task<bool> TutorialMapIntroDialog(CancellationToken ct)
        {
            return await DialogTutorialMapIntro.Spawn(ct);
        }

        /// <summary>
        /// async void, so callers fire it and cannot await it. The dialog's result is discarded,
        /// and the local token is cancelled once the dialog finishes.
        /// </summary>
        public async void ShowChangeLanguageDialog()
        {
            var tokenSource = new CancellationTokenSource();
            var ct = tokenSource.Token;

            try
            {
                _ = await DialogChangeLanguage.Spawn(ct);
            }
            finally
            {
                tokenSource.Cancel();
            }
        }

        #endregion

        #region Switch between the game and the menu

        /// <summary>
        /// resumeRace picks the animated menu transition (run as a coroutine) or the immediate one.
        /// game.SwitchToGame is called right away in both cases, so in the animated case the game
        /// switches while the menu animation is still running.
        /// </summary>
        private void SwitchToGame(bool resumeRace)
        {
            if (resumeRace)
            {
                StartCoroutine(menu.SwitchToGameAnimated());
            }
            else
            {
                menu.SwitchToGameImmediately();
            }

            game.SwitchToGame(resumeRace);
        }

        /// <summary>
        /// The animation is used only when a level is loaded, because it starts from the game's
        /// camera holder. Without a level, the menu appears immediately. In both branches the game
        /// is told first, and the refreshing shop timestamp is checked after every switch to the
        /// menu.
        /// </summary>
        private void SwitchToMenu(UiMainMenuTabBar.TabId tabToOpen, bool isGameActive)
        {
            if(game.IsALevelLoaded)
            {
                game.SwitchToMenu();
                StartCoroutine(menu.SwitchToMenuAnimated(game.GetGameCameraHolder(), tabToOpen, isGameActive));
            }
            else
            {
                game.SwitchToMenu();
                menu.SwitchToMenuImmediately(tabToOpen, isGameActive);
            }
            Config.CheckRefreshingShopTimestamp(shop.RefreshingShop, SaveGameProvider);
        }

        /// <summary>
        /// Registered with menu.InitDelegates in Init as the menu's request to show the game.
        /// </summary>
        private void onSwitchToGameRequestedFromMenu(bool resumeRace)
        {
            SwitchToGame(resumeRace);
        }

        // see menu.InitDelegates()
        private void onSwitchedToMenuRequestedFromGame(UiMainMenuTabBar.TabId tabToOpen, bool isGameActive)
        {
            RuntimeDataProvider.Data.ShowLevelsInRegionsAutomatically = true; // we are leaving the game, show the levels, to show the just passed or failed level
            // Registered through game.InitDelegates in Init. The flag set just above is what makes
            // the menu open the level list when it appears.
            SwitchToMenu(tabToOpen, isGameActive);
        }

        #endregion

        // Invoked by the game when the level is finished.
        // see game.InitDelegates();
        private void onGameLoopFinished(RaceResult result)
        {
            // Levels in region 0 count as the tutorial. For example, a result for level (1, 0, 2)
            // lies in region 0 and takes the tutorial path, which adds the follow-up tutorial
            // steps on top of what the normal path does.
            if(result.LevelConfig.IsRegion(0))
            {
                onTutorialGameLoopFinished(result);
            }
            else // end of the normal loop
            {
                onNormalGameLoopFinished(result);
            }
        }

        /// <summary>
        /// async void, started by onGameLoopFinished without being awaited. It stores the result
        /// for the menu, switches to the Regions tab, and then runs the follow-up that belongs to
        /// the finished tutorial level, all under one token that is cancelled when it ends.
        /// </summary>
        protected async void onTutorialGameLoopFinished(RaceResult result)
        {
            var tokenSource = new CancellationTokenSource();
            var ct = tokenSource.Token;

            try
            {
                RuntimeDataProvider.Data.RaceResult = result;
                // The menu reads these flags to decide what to highlight: the newly completed
                // challenge in the level details, and the latest result in the level list when
                // this was the first successful race.
                RuntimeDataProvider.Data.NeedsToShowChallengeCompletedInLevelDetails = result.CompletedNewChallenge != null;
                RuntimeDataProvider.Data.NeedsToShowLatestRaceResultInLevels = result.FirstRaceSuccess;
                RuntimeDataProvider.Data.ShowLevelsInRegionsAutomatically = true;

                if (result.DidUnlockNewRegion)
                {
                    // Unlocking a region turns off the automatic level list, so the menu shows the
                    // newly selected region instead of the levels of the previous one.
                    RuntimeDataProvider.Data.ShowLevelsInRegionsAutomatically = false;
                    SaveGameProvider.SaveGame.SelectedRegion = result.UnlockedRegion;
                }

                SwitchToMenu(UiMainMenuTabBar.TabId.Regions, false);

                // After the first tutorial level the completion dialog appears. If the dialog
                // returns true, settings page 3 is opened and the method waits until the settings
                // UI closes. In every case it then waits for the menu animation to finish before
                // going on.
                if (result.LevelConfig.IsLevel(1, 0, 1))
                {
                    var response = await tutorialCompletedMessage(ct);
                    if(response == true)
                    {
                        menu.OpenSettings(3);
                        await Awaiters.While(() => menu.UiSettings.IsActive());
                    }
                    await Awaiters.While(() => menu.IsAnimating);
                }
                else if (result.LevelConfig.IsLevel(1, 0, 2))
                {
                    // Levels two, three and five of the tutorial each trigger one equip tutorial.
                    // checkAndStartMenuTutorialIfNeededAsync skips any tutorial the savegame marks
                    // as already shown.
                    await checkAndStartMenuTutorialIfNeededAsync(ct, SaveGame.Tutorial.EquipFirstBikeItem);
                }
                else if (result.LevelConfig.IsLevel(1, 0, 3))
                {
                    await checkAndStartMenuTutorialIfNeededAsync(ct, SaveGame.Tutorial.EquipSecondBikeItem);
                }
                else if (result.LevelConfig.IsLevel(1, 0, 5))
                {
                    await checkAndStartMenuTutorialIfNeededAsync(ct, SaveGame.Tutorial.EquipBooster);
                }

                // CompareLevel returning 0 means this is exactly the demo's last level. The end
                // dialog comes after any tutorial step above has finished.
                if(Config.IsDemo && Config.CompareLevel(result.LevelConfig, Config.DemoEndLevel) == 0)
                {
                    await DemoEndMessageDialog(0.1f);
                }
            }
            finally
            {
                tokenSource.Cancel();
            }
        }

        /// <summary>
        /// Runs the three equip tutorials strictly in sequence, each awaited before the next
        /// starts. It always returns false.
        /// </summary>
        protected async Task<bool> checkAndStartMenuTutorialsIfNeededAsync(CancellationToken ct)
        {
            await checkAndStartMenuTutorialIfNeededAsync(ct, SaveGame.Tutorial.EquipFirstBikeItem);
            await checkAndStartMenuTutorialIfNeededAsync(ct, SaveGame.Tutorial.EquipSecondBikeItem);
            await checkAndStartMenuTutorialIfNeededAsync(ct, SaveGame.Tutorial.EquipBooster);

            return false;
        }

        /// <summary>
        /// Acts only when the savegame says the tutorial still needs showing. It then turns off
        /// input listener notifications, waits for any menu animation, and awaits step 1 of the
        /// tutorial. It returns false in both cases.
        /// </summary>
        protected async Task<bool> checkAndStartMenuTutorialIfNeededAsync(CancellationToken ct, SaveGame.Tutorial tutorial)
        {
            if (SaveGameProvider.SaveGame.NeedsToShowTutorial(tutorial))
            {
                InputMatrixProvider.InputMatrix.SetNotifyListeners(false);
                await Awaiters.While(() => menu.IsAnimating);

                await ShowMenuTutorialStepAsync(ct, tutorial);
            }
            return false;
        }

        // Invoked by the game when the level is finished.
        // see game.InitDelegates();
        // GameLoop -> MainMenu
        protected async void onNormalGameLoopFinished(RaceResult result)
        {
            // Save the result data so that the menu can display the level details and so on..
            RuntimeDataProvider.Data.RaceResult = result;
            // The region list and the level list both show the latest result only when this was
            // the first successful race on the level.
            RuntimeDataProvider.Data.NeedsToShowLastestRaceResultInRegions = result.FirstRaceSuccess;
            RuntimeDataProvider.Data.NeedsToShowLatestRaceResultInLevels = result.FirstRaceSuccess;
            RuntimeDataProvider.Data.ShowLevelsInRegionsAutomatically = true;
            RuntimeDataProvider.Data.NeedsToShowChallengeCompletedInLevelDetails = result.CompletedNewChallenge != null;

            // if new difficulty was unlocked then select it
            if (result.DidUnlockNewDifficulty)
            {
                // because showing the levels will set to "show latest result on current site of selected difficulty and region"
                RuntimeDataProvider.Data.ShowLevelsInRegionsAutomatically = false;

                SaveGameProvider.SaveGame.SelectedDifficulty = result.UnlockedDiffculty;
            }

            // If one race unlocks both a new difficulty and a new region, both selections are
            // written and the automatic level list stays off.
            if (result.DidUnlockNewRegion)
            {
                // because showing the levels will set to "show latest result on current site of selected difficulty and region"
                RuntimeDataProvider.Data.ShowLevelsInRegionsAutomatically = false;

                SaveGameProvider.SaveGame.SelectedRegion = result.UnlockedRegion;
            }

            // The view switch happens before the demo check, so the end dialog opens over the
            // menu.
            SwitchToMenu(UiMainMenuTabBar.TabId.Regions, false);

            // Return to menu
            if (Config.IsDemo && Config.CompareLevel(result.LevelConfig, Config.DemoEndLevel) == 0)
            {
                // Same demo check as on the tutorial path: CompareLevel returns 0 only for the
                // demo's final level.
                await DemoEndMessageDialog(0.1f);
            }
        }

        // Invoked by the game when a level start is requested from the menu.
        // see menu.InitDelegates();
        // MainMenu -> GameLoop
        // If the return value is false then the menu won't switch to the game.
        protected async void onLevelStartRequested(RaceType raceType, LevelConfig levelConfig, ChallengeConfig challengeConfig, Item itemWithMap)
        {
            // The whole body sits in a try block because this is async void: an exception would
            // otherwise escape to the caller's context instead of being shown on the loading
            // screen.
            try
            {
                // Stays true unless the out-of-keys warning or the demo limit stops the start.
                var proceed = true;
            
                // ensure that player has an out of key spare
                if(levelConfig.LevelType == LevelType.Item ||
                    levelConfig.LevelType == LevelType.None)
                {
                    // The warning applies only to item or untyped levels that can actually drop
                    // items. For example, with one possible drop, no key in stock and the warning
                    // still enabled, the player is asked before the race starts.
                    if(Config.GetItemDropsForLevel(levelConfig, SaveGameProvider.SaveGame, false).Count > 0)
                    { 
                        if(SaveGameProvider.SaveGame.ShowOutOfKeysWarning && !SaveGameProvider.SaveGame.HasResource(Resource.Key, 1))
                        {
                            // show warning
                            var result = await DialogOutOfKeysWarning.Spawn(new CancellationTokenSource().Token);
                            // The dialog's answers decide whether the race starts and whether the
                            // warning is shown again next time.
                            proceed = result.Proceed;
                            SaveGameProvider.SaveGame.ShowOutOfKeysWarning = result.ShowAgain;
                        }
                    }
                }

                // If this is a custom demo and the level requested is not available then show a message.
                if(Config.IsDemo && Config.CompareLevel(levelConfig, Config.DemoEndLevel) > 0) 
                {
                    // A result above 0 means the level lies beyond the demo's last level, so the
                    // race is blocked and the end dialog is shown instead.
                    proceed = false;
                    await DemoEndMessageDialog(0.1f);
                }

                if (proceed)
                {
                    // Clearing the previous result keeps the menu from showing an old run while
                    // this race is underway.
                    RuntimeDataProvider.Data.RaceResult = null; // delete the previous run result
                    // The game receives levelConfig.Copy() rather than the menu's own instance,
                    // together with the race type, challenge and item.
                    game.SetLevelToLoad(raceType, levelConfig.Copy(), challengeConfig, itemWithMap);
                    // Passing false switches the menu away immediately, without the resume
                    // animation.
                    SwitchToGame(false);
                }
            }
            catch (Exception e)
            {
                // The exception is logged only in debug builds, but the loading screen shows its
                // message and stack trace either way.
                if(Config.Debug)
                    Debug.LogException(e);

                LoadingScreen.Show();
                LoadingScreen.SetText("Error", "Exception: "+ e.Message + "\nStack: "+ e.StackTrace, true);
            }
        }

        /// <summary>
        /// Handed to the menu in Init and called after its animation. It asks the game to unload
        /// only when a level is actually loaded.
        /// </summary>
        public void onRequestLevelUnloadAfterMenuAnimation()
        {
            if(game.IsALevelLoaded)
            {
                game.RequestLevelUnloadWhileInMenu();
            }
        }

        public UiTutorials GetMenuTutorials()
        {
            return menu.UiTutorials;
        }

        /// <summary>
        /// If the given step is NOT shown then the system will request to be shown.
        /// Note that the tutorial steps need to run in the correct order. A later step can not be started before the previous is complete.
        /// Will return the spawned tutorial. Might return null if tutorial is already done or queued.
        /// </summary>
        public IUiTutorial ShowMenuTutorialStep(SaveGame.Tutorial tutorial, int step = 1, Action<SaveGame.Tutorial> onComplete = null, RectTransform[] encapsulationTargets = null, params string[] tooltipTextParameters)
        {
            // Forwards to the menu's tutorial UI, which enforces the step order and may return
            // null for a step that is already done or queued.
            return menu.UiTutorials.ShowTutorialStep(tutorial, step, onComplete, encapsulationTargets, tooltipTextParameters);
        }

        /// <summary>
        /// Waits in real time, so the delay is not affected by Time.timeScale, then checks the
        /// predicate again. The step is skipped if the condition no longer holds. The spawned
        /// tutorial is not returned.
        /// </summary>
        public IEnumerator ShowMenuTutorialStepDelayedCoroutine(SaveGame.Tutorial tutorial, int step, float delayInSec, Func<bool> predicate, Action<SaveGame.Tutorial> onComplete = null, RectTransform[] encapsulationTargets = null, params string[] tooltipTextParameters)
        {
            yield return new WaitForSecondsRealtime(delayInSec);
            if(predicate.Invoke())
                menu.UiTutorials.ShowTutorialStep(tutorial, step, onComplete, encapsulationTargets, tooltipTextParameters);
        }

        /// <summary>
        /// Awaitable form of ShowMenuTutorialStep. It takes a token instead of a completion
        /// callback.
        /// </summary>
        public async Task<IUiTutorial> ShowMenuTutorialStepAsync(CancellationToken ct, SaveGame.Tutorial tutorial, int step = 1, RectTransform[] encapsulationTargets = null, params string[] tooltipTextParameters)
        {
            return await menu.UiTutorials.ShowTutorialStepAsync(ct, tutorial, step, encapsulationTargets, tooltipTextParameters);
        }

        public static void AddToInitLog(string str)
        {
            // Appends without a separator. AddToInitLogNL below adds a newline after the text.
            InitLog += str;
        }

        public static void AddToInitLogNL(string str)
        {
            InitLog += str + "\n";
        }

        /// <summary>
        /// Returns false when loadUserData fails or the savegame cannot be saved. Exceptions
        /// propagate to main. The order matters: language and control detection happen before the
        /// dialogs that depend on them, user data before the savegame is booted, items before the
        /// inventory, and both scenes must be ready before quality settings are applied and the
        /// savegame is saved.
        /// </summary>
        protected async Task<bool> Init(CancellationToken ct)
        {
            InitLog = "Init Start";

            Config.GetVersionHash();
            // Creates RuntimeData only if the provider has none yet.
            initRuntimeData();

            InitInputMatrix(InputMatrixProvider);

            // Fire up DoTween (faster startup if done before everything else).
            DOTween.Init(false, false, LogBehaviour.Default);

            // Picks a language from the device. The savegame's own language may replace it further
            // down, once the savegame is loaded.
            detectLanguage();

            // Tells the selection helper to repair invalid UI selections, checking every 0.33
            // seconds.
            UiSelectionHelperRoot.Instance.FixInvalidSelection = true;
            UiSelectionHelperRoot.Instance.FixInvalidIntervalInSec = 0.33f;

            // Must run before the name onboarding below, which reads the detected hardware to skip
            // the name dialog on touchscreens.
            ControlDetector.Instance.Detect();

            AddToInitLogNL("Init pre server done");

            // Ping the server to make sure we're online
            await updateIsOnline(ct);
            // The bool returned by updateIsOnline is ignored. Everything from here on reads the
            // static ServerAPI.IsOnline instead.
            AddToInitLogNL("Init isOnline: " + (ServerAPI.IsOnline ? "yes" : "no"));

            // loadUserData returns false for an outdated game version, a missing savegame, or a
            // savegame that fails Prepare. In each case it has already logged or shown the reason.
            if (!(await loadUserData(ct)))
            {
                return false;
            }

            // Savegame
            SaveGameProvider.SaveGame.Boot();
            // firstBoot is judged after the increment. For example, a counter reading 2 after
            // adding 1 counts as a first boot, while 3 does not.
            SaveGameProvider.SaveGame.AddToIncrement(1);
            var firstBoot = SaveGameProvider.SaveGame.Increment <= 2;
            AddToInitLogNL("Init savegame final increment: " + SaveGameProvider.SaveGame.Increment);

            // Move savegame data to runtime data.
            // Note: This is NOT for loading and saving savegame information.
            //       Its only for mapping between static savegame values and actual raw values.
            //       We then let the menu control the value which auto applied to the runtiom data.
            RuntimeDataProvider.Data.Load(SaveGameProvider.SaveGame);
            // Load copies the savegame's values into RuntimeData before the link is made, so the
            // runtime values start from the saved state.
            SaveGameProvider.SaveGame.LinkRuntimeData(RuntimeDataProvider.Data);
            // Stamping the current time here moves the last video-offer time to this boot.
            SaveGameProvider.SaveGame.LastVideoOfferShownTimestamp = Utils.GetTimestamp();

            // Set the language as defined in the savegame
            if (string.IsNullOrEmpty(SaveGameProvider.SaveGame.Language))
            {
                // A savegame with no language adopts the one detected from the device, so the
                // check below keeps the current language.
                SaveGameProvider.SaveGame.Language = LocalizationManager.CurrentLanguage;
            }
            // The language is switched only when the savegame's language exists in the
            // localization data and differs from the current one.
            if (LocalizationManager.HasLanguage(SaveGameProvider.SaveGame.Language, true, true, true) && LocalizationManager.CurrentLanguage != SaveGameProvider.SaveGame.Language)
            {
                LocalizationManager.CurrentLanguage = SaveGameProvider.SaveGame.Language;
            }
            AddToInitLogNL("Final Language is: "+ LocalizationManager.CurrentLanguage + ".");

            // Competition
            if (ServerAPI.IsOnline)
            {
                // The competition is initialised only while online.
                await CompetitionProvider.Competition.Init(ct);
            }

            // Demo intro message
            if (Config.IsDemo)
            {
                await demoStartMessageRead(ct);
            }
            // ToS
            await termsOfServiceAccepted(ct);

            // Onboarding (Name)
            var newName = SaveGameProvider.SaveGame.Name;
            // The name dialog appears only on a first boot, outside the demo, on hardware without
            // a touchscreen. Everyone else keeps the saved name.
            if (firstBoot && !Config.IsDemo && !ControlDetector.Instance.Hardware.Contains(ControlHardware.Mobile_TouchScreen))
            {
                newName = await chooseName(ct); // returns newName
                SaveGameProvider.SaveGame.Name = newName;
                SaveGameProvider.SaveGame.NameSynced = false; // Force a name synced to make sure any server side changes are included.
            }
            // Syncs whenever the name is not yet synced and not empty. For example, a name just
            // chosen above always gets synced, because NameSynced was cleared.
            if (!SaveGameProvider.SaveGame.NameSynced && !string.IsNullOrEmpty(newName))
            {
                await syncNameWithServer(ct, newName);
            }
            AddToInitLogNL("Init nameSynced: " + (SaveGameProvider.SaveGame.NameSynced ? "yes" : "no"));

            // Name for local users
            if (string.IsNullOrEmpty(SaveGameProvider.SaveGame.Name))
            {
                // Fallback for players with no name at all. Random.Range with integers excludes
                // the upper bound, so the suffix runs from 1 to 999000998, giving names such as
                // "Local42".
                SaveGameProvider.SaveGame.Name = "Local" + UnityEngine.Random.Range(1, 999000999);
            }

            // Init items and inventory
            var itemFactory = ItemFactory.Instance;
            // The item factory is initialised from the savegame before the inventory, because the
            // inventory reset path builds items through the factory.
            itemFactory.Init(SaveGameProvider);
            loadInventoryFromSaveGame(itemFactory);

            // Init shop
            shop = new Shop(SaveGameProvider.SaveGame.RefreshingShopData, SaveGameProvider.SaveGame);
            // The savegame and RuntimeData both receive the same refreshing shop object, so
            // changes made through either are seen by the other.
            SaveGameProvider.SaveGame.LinkRefreshingShop(shop.RefreshingShop);
            RuntimeDataProvider.Data.Shop = shop;

            // Load menu and game async...
            menu = await UtilsAsync.LoadScene<Menu>("Menu", LoadSceneMode.Additive, ct);
            // The menu's delegates are set right after its scene loads, before the game scene
            // exists.
            menu.InitDelegates(onSwitchToGameRequestedFromMenu, onLevelStartRequested, onRequestLevelUnloadAfterMenuAnimation);

            // Disable main camera, the game controller has its own.
            Camera.gameObject.SetActive(false);

            // Loaded after the main camera is switched off, because the game brings its own
            // camera.
            game = await UtilsAsync.LoadScene<Game>("Game", LoadSceneMode.Additive, ct);
            game.InitDelegates(onSwitchedToMenuRequestedFromGame, onGameLoopFinished);

            // Wait for async loaded stuff to finish:
            await WaitForMenuToBeReady(ct);
            await WaitForGameToBeReady(ct);

            // Apply graphics settings in game
            ChangeQuality(SaveGameProvider.SaveGame.GfxGraphicsQualityLevel);

            // Force a savegame save now since the inventory could have been switched to ensure that it is valid.
            if (!SaveGameProvider.Persist())
            {
                // A failed save stops Init with a persistent error, which leaves the loading
                // screen up instead of showing the menu.
                Debug.LogError("Savegame saving failed (unknown error)!");
                LoadingScreen.SetText("Error", "Savegame saving failed (unknown error)!", persistent: true);
                return false;
            }

            // Add Observer for I2 language changes
            LocalizationManager.OnLocalizeEvent -= onLanguageChanged;
            // Unsubscribing first keeps a repeated Init from registering the handler twice.
            LocalizationManager.OnLocalizeEvent += onLanguageChanged;

            // Start loop for key recharge check
            StartCheckKeyRechargeLoop();

            // Ads are initialised only after every other step has succeeded.
            AdMediator.Instance.Init();

            return true;
        }

        /// <summary>
        /// Registered with the localization manager at the end of Init. It forwards each language
        /// change to the menu.
        /// </summary>
        private void onLanguageChanged()
        {
            menu.OnLanguageChanged();
        }

        /// <summary>
        /// Any existing RuntimeData is kept untouched, including its loading screen reference. Only
        /// a newly created instance is given the loading screen.
        /// </summary>
        public void initRuntimeData()
        {
            if(RuntimeDataProvider.Data == null)
            {
                RuntimeDataProvider.Data = ScriptableObject.CreateInstance<RuntimeData>();
                RuntimeDataProvider.Data.LoadingScreen = LoadingScreen;
            }
        }

        /// <summary>
        /// Static, so it can run without a Main instance. It installs a fixed grid of 5 rows by 10
        /// columns, where null cells hold no value.
        /// </summary>
        public static void InitInputMatrix(InputMatrixProvider InputMatrixProvider)
        {
            InputMatrixProvider.InputMatrix.SetMatrix(
                new int?[,]
                            {
                    {  12,   13,   14,    11,    11,    11,    11,    11,    11,    11 },
                    {null, null, null,    10,    10,    10,    10,    10,    10,    10 },
                    {null, null, null,     0,     1,     1,     1,     1,     1,     1 },
                    {null, null, null,  null,     2,     3,     4,     4,     5,     5 },
                    {null, null, null,  null,  null,  null,     7,     6,     8,     9 }
                            }
                );
            }

        /// <summary>
        /// Asks for the short device language code. If the localization data lacks that language,
        /// English is used. For example, a device code with no matching translation ends up in
        /// English.
        /// </summary>
        public void detectLanguage()
        {
            var iso2Code = LocalizationManager.GetCurrentDeviceLanguage(fullFormat: false);
            AddToInitLogNL("Detected Language is: " + iso2Code + ".");

            if (LocalizationManager.HasLanguage(iso2Code, true, true, true))
                LocalizationManager.CurrentLanguage = iso2Code;
            else
                LocalizationManager.CurrentLanguage = "English";

            AddToInitLogNL("Initial Language is: " + LocalizationManager.CurrentLanguage + ".");
        }

        /// <summary>
        /// Cancellation is checked both before sending and after waiting, so a cancelled token
        /// always yields false.
        /// </summary>
        protected async Task<bool> updateIsOnline(CancellationToken ct)
        {
            if (ct.IsCancellationRequested)
                return false;

            var request = ServerAPI.Instance.UpdateIsOnline();
            await request.WaitUntilFinishedOrCancelled(ct);

            if (ct.IsCancellationRequested)
                return false;

            return request.IsSuccess();
        }

        /// <summary>
        /// Runs in stages: check the local anchor against the server, re-register it or create a
        /// new player if needed, download the savegame, reconcile the player name, and fetch
        /// recording headers. Only a missing savegame, a failed Prepare, or an "oldGameVersion"
        /// error make it return false. Every other server failure just leaves the local state in
        /// place and continues.
        /// </summary>
        protected async Task<bool> loadUserData(CancellationToken ct)
        {
            await loadUserAnchor();
            // Each stage writes a numbered line to InitLog, so a failed boot shows how far this
            // method got.
            AddToInitLogNL("Init anchor 1: " + (UserAnchorProvider == null || UserAnchorProvider.UserAnchor == null ? "anchor is null" : UserAnchorProvider.UserAnchor.ToStringDebug()));
            string nameFromServer = null;
            bool uploadLocalNameToServer = false;

            // Check if the local anchor is still valid.
            // -----------------------------
            if (ServerAPI.IsOnline && UserAnchorProvider.UserAnchor.IsValid())
            {
                // This branch runs only when a locally valid anchor exists and the server is
                // reachable.
                AddToInitLogNL("Init anchor 2: anchor is valid locally, checking if it exists on the server");

                var response = await tryToValidatePlayerAnchorAndGetTheName(UserAnchorProvider.UserAnchor.UniqueId, UserAnchorProvider.UserAnchor.PlayerKey, ct);
                if (response.Data != null)
                {
                    nameFromServer = response.Data.name;
                    AddToInitLogNL("Init anchor 2.1: anchor is valid on server");
                }


                // ServerAPI.IsOnline is read again after the validation request before any
                // re-registration is attempted.
                if (ServerAPI.IsOnline)
                {
                    // A server that rejects the player key gets the same id and key registered
                    // again. Setting uploadLocalNameToServer makes the local savegame name win
                    // over the server's further down.
                    if (response.AnchorIsInvalid)
                    {
                        AddToInitLogNL("Init anchor 2.2: anchor is NOT valid on server, reregister the user with his existing uniqueId and key");
                        var newUserResult = await tryToCreateNewPlayer(ct, null, UserAnchorProvider.UserAnchor.UniqueId, UserAnchorProvider.UserAnchor.PlayerKey);
                        var newUserData = newUserResult.GetData<PlayerNewData>();
                        if (newUserData != null)
                        {
                            nameFromServer = newUserData.name;
                            uploadLocalNameToServer = true;
                            AddToInitLogNL("Init anchor 2.3: reregister succeded");
                        }
                        else
                        {
                            AddToInitLogNL("Init anchor 2.3: reregister failed, error: " + newUserResult.GetError() + ", " + newUserResult.GetErrorMessage());
                        }
                    }
                }
            }

            // A fresh player is created when there was never an anchor, or when the anchor is
            // still invalid after the steps above. On success, tryToCreateNewPlayer saves the new
            // id and key.
            if (ServerAPI.IsOnline)
            {
                // -----------------------------
                // If the anchor is still NOT valid (or did not exist in the first place) then try to create a new user
                // and store the anchor for next session.
                if (!UserAnchorProvider.UserAnchor.IsValid())
                {
                    AddToInitLogNL("Init anchor3: anchor is not valid, try to create a new user and get a valid anchor from the server");
                    var newUserRequest = await tryToCreateNewPlayer(ct);
                    var newUserData = newUserRequest.GetData<PlayerNewData>();
                    if (newUserData != null)
                    {
                        nameFromServer = newUserData.name;
                        AddToInitLogNL("Init anchor 3.1: new user creation succeded");
                    }
                    else
                    {
                        AddToInitLogNL("Init anchor 3.2: new user creation failed, error: " + newUserRequest.GetError() + ", " + newUserRequest.GetErrorMessage());
                    }
                }
            }

            AddToInitLogNL("Init anchor 4: final anchor: " + (UserAnchorProvider == null || UserAnchorProvider.UserAnchor == null ? "anchor is null" : UserAnchorProvider.UserAnchor.ToStringDebug()));

            // Stays false when offline or without an anchor. The name lookup below uses it to
            // detect a valid player who has no savegame on the server.
            bool saveGameDownloadSucceeded = false;
            // -----------------------------
            // Try to load savegame from server
            if (ServerAPI.IsOnline && UserAnchorProvider.UserAnchor.IsValid())
            {
                AddToInitLogNL("Init savegame 1: online and anchor is valid, trying to download ");

                var importRequest = await SaveGameProvider.Download(ct);

                // if there was an error:
                saveGameDownloadSucceeded = importRequest.IsSuccess();
                if (!saveGameDownloadSucceeded)
                {
                    AddToInitLogNL("Init savegame 2.1: download and import failed, error: " + importRequest.GetError() + ", " + importRequest.GetErrorMessage());

                    // A failed download may leave no savegame at all. A new one is created so the
                    // boot can continue.
                    if (SaveGameProvider.SaveGame == null)
                    {
                        SaveGameProvider.CreateNew();
                    }

                    // An outdated game version is the one download error that ends the boot. The
                    // player sees the failure dialog, the game is forced offline, and false is
                    // returned.
                    if (importRequest.GetError() == "oldGameVersion")
                    {
                        // nothing we can do if the game is outdated, the user should know that though!
                        await savegameFailed(ct, false, importRequest);
                        ServerAPI.IsOnline = false;
                        return false;
                    }
                }
                else
                {
                    AddToInitLogNL("Init savegame 2.2: download and import succeeded");
                }
            }
            else
            {
                // Offline or without a valid anchor, the locally loaded savegame is used as is.
                AddToInitLogNL("Init savegame 2.3: offline or invalid anchor > keeping local");

                // offline
                if (SaveGameProvider.SaveGame == null)
                {
                    Debug.LogError("SaveGame is NULL. Houston we have a problem!");
                }

                // The offline dialog appears only when the server is unreachable and offline mode
                // is not enabled. Its result is ignored and the boot continues.
                if (!ServerAPI.IsOnline && !ServerAPI.OfflineMode)
                {
                    await savegameFailed(ct, offline: true, null);
                }
            }

            // Error check
            if (SaveGameProvider.SaveGame == null)
            {
                // This check also covers the offline path, which only logs a missing savegame.
                Debug.LogError("Savegame loading failed (unknown error)!");
                LoadingScreen.SetText("Error", "Savegame loading failed (unknown error)!", persistent: true);
                return false;
            }

            // run prepair (e.g. fix scores etc.)
            if(!SaveGameProvider.SaveGame.Prepare())
            {
                // Prepare runs after the savegame has been chosen, whether downloaded, local or
                // newly created, and before any name is written into it.
                Debug.LogError("Savegame preparation failed (unknown error)!");
                LoadingScreen.SetText("Error", "Savegame preparation failed (unknown error)!", persistent: true);
                return false;
            }

            // Sync the name saved on the server and in the local savegame
            // -----------------------------
            if (!String.IsNullOrEmpty(nameFromServer))
            {
                // A name came back from the server. After a re-registration, the local name is
                // pushed to the server. Otherwise the server's name replaces the local one, for
                // example when validation returned the server-side name for this anchor.
                if (ServerAPI.IsOnline && UserAnchorProvider.UserAnchor.IsValid() && uploadLocalNameToServer)
                {
                    AddToInitLogNL("Init savegame 3.1: Upload local name to server.");
                    var nameSetData = await setPlayerNameOnServer(ct, UserAnchorProvider.UserAnchor.UniqueId, UserAnchorProvider.UserAnchor.PlayerKey, SaveGameProvider.SaveGame.Name);
                    if (nameSetData == null)
                    {
                        Debug.LogWarning("Setting the player name on server failed.");
                    }
                }
                else
                {
                    AddToInitLogNL("Init savegame 3.2: Apply downloaded name to local savegame.");
                    SaveGameProvider.SaveGame.Name = nameFromServer;
                }
            }
            else
            // Get the name from the server for players who do NOT have a savegame on the server but whose anchor is valid.
            if (ServerAPI.IsOnline && UserAnchorProvider.UserAnchor.IsValid() && !saveGameDownloadSucceeded)
            {
                // No name was received, yet the anchor is valid and no savegame was downloaded.
                // The name is looked up by unique id alone.
                AddToInitLogNL("Init savegame 3.3: Get the name from the server for players who do NOT have a savegame on the server but whose anchor is valid.");
                var nameGetData = await getPlayerNameFromServer(ct, UserAnchorProvider.UserAnchor.UniqueId);
                if (nameGetData != null)
                {
                    SaveGameProvider.SaveGame.Name = nameGetData.name;
                    AddToInitLogNL("Init savegame 3.3: Get the name succeded.");
                }
                else
                {
                    AddToInitLogNL("Init savegame 3.3: Get the name failed.");
                }
            }

            // Load recordings
            // -----------------------------
            if (ServerAPI.IsOnline && UserAnchorProvider.UserAnchor.IsValid())
            {
                // The headers are cached even when null. A failed or cancelled request therefore
                // stores null, and the log records it.
                var recordingHeaders = await getRecordingHeadersFromServer(ct, UserAnchorProvider.UserAnchor.UniqueId);
                RecordingLibrariesProvider.Libs.CachedHeaders = recordingHeaders;
                if (recordingHeaders == null)
                {
                    AddToInitLogNL("Init recording 1.0: no recording headers");
                }
                else
                {
                    AddToInitLogNL("Init recording 1.0: " + recordingHeaders.Length + " recording headers downloaded.");
                }
            }

            return true;
        }

        /// <summary>
        /// Loads the user anchor from the local storage.
        /// </summary>
        protected async Task loadUserAnchor()
        {
            // Only checks and logs the anchor the provider already holds. Awaiting Task.Yield
            // makes the method yield once, so it runs asynchronously.
            if (!UserAnchorProvider.UserAnchor.IsValid())
            {
                Debug.Log("UserAnchor load failed or anchor is invalid. Probably a new user.");
            }

            // Await a single frame in order to make this this async.
            await Task.Yield();
        }

        /// <summary>
        /// Outcome of tryToValidatePlayerAnchorAndGetTheName. Data holds the server's name record
        /// on success, and AnchorIsInvalid is true only for a rejected player key.
        /// </summary>
        protected class UserAnchorValidationResult
        {
            public PlayerNameGetData Data = null;
            public bool AnchorIsInvalid = false;
        }

        /// <summary>
        /// Checks if a given userAnchor is still valid.
        /// </summary>
        protected async Task<UserAnchorValidationResult> tryToValidatePlayerAnchorAndGetTheName(string uniqueId, string playerKey, CancellationToken ct)
        {
            // Returns null instead of a result object when cancelled, either before sending or
            // while waiting.
            if (ct.IsCancellationRequested)
                return null;

            // The result starts as valid. Only an "invalidPlayerKey" error marks the anchor
            // invalid; any other failure (network, server) leaves it alone.
            var requestResult = new UserAnchorValidationResult();
            requestResult.Data = null;
            requestResult.AnchorIsInvalid = false;

            var request = ServerAPI.Instance.PlayerNameGet(uniqueId, playerKey);
            await request.WaitUntilFinishedOrCancelled(ct);

            if (ct.IsCancellationRequested)
                return null;

            // On success, the unique id returned by the server overwrites the local one and the
            // anchor is saved.
            if (request.IsSuccess())
            {
                var nameGetData = request.GetData<PlayerNameGetData>();
                UserAnchorProvider.UserAnchor.UniqueId = nameGetData.uniqueId; // make sure unique id is synced/equal
                UserAnchorProvider.DoSave();

                requestResult.Data = nameGetData;
                requestResult.AnchorIsInvalid = false;
            }
            else if(request.GetError() == "invalidPlayerKey")
            {
                // Only the "invalidPlayerKey" error gets here. Other errors fall through with the
                // defaults: no data and the anchor still treated as valid.
                requestResult.Data = null;
                requestResult.AnchorIsInvalid = true;
            }

            return requestResult;
        }

        /// <summary>
        /// Tries to generate a new user (uniqueId & playerKey) on the server and stores it in the local UserAnchorProvider.
        /// </summary>
        protected async Task<PlayerNewRequest> tryToCreateNewPlayer(CancellationToken ct, string name = null, string uniqueId = null, string playerKey = null)
        {
            // Called with all defaults, it asks the server for a brand-new player. loadUserData
            // passes the existing id and key to register them again. Returns null when cancelled.
            if (ct.IsCancellationRequested)
                return null;

            var request = ServerAPI.Instance.PlayerNew(name, uniqueId, playerKey);
            await request.WaitUntilFinishedOrCancelled(ct);

            if (ct.IsCancellationRequested)
                return null;

            PlayerNewData playerNewData = null;
            if (request.IsSuccess())
            {
                playerNewData = request.GetData<PlayerNewData>();
                // The anchor takes the id and key from the server's reply and is saved at once, so
                // the next boot starts from the new anchor.
                UserAnchorProvider.UserAnchor.UniqueId = playerNewData.uniqueId;
                UserAnchorProvider.UserAnchor.PlayerKey = playerNewData.playerKey;
                UserAnchorProvider.DoSave();
            }

            // The request is returned whether or not it succeeded, so callers can read GetData or
            // the error. The as cast yields null if the request is not a PlayerNewRequest.
            return request as PlayerNewRequest;
        }

        /// <summary>
        /// Looks the name up by unique id alone, without the player key. Returns null on
        /// cancellation or on a failed request.
        /// </summary>
        protected async Task<PlayerNameGetData> getPlayerNameFromServer(CancellationToken ct, string uniqueId)
        {
            if (ct.IsCancellationRequested)
                return null;

            var request = ServerAPI.Instance.PlayerNameGet(uniqueId);
            await request.WaitUntilFinishedOrCancelled(ct);

            if (ct.IsCancellationRequested)
                return null;

            PlayerNameGetData playerNamegetData = null;
            if (request.IsSuccess())
            {
                playerNamegetData = request.GetData<PlayerNameGetData>();
            }

            return playerNamegetData;
        }

        /// <summary>
        /// Polls request.Finished once per yield instead of using WaitUntilFinishedOrCancelled.
        /// Cancellation during the wait returns null, just like a failed request.
        /// </summary>
        protected async Task<PlayerNameSetData> setPlayerNameOnServer(CancellationToken ct, string uniqueId, string playerKey, string name)
        {
            if (ct.IsCancellationRequested)
                return null;

            var request = ServerAPI.Instance.PlayerNameSet(uniqueId, playerKey, name);
            while (!request.Finished)
            {
                if (ct.IsCancellationRequested)
                    return null;

                await Task.Yield();
            }

            PlayerNameSetData playerNameSetData = null;
            if (request.IsSuccess())
            {
                playerNameSetData = request.GetData<PlayerNameSetData>();
            }

            return playerNameSetData;
        }

        /// <summary>
        /// Same polling pattern as setPlayerNameOnServer. On success it returns the recordings
        /// array from the response, otherwise null.
        /// </summary>
        protected async Task<PlayerRecordingHeader[]> getRecordingHeadersFromServer(CancellationToken ct, string uniqueId)
        {
            if (ct.IsCancellationRequested)
                return null;

            var request = ServerAPI.Instance.RecordingHeaders(uniqueId);
            while (!request.Finished)
            {
                if (ct.IsCancellationRequested)
                    return null;

                await Task.Yield();
            }

            PlayerRecordingHeader[] result = null;
            if (request.IsSuccess())
            {
                result = request.GetData<PlayerRecordingHeadersData>().recordings;
            }

            return result;
        }

        /// <summary>
        /// Builds the inventory from the savegame's data and publishes it to RuntimeData. An empty
        /// inventory is reset to the starting set. A non-empty one must have all four movement
        /// mechanics assigned to slots, or an exception stops the boot.
        /// </summary>
        public Inventory loadInventoryFromSaveGame(ItemFactory itemFactory)
        {
            var inv = new Inventory(SaveGameProvider.SaveGame.InventoryData);
            RuntimeDataProvider.Data.Inventory = inv;
            SaveGameProvider.SaveGame.LinkInventory(inv); // savegame must be aware of inventory (for slot changes and unlocks)

            if (!inv.HasItems())
            {
                // create new inventory, e.g for fresh installs
                inv.Reset(ItemFactory.Instance);
            }
            else
            {
                // Validity check
                if (!inv.IsMechanicInSlots(Mechanic.SpeedLeft) || !inv.IsMechanicInSlots(Mechanic.SpeedRight) || !inv.IsMechanicInSlots(Mechanic.TiltForward) || !inv.IsMechanicInSlots(Mechanic.TiltBackward))
                {
                    // Thrown during Init, this reaches main's catch block and is shown on the
                    // loading screen.
                    throw new Exception("Main.Init.loadInventory(): Validity check failed. SpeedLeft, SpeedRight, TiltForward or TiltBackward is not assigned to any slot.");
                }
            }
            return inv;
        }

        /// <summary>
        /// The menu's setup is awaited as a task, and OnQuitGame is passed as its quit action.
        /// </summary>
        protected async Task WaitForMenuToBeReady(CancellationToken ct)
        {
            await menu.SetupMenu(ct, OnQuitGame);
        }

        protected async Task WaitForGameToBeReady(CancellationToken ct)
        {
            // Checks once per yield until the game reports ready. Cancellation also ends the wait,
            // even if the game is not ready.
            while (!game.GameIsReady && !ct.IsCancellationRequested)
            {
                await Task.Yield();
            }
        }

        /// <summary>
        /// The first access looks up the object tagged "main" and caches its Main component for all
        /// later calls.
        /// </summary>
        public static Main Instance
        {
            get
            {
                if (instance == null)
                    instance = GameObject.FindGameObjectWithTag("main").GetComponent<Main>();

                return instance;
            }
        }

        /// <summary>
        /// Runs before Start, so the exception hook, logging switch and frame rate are in place
        /// before Init begins.
        /// </summary>
        protected void Awake()
        {
            // Hooking the log stream here routes every exception logged by Unity to
            // HandleException, not only those caught in this class.
            Application.logMessageReceived += HandleException;
            Debug.unityLogger.logEnabled = Config.Log;

            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            // Takes the higher of the screen's refresh rate and the configured target. For
            // example, a 60 Hz screen with a target of 30 runs at 60 frames per second.
            Application.targetFrameRate = Mathf.Max(Screen.currentResolution.refreshRate, Config.TargetFPS);

            // Unity Analytics and performance reporting are switched off and user tracking limited
            // before any scene work starts.
            UnityEngine.Analytics.Analytics.initializeOnStartup = false;
            UnityEngine.Analytics.Analytics.enabled = false;
            UnityEngine.Analytics.Analytics.limitUserTracking = true;
            UnityEngine.Analytics.Analytics.deviceStatsEnabled = false;
            UnityEngine.Analytics.PerformanceReporting.enabled = false;
        }

        void Start()
        {
            // main is async void and returns at its first await, so the coroutine below starts
            // while Init is still running.
            main();
            StartCoroutine(LateStart());
        }

        /// <summary>
        /// Waits one frame, then applies the saved effects and music volumes, starts the music
        /// playlist, and applies the mute setting last.
        /// </summary>
        IEnumerator LateStart()
        {
            yield return new WaitForFrames(1);

            // Apply audio volume at bootup
            MasterAudio.SetBusVolumeByName(Config.AudioEffectsBusId, SaveGameProvider.SaveGame.SoundEffectsVolume);

            // Apply music volume at bootup
            var playlistController = PlaylistController.InstanceByName(Config.AudioMusicPlaylistControllerId, logIfMissing: true);
            // The music volume is set on the playlist controller before playback starts.
            playlistController.PlaylistVolume = SaveGameProvider.SaveGame.MusicVolume;

            // Start music playback
            MasterAudio.StartPlaylist(Config.AudioMusicPlaylistControllerId, Config.AudioMusicPlaylistId);

            // Apply mute state (do this last to start music)
            if (SaveGameProvider.SaveGame.EnableAudio)
                MasterAudio.UnmuteEverything();
            else
                MasterAudio.MuteEverything();
        }

        /// <summary>
        /// Runs every frame, but does nothing until RuntimeData exists.
        /// </summary>
        void Update()
        {
            if(RuntimeDataProvider.Data != null)
            {
                UiFps.gameObject.SetActive(RuntimeDataProvider.Data.ShowInGameHUDs);
                UiBuildInfoAlwaysVisible.gameObject.SetActive(RuntimeDataProvider.Data.ShowInGameHUDs);
            }
        }

        /// <summary>
        /// Reacts only to LogType.Exception and leaves other log types alone. The first error shown
        /// stays on screen: later exceptions do not overwrite it while an error is displayed and
        /// the loading screen is active.
        /// </summary>
        public void HandleException(string condition, string stackTrace, LogType type)
        {
            if(type == LogType.Exception)
            {
                // add init log if init related 
                if(!LoadingScreen.IsShowingError || !LoadingScreen.gameObject.activeSelf)
                {
                    // Adds the init log only to traces that mention Main.Init.
                    if (stackTrace.Contains("Main.Init"))
                    {
                        stackTrace += "\n\nINIT LOG:\n" + InitLog;
                    }

                    // Reopens the loading screen if it was hidden, for example after Init had
                    // finished.
                    if (LoadingScreen != null && !LoadingScreen.gameObject.activeSelf)
                    {
                        LoadingScreen.Show();
                    }

                    if (!LoadingScreen.IsShowingError)
                    {
                        LoadingScreen.SetText("Error", condition + "\nStack:" + stackTrace, persistent: true);
                    }
                }
            }
        }

        #region Async handling

        /// <summary>
        /// async void entry point started by Start. Every exception in the boot ends up on the
        /// loading screen through HandleException. When Init returns false, the loading screen
        /// stays up with whatever error text Init left on it.
        /// </summary>
        protected async void main()
        {
            try
            {
                var ctSource = new CancellationTokenSource();
                var ct = ctSource.Token;

                LoadingScreen.SetTextTerm("Initializing..");

                bool result = await Init(ct);
                if (result)
                {
                    // The loading screen is hidden and the menu shown first, so the menu tutorials
                    // can run over a visible menu.
                    LoadingScreen.Hide();

                    SwitchToMenu(UiMainMenuTabBar.TabId.Regions, false);

                    // The tutorial should be added once the music is playing and the language is set for the main menu.
                    await checkAndStartMenuTutorialsIfNeededAsync(ct);

                    // switch to tutorial level if tutorial is not completed
                    if (!SaveGameProvider.SaveGame.IsTutorialCompleted(SaveGame.Tutorial.Controls))
                    {
                        // Steps the game's state machine once before queueing the first tutorial
                        // level and switching to it without animation.
                        game.StateMachine.Update();
                        // The same first tutorial level that onTutorialGameLoopFinished treats as
                        // the end of the controls tutorial.
                        game.SetLevelToLoad(RaceType.Race, Config.GetLevelConfig(1, 0, 1));
                        SwitchToGame(false);
                    }
                }
            }
            catch (Exception e)
            {
                HandleException(e.Message, e.StackTrace, LogType.Exception);
            }
        }

        /// <summary>
        /// Fire-and-forget runner: the task gets a new token, and any exception it throws is shown
        /// through HandleException instead of being lost.
        /// </summary>
        public async void ExecTaskAsync(Func<CancellationToken, Task> taskToWaitFor)
        {
            try
            {
                var tokenSource = new CancellationTokenSource();
                var ct = tokenSource.Token;

                await taskToWaitFor(ct);
            }
            catch (Exception e)
            {
                HandleException(e.Message, e.StackTrace, LogType.Exception);
            }
        }

        /// <summary>
        /// Same runner, but the caller supplies the token.
        /// </summary>
        public async void ExecTaskAsync(CancellationToken ct, Func<CancellationToken, Task> taskToWaitFor)
        {
            try
            {
                await taskToWaitFor(ct);
            }
            catch (Exception e)
            {
                HandleException(e.Message, e.StackTrace, LogType.Exception);
            }
        }

        /// <summary>
        /// Same runner for a task that takes one extra argument of type P0.
        /// </summary>
        public async void ExecTaskAsync<P0>(CancellationToken ct, Func<CancellationToken, P0, Task> taskToWaitFor, P0 p0)
        {
            try
            {
                await taskToWaitFor(ct, p0);
            }
            catch (Exception e)
            {
                HandleException(e.Message, e.StackTrace, LogType.Exception);
            }
        }

        #endregion

        #region Key Recharge Loop

        /// <summary>
        /// Starts the loop only if none is running.
        /// </summary>
        protected void StartCheckKeyRechargeLoop()
        {
            if (checkKeyRechargeCoroutine == null)
            {
                checkKeyRechargeCoroutine = StartCoroutine(CheckKeyRechargeLoop());
            }
        }

        /// <summary>
        /// Clears the handle after stopping, so StartCheckKeyRechargeLoop can start a new loop
        /// later.
        /// </summary>
        protected void StopCheckKeyRechargeLoop()
        {
            if (checkKeyRechargeCoroutine != null)
            {
                StopCoroutine(checkKeyRechargeCoroutine);
                checkKeyRechargeCoroutine = null;
            }
        }

        /// <summary>
        /// Starts the key recharge loop if needed.
        /// </summary>
        protected IEnumerator CheckKeyRechargeLoop()
        {
            // Config.CheckKeysAndTimestamp returns the seconds until the next check. The wait uses
            // real time plus one second. For example, a return value of 30 waits 31 seconds before
            // the next check.
            while (true)
            {
                var waitInSec = Config.CheckKeysAndTimestamp(SaveGameProvider);
                yield return new WaitForSecondsRealtime(waitInSec + 1); // add one extra seconds for safety
            }
        }

        #endregion

        #region Graphics
        /// <summary>
        /// Quality setting changes should NOT effect screenshots (game screenshots made in menu must be identical to those taken during race).
        /// This method applies the quality without saving the setting to the savegame.
        /// </summary>
        public void ChangeQualityIgnoringSaveGame(int newQualityLevel)
        {
            // Passes -1 for all three overrides.
            game.ChangeQualityWithOverrides(newQualityLevel, -1, -1, -1);
        }

        /// <summary>
        /// Quality setting changes should NOT effect screenshots (game screenshots made in menu must be identical to those taken during race).
        /// This method applies the quality AND saves the setting to the savegame.
        /// </summary>
        public void ChangeQuality(int newQualityLevel)
        {
            // Used by Init to apply the stored quality level once the game scene is ready.
            game.ChangeQuality(newQualityLevel);
        }

        #endregion

        #region Unity event hooks

        // https://docs.unity3d.com/ScriptReference/MonoBehaviour.OnApplicationPause.html

        // Pause (suspend) does:
        // - Enable key recharge check

        // Resume does:
        // - Disable key recharch check
        // - perform savegame boot (cheater prevention).

        // Is also invoked on app start: https://issuetracker.unity3d.com/issues/android-application-dot-onpause-method-is-being-invoked-after-the-application-launches
        // Ignore the invokation on app start.

        void OnApplicationPause(bool isPaused)
        {
            // Events in the first 10 seconds since startup are ignored. For example, a pause
            // reported 5 seconds after launch neither starts the loop nor boots the savegame.
            // Later, pausing starts the loop, resuming stops it, and both boot the savegame once
            // it is initialized.
            if (Time.realtimeSinceStartup > 10)
            {
                if (isPaused)
                {
                    StartCheckKeyRechargeLoop();
                }
                else
                {
                    StopCheckKeyRechargeLoop();
                }

                if (SaveGameProvider.SaveGame.Initialized)
                {
                    SaveGameProvider.SaveGame.Boot();
                }
            }
        }
        #endregion

        #region Upload Logging

        /// <summary>
        /// Every message goes to the upload log and to the Unity log.
        /// </summary>
        public void AddToSaveGameUploadLog(string msg)
        {
            SaveGameUploadLog += msg;
            Debug.Log("SaveGame Upload: " + msg);
        }

        /// <summary>
        /// Logs success or failure with a local timestamp in yyyy-MM-dd-HH:mm:ss format, adding the
        /// error details on failure. The result is then shown in the sync indicator with the suffix
        /// "SaveG.".
        /// </summary>
        public void OnSaveGameUploadComplete(Request request)
        {
            if (request.IsSuccess())
            {
                AddToSaveGameUploadLog("SaveGame uploaded successfully on " + DateTime.Now.ToString("yyyy-MM-dd-HH:mm:ss") + "\n");
            }
            else
            {
                AddToSaveGameUploadLog("SaveGame upload failed on " + DateTime.Now.ToString("yyyy-MM-dd-HH:mm:ss") + "\n");
                AddToSaveGameUploadLog("Error: " + request.GetError() + ", " + request.GetErrorMessage() + "\n");
            }

            OnShowSyncResult(request.IsSuccess(), "SaveG.");
        }

        /// <summary>
        /// success and appendix go straight to the sync result UI.
        /// </summary>
        public void OnShowSyncResult(bool success, string appendix)
        {
            UiSyncResult.Show(success, appendix);
        }
        #endregion 

        #region Other Interactions

        /// <summary>
        /// Given to the menu in WaitForMenuToBeReady as its quit action. It calls Utils.Quit with
        /// an empty string.
        /// </summary>
        public void OnQuitGame()
        {
            Utils.Quit("");
        }

        #endregion

    }
}
