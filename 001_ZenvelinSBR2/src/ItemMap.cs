using System;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// The map part of a map item: the level it is for, its quality and the seed that identifies it.
    /// </summary>
    [Serializable]
    public class ItemMap
    {
        public int Difficulty;
        public int Region;
        public int Level;
        public ItemQuality ItemQuality;
        public int Seed;

        public ItemMap(int difficulty, int region, int level, ItemQuality itemQuality, int seed)
        {
            Difficulty = difficulty;
            Region = region;
            Level = level;
            ItemQuality = itemQuality;
            Seed = seed;
        }

        public bool Matches(int difficulty, int region, int level)
        {
            return Difficulty == difficulty && Region == region && Level == level;
        }

        public override string ToString()
        {
            return "Map(" + Difficulty + "-" + Region + "-" + Level + ", " + ItemQuality + ", seed " + Seed + ")";
        }
    }
}
