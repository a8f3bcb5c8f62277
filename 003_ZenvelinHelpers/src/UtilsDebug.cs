using UnityEngine;

namespace Zenvelin.Helpers
{
    public static class UtilsDebug
    {
        /// <summary>
        /// Draws a circle in the XY plane with debug lines (visible in the scene view for one
        /// frame).
        /// </summary>
        public static void DrawCircle(Vector3 center, float radius, Color color, int segments = 24)
        {
            Vector3 last = center + new Vector3(radius, 0f, 0f);
            for (int i = 1; i <= segments; i++)
            {
                float a = i * Mathf.PI * 2f / segments;
                var next = center + new Vector3(Mathf.Cos(a) * radius, Mathf.Sin(a) * radius, 0f);
                Debug.DrawLine(last, next, color);
                last = next;
            }
        }
    }
}
