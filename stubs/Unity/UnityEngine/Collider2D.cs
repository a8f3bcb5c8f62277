// Stand-in for UnityEngine.Collider2D and the 2D collider shapes: plain state, no simulation.
// Shapes keep what is set (PolygonCollider2D keeps its paths) and give real bounds; queries
// (OverlapPoint, IsTouching, Cast, ...) find nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        internal readonly HashSet<Collider2D> ignored = new HashSet<Collider2D>();
        [field: SerializeField] public bool isTrigger { get; set; }
        [field: SerializeField] public Vector2 offset { get; set; }
        [field: SerializeField] public float density { get; set; } = 1f;
        [field: SerializeField] public bool usedByEffector { get; set; }
        [field: SerializeField] public bool usedByComposite { get; set; }
        [field: SerializeField] public PhysicsMaterial2D sharedMaterial { get; set; }
        public Rigidbody2D attachedRigidbody => gameObject != null ? GetComponentInParent<Rigidbody2D>() : null;
        public float friction => sharedMaterial != null ? sharedMaterial.friction : 0.4f;
        public float bounciness => sharedMaterial != null ? sharedMaterial.bounciness : 0f;
        public int shapeCount => 1;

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

        public bool OverlapPoint(Vector2 point) => false;
        public bool IsTouching(Collider2D collider) => false;
        public bool IsTouching(ContactFilter2D contactFilter) => false;
        public bool IsTouchingLayers(int layerMask = -1) => false;
        public int Cast(Vector2 direction, RaycastHit2D[] results, float distance = Mathf.Infinity, bool ignoreSiblingColliders = true) => 0;
        public int Raycast(Vector2 direction, RaycastHit2D[] results, float distance = Mathf.Infinity, int layerMask = -1) => 0;
        public int OverlapCollider(ContactFilter2D contactFilter, List<Collider2D> results) { results.Clear(); return 0; }
        public int GetContacts(ContactPoint2D[] contacts) => 0;
        public Vector2 ClosestPoint(Vector2 position) => position;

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
        [field: SerializeField] public bool autoTiling { get; set; }
        internal override IEnumerable<Vector2> LocalOutline() => Box(offset, size * 0.5f + new Vector2(edgeRadius, edgeRadius));
    }

    public sealed class CircleCollider2D : Collider2D
    {
        [field: SerializeField] public float radius { get; set; } = 0.5f;
        internal override IEnumerable<Vector2> LocalOutline() => Box(offset, new Vector2(radius, radius));
    }

    public sealed class PolygonCollider2D : Collider2D
    {
        [SerializeField] List<Vector2[]> paths = new List<Vector2[]> { new Vector2[0] };
        [field: SerializeField] public bool autoTiling { get; set; }

        public int pathCount
        {
            get => paths.Count;
            set { while (paths.Count < value) paths.Add(new Vector2[0]); if (paths.Count > value) paths.RemoveRange(value, paths.Count - value); }
        }
        public Vector2[] points { get => paths.Count > 0 ? (Vector2[])paths[0].Clone() : new Vector2[0]; set { if (paths.Count == 0) paths.Add(null); paths[0] = (Vector2[])(value ?? new Vector2[0]).Clone(); } }
        public Vector2[] GetPath(int index) => (Vector2[])paths[index].Clone();
        public int GetPath(int index, List<Vector2> points) { points.Clear(); points.AddRange(paths[index]); return points.Count; }
        public void SetPath(int index, Vector2[] points) => paths[index] = (Vector2[])(points ?? new Vector2[0]).Clone();
        public void SetPath(int index, List<Vector2> points) => paths[index] = points.ToArray();
        public int GetTotalPointCount() { int n = 0; foreach (var p in paths) n += p.Length; return n; }
        public void CreatePrimitive(int sides) => CreatePrimitive(sides, Vector2.one, Vector2.zero);
        public void CreatePrimitive(int sides, Vector2 scale, Vector2 offset)
        {
            var pts = new Vector2[sides];
            for (int i = 0; i < sides; i++)
            {
                float a = i * 2f * Mathf.PI / sides;
                pts[i] = offset + new Vector2(Mathf.Sin(a) * scale.x * 0.5f, Mathf.Cos(a) * scale.y * 0.5f);
            }
            paths.Clear(); paths.Add(pts);
        }
        internal override IEnumerable<Vector2> LocalOutline()
        {
            foreach (var path in paths) foreach (var p in path) yield return p + offset;
        }
    }

    public sealed class PhysicsMaterial2D : Object
    {
        public PhysicsMaterial2D() { }
        public PhysicsMaterial2D(string name) { this.name = name; }
        public float friction { get; set; } = 0.4f;
        public float bounciness { get; set; }
    }
}
