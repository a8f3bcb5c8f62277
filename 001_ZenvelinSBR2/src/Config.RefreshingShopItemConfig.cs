namespace Zenvelin.SBR2
{
    public static partial class Config
    {
        /// <summary>
        /// An offer of the refreshing shop: its slot (1-based), quality and weight. A config that
        /// names a Mechanic offers that item (the exclusive items and decorations); otherwise the
        /// shop picks one of the mechanics that drop in races.
        /// </summary>
        public class RefreshingShopItemConfig
        {
            public readonly int Slot;
            public readonly ItemQuality ItemQuality;
            public readonly float LikelyhoodOfAppearance;
            public readonly Mechanic? Mechanic;

            public RefreshingShopItemConfig(int slot, ItemQuality itemQuality, float likelyhoodOfAppearance, Mechanic? mechanic = null)
            {
                Slot = slot;
                ItemQuality = itemQuality;
                LikelyhoodOfAppearance = likelyhoodOfAppearance;
                Mechanic = mechanic;
            }
        }
    }
}
