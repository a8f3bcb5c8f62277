namespace Zenvelin.SBR2
{
    // WARNING: These values get serialized and if you change them then you'll lose backward compatability.
    // DO NOT CHANGE THE INT VALUES.
    // DO NOT REMOVE VALUES. Instead mark them with the [Obsolete] tag.
    public enum Resource
    {
        /// <summary>
        /// Stored values: add new ones after Time = 10 and never renumber.
        /// </summary>
        Gem = 0,
        XP = 1,
        Coin = 2,
        Key = 3,
        Shard = 4,
        Token = 5,
        Chip = 6,
        CapabilityPoint = 7,
        Item = 8,
        Consumeable = 9,
        Time = 10,

        // The metal parts of the refreshing shop's price are the shards (same stored value).
        MetalParts = Shard
    }
}
