// Stand-in for UnityEngine.Ray and RaycastHit: the ray and a hit's data (no 3D physics here).
namespace UnityEngine
{
    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; }
        public Vector3 origin { get; set; }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public int triangleIndex { get; set; }
    }
}
