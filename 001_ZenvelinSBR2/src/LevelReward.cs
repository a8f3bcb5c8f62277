/*
 * Pairs the resources granted at once after a level with a chest RewardBundle and a flag for
 * whether the level succeeded.
 */
using UnityEngine;

namespace Zenvelin.SBR2
{
    public class LevelReward
    {
        public bool LevelSuccess;
        public ResourceBundle ImmediateReward;
        public RewardBundle Chest;

        public LevelReward(ResourceBundle immediateReward, RewardBundle chest, bool levelSuccess)
        {
            this.ImmediateReward = immediateReward;
            this.Chest = chest;
            this.LevelSuccess = levelSuccess;
        }

        public override string ToString()
        {
            return $"LevelReward: immediate {ImmediateReward}, chest {Chest}";
        }
    }
}
