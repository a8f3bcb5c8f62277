// Stand-in for UnityEngine.Collider2D and the 2D collider shapes: plain state, no simulation.
// Shapes keep what is set (PolygonCollider2D keeps its paths) and give real bounds.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        [field: SerializeField] public Vector2 offset { get; set; }
        public Rigidbody2D attachedRigidbody => gameObject != null ? GetComponentInParent<Rigidbody2D>() : null;

        /// <summary>The shape's points in local space (before the transform), for the bounds.</summary>
        internal virtual IEnumerable<Vector2> LocalOutline() { yield return offset; }

        public Bounds bounds
        {
            get
            {
                bool any = false; var b = new Bounds(transform.position, Vector3.zero);
                foreach (var p in LocalOutline())
                {
                    var w = transform.TransformPoint(p); w.z = transform.position.z;
                    if (!any) { b = new Bounds(w, Vector3.zero); any = true; } else b.Encapsulate(w);
                }
                return b;
            }
        }

        /// <summary>
        /// Always false and always zero here, whereas Unity tests the point against the shape and
        /// fills the array with the collider's current contacts.
        /// </summary>
        public bool OverlapPoint(Vector2 point) => false;
        public int GetContacts(ContactPoint2D[] contacts) => 0;

        internal static IEnumerable<Vector2> Box(Vector2 center, Vector2 half)
        {
            yield return center - half; yield return center + half;
            yield return center + new Vector2(half.x, -half.y); yield return center + new Vector2(-half.x, half.y);
        }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        [field: SerializeField] public Vector2 size { get; set; } = Vector2.one;
        [field: SerializeField] public float edgeRadius { get; set; }
        internal override IEnumerable<Vector2> LocalOutline() => Box(offset, size * 0.5f + new Vector2(edgeRadius, edgeRadius));
    }

    public sealed class CircleCollider2D : Collider2D
    {
        [field: SerializeField] public float radius { get; set; } = 0.5f;
        /// <summary>
        /// The circle is bounded through its square's corners, so when the object rotates these
        /// bounds grow to the rotated square's box, while Unity's circle bounds stay radius-sized.
        /// </summary>
        internal override IEnumerable<Vector2> LocalOutline() => Box(offset, new Vector2(radius, radius));
    }

    public sealed class PolygonCollider2D : Collider2D
    {
        [SerializeField] List<Vector2[]> paths = new List<Vector2[]> { new Vector2[0] };

        public int pathCount
        {
            get => paths.Count;
            set { while (paths.Count < value) paths.Add(new Vector2[0]); if (paths.Count > value) paths.RemoveRange(value, paths.Count - value); }
        }
        public Vector2[] points { get => paths.Count > 0 ? (Vector2[])paths[0].Clone() : new Vector2[0]; set { if (paths.Count == 0) paths.Add(null); paths[0] = (Vector2[])(value ?? new Vector2[0]).Clone(); } }
        public Vector2[] GetPath(int index) => (Vector2[])paths[index].Clone();
        public void SetPath(int index, Vector2[] points) => paths[index] = (Vector2[])(points ?? new Vector2[0]).Clone();
        public void SetPath(int index, List<Vector2> points) => paths[index] = points.ToArray();
        public int GetTotalPointCount() { int n = 0; foreach (var p in paths) n += p.Length; return n; }
        internal override IEnumerable<Vector2> LocalOutline()
        {
            foreach (var path in paths) foreach (var p in path) yield return p + offset;
        }
    }
}
