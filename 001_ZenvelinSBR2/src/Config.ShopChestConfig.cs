namespace Zenvelin.SBR2
{
    public static partial class Config
    {
        /// <summary>
        /// A chest the shop sells: what it holds and its price in gems.
        /// </summary>
        public class ShopChestConfig
        {
            public readonly ItemQuality ItemQuality;
            public readonly int Items;
            public readonly int CostInGems;

            public ShopChestConfig(ItemQuality itemQuality, int items, int costInGems)
            {
                ItemQuality = itemQuality;
                Items = items;
                CostInGems = costInGems;
            }
        }
    }
}
