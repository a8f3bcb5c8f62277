// Stand-in for UnityEngine.Physics2D and its query types: plain state, no simulation. Every
// raycast, cast and overlap finds nothing (a default RaycastHit2D, empty arrays, 0); the
// trigger and collision messages are never sent.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode2D { Force = 0, Impulse = 1 }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = -5;
        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) => 0;
        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers) => null;
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers) => new Collider2D[0];
        public static int OverlapCollider(Collider2D collider, ContactFilter2D contactFilter, List<Collider2D> results) { results.Clear(); return 0; }
    }

    public struct RaycastHit2D
    {
        public Vector2 point { get; set; }
    }

    public struct ContactFilter2D
    {
        public bool useLayerMask;
        public int layerMask; // LayerMask converts to and from int both ways
        public void SetLayerMask(int mask) { layerMask = mask; useLayerMask = true; }
    }

    public struct ContactPoint2D
    {
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
    }

    public class Collision2D
    {
        public Collider2D collider { get; set; }
    }
}
