namespace Zenvelin.SBR2
{
    // WARNING: These values get serialized and if you change them then you'll lose backward compatability.
    // DO NOT CHANGE THE INT VALUES.
    // DO NOT REMOVE VALUES. Instead mark them with the [Obsolete] tag.
    public enum InAppPurchase
    {
        /// <summary>
        /// Stored values: a new purchase needs a new number, after Start3 = 8.
        /// </summary>
        Gems1 = 0,
        Gems2 = 1,
        Gems3 = 2,
        Gems4 = 3,
        Gems5 = 4,
        Gems6 = 5,
        Start1 = 6,
        Start2 = 7,
        Start3 = 8,
        AdRemoval = 9,

        // Names by pack size for the gem packs above (same stored values).
        Gems75 = Gems1,
        Gems420 = Gems2,
        Gems1000 = Gems3,
        Gems3000 = Gems4,
        Gems7000 = Gems5
    }
}
