namespace Zenvelin.SBR2
{
    public static partial class Config
    {
        /// <summary>
        /// A starter pack: the purchase it belongs to, the resources it holds and the ability
        /// points it spreads over the upgradeable abilities.
        /// </summary>
        public class StarterPackConfig
        {
            public readonly InAppPurchase InAppPurchase;
            public readonly ResourceBundle Resources;
            public readonly int AbilityPoints;

            public StarterPackConfig(InAppPurchase inAppPurchase, ResourceBundle resources, int abilityPoints)
            {
                InAppPurchase = inAppPurchase;
                Resources = resources;
                AbilityPoints = abilityPoints;
            }

            public override string ToString()
            {
                return "StarterPackConfig(" + InAppPurchase + ", resources: " + Resources + ", ability points: " + AbilityPoints + ")";
            }
        }
    }
}
