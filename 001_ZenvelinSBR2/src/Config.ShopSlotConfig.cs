namespace Zenvelin.SBR2
{
    public static partial class Config
    {
        /// <summary>
        /// The price of unlocking an inventory slot, in gems, with the discount shown.
        /// </summary>
        public class ShopSlotConfig
        {
            public readonly int CostInGems;
            public readonly int DiscountPercentage;

            public ShopSlotConfig(int costInGems, int discountPercentage = 0)
            {
                CostInGems = costInGems;
                DiscountPercentage = discountPercentage;
            }
        }
    }
}
