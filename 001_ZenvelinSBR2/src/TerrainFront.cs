using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// The front (or back) face of a terrain: from the track's edge it bulges out towards the
    /// viewer over bulgeWidth in rounded rings, pulling the outline inwards by shrink, and is closed
    /// by a flat cap: the outline with its holes, triangulated by ear clipping, with the Steiner
    /// points inserted. z &lt; 0 builds the front, z &gt; 0 the back.
    /// </summary>
    public class TerrainFront : MonoBehaviour
    {
        public List<TerrainGroundSegment> Segments = new List<TerrainGroundSegment>();

        protected List<Vector3> vertices = new List<Vector3>();
        protected List<int> triangles = new List<int>();

        public static TerrainFront Create(GameObject parent, List<Vector2> points, List<TerrainGenerator.MetaVertex> metaVertices,
            List<List<Vector2>> holePoints, List<List<TerrainGenerator.MetaVertex>> holeMetaVertices, List<Vector2> steinerPoints,
            float zPos, float bulgeWidth, int bulgeSegments, float shrinkFactor, bool shortenCurve, Material material,
            float textureScale, bool castShadows, uint renderingLayerMask)
        {
            var go = new GameObject(zPos < 0f ? "Terrain Front" : "Terrain Back");
            go.transform.SetParent(parent.transform);
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;
            go.transform.localRotation = Quaternion.identity;
            var front = go.AddComponent<TerrainFront>();

            float side = zPos < 0f ? -1f : 1f;
            int segments = Mathf.Max(1, bulgeSegments);

            // Rings of the outer outline and of each hole; the last ring of each closes the cap.
            var lastRings = new List<List<int>>();
            lastRings.Add(front.addBulge(points, metaVertices, false, zPos, side, bulgeWidth, segments, shrinkFactor, shortenCurve));
            for (int h = 0; h < holePoints.Count; h++)
                lastRings.Add(front.addBulge(holePoints[h], holeMetaVertices[h], true, zPos, side, bulgeWidth, segments, shrinkFactor, shortenCurve));
            front.addCap(lastRings, steinerPoints, zPos + side * bulgeWidth, side);

            var segmentObj = new GameObject("Terrain Front Segment 0", new Type[] { typeof(MeshRenderer), typeof(MeshFilter), typeof(TerrainGroundSegment) });
            segmentObj.transform.SetParent(go.transform);
            segmentObj.transform.localPosition = Vector3.zero;
            segmentObj.transform.localScale = Vector3.one;
            segmentObj.transform.localRotation = Quaternion.identity;
            var segment = segmentObj.GetComponent<TerrainGroundSegment>();
            segment.Reset();
            segment.MeshRenderer.sharedMaterial = material;
            segment.MeshRenderer.renderingLayerMask = renderingLayerMask;
            segment.MeshRenderer.shadowCastingMode = castShadows ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off;
            segment.MeshRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
            segment.MeshRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
            segment.MeshRenderer.allowOcclusionWhenDynamic = false;

            // Planar UVs, so the texture runs on seamlessly from ring to cap.
            var uvs = new Vector2[front.vertices.Count];
            for (int i = 0; i < uvs.Length; i++)
                uvs[i] = new Vector2(front.vertices[i].x, front.vertices[i].y) * textureScale;

            var mesh = new Mesh();
            if (front.vertices.Count > 65000)
                mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            mesh.vertices = front.vertices.ToArray();
            mesh.uv = uvs;
            mesh.triangles = front.triangles.ToArray();
            mesh.RecalculateNormals();
            segment.MeshFilter.sharedMesh = mesh;
            front.Segments.Add(segment);

            return front;
        }

        public void SetMaterial(Material material)
        {
            foreach (var segment in Segments)
                segment.SetMaterial(material);
        }

        protected static float signedArea(List<Vector2> pts)
        {
            float a = 0f;
            for (int i = 0; i < pts.Count; i++)
            {
                var p = pts[i];
                var q = pts[(i + 1) % pts.Count];
                a += p.x * q.y - q.x * p.y;
            }
            return a * 0.5f;
        }

        /// <summary>
        /// Quarter-round rings from the track edge (ring 0, at the meta widths and top offset) to
        /// bulgeWidth out, each pulled along the inward normal; shortenCurve pulls steep parts in
        /// less. Returns the vertex indices of the last ring.
        /// </summary>
        protected List<int> addBulge(List<Vector2> pts, List<TerrainGenerator.MetaVertex> metas, bool isHole, float zPos, float side,
            float bulgeWidth, int segments, float shrinkFactor, bool shortenCurve)
        {
            int n = pts.Count;
            // The solid lies left of a counter-clockwise outline and right of a counter-clockwise hole.
            bool ccw = signedArea(pts) > 0f;
            float inwardSign = (ccw ^ isHole) ? 1f : -1f;

            var normals = new Vector2[n];
            for (int i = 0; i < n; i++)
            {
                var d = (pts[(i + 1) % n] - pts[(i - 1 + n) % n]).normalized;
                normals[i] = new Vector2(-d.y, d.x) * inwardSign;
            }

            int firstRing = vertices.Count;
            for (int k = 0; k <= segments; k++)
            {
                float a = (float)k / segments * Mathf.PI * 0.5f;
                for (int i = 0; i < n; i++)
                {
                    var meta = metas[Mathf.Min(i, metas.Count - 1)];
                    float edgeZ = zPos * (side < 0f ? meta.WidthFront : meta.WidthBack);
                    float pull = shrinkFactor * bulgeWidth * (1f - Mathf.Cos(a));
                    if (shortenCurve)
                        pull *= Mathf.Clamp01(1f - meta.SlopeAngle / 90f);
                    var p = pts[i] + normals[i] * pull;
                    float y = p.y + meta.OffsetTopTotal * Mathf.Cos(a);
                    float z = edgeZ + side * bulgeWidth * Mathf.Sin(a);
                    vertices.Add(new Vector3(p.x, y, z));
                }
            }

            // Quads between rings, facing out of the solid and towards the viewer's side.
            for (int k = 0; k < segments; k++)
            {
                for (int i = 0; i < n; i++)
                {
                    int a0 = firstRing + k * n + i, a1 = firstRing + k * n + (i + 1) % n;
                    int b0 = a0 + n, b1 = a1 + n;
                    var outward = new Vector3(-normals[i].x, -normals[i].y, side);
                    addTriangle(a0, a1, b1, outward);
                    addTriangle(a0, b1, b0, outward);
                }
            }

            var last = new List<int>(n);
            for (int i = 0; i < n; i++)
                last.Add(firstRing + segments * n + i);
            return last;
        }

        /// <summary>
        /// Adds the triangle wound so its normal points along facing.
        /// </summary>
        protected void addTriangle(int a, int b, int c, Vector3 facing)
        {
            var normal = Vector3.Cross(vertices[b] - vertices[a], vertices[c] - vertices[a]);
            if (Vector3.Dot(normal, facing) < 0f)
            {
                var t = b;
                b = c;
                c = t;
            }
            triangles.Add(a);
            triangles.Add(b);
            triangles.Add(c);
        }

        protected Vector2 v2(int index)
        {
            return new Vector2(vertices[index].x, vertices[index].y);
        }

        protected float ringArea(List<int> ring)
        {
            var pts = new List<Vector2>(ring.Count);
            foreach (var i in ring)
                pts.Add(v2(i));
            return signedArea(pts);
        }

        /// <summary>
        /// The flat cap at capZ: holes are bridged into the outline, the result ear-clipped, then
        /// each Steiner point splits the triangle it falls in.
        /// </summary>
        protected void addCap(List<List<int>> rings, List<Vector2> steinerPoints, float capZ, float side)
        {
            var polygon = new List<int>(rings[0]);
            if (ringArea(polygon) < 0f)
                polygon.Reverse();

            var holes = new List<List<int>>();
            for (int h = 1; h < rings.Count; h++)
            {
                var hole = new List<int>(rings[h]);
                if (ringArea(hole) > 0f)
                    hole.Reverse();
                holes.Add(hole);
            }
            // Rightmost holes first, so later bridges never cross earlier ones.
            holes.Sort((a, b) => maxX(b).CompareTo(maxX(a)));
            foreach (var hole in holes)
                bridgeHole(polygon, hole);

            var capTriangles = earClip(polygon);

            foreach (var sp in steinerPoints)
            {
                for (int t = 0; t < capTriangles.Count; t += 3)
                {
                    int a = capTriangles[t], b = capTriangles[t + 1], c = capTriangles[t + 2];
                    if (!pointInTriangle(sp, v2(a), v2(b), v2(c)))
                        continue;
                    int s = vertices.Count;
                    vertices.Add(new Vector3(sp.x, sp.y, capZ));
                    capTriangles.RemoveRange(t, 3);
                    capTriangles.AddRange(new[] { a, b, s, b, c, s, c, a, s });
                    break;
                }
            }

            var facing = new Vector3(0f, 0f, side);
            for (int t = 0; t < capTriangles.Count; t += 3)
                addTriangle(capTriangles[t], capTriangles[t + 1], capTriangles[t + 2], facing);
        }

        protected float maxX(List<int> ring)
        {
            float m = float.MinValue;
            foreach (var i in ring)
                m = Mathf.Max(m, vertices[i].x);
            return m;
        }

        /// <summary>
        /// Joins a (clockwise) hole into the (counter-clockwise) outline through a cut from the
        /// hole's rightmost vertex to the nearest outline edge to its right.
        /// </summary>
        protected void bridgeHole(List<int> polygon, List<int> hole)
        {
            int hi = 0;
            for (int i = 1; i < hole.Count; i++)
                if (vertices[hole[i]].x > vertices[hole[hi]].x)
                    hi = i;
            var m = v2(hole[hi]);

            int best = -1;
            float bestX = float.MaxValue;
            for (int i = 0; i < polygon.Count; i++)
            {
                var p = v2(polygon[i]);
                var q = v2(polygon[(i + 1) % polygon.Count]);
                if ((p.y > m.y) == (q.y > m.y))
                    continue;
                float x = p.x + (m.y - p.y) / (q.y - p.y) * (q.x - p.x);
                if (x >= m.x && x < bestX)
                {
                    bestX = x;
                    best = p.x > q.x ? i : (i + 1) % polygon.Count;
                }
            }
            if (best < 0)
            {
                // No edge to the right (a hole outside the outline): join to the nearest vertex.
                float d = float.MaxValue;
                for (int i = 0; i < polygon.Count; i++)
                {
                    float di = (v2(polygon[i]) - m).sqrMagnitude;
                    if (di < d)
                    {
                        d = di;
                        best = i;
                    }
                }
            }

            var insert = new List<int>(hole.Count + 2);
            for (int i = 0; i <= hole.Count; i++)
                insert.Add(hole[(hi + i) % hole.Count]);
            insert.Add(polygon[best]);
            polygon.InsertRange(best + 1, insert);
        }

        protected List<int> earClip(List<int> polygon)
        {
            var result = new List<int>();
            var remaining = new List<int>(polygon);
            int guard = remaining.Count * remaining.Count + 10;
            int i = 0;
            while (remaining.Count > 3 && guard-- > 0)
            {
                int n = remaining.Count;
                int prev = remaining[(i - 1 + n) % n], cur = remaining[i % n], next = remaining[(i + 1) % n];
                if (isEar(remaining, prev, cur, next) || guard < n)
                {
                    result.Add(prev);
                    result.Add(cur);
                    result.Add(next);
                    remaining.RemoveAt(i % n);
                    i = Mathf.Max(0, i - 1);
                }
                else
                {
                    i = (i + 1) % n;
                }
            }
            if (remaining.Count == 3)
                result.AddRange(remaining);
            return result;
        }

        protected bool isEar(List<int> ring, int prev, int cur, int next)
        {
            Vector2 a = v2(prev), b = v2(cur), c = v2(next);
            if (cross(a, b, c) <= 0f)
                return false;
            foreach (var idx in ring)
            {
                if (idx == prev || idx == cur || idx == next)
                    continue;
                var p = v2(idx);
                // Bridge duplicates share a position with a corner; they do not block the ear.
                if (p == a || p == b || p == c)
                    continue;
                if (pointInTriangle(p, a, b, c))
                    return false;
            }
            return true;
        }

        protected static float cross(Vector2 a, Vector2 b, Vector2 c)
        {
            return (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
        }

        protected static bool pointInTriangle(Vector2 p, Vector2 a, Vector2 b, Vector2 c)
        {
            float d1 = cross(a, b, p), d2 = cross(b, c, p), d3 = cross(c, a, p);
            bool hasNeg = d1 < 0f || d2 < 0f || d3 < 0f;
            bool hasPos = d1 > 0f || d2 > 0f || d3 > 0f;
            return !(hasNeg && hasPos);
        }
    }
}
