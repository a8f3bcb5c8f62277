using UnityEngine;

namespace Zenvelin.Helpers
{
    public static class FloatExtensions
    {
        /// <summary>Rounds to the nearest multiple of roundTo, e.g. 1234.5f.RoundToInt(100) = 1200.</summary>
        public static int RoundToInt(this float value, int roundTo)
        {
            if (roundTo <= 1)
                return Mathf.RoundToInt(value);
            return Mathf.RoundToInt(value / roundTo) * roundTo;
        }
    }
}
