// Stand-in for UnityEngine.Mesh, MeshFilter and CombineInstance: the arrays are kept as set;
// bounds, normals and combining are computed for real (nothing is uploaded or drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] verts = new Vector3[0], norms = new Vector3[0];
        Vector2[] uv0 = new Vector2[0], uv1 = new Vector2[0];
        Color[] cols = new Color[0];
        List<int[]> subMeshes = new List<int[]> { new int[0] };
        public Rendering.IndexFormat indexFormat { get; set; }

        public Mesh() { }
        public Bounds bounds { get; set; }
        public int vertexCount => verts.Length;
        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => verts = Copy(value); }
        public Vector3[] normals { get => (Vector3[])norms.Clone(); set => norms = Copy(value); }
        public Vector2[] uv { get => (Vector2[])uv0.Clone(); set => uv0 = Copy(value); }
        public Vector2[] uv2 { get => (Vector2[])uv1.Clone(); set => uv1 = Copy(value); }
        public Color[] colors { get => (Color[])cols.Clone(); set => cols = Copy(value); }
        /// <summary>
        /// Setting triangles here does not check the indices against vertexCount, whereas Unity
        /// rejects triangles that point past the last vertex; like Unity, it recalculates bounds.
        /// </summary>
        public int[] triangles
        {
            get { var all = new List<int>(); foreach (var s in subMeshes) all.AddRange(s); return all.ToArray(); }
            set { subMeshes = new List<int[]> { Copy(value) }; RecalculateBounds(); }
        }
        public int subMeshCount
        {
            get => subMeshes.Count;
            set { while (subMeshes.Count < value) subMeshes.Add(new int[0]); if (subMeshes.Count > value) subMeshes.RemoveRange(value, subMeshes.Count - value); }
        }
        static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();

        public int[] GetTriangles(int submesh) => (int[])subMeshes[submesh].Clone();
        public void SetTriangles(int[] tris, int submesh, bool calculateBounds = true)
        {
            // A submesh index at or past subMeshCount grows the list here, whereas Unity reports
            // an error and leaves the mesh unchanged unless subMeshCount was raised first.
            if (submesh >= subMeshes.Count) subMeshCount = submesh + 1;
            subMeshes[submesh] = Copy(tris);
            if (calculateBounds) RecalculateBounds();
        }

        public void Clear() => Clear(true);
        /// <summary>
        /// keepVertexLayout is ignored here: both overloads empty every array, leave one empty
        /// submesh and reset bounds.
        /// </summary>
        public void Clear(bool keepVertexLayout)
        {
            verts = new Vector3[0]; norms = new Vector3[0];
            uv0 = new Vector2[0]; uv1 = new Vector2[0]; cols = new Color[0];
            subMeshes = new List<int[]> { new int[0] }; bounds = default;
        }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = default; return; }
            var b = new Bounds(verts[0], Vector3.zero);
            foreach (var v in verts) b.Encapsulate(v);
            bounds = b;
        }

        /// <summary>Per-vertex normals from the area-weighted normals of the triangles using it.</summary>
        public void RecalculateNormals()
        {
            var n = new Vector3[verts.Length];
            foreach (var s in subMeshes)
                for (int i = 0; i + 2 < s.Length; i += 3)
                {
                    int a = s[i], b = s[i + 1], c = s[i + 2];
                    var face = Vector3.Cross(verts[b] - verts[a], verts[c] - verts[a]);
                    n[a] += face; n[b] += face; n[c] += face;
                }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            norms = n;
        }

        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            var v = new List<Vector3>(); var nr = new List<Vector3>(); var u = new List<Vector2>(); var u2 = new List<Vector2>(); var co = new List<Color>();
            var subs = new List<List<int>>();
            foreach (var ci in combine)
            {
                var m = ci.mesh;
                if (m == null) continue;
                var mat = useMatrices ? ci.transform : Matrix4x4.identity;
                int start = v.Count;
                foreach (var p in m.verts) v.Add(mat.MultiplyPoint3x4(p));
                foreach (var p in m.norms) nr.Add(mat.MultiplyVector(p).normalized);
                u.AddRange(m.uv0); u2.AddRange(m.uv1); co.AddRange(m.cols);
                var tris = new List<int>();
                foreach (var t in m.subMeshes[Mathf.Clamp(ci.subMeshIndex, 0, m.subMeshes.Count - 1)]) tris.Add(t + start);
                if (mergeSubMeshes && subs.Count > 0) subs[0].AddRange(tris); else subs.Add(tris);
            }
            Clear();
            verts = v.ToArray();
            norms = nr.Count == verts.Length ? nr.ToArray() : new Vector3[0];
            uv0 = u.Count == verts.Length ? u.ToArray() : new Vector2[0];
            uv1 = u2.Count == verts.Length ? u2.ToArray() : new Vector2[0];
            cols = co.Count == verts.Length ? co.ToArray() : new Color[0];
            subMeshes = subs.Count == 0 ? new List<int[]> { new int[0] } : subs.ConvertAll(s => s.ToArray());
            RecalculateBounds();
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;
        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
    }
}
