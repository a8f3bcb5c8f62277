using System;

namespace Zenvelin.SBR2
{
    public static partial class Config
    {
        /// <summary>
        /// A pack of maps in the refreshing shop: maps for levels below and above the player's
        /// progress. Saved with the shop.
        /// </summary>
        [Serializable]
        public class MapPackConfig
        {
            public int Slot;
            public ItemQuality ItemQuality;
            public int MapsBefore;
            public int MapsAfter;
            public float LikelyhoodOfAppearance;

            public int Maps => MapsBefore + MapsAfter;

            public MapPackConfig(int slot, ItemQuality itemQuality, int mapsBefore, int mapsAfter, float likelyhoodOfAppearance)
            {
                Slot = slot;
                ItemQuality = itemQuality;
                MapsBefore = mapsBefore;
                MapsAfter = mapsAfter;
                LikelyhoodOfAppearance = likelyhoodOfAppearance;
            }

            public string GetName()
            {
                return Maps + " " + Localize.Term(Maps == 1 ? "Map" : "Maps") + " (" + ItemQualityToLocalizedString(ItemQuality) + ")";
            }
        }
    }
}
