/*
 * Stores one challenge of a level, copying the level's difficulty, region and number out of its
 * LevelConfig.
 */
using System;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// A challenge of a level; Value is its time limit in seconds (-1 = none).
    /// </summary>
    [Serializable]
    public class ChallengeConfig
    {
        public int Difficulty;
        public int Region;
        public int Level;
        public ChallengeType ChallengeType;
        public int Value;

        public ChallengeConfig(LevelConfig levelConfig, ChallengeType challengeType, int value)
        {
            // Only the three numbers are kept, not the LevelConfig itself.
            Difficulty = levelConfig.Difficulty;
            Region = levelConfig.Region;
            Level = levelConfig.Level;
            ChallengeType = challengeType;
            Value = value;
        }

        public override string ToString()
        {
            // Example: difficulty 1, region 2, level 3 with value -1 prints
            // "ChallengeConfig(1-2-3, <type>, -1)".
            return "ChallengeConfig(" + Difficulty + "-" + Region + "-" + Level + ", " + ChallengeType + ", " + Value + ")";
        }
    }
}
