namespace Zenvelin.SBR2
{
    public static class TerrainTypeHelper
    {
        /// <summary>
        /// Checks run in this order and the first match wins, so a name holding two theme words
        /// gets the earlier one. Names that match none of them fall back to Forest.
        /// </summary>
        public static TerrainType StringToTerrainType(string terrainTypeAsString)
        {
            // Note: The terrain name can be something like "Forest_Spawn_EasyGlide".
            // That's why we use contains and split up the chunk into a primary name and some suffixes.
            if (terrainTypeAsString.Contains("Forest"))
            {
                return TerrainType.Forest;
            }
            else if (terrainTypeAsString.Contains("Spring"))
            {
                return TerrainType.Spring;
            }
            else if (terrainTypeAsString.Contains("Fall"))
            {
                return TerrainType.Fall;
            }
            else if (terrainTypeAsString.Contains("Winter"))
            {
                return TerrainType.Winter;
            }
            else if (terrainTypeAsString.Contains("Cloud"))
            {
                return TerrainType.Cloud;
            }
            else if (terrainTypeAsString.Contains("Beach"))
            {
                return TerrainType.Beach;
            }
            else if (terrainTypeAsString.Contains("HangBridge"))
            {
                return TerrainType.HangBridge;
            }

            return TerrainType.Forest;
        }
    }
}
