using System;
using UnityEngine;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Live state shared between Main, the menu and the game for one session. Not saved: Load
    /// maps the save game's raw values in, SaveGame.PrepareForSave reads them back.
    /// </summary>
    public class RuntimeData : ScriptableObject
    {
        /// <summary>
        /// Levels to play between two daily chests.
        /// </summary>
        public const int DailyRewardProgressGoal = 3;

        [NonSerialized] public Inventory Inventory;
        [NonSerialized] public RepeatingReward DailyReward;
        [NonSerialized] public Shop Shop;
        [NonSerialized] public RaceResult RaceResult;
        [NonSerialized] public CanvasLoadingScreen LoadingScreen;
        [NonSerialized] public UiHeader UiHeader;
        [NonSerialized] public UiLevelDetailsDialog UiLevelDetailsDialog;

        public bool ShowInGameHUDs = true;
        public bool ShowDebugHUDs;
        public bool DebugShowRecordingsInNextLevel;
        public bool NeedsToShowChallengeCompletedInLevelDetails;
        public bool NeedsToShowLatestRaceResultInLevels;
        public bool NeedsToShowLastestRaceResultInRegions;
        public bool ShowLevelsInRegionsAutomatically = true;

        public void Load(SaveGame saveGame)
        {
            DailyReward = new RepeatingReward(RepeatingReward.RewardType.DailyChest, saveGame.DailyRewardProgress, DailyRewardProgressGoal, saveGame.DailyRewardNextStartTimestamp);
        }
    }
}
