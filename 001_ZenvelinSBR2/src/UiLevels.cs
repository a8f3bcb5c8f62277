/*
 * Displays the level buttons for one difficulty and region pair and handles choosing a level or
 * going back. Show fills buttons from the region's level configs and save data, hides the buttons
 * it doesn't use, and then either restores a stored scroll position or focuses a level. It then
 * rebuilds the paired hide and show DOTween sequences, adds any unlock animations from the latest
 * race result, and can attach the first-map tutorial to the end of the show animation. Scroll
 * positions are stored per total region number by a scroll listener that is registered while the
 * view is enabled. Clicks and the back key both go through OnAction, which either spawns the level
 * details dialog or hides this view and reactivates the regions view.
 */
using DG.Tweening;
using Zenvelin.Helpers;
using Zenvelin.Helpers.Control;
using Zenvelin.Helpers.SelectionHelper;
using Zenvelin.Helpers.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Zenvelin.SBR2
{
    public class UiLevels : UiBaseForMatrixWithAnimations
    {
        /// <summary>
        /// ShowLevelDetails needs a button argument in OnAction, and Back ignores it.
        /// </summary>
        public enum Action { ShowLevelDetails, Back }

        public SaveGameProvider SaveGameProvider;
        public RuntimeDataProvider RuntimeDataProvider;
        public UiRegions UiRegions;
        public ScrollRect LevelsScrollRect;
        public TextMeshProUGUI RegionNameLbl;
        public GameObject RegionCtn;
        public GameObject BackBtn;

        /// <summary>
        /// Found in Awake, including inactive children, and refreshed in Show before any scrolling,
        /// so the content width matches the buttons that are currently active.
        /// </summary>
        protected ContentSizeFitterForChildren levelsContentSizeFitter;

        protected UiLevelButton[] allLevelButtons;
        /// <summary>
        /// Lazily cached with inactive children included, so buttons that Show deactivates stay in
        /// the array. Its hierarchy order defines both the reverse search in Show and
        /// focusedLevelButtonIndex.
        /// </summary>
        public UiLevelButton[] AllLevelButtons
        {
            get
            {
                if(allLevelButtons == null)
                    allLevelButtons = GetComponentsInChildren<UiLevelButton>(true);
                return allLevelButtons;
            }
        }

        public override UiStack GetUiStack()
        {
            return UiStack.TabContent;
        }

        /// <summary>
        /// Set by Show and read by scrollChanged and the tutorial check, so both refer to the
        /// region most recently shown.
        /// </summary>
        protected int difficulty;
        protected int region;

        /// <summary>
        /// Index into AllLevelButtons rather than into the region's configs. OnInputEnabled
        /// reselects this button in gamepad mode.
        /// </summary>
        protected int focusedLevelButtonIndex = 0;
        protected UiSelectionHelper selectionHelper;
        public UiSelectionHelper SelectionHelper
        {
            get
            {
                if (selectionHelper == null)
                    selectionHelper = GetComponent<UiSelectionHelper>();
                return selectionHelper;
            }
        }

        /// <summary>
        /// Keyed by the total region number from Config.GetTotalRegionNr, with values clamped to
        /// 0..1. A missing key means no position is stored, and getLastViewedLevel reports that as
        /// -1.
        /// </summary>
        protected Dictionary<int, float> lastScrollViewPosPerRegion;

        /// <summary>
        /// Kept only in memory, so the tutorial starts at most once per lifetime of this component
        /// even while the save game still asks for it.
        /// </summary>
        protected bool tmpTutorialFirstMapStartedThisSession = false;

        protected OnLevelStartRequested onLevelStartRequested;
        /// <summary>
        /// Must be called before a level is opened, because OnAction passes the stored delegate on
        /// to the details dialog.
        /// </summary>
        public void InitDelegates(OnLevelStartRequested onLevelStartRequested)
        {
            this.onLevelStartRequested = onLevelStartRequested;
        }

        public void Awake()
        {
            // Created in Awake, which Unity runs before OnEnable adds the scroll listener that
            // writes into this dictionary.
            lastScrollViewPosPerRegion = new Dictionary<int, float>();
            levelsContentSizeFitter = GetComponentInChildren<ContentSizeFitterForChildren>(true);
        }

        public void Show(int difficulty, int region)
        {
            // Existing animations are cleaned up first, because this method clears and refills
            // both the hide and show sequences.
            cleanUpAnimations();

            this.difficulty = difficulty;
            this.region = region;

            int regionNr = Config.GetTotalRegionNr(difficulty, region);
            RuntimeDataProvider.Data.ShowLevelsInRegionsAutomatically = true;
            Localize.SetTextAndLocalizeFont(RegionNameLbl, Config.TextArrowLeft+" "+GetRegionName(regionNr), Localize.Font.FontHeader);

            var configsInRegion = Config.GetLevelConfigsForRegion(this.difficulty, this.region);
            foreach (var levelConfig in configsInRegion)
            {
                // SingleOrDefault throws if two buttons share a grid position, and a null result
                // raises the exception below. Each config therefore needs exactly one button, and
                // buttons are reused across regions by grid position.
                UiLevelButton btn = AllLevelButtons.SingleOrDefault((b) => { return b.GridPosition == levelConfig.PositionInUiGrid; });
                if (btn != null)
                {
                    btn.gameObject.SetActive(true);
                    btn.SetData(levelConfig,
                                SaveGameProvider.SaveGame.GetLevelData(levelConfig),
                                SaveGameProvider.SaveGame.Inventory.HasMapForLevel(levelConfig),
                                SaveGameProvider.SaveGame);
                }
                else
                {
                    throw new Exception("Level Button missing for level config: " + levelConfig);
                }
            }

            // hide and clean unused buttons
            var allButtons = AllLevelButtons;
            foreach (var btn in allButtons)
            {
                // Reverse pass: any button whose grid position has no config in this region is
                // cleared and deactivated. For example, a region with 8 configs leaves every other
                // button hidden.
                var levelConfig = configsInRegion.SingleOrDefault((l) => { return l.PositionInUiGrid == btn.GridPosition; });
                // level is too far away, hide them
                if (levelConfig == null)
                {
                    btn.ClearData();
                    btn.gameObject.SetActive(false);
                }
            }

            // Setup neigbours (after all btns and contents are visible)
            foreach (var levelConfig in configsInRegion)
            {
                UiLevelButton btn = AllLevelButtons.SingleOrDefault((b) => { return b.GridPosition == levelConfig.PositionInUiGrid; });
                if (btn != null)
                {
                    btn.UpdateNeighbours(levelConfig);
                }
            }

            // Layout is refreshed and the ScrollRect forced to update before a normalized position
            // is set, so the position maps onto the new content width instead of the previous
            // region's.
            levelsContentSizeFitter.Refresh();
            LevelsScrollRect.ForceUpdate();

            // Scroll to start or last scroll pos or to currently open level.
            float lastScrollViewPos = getLastViewedLevel(regionNr);
            bool focusMostRightUnlockedLevel = false;
            // Gamepad mode always focuses a button because it needs a selected object; pointer
            // modes prefer the remembered scroll position.
            if (ControlDetector.Instance.IsMode(ControlMode.Touch, ControlMode.KeyboardAndMouse))
            {
                if (lastScrollViewPos >= 0)
                {
                    LevelsScrollRect.horizontalNormalizedPosition = lastScrollViewPos;
                }
                else
                {
                    focusMostRightUnlockedLevel = true;
                }
            }
            else
            {
                focusMostRightUnlockedLevel = true;
            }

            if (focusMostRightUnlockedLevel)
            {
                bool foundLevel = false;
                // Walks the array backwards, so the last active, unlocked button with a config in
                // hierarchy order is the one focused and scrolled to immediately.
                for (int i = AllLevelButtons.Count() - 1; i >= 0; i--)
                {
                    var btn = AllLevelButtons[i];
                    if (btn.gameObject.activeInHierarchy && btn.IsUnlocked() && btn.GetConfig() != null)
                    {
                        FocusButton(btn, true, true);
                        foundLevel = true;
                        break;
                    }
                }

                // scroll to start
                if (!foundLevel)
                {
                    // With nothing unlocked, the view scrolls to the start and stores 0, so later
                    // Shows in pointer modes restore the start. Focus then goes to level 1 of this
                    // difficulty and region.
                    LevelsScrollRect.horizontalNormalizedPosition = 0;
                    setLastScrollViewPos(regionNr, LevelsScrollRect.horizontalNormalizedPosition);
                    // focus first button on start
                    FocusButton(AllLevelButtons.FirstNonAlloc((b) => 
                                { 
                                    return  b.LevelConfig != null && 
                                            b.LevelConfig.Difficulty == difficulty && 
                                            b.LevelConfig.Region == region && 
                                            b.LevelConfig.Level == 1; 
                                }), 
                                true, 
                                true);
                }
            }

            // Hide animation
            HideAnimationSequence.Clear();
            Sequence tmpSequence = DOTween.Sequence();
            // An empty sequence has duration 0, so t starts at 0.
            float t = tmpSequence.Duration(true);
            foreach (var btn in AllLevelButtons)
            {
                if (btn.gameObject.activeInHierarchy)
                {
                    // Each active button starts 0.01 s after the previous one. With 20 active
                    // buttons, the last starts at 0.20 and ends at 0.30.
                    t += 0.01f;
                    // from false: the button moves 50 units left of where it is and fades to alpha
                    // 0.
                    tmpSequence.Insert(t, UtilsGameAnimation.CreateAnchorMoveXTweenWithMemory(tweenWithMemoryList, btn, -50, 0.1f, relative: true, from: false, Ease.InCubic).GetTween());
                    tmpSequence.Insert(t, UtilsGameAnimation.CreateFadeTweenWithMemory       (tweenWithMemoryList, btn.CanvasGroup, 0f, 0.1f, relative: false, from: false, Ease.InCubic).GetTween());
                }
            }
            // The back button is placed relative to the final button offset. With 20 buttons, t is
            // 0.20, so the back button starts at 0.10 and the region container at 0.20.
            tmpSequence.Insert(t - 0.1f, UtilsGameAnimation.CreateAnchorMoveXTweenWithMemory(tweenWithMemoryList, BackBtn, -570, 0.1f, relative: true, from: false, Ease.InCubic).GetTween());
            tmpSequence.Insert(t       , UtilsGameAnimation.CreateAnchorMoveXTweenWithMemory(tweenWithMemoryList, RegionCtn, -320, 0.1f, relative: true, from: false, Ease.InCubic).GetTween());
            // Built paused so nothing moves now; playback is driven through HideAnimationSequence.
            tmpSequence.Pause();
            HideAnimationSequence.PushAnimation(new ControllableAnimationDoTween(tmpSequence));

            // Show animation
            ShowAnimationSequence.Clear();
            tmpSequence = DOTween.Sequence();
            // Mirror of the hide sequence: with from true, each button tweens from the 50-unit
            // offset and alpha 0 back to its current state.
            t = 0;
            foreach (var btn in AllLevelButtons)
            {
                if (btn.gameObject.activeInHierarchy)
                {
                    t += 0.01f;
                    tmpSequence.Insert(t, UtilsGameAnimation.CreateAnchorMoveXTweenWithMemory(tweenWithMemoryList, btn, -50, 0.1f, relative: true, from: true, Ease.OutCubic).GetTween());
                    tmpSequence.Insert(t, UtilsGameAnimation.CreateFadeTweenWithMemory       (tweenWithMemoryList, btn.CanvasGroup, 0f, 0.1f, relative: false, from: true, Ease.OutCubic).GetTween());
                }
            }
            // Unlike the hide sequence, these start times are fixed (container at 0, back button
            // at 0.05) and don't depend on the button count.
            tmpSequence.Insert(0.05f, UtilsGameAnimation.CreateAnchorMoveXTweenWithMemory(tweenWithMemoryList, BackBtn, -570, 0.1f, relative: true, from: true, Ease.OutCubic).GetTween());
            tmpSequence.Insert(     0, UtilsGameAnimation.CreateAnchorMoveXTweenWithMemory(tweenWithMemoryList, RegionCtn, -320, 0.1f, relative: true, from: true, Ease.OutCubic).GetTween());
            tmpSequence.Pause();
            ShowAnimationSequence.PushAnimation(new ControllableAnimationDoTween(tmpSequence));

            // Needs to show level?
            if (RuntimeDataProvider.Data.NeedsToShowLatestRaceResultInLevels)
            {
                // Cleared before use, so a race result is presented only once.
                RuntimeDataProvider.Data.NeedsToShowLatestRaceResultInLevels = false;

                var unlockedLevelBtns = getUnlockedLevelButtons(RuntimeDataProvider.Data.RaceResult);

                // Every unlock animation from this result is added under the same new group index
                // of the show sequence.
                int groupId = ShowAnimationSequence.NextIndex();
                foreach (var unlockedLevelBtn in unlockedLevelBtns)
                {
                    // The callback requests selection of the unlocked button with priority 99, but
                    // only in gamepad mode.
                    ShowAnimationSequence.AddAnimation(groupId, unlockedLevelBtn.ScheduleUnlockAnimation(() => {
                        if (ControlDetector.Instance.Mode == ControlMode.Gamepad)
                        {
                            UiSelectionHelperRoot.Instance.RequestSelection(unlockedLevelBtn.gameObject, 99);
                        }
                    }));
                    // hide again
                    unlockedLevelBtn.SimulateLockedVisualState();
                }
            }

            ShowAnimationSequence.Play();
            // The sequence is started and then paused at once if this view isn't currently
            // receiving input.
            if (!InputMatrixProvider.InputMatrix.IsReceivingInput(this))
            {
                ShowAnimationSequence.SetPaused(true);
            }

            // Tutorial
            if (this.difficulty == 1 && this.region == 0 
                && !tmpTutorialFirstMapStartedThisSession 
                && SaveGameProvider.SaveGame.NeedsToShowTutorial(SaveGame.Tutorial.FirstMapLevel))
            {
                // Listener notifications are switched off before the tutorial is attached to the
                // show animation's completion.
                tmpTutorialFirstMapStartedThisSession = true;
                InputMatrixProvider.InputMatrix.SetNotifyListeners(false);
                ShowAnimationSequence.AddOnCompleteListener(startFirstMapTutorial);
            }
        }

        protected void startFirstMapTutorial()
        {
            // The listener removes itself first, so later completions of the show sequence don't
            // start the tutorial again. The target is level 4 of difficulty 1, region 0.
            ShowAnimationSequence.RemoveOnCompleteListener(startFirstMapTutorial);
            var tutorialTargetButton = getLevelButton(1, 0, 4);
            Main.Instance.ShowMenuTutorialStep(
                SaveGame.Tutorial.FirstMapLevel, 1,
                encapsulationTargets: new RectTransform[] { tutorialTargetButton.transform as RectTransform }
            );
        }

        protected UiLevelButton getLevelButton(int difficulty, int region, int level)
        {
            // Searches every button, including inactive ones, by its current LevelConfig.
            return AllLevelButtons.FirstOrDefault((b) => { return b.LevelConfig != null && b.LevelConfig.IsLevel(difficulty, region, level); });
        }

        protected List<UiLevelButton> getUnlockedLevelButtons(RaceResult raceResult)
        {
            List<UiLevelButton> unlockedButtons = new List<UiLevelButton>();
            // Buttons are returned only when the race unlocked a new level and neither a new
            // difficulty nor a new region; otherwise the list is empty.
            if(   !raceResult.DidUnlockNewDifficulty
               && !raceResult.DidUnlockNewRegion
               && raceResult.DidUnlockNewLevel)
            {
                foreach (var unlockedLevel in raceResult.LevelConfig.UnlocksLevels)
                {
                    // Only active buttons are searched, so they belong to the region just shown
                    // and matching on level number alone is enough. UnlocksLevels {5, 6} yields
                    // the buttons for levels 5 and 6 when they are active.
                    var btn = AllLevelButtons.FirstOrDefault((b) => { 
                        return b.gameObject.activeInHierarchy 
                               && b.LevelConfig != null && b.LevelConfig.Level == unlockedLevel; 
                    });
                    if(btn != null)
                    {
                        unlockedButtons.Add(btn);
                    }
                }
            }
            return unlockedButtons;
        }

        private void OnEnable()
        {
            // Paired with the removal in OnDisable, so positions are recorded only while the view
            // is enabled.
            LevelsScrollRect.onValueChanged.AddListener(scrollChanged);
        }

        public override void OnDisable()
        {
            base.OnDisable();
            LevelsScrollRect.onValueChanged.RemoveListener(scrollChanged);
        }

        public override void OnInputEnabled()
        {
            base.OnInputEnabled();
            if (ControlDetector.Instance.Mode == ControlMode.Gamepad)
            {
                // Restores the selection saved by FocusButton when input returns, in gamepad mode.
                UiSelectionHelperRoot.Instance.RequestSelection(AllLevelButtons[focusedLevelButtonIndex].gameObject, 99);
            }
        }

        /// <summary>
        /// Takes the total region number. 0 maps to the "Tutorial" term, and any other value to a
        /// term such as "Region 3".
        /// </summary>
        public static string GetRegionName(int region)
        {
            if(region == 0)
            {
                return Localize.Term("Tutorial");
            }
            return Localize.Term("Region " + region);
        }

        protected void setLastScrollViewPos(int region, float horizontalNormalizedPosition)
        {
            // Clamped because an elastic ScrollRect can report positions outside 0..1 while
            // overscrolling.
            lastScrollViewPosPerRegion[region] = Mathf.Clamp01(horizontalNormalizedPosition);
        }

        /// <summary>
        /// Returns -1 if there is unknown 
        /// </summary>
        protected float getLastViewedLevel(int region)
        {
            // Returns the stored normalized scroll position, or -1 if this region has none.
            if (lastScrollViewPosPerRegion.ContainsKey(region))
            {
                return lastScrollViewPosPerRegion[region];
            }

            return -1;
        }

        /// <summary>
        /// Killed at the start of each focus, so two scroll tweens never compete. It is set back to
        /// null when it completes.
        /// </summary>
        protected Tween tweenButtonFocus;
        /// <summary>
        /// Matches by reference; a button not in the array does nothing.
        /// </summary>
        public void FocusButton(UiLevelButton btn, bool scrollToButton, bool scrollImmediate)
        {
            for (int i = 0; i < AllLevelButtons.Length; i++)
            {
                var b = AllLevelButtons[i];
                if (b == btn)
                {
                    FocusButton(i, scrollToButton, scrollImmediate);
                    return;
                }
            }
        }

        /// <summary>
        /// indexToFocus must be a valid index into AllLevelButtons.
        /// </summary>
        public void FocusButton(int indexToFocus, bool scrollToButton, bool scrollImmediate)
        {
            UiLevelButton btn = AllLevelButtons[indexToFocus];
            UtilsDoTween.KillIfActive(tweenButtonFocus);
            if (scrollToButton)
            {
                if (scrollImmediate)
                {
                    LevelsScrollRect.ScrollToCenter(btn.transform as RectTransform, RectTransform.Axis.Horizontal);
                } else
                {
                    // The target is computed once at the start, then tweened over 0.5 s with
                    // OutQuad easing.
                    float targetNormalizedPos = LevelsScrollRect.CalcScrollToCenterNormalizedPosition(btn.transform as RectTransform, RectTransform.Axis.Horizontal);
                    tweenButtonFocus = DOTween.To(
                        () => LevelsScrollRect.horizontalNormalizedPosition,
                        (v) => {
                            LevelsScrollRect.horizontalNormalizedPosition = v;
                        },
                        targetNormalizedPos,
                        0.5f)
                        .SetEase(Ease.OutQuad)
                        .OnComplete(() => tweenButtonFocus = null);
                }
            }

            // The index is stored even when no scrolling happens, so OnInputEnabled can restore
            // it.
            focusedLevelButtonIndex = indexToFocus;
            if (ControlDetector.Instance.Mode == ControlMode.Gamepad)
            {
                UiSelectionHelperRoot.Instance.RequestSelection(AllLevelButtons[focusedLevelButtonIndex].gameObject, 99);
            }
        }

        public override bool OnKeyDown(KeyCode key)
        {
            // Back counts only while the selection helper has focus.
            if(SelectionHelper.HasFocus() && UtilsInput.BackPressed())
            {
                OnAction(Action.Back);
                return true;
            }
            return false;
        }

        public override bool OnPointerClick(GameObject target)
        {
            if (target.GetComponent<UiLevelButton>() != null)
            {
                var btn = target.GetComponent<UiLevelButton>();
                OnAction(Action.ShowLevelDetails, btn);
                return true;
            }
            else if(target.name == "Btn Levels Back To Region")
            {
                OnAction(Action.Back);
                return true;
            }
            return false;
        }

        public void OnAction(Action action, UiLevelButton levelButton = null)
        {
            // ShowLevelDetails with a null button falls through and does nothing.
            if (action == Action.ShowLevelDetails && levelButton != null)
            {
                // In the demo, levels that compare after DemoEndLevel show the demo-end dialog
                // instead of the details dialog.
                if(Config.IsDemo && Config.CompareLevel(levelButton.LevelConfig, Config.DemoEndLevel) > 0)
                {
                    Main.Instance.DemoEndMessageDialog(0.1f);
                    return;
                }

                // Focused without scrolling, so the focused index follows the click.
                FocusButton(levelButton, false, true);

                LevelConfig levelConfig = levelButton.GetConfig();
                LevelData levelData = SaveGameProvider.SaveGame.GetLevelData(levelConfig.Difficulty, levelConfig.Region, levelConfig.Level);
                bool hasMap = SaveGameProvider.SaveGame.Inventory.HasMapForLevel(levelConfig);
                // Explore is the default tab when the player owns the level's map, otherwise Race.
                // A pending challenge-completed notice overrides both with Challenges.
                var defaultUiTab = hasMap ? UiLevelDetailsDialog.Tab.Explore : UiLevelDetailsDialog.Tab.Race;

                if(RuntimeDataProvider.Data.NeedsToShowChallengeCompletedInLevelDetails)
                    defaultUiTab = UiLevelDetailsDialog.Tab.Challenges;

                RuntimeDataProvider.Data.UiLevelDetailsDialog.Spawn(onLevelStartRequested, levelConfig, levelData, defaultUiTab);
            }
            else if (action == Action.Back)
            {
                // Undoes the flag set in Show, then reactivates the regions view once the hide
                // animation finishes.
                RuntimeDataProvider.Data.ShowLevelsInRegionsAutomatically = false;
                hideAsync(() => 
                {
                    UiRegions.SetActiveAndInput(true);
                });
            }
        }

        /// <summary>
        /// The pos argument is ignored, and the ScrollRect's current horizontal position is read
        /// instead.
        /// </summary>
        private void scrollChanged(Vector2 pos)
        {
            // Saved under the total region number, as Show reads it with getLastViewedLevel.
            setLastScrollViewPos(Config.GetTotalRegionNr(difficulty, region), LevelsScrollRect.horizontalNormalizedPosition);
        }
    }
}
