/*
 * Holds one material per quality tier (0 to 4) and picks one for a given level, falling back when
 * that tier's slot is empty.
 */
using UnityEngine;

namespace Zenvelin.SBR2
{
    [System.Serializable]
    public class QualityMaterial
    {
        public Material Bad;
        public Material Low;
        public Material Mid;
        public Material High;
        public Material Ultra;

        public Material GetMaterial()
        {
            return GetMaterial(UnityEngine.QualitySettings.GetQualityLevel());
        }

        /// <summary>
        /// The first pass returns the highest assigned material at or below the level, and levels
        /// above 4 act as 4. The second pass is reached only when nothing at or below the level is
        /// assigned, and returns the lowest assigned material above it. For example, at level 1
        /// with only Mid and Ultra set, it returns Mid. It returns null when all slots are empty.
        /// </summary>
        public Material GetMaterial(int qualityLevel)
        {
            if (qualityLevel >= 4 && Ultra != null)
                return Ultra;

            if (qualityLevel >= 3 && High != null)
                return High;

            if (qualityLevel >= 2 && Mid != null)
                return Mid;

            if (qualityLevel >= 1 && Low != null)
                return Low;

            if (Bad != null)
                return Bad;


            // Fall through in case we didnt have the upmost quality level

            if (qualityLevel <= 0 && Bad != null)
                return Bad;

            if (qualityLevel <= 1 && Low != null)
                return Low;

            if (qualityLevel <= 2 && Mid != null)
                return Mid;

            if (qualityLevel <= 3 && High != null)
                return High;

            if (Ultra != null)
                return Ultra;

            // Last fall through
            return null;
        }
    }
}
