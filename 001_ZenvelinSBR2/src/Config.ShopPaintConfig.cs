namespace Zenvelin.SBR2
{
    public static partial class Config
    {
        /// <summary>
        /// A paint the shop sells and its price.
        /// </summary>
        public class ShopPaintConfig
        {
            public readonly Mechanic Mechanic;
            public readonly ResourceAmount Price;

            public ShopPaintConfig(Mechanic mechanic, ResourceAmount price)
            {
                Mechanic = mechanic;
                Price = price;
            }
        }
    }
}
