namespace Zenvelin.SBR2
{
    public static partial class Config
    {
        /// <summary>
        /// The resource packs the shop sells for gems.
        /// </summary>
        public enum ShopResourcePack
        {
            Coins1 = 0,
            Coins2 = 1,
            Shards1 = 2,
            Shards2 = 3,
            Keys1 = 4,
            Keys2 = 5
        }
    }
}
