/*
 * Holds one level's race payout and scale values as readonly fields that the constructor sets
 * once, so an entry cannot change after it is built; it has no logic of its own.
 */
namespace Zenvelin.SBR2
{
    public static partial class Config
    {
        /// <summary>
        /// What a race on the matching level pays (see RewardMatches), with the level's difficulty
        /// rating and coin scale.
        /// </summary>
        public class RewardConfig
        {
            public readonly int Difficulty;
            public readonly int Region;
            public readonly int Level;
            public readonly bool OrAboveDifficulty;
            public readonly bool OrAboveRegion;
            public readonly LevelType LevelType;
            public readonly float TotalDifficulty;
            public readonly float CoinScale;
            public readonly int XP;
            public readonly int Coins;
            public readonly int Gems;
            /// <summary>
            /// Defaults to 0 when not passed, alongside Gems, which also defaults to 0.
            /// </summary>
            public readonly float GemLikelyhood;
            public readonly int Shards;
            public readonly int Items;
            public readonly int Keys;
            public readonly int Tokens;
            public readonly int Chips;

            /// <summary>
            /// The parameters run in a different order from the fields. Only difficulty through
            /// items are required; gems, gemLikelyhood, keys, tokens, chips and both OrAbove flags
            /// default to zero or false, so a call that sets a later one needs named arguments or
            /// every earlier value.
            /// </summary>
            public RewardConfig(int difficulty, int region, int level, LevelType levelType, float totalDifficulty, float coinScale,
                                int xp, int coins, int shards, int items, int gems = 0, float gemLikelyhood = 0f,
                                int keys = 0, int tokens = 0, int chips = 0, bool orAboveDifficulty = false, bool orAboveRegion = false)
            {
                Difficulty = difficulty;
                Region = region;
                Level = level;
                LevelType = levelType;
                TotalDifficulty = totalDifficulty;
                CoinScale = coinScale;
                XP = xp;
                Coins = coins;
                Shards = shards;
                Items = items;
                Gems = gems;
                GemLikelyhood = gemLikelyhood;
                Keys = keys;
                Tokens = tokens;
                Chips = chips;
                OrAboveDifficulty = orAboveDifficulty;
                OrAboveRegion = orAboveRegion;
            }
        }
    }
}
