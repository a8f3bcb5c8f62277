namespace Zenvelin.SBR2
{
    public static partial class Config
    {
        /// <summary>
        /// An item that races on the matching levels can drop (see LevelMatchesItemDropConfig).
        /// Ratio is its drop weight; a ratio of 1 makes it a fixed drop. Difficulty 0 entries are
        /// the starter items. A Map drop names the level of its map in MapDropConfig.
        /// </summary>
        public class ItemDropConfig
        {
            public readonly int Difficulty;
            public readonly int Region;
            public readonly int Level;
            public readonly Mechanic Mechanic;
            public readonly ItemQuality ItemQuality;
            public readonly float Ratio;
            public readonly bool OrAboveDifficulty;
            public readonly bool OrAboveRegion;
            public readonly LevelType RegionType;
            public readonly LevelType LevelType;
            public readonly MapDropConfig MapDropConfig;
            public bool IsDisabled;

            public bool IsRatio100Percent => Ratio >= 1f;

            public ItemDropConfig(int difficulty, int region, int level, Mechanic mechanic, ItemQuality itemQuality, float ratio,
                                  bool orAboveDifficulty = false, bool orAboveRegion = false,
                                  LevelType regionType = LevelType.Default, LevelType levelType = LevelType.Default,
                                  MapDropConfig mapDropConfig = null, bool isDisabled = false)
            {
                Difficulty = difficulty;
                Region = region;
                Level = level;
                Mechanic = mechanic;
                ItemQuality = itemQuality;
                Ratio = ratio;
                OrAboveDifficulty = orAboveDifficulty;
                OrAboveRegion = orAboveRegion;
                RegionType = regionType;
                LevelType = levelType;
                MapDropConfig = mapDropConfig;
                IsDisabled = isDisabled;
            }
        }
    }
}
