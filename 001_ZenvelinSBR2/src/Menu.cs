/*
 * Drives the reusable main menu and its hand-over to gameplay. SetupMenu runs first: it activates
 * the object, waits for Awake and loads the inventory scene additively. It then exposes the header
 * and the level-details dialog through RuntimeDataProvider and wires the footer, meta menu and tab
 * bar callbacks. InitDelegates stores the game-switch and level-unload callbacks and wires
 * UiRegions and UiInventory; those stored callbacks are invoked without null checks. The animated
 * switches play a journal clip and wait for its length, then call the immediate switches, which
 * toggle the menu camera holder, UI states, inventory scenery playback and the camera far clip
 * plane.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenvelin.Helpers;
using Zenvelin.InputSystem;

namespace Zenvelin.SBR2
{
    public class Menu : MonoBehaviour
    {
        public delegate void OnSwitchToGame(bool resume);
        protected OnSwitchToGame onSwitchToGameRequested;

        protected System.Action onRequestLevelUnloadAfterMenuAnimation;

        public InputMatrixProvider InputMatrixProvider;

        public ConfigProvider ConfigProvider;
        public SaveGameProvider SaveGameProvider;
        public RuntimeDataProvider RuntimeDataProvider;

        public Camera Camera;
        public Light Light;

        public UiHeader UiHeader;
        public UiFooter UiFooter;
        public UiMainMenuTabBar UiTabBar;
        public UiMetaMenu UiMetaMenu;
        public UiLevelDetailsDialog UiLevelDetailsDialog;
        public UiFeedback UiFeedback;
        public UiSettings UiSettings;
        public UiRegions UiRegions;

        public MenuJournalHolder JournalHolder;

        [NonSerialized]
        public InventoryScenery InventoryScenery;
        public UiTutorials UiTutorials;

        /// <summary>
        /// True for the whole of SwitchToMenuAnimated, including the unload callback.
        /// SwitchToGameAnimated never touches it.
        /// </summary>
        [NonSerialized]
        public bool IsAnimating;

        /// <summary>
        /// Set only in Awake. SetupMenu polls it because a reused menu may have woken long before
        /// the call, or not yet.
        /// </summary>
        protected bool menuHasAwoken = false;
        protected bool menuSetupCompleted = false;
        public bool MenuIsReady { get { return menuSetupCompleted; } }

        public float ShowAnimLengthInSec => JournalHolder.GetShowAnimLengthInSec();

        protected void Awake()
        {
            menuHasAwoken = true;
        }

        public void OnLanguageChanged()
        {
            UiTabBar.OnLanguageChanged();
        }

        public Transform GetMenuCameraHolder()
        {
            return Camera.transform.parent;
        }

        /// <summary>
        /// Setup other MonoBehaviours.
        /// Since this menu object is reused it might not see it's awake method again.
        /// Thus we need a forced public method to call to setup everything.
        /// </summary>
        public async Task SetupMenu(CancellationToken ct, System.Action onQuitGame)
        {
            // Activation lets Unity run Awake on the object's first activation, and the wait below
            // depends on that.
            gameObject.SetActive(true); // enable menu object

            // Wait for awake or for load cancellation
            // We need to wait since after the scene load the game is still initializing and thus the UiHeader is not ready.
            while (!menuHasAwoken && !ct.IsCancellationRequested)
            {
                // A cancelled token only ends this wait. The method still continues to the scene
                // load, which receives the same token.
                await Awaiters.NextFrame; // wait
            }

            // load inventory scene
            await loadInventoryScenery(ct);

            // INIT all references to each other
            UiHeader.SetActiveAndInput(true);
            UiFooter.SetActiveAndInput(true);
            // Stored in shared runtime data so that other code reaches these UIs through
            // RuntimeDataProvider rather than through Menu.
            RuntimeDataProvider.Data.UiHeader = UiHeader;
            RuntimeDataProvider.Data.UiLevelDetailsDialog = UiLevelDetailsDialog;

            // Init all UIs
            UiFooter.InitDelegates(onOpenMetaMenu);
            // onQuitGame is only handed to the meta menu; Menu itself never calls it.
            UiMetaMenu.InitDelegates(onOpenFeedback, OpenSettings, onQuitGame);
            UiTabBar.InitDelegates(onTabChanged, onOpenMetaMenu);
            UiTabBar.SetActiveAndInput(true);
        }

        /// <summary>
        /// The loaded component can be null, which is why every later use of InventoryScenery is
        /// null-checked. SetupMenu ignores the returned flag.
        /// </summary>
        public async Task<bool> loadInventoryScenery(CancellationToken ct)
        {
            InventoryScenery = await UtilsAsync.LoadScene<InventoryScenery>("InventoryScenery", LoadSceneMode.Additive, ct);
            return InventoryScenery != null;
        }

        public void InitDelegates(OnSwitchToGame onSwitchToGameRequested,
                                  OnLevelStartRequested onLevelStartRequested,
                                  System.Action onRequestLevelUnloadAfterMenuAnimation)
        {
            // Both callbacks are stored before the lookups, so they stay set even if a lookup
            // below throws. A throw for UiInventory also leaves UiRegions already wired.
            this.onSwitchToGameRequested = onSwitchToGameRequested;
            this.onRequestLevelUnloadAfterMenuAnimation = onRequestLevelUnloadAfterMenuAnimation;

            // Init delegates which are part of the menu
            UiRegions uiRegions = Utils.FindObjectInAllLoadedScenes<UiRegions>(true);
            if (uiRegions != null)
            {
                uiRegions.InitDelegates(onLevelStartRequested);
            }
            else
            {
                throw new System.Exception("Menu.InitDelegates(): UiRegions could not be found!");
            }

            UiInventory uiInventory = Utils.FindObjectInAllLoadedScenes<UiInventory>(true);
            if (uiInventory != null)
            {
                uiInventory.InitDelegates(onLevelStartRequested, OpenSettings);
            }
            else
            {
                throw new System.Exception("Menu.InitDelegates(): UiInventory could not be found!");
            }
        }

        public IEnumerator SwitchToMenuAnimated(Transform gameCameraHolder, UiMainMenuTabBar.TabId tabId, bool gameIsActive)
        {
            IsAnimating = true;

            GetMenuCameraHolder().gameObject.SetActive(true);
            // The menu camera holder starts at the game camera's position. While the show clip
            // plays, the journal follows the game camera holder through MenuJournalHolder.Update.
            GetMenuCameraHolder().position = gameCameraHolder.position;
            JournalHolder.CameraHolder = gameCameraHolder;

            JournalHolder.gameObject.SetActive(true);
            JournalHolder.PlayShowAnimation();

            // Waits for the full clip length so the switch below happens as the show animation
            // ends. The immediate switch then reattaches the journal to the menu camera holder.
            yield return new WaitForSeconds(JournalHolder.GetShowAnimLengthInSec());

            SwitchToMenuImmediately(tabId, gameIsActive);

            if (!gameIsActive)
            {
                onRequestLevelUnloadAfterMenuAnimation();
            }

            IsAnimating = false;
        }

        public void SwitchToMenuImmediately(UiMainMenuTabBar.TabId tabId, bool gameIsActive)
        {
            GetMenuCameraHolder().gameObject.SetActive(true);
            JournalHolder.CameraHolder = GetMenuCameraHolder();

            // Whether region 1, 1 is unlocked decides the header state; until then the NoResources
            // state is used.
            if (SaveGameProvider.SaveGame.IsRegionUnlocked(1, 1))
            {
                UiHeader.SetState(UiHeader.State.Default, animate: false, refresh: false);
            }
            else
            {
                UiHeader.SetState(UiHeader.State.NoResources, animate: false, refresh: false);
            }

            UiFooter.SetState(UiFooter.State.Default);
            UiTabBar.SwitchToMenu(tabId, gameIsActive);

            if (InventoryScenery != null)
            {
                // Set to true here whatever tabId is; onTabChanged later limits playback to the
                // Inventory tab.
                InventoryScenery.Play = true;
            }

            // The menu uses a far plane of 3, and SwitchToGameImmediately restores 3000 for
            // gameplay.
            Camera.farClipPlane = 3;
        }

        public IEnumerator SwitchToGameAnimated()
        {
            GetMenuCameraHolder().gameObject.SetActive(false);

            JournalHolder.gameObject.SetActive(true);
            JournalHolder.PlayHideAnimation();

            // The UIs switch to their game states at the start of the hide clip, and
            // SwitchToGameImmediately repeats the call at the end.
            switchUisToGame();

            // Waits 0.05 seconds less than the clip, so a 1.0 second clip gives a 0.95 second wait
            // before the final switch.
            yield return new WaitForSeconds(JournalHolder.GetHideAnimLengthInSec() - 0.05f);

            SwitchToGameImmediately();
        }

        public void SwitchToGameImmediately()
        {
            JournalHolder.CameraHolder = GetMenuCameraHolder();
            // Called directly because the journal is deactivated on the next line and would not
            // run Update again to snap to the menu camera holder.
            JournalHolder.Update();
            JournalHolder.gameObject.SetActive(false);
            GetMenuCameraHolder().gameObject.SetActive(false);

            switchUisToGame();

            if (InventoryScenery != null)
            {
                InventoryScenery.Play = false;
            }

            Camera.farClipPlane = 3000;
        }

        protected void switchUisToGame()
        {
            UiTabBar.SwitchToGame();
            UiHeader.SetState(UiHeader.State.Hidden, animate: false, refresh: false);
            UiFooter.SetState(UiFooter.State.Hidden);
        }

        /// <summary>
        /// When resume == true then the game is resumed. If not it's started.
        /// </summary>
        /// <param name="resumeGame"></param>
        public void RequestGame(bool resumeGame)
        {
            onSwitchToGameRequested(resumeGame);
        }

        protected void onTabChanged(UiMainMenuTabBar.TabId tabId)
        {
            if (InventoryScenery != null)
            {
                // Scenery plays only while the Inventory tab is selected.
                InventoryScenery.Play = (tabId == UiMainMenuTabBar.TabId.Inventory);
            }
        }

        protected void onOpenMetaMenu()
        {
            UiMetaMenu.SetActiveAndInput(true);
        }

        protected void onOpenFeedback()
        {
            UiFeedback.SetActiveAndInput(true);
        }

        public void OpenSettings()
        {
            UiSettings.SetActiveAndInput(true);
        }

        /// <summary>
        /// Opens settings on the given tab; the parameterless overload leaves the tab choice to
        /// UiSettings.
        /// </summary>
        public void OpenSettings(int tabId)
        {
            UiSettings.SetActiveAndInput(true);
            UiSettings.ShowTabAndContent(tabId);
        }
    }
}
