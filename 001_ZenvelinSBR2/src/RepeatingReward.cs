using Zenvelin.Helpers;
using System;
using System.Linq;
using UnityEngine;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// A reward that unlocks after ProgressGoal levels have been played and the cooldown timestamp
    /// has passed.
    /// </summary>
    public class RepeatingReward
    {
        public enum RewardType
        {
            DailyChest = 0
        }

        /// <summary>
        /// The type of reward e.g. DailyChest.
        /// </summary>
        public RewardType Type;

        /// <summary>
        /// The amount of level played since the last reset or the last unlock.
        /// </summary>
        public int Progress;

        /// <summary>
        /// The amount of levels that have to be played to unlock a fresh reward.
        /// e.g. 3 or 5 levels.
        /// </summary>
        public int ProgressGoal;

        /// <summary>
        /// Timestamp from which on the user can collect the next reward.
        /// </summary>
        public int NextRewardStartTimestamp;

        public float ProgressRatio
        {
            // If ProgressGoal is zero this gives Infinity or NaN and does not throw.
            get { return (float)Progress / (float)ProgressGoal; }
        }

        public RepeatingReward(RewardType type, int progress, int progressGoal, int nextRewardStartTimestamp)
        {
            this.Type = type;
            this.Progress = progress;
            this.ProgressGoal = progressGoal;
            
            // A stored timestamp of zero or less means none was set, so the reward can be
            // collected right now.
            if (nextRewardStartTimestamp <= 0)
                this.NextRewardStartTimestamp = Utils.GetTimestamp();
            else
                this.NextRewardStartTimestamp = nextRewardStartTimestamp;
        }

        public bool CanBeUnlocked()
        {
            return Progress >= ProgressGoal && GetSecondsUntilNextReward() <= 0;
        }

        public bool NeedsMoreTime()
        {
            return GetSecondsUntilNextReward() > 0;
        }

        public int GetSecondsUntilNextReward()
        {
            // Flipped in sign so the result is positive while the start time is still ahead; for
            // example 300 means five minutes to wait.
            return -Utils.GetTimestampDiff(NextRewardStartTimestamp);
        }

        public string GetFormattedTimeUntilNextReward()
        {
            return UtilsGame.FormatTimeFullText(Mathf.Max(0, -Utils.GetTimestampDiff(NextRewardStartTimestamp)), false, "Days", "Day", "Hours", "Hour", "Minutes", "Minute", "Seconds", "Second", " ");
        }

        /// <summary>
        /// Progress counts only once the cooldown is over, and it stops at ProgressGoal.
        /// </summary>
        public bool TryToIncreaseProgress()
        {
            if (!NeedsMoreTime() && Progress < ProgressGoal)
            {
                Progress++;
                return true;
            }
            return false;
        }

        public void Unlock()
        {
            Progress = 0;
            NextRewardStartTimestamp = GetNextUnlockTimestamp(Type);
        }

        protected int GetNextUnlockTimestamp(RewardType rewardType)
        {
            // Sets the cooldown to 43200 seconds, which is twelve hours, for every reward type.
            return Utils.GetTimestamp(0, 0, 43200);
        }

        public void Reset()
        {
            NextRewardStartTimestamp = Utils.GetTimestamp();
            Progress = 0;
        }
    }
}
