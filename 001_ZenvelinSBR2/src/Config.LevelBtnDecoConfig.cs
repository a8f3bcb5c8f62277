/*
 * Holds the decoration for one level button, keyed by an exact difficulty, region and level.
 */
namespace Zenvelin.SBR2
{
    public static partial class Config
    {
        /// <summary>
        /// The decoration shown on one level button.
        /// </summary>
        public class LevelBtnDecoConfig
        {
            public readonly int Difficulty;
            public readonly int Region;
            public readonly int Level;
            public readonly UiLevelButton.LevelBtnDeco Deco;

            public LevelBtnDecoConfig(int difficulty, int region, int level, UiLevelButton.LevelBtnDeco deco)
            {
                Difficulty = difficulty;
                Region = region;
                Level = level;
                Deco = deco;
            }

            /// <summary>
            /// True only when all three numbers match exactly; there is no wildcard or range, so
            /// each entry decorates a single button.
            /// </summary>
            public bool IsLevel(int difficulty, int region, int level)
            {
                return Difficulty == difficulty && Region == region && Level == level;
            }
        }
    }
}
