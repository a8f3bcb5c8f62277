namespace Zenvelin.SBR2
{
    public static partial class Config
    {
        /// <summary>
        /// A consumeable the shop sells: how many come for the price.
        /// </summary>
        public class ShopConsumeableConfig
        {
            public readonly Mechanic Mechanic;
            public readonly ResourceAmount Price;
            public readonly int Amount;

            public ShopConsumeableConfig(Mechanic mechanic, ResourceAmount price, int amount)
            {
                Mechanic = mechanic;
                Price = price;
                Amount = amount;
            }
        }
    }
}
