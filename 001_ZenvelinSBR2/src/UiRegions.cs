/*
 * Builds and drives the region buttons of one difficulty and hands control to UiLevels.
 * UpdateVisuals rebuilds the region list from the level configs and reuses or creates buttons by
 * index, which keeps regions and regionButtons parallel. playUnlockAnimation and OnPointerClick
 * rely on that pairing and on UpdateVisuals having run for the current difficulty.
 * SetActiveAndInput either shows this screen or skips straight to the levels, and it clears the
 * one-shot race-result hint from RuntimeData on both paths.
 */
using System.Collections.Generic;
using System.Linq;
using Zenvelin.Helpers;
using Zenvelin.InputSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Region selection of the Regions tab: one button per region of the selected difficulty (from
    /// Config.Levels), locked until the save game unlocks a level in it, with the finished levels.
    /// A region opens UiLevels. Coming back from a race it opens the selected region's levels at
    /// once (RuntimeData.ShowLevelsInRegionsAutomatically); after a first success that unlocked a
    /// region the new region's button plays its unlock animation instead.
    /// </summary>
    public class UiRegions : UiBaseForMatrix<UiStack>
    {
        public SaveGameProvider SaveGameProvider;
        public RuntimeDataProvider RuntimeDataProvider;
        /// <summary>
        /// Resolved through getUiLevels when not assigned.
        /// </summary>
        public UiLevels UiLevels;

        /// <summary>
        /// Inactive template; a copy named "Btn Region N" is made for each region.
        /// </summary>
        public GameObject RegionBtnTemplate;
        public TextMeshProUGUI DifficultyTf;
        public GameObject DifficultyPrevBtn;
        public GameObject DifficultyNextBtn;

        /// <summary>
        /// This list grows but never shrinks. Buttons made for a difficulty with many regions are
        /// kept and hidden when fewer are needed, and entry i belongs to regions[i] while i is
        /// below regions.Count.
        /// </summary>
        protected List<GameObject> regionButtons = new List<GameObject>();
        /// <summary>
        /// Sorted distinct region numbers of the selected difficulty, rebuilt by UpdateVisuals.
        /// </summary>
        protected List<int> regions = new List<int>();

        public override UiStack GetUiStack()
        {
            return UiStack.TabContent;
        }

        public void InitDelegates(OnLevelStartRequested onLevelStartRequested)
        {
            getUiLevels().InitDelegates(onLevelStartRequested);
        }

        /// <summary>
        /// Looks the screen up in the loaded scenes on the first call and caches it in the field.
        /// Later calls, and later direct uses of UiLevels, then see the same object.
        /// </summary>
        protected UiLevels getUiLevels()
        {
            if (UiLevels == null)
                UiLevels = Utils.FindObjectInAllLoadedScenes<UiLevels>(true);
            return UiLevels;
        }

        public override void SetActiveAndInput(bool active)
        {
            var data = RuntimeDataProvider.Data;
            // The levels screen opens instead of this one. The base activation is skipped, so
            // UpdateVisuals does not run on this path.
            if (active && data.ShowLevelsInRegionsAutomatically)
            {
                // The levels replace this screen, so the race result's region hint is used up too.
                data.NeedsToShowLastestRaceResultInRegions = false;
                var saveGame = SaveGameProvider.SaveGame;
                showLevels(saveGame.SelectedDifficulty, saveGame.SelectedRegion);
                return;
            }

            base.SetActiveAndInput(active);
            if (active)
            {
                UpdateVisuals();

                // The hint is handled after UpdateVisuals, so regions is filled before
                // playUnlockAnimation looks up the button.
                if (data.NeedsToShowLastestRaceResultInRegions)
                {
                    data.NeedsToShowLastestRaceResultInRegions = false;
                    var result = data.RaceResult;
                    if (result != null && result.DidUnlockNewRegion)
                        playUnlockAnimation(result.UnlockedRegion);
                }
            }
        }

        protected void showLevels(int difficulty, int region)
        {
            // This screen is deactivated before UiLevels is activated, so only one tab content is
            // shown.
            base.SetActiveAndInput(false);
            getUiLevels().SetActiveAndInput(true);
            // The field was set by getUiLevels on the previous line.
            UiLevels.Show(difficulty, region);
        }

        public void UpdateVisuals()
        {
            var saveGame = SaveGameProvider.SaveGame;
            int difficulty = saveGame.SelectedDifficulty;

            DifficultyTf.SetTermAndLocalizeFont("Difficulty" + difficulty, Localize.Font.FontHeader);
            // Each arrow is shown only when the neighbouring difficulty is unlocked in the save
            // game.
            DifficultyPrevBtn.SetActive(saveGame.IsDifficultyUnlocked(difficulty - 1));
            DifficultyNextBtn.SetActive(saveGame.IsDifficultyUnlocked(difficulty + 1));

            // For example, levels of this difficulty in regions 3, 1, 3, 2 give [1, 2, 3].
            regions = Config.Levels.Where(l => l.Difficulty == difficulty).Select(l => l.Region).Distinct().OrderBy(r => r).ToList();
            for (int i = 0; i < regions.Count; i++)
            {
                // A new button is cloned from the template only when there are fewer existing
                // buttons than regions.
                if (i >= regionButtons.Count)
                {
                    regionButtons.Add(UtilsGame.InstantiateButton(RegionBtnTemplate, InputMatrixProvider));
                }

                var btn = regionButtons[i];
                int region = regions[i];
                bool unlocked = saveGame.IsRegionUnlocked(difficulty, region);
                btn.name = "Btn Region " + region;
                btn.SetActive(true);

                var button = btn.GetComponent<Button>();
                // A locked region keeps a visible button that cannot be clicked.
                if (button != null)
                    button.interactable = unlocked;

                var label = btn.GetComponentInChildren<TextMeshProUGUI>(true);
                if (label != null)
                {
                    // Label example: a region with 5 levels, 2 of them finished, shows the region
                    // name, a line break and 2/5.
                    var levels = Config.GetLevelConfigsForRegion(difficulty, region);
                    int finished = levels.Count(l => saveGame.IsLevelFinished(l));
                    string name = UiLevels.GetRegionName(Config.GetTotalRegionNr(difficulty, region));
                    label.SetTextAndLocalizeFont(name + "\n" + finished + "/" + levels.Count, Localize.Font.FontHeader);
                }
            }

            // Surplus buttons from a difficulty with more regions are hidden.
            for (int i = regions.Count; i < regionButtons.Count; i++)
                regionButtons[i].SetActive(false);
            // The template stays inactive, so only its copies are shown.
            RegionBtnTemplate.SetActive(false);
        }

        protected void playUnlockAnimation(int region)
        {
            // A region that is not in the current list, for example one of another difficulty, is
            // ignored.
            int index = regions.IndexOf(region);
            if (index < 0)
                return;
            var anim = regionButtons[index].GetComponentInChildren<Animation>(true);
            if (anim != null)
                anim.Play();
        }

        protected void selectDifficulty(int difficulty)
        {
            var saveGame = SaveGameProvider.SaveGame;
            // An out-of-range or locked difficulty leaves the selection unchanged. For example,
            // going back from difficulty 1 asks for 0 and does nothing.
            if (difficulty < 1 || difficulty > Config.MaxDifficulty || !saveGame.IsDifficultyUnlocked(difficulty))
                return;

            saveGame.SelectedDifficulty = difficulty;
            UpdateVisuals();
        }

        public override bool OnPointerClick(GameObject target)
        {
            if (target == DifficultyPrevBtn)
            {
                selectDifficulty(SaveGameProvider.SaveGame.SelectedDifficulty - 1);
                return true;
            }
            if (target == DifficultyNextBtn)
            {
                selectDifficulty(SaveGameProvider.SaveGame.SelectedDifficulty + 1);
                return true;
            }

            int index = regionButtons.IndexOf(target);
            // The count check ignores hidden surplus buttons whose index is past the current
            // regions.
            if (index >= 0 && index < regions.Count)
            {
                var saveGame = SaveGameProvider.SaveGame;
                // Locked regions stay closed (their button is not interactable either).
                if (saveGame.IsRegionUnlocked(saveGame.SelectedDifficulty, regions[index]))
                {
                    // Stored so that a later return from a race reopens this region's levels
                    // through the automatic path.
                    saveGame.SelectedRegion = regions[index];
                    showLevels(saveGame.SelectedDifficulty, regions[index]);
                }
                // The click is consumed even when the region is locked.
                return true;
            }
            return false;
        }
    }
}
