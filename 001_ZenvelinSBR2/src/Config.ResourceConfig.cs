namespace Zenvelin.SBR2
{
    public static partial class Config
    {
        /// <summary>
        /// A resource's start amount and its worth in gems. Item and Consumeable have one entry per
        /// quality or consumeable mechanic.
        /// </summary>
        public class ResourceConfig
        {
            public readonly Resource Resource;
            public readonly int StartAmount;
            public readonly float ValueInGems;
            public readonly Mechanic? ConsumeableMechanic;
            public readonly ItemQuality? ItemQuality;

            public ResourceConfig(Resource resource, int startAmount, float valueInGems, Mechanic? consumeableMechanic = null, ItemQuality? itemQuality = null)
            {
                Resource = resource;
                StartAmount = startAmount;
                ValueInGems = valueInGems;
                ConsumeableMechanic = consumeableMechanic;
                ItemQuality = itemQuality;
            }
        }
    }
}
