/*
 * Fills a level's detail dialog from its config, its save data and any map item the inventory
 * holds for it, then shows the requested tab. Spawn must run first: it stores the start delegate
 * and the level, sets the texts and which start buttons respond, and gives the challenge list a
 * callback. Every start goes through startLevel, which checks the unlock again, closes the dialog
 * and forwards the request.
 */
using Zenvelin.Helpers;
using Zenvelin.InputSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Details of one level, opened from UiLevels through RuntimeData.UiLevelDetailsDialog, with
    /// three tabs: Explore (ride the level with a map item from the inventory), Race, and
    /// Challenges (UiLevelDetailsChallenges, whose entries start a challenge). Starting closes the
    /// dialog and hands the request to the OnLevelStartRequested delegate. A locked level starts
    /// nothing.
    /// </summary>
    public class UiLevelDetailsDialog : UiBaseForMatrix<UiStack>
    {
        public enum Tab { Explore, Race, Challenges }

        public SaveGameProvider SaveGameProvider;
        public RuntimeDataProvider RuntimeDataProvider;

        public TextMeshProUGUI TitleTf;
        public GameObject TabExploreBtn;
        public GameObject TabRaceBtn;
        public GameObject TabChallengesBtn;
        public GameObject CloseBtn;

        public GameObject ExploreCtn;
        public TextMeshProUGUI ExploreInfoTf;
        public GameObject StartExploreBtn;
        public GameObject RaceCtn;
        public TextMeshProUGUI RaceInfoTf;
        public GameObject StartRaceBtn;
        public UiLevelDetailsChallenges Challenges;

        protected OnLevelStartRequested onLevelStartRequested;
        protected LevelConfig levelConfig;
        /// <summary>
        /// This may be null, which counts as locked.
        /// </summary>
        protected LevelData levelData;
        /// <summary>
        /// Null when the inventory holds no map for this level; Explore then cannot start.
        /// </summary>
        protected Item mapItem;
        protected Tab currentTab;

        public LevelConfig LevelConfig => levelConfig;
        public Tab CurrentTab => currentTab;

        public override UiStack GetUiStack()
        {
            return UiStack.MenuOverlay;
        }

        public void Spawn(OnLevelStartRequested onLevelStartRequested, LevelConfig levelConfig, LevelData levelData, Tab tab)
        {
            this.onLevelStartRequested = onLevelStartRequested;
            this.levelConfig = levelConfig;
            this.levelData = levelData;
            mapItem = SaveGameProvider.SaveGame.Inventory.GetMapForLevel(levelConfig.Difficulty, levelConfig.Region, levelConfig.Level);

            SetActiveAndInput(true);

            // The title joins the region's name, looked up by its running number across all
            // difficulties, with the level number, as in "<region> - 3".
            string regionName = UiLevels.GetRegionName(Config.GetTotalRegionNr(levelConfig.Difficulty, levelConfig.Region));
            TitleTf.SetTextAndLocalizeFont(regionName + " - " + levelConfig.Level, Localize.Font.FontHeader, Localize.Preset.Shadow);

            bool unlocked = isUnlocked();
            ExploreInfoTf.SetTermAndLocalizeFont(mapItem != null ? "ExploreWithMap" : "ExploreNoMap", Localize.Font.FontText);
            // levelData is only read when the level is unlocked, which already means it is not
            // null.
            RaceInfoTf.SetTermAndLocalizeFont(unlocked ? (levelData.Finished ? "RaceFinished" : "RaceNotFinished") : "LevelLocked", Localize.Font.FontText);
            // Interactability only gates the buttons; startLevel checks the unlock again on every
            // start.
            setInteractable(StartExploreBtn, unlocked && mapItem != null);
            setInteractable(StartRaceBtn, unlocked);

            // The challenge list shows a just completed challenge once; the flag is used up here.
            Challenges.SetData(onStartChallenge, levelConfig, levelData);
            RuntimeDataProvider.Data.NeedsToShowChallengeCompletedInLevelDetails = false;

            ShowTab(tab);
        }

        public void ShowTab(Tab tab)
        {
            // Exactly one of the three containers stays active.
            currentTab = tab;
            ExploreCtn.SetActive(tab == Tab.Explore);
            RaceCtn.SetActive(tab == Tab.Race);
            Challenges.gameObject.SetActive(tab == Tab.Challenges);
        }

        protected bool isUnlocked()
        {
            return levelData != null && levelData.Unlocked;
        }

        protected void setInteractable(GameObject btn, bool interactable)
        {
            var button = btn.GetComponent<Button>();
            if (button != null)
                button.interactable = interactable;
        }

        /// <summary>
        /// The level config passed by the list is ignored; the dialog's stored one is used.
        /// </summary>
        protected void onStartChallenge(ChallengeConfig challengeConfig, LevelConfig levelConfig)
        {
            startLevel(RaceType.Challenge, challengeConfig, null);
        }

        protected void startLevel(RaceType raceType, ChallengeConfig challengeConfig, Item itemWithMap)
        {
            // The unlock is checked here because challenge entries call in without passing the
            // start buttons.
            if (!isUnlocked())
                return;

            // The dialog closes before the request is handed on.
            SetActiveAndInput(false);
            onLevelStartRequested?.Invoke(raceType, levelConfig, challengeConfig, itemWithMap);
        }

        public override bool OnKeyDown(KeyCode key)
        {
            if (UtilsInput.BackPressed())
            {
                // Back only closes the dialog; Spawn sets all texts and state again on the next
                // opening.
                SetActiveAndInput(false);
                return true;
            }
            return false;
        }

        public override bool OnPointerClick(GameObject target)
        {
            if (target == CloseBtn)
                SetActiveAndInput(false);
            else if (target == TabExploreBtn)
                ShowTab(Tab.Explore);
            else if (target == TabRaceBtn)
                ShowTab(Tab.Race);
            else if (target == TabChallengesBtn)
                ShowTab(Tab.Challenges);
            else if (target == StartExploreBtn)
            {
                // The map is checked again here; startLevel checks the unlock.
                if (mapItem != null)
                    startLevel(RaceType.Explore, null, mapItem);
            }
            else if (target == StartRaceBtn)
                startLevel(RaceType.Race, null, null);
            else
                // The challenge entries are handled by the hosted list, which is no matrix listener.
                return Challenges.gameObject.activeSelf && Challenges.OnPointerClick(target);
            // Each branch above handled its own button, so the click is consumed.
            return true;
        }
    }
}
