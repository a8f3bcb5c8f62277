namespace Zenvelin.SBR2
{
    /// <summary>
    /// Default is 0 and the filter values are negative, which keeps them apart from level numbers
    /// that start at zero.
    /// </summary>
    public enum LevelType
    {
        // LevelParts which are normally enabled in a race.
        Default = 0,
        // Aliases of Default used by callers.
        Normal = Default,
        None = Default,
        // Both default and other level parts which contribute in some way to race (to increase replay value).
        All = -1,
        // A level part which is used in the level collection selector.
        Item = -2,
        // A level part which is used in the level collection selector.
        Coin = -3,
        /// <summary>
        /// Shard has no comment of its own, but it follows the same negative numbering as the other
        /// filters.
        /// </summary>
        Shard = -4
    }
}
