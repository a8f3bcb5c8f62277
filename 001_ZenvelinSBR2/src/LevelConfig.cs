using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// A level of the catalogue (Config.Levels). A negative Level number marks a special level
    /// of that LevelType (-2 Item, -3 Coin, -4 Shard); UnlocksLevels lists the levels of the same
    /// region that finishing it unlocks (999: the next region).
    /// </summary>
    [Serializable]
    public class LevelConfig
    {
        public int Difficulty;
        public int Region;
        public int Level;
        public int Version;
        public Vector2Int PositionInUiGrid;
        public List<int> UnlocksLevels;

        public LevelType LevelType => GetLevelType(Level);

        public LevelConfig(int difficulty, int region, int level, Vector2Int positionInUiGrid, params int[] unlocksLevels)
        {
            Difficulty = difficulty;
            Region = region;
            Level = level;
            Version = 1;
            PositionInUiGrid = positionInUiGrid;
            UnlocksLevels = new List<int>(unlocksLevels);
        }

        public static LevelType GetLevelType(int level)
        {
            return level < 0 ? (LevelType)level : LevelType.Default;
        }

        /// <summary>
        /// No config counts as All, so it gets no challenges.
        /// </summary>
        public static LevelType GetLevelType(LevelConfig levelConfig)
        {
            return levelConfig == null ? LevelType.All : GetLevelType(levelConfig.Level);
        }

        public string GetLevelId()
        {
            return Config.CreateLevelId(Difficulty, Region, Level, Version);
        }

        public bool IsLevel(int difficulty, int region, int level)
        {
            return Difficulty == difficulty && Region == region && Level == level;
        }

        public bool IsLevel(LevelConfig levelConfig)
        {
            return levelConfig != null && IsLevel(levelConfig.Difficulty, levelConfig.Region, levelConfig.Level);
        }

        public bool IsRegion(int region)
        {
            return Region == region;
        }

        public LevelConfig Copy()
        {
            var copy = (LevelConfig)MemberwiseClone();
            copy.UnlocksLevels = new List<int>(UnlocksLevels);
            return copy;
        }

        public override string ToString()
        {
            return "LevelConfig(" + Difficulty + "-" + Region + "-" + Level + ", " + LevelType + ")";
        }
    }
}
