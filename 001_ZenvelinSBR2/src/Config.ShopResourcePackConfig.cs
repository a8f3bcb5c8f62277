namespace Zenvelin.SBR2
{
    public static partial class Config
    {
        /// <summary>
        /// A resource pack: what it holds and its price in gems.
        /// </summary>
        public class ShopResourcePackConfig
        {
            public readonly ResourceAmount Resource;
            public readonly int CostInGems;

            public ShopResourcePackConfig(ResourceAmount resource, int costInGems)
            {
                Resource = resource;
                CostInGems = costInGems;
            }
        }
    }
}
