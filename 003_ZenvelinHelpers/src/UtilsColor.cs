using UnityEngine;

namespace Zenvelin.Helpers
{
    public static class UtilsColor
    {
        /// <summary>
        /// Perceived brightness (Rec. 601 luma) of the colour, 0 (black) to 1 (white); alpha is
        /// ignored.
        /// </summary>
        public static float Brightness(Color color)
        {
            return 0.299f * color.r + 0.587f * color.g + 0.114f * color.b;
        }

        /// <summary>
        /// Returns whichever of the two colours is darker (the first one on a tie), unchanged.
        /// </summary>
        public static Color GetDarkestColor(Color a, Color b)
        {
            return Brightness(b) < Brightness(a) ? b : a;
        }
    }
}
