namespace Zenvelin.SBR2
{
    public static partial class Config
    {
        /// <summary>
        /// A store purchase: the gems it is worth and its price in the store currency.
        /// </summary>
        public class InAppPurchaseConfig
        {
            public readonly InAppPurchase InAppPurchase;
            public readonly int ValueInGems;
            public readonly float ValueInFiat;

            public InAppPurchaseConfig(InAppPurchase inAppPurchase, int valueInGems, float valueInFiat)
            {
                InAppPurchase = inAppPurchase;
                ValueInGems = valueInGems;
                ValueInFiat = valueInFiat;
            }
        }
    }
}
