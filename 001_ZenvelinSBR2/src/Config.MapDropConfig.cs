using System;

namespace Zenvelin.SBR2
{
    public static partial class Config
    {
        /// <summary>
        /// The levels a map is for. -2 is a wildcard; the sign of each *BelowEqualAbove field
        /// means at or below (&lt; 0), exactly (0) or at or above (&gt; 0).
        /// </summary>
        [Serializable]
        public class MapDropConfig
        {
            public int Difficulty;
            public int DifficultyBelowEqualAbove;
            public int Region;
            public int RegionBelowEqualAbove;
            public int Level;
            public int LevelBelowEqualAbove;
            public ItemQuality ItemQuality;

            public MapDropConfig(int difficulty, int difficultyBelowEqualAbove, int region, int regionBelowEqualAbove, int level, int levelBelowEqualAbove, ItemQuality itemQuality)
            {
                Difficulty = difficulty;
                DifficultyBelowEqualAbove = difficultyBelowEqualAbove;
                Region = region;
                RegionBelowEqualAbove = regionBelowEqualAbove;
                Level = level;
                LevelBelowEqualAbove = levelBelowEqualAbove;
                ItemQuality = itemQuality;
            }
        }
    }
}
