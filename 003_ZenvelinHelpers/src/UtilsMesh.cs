using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Zenvelin.Helpers
{
    public static class UtilsMesh
    {
        /// <summary>
        /// Turns the mesh inside out: flips every normal and reverses the winding of every
        /// triangle, so the faces and their lighting point the other way.
        /// </summary>
        public static void InvertNormals(MeshFilter meshFilter)
        {
            if (meshFilter == null || meshFilter.sharedMesh == null)
                return;

            var mesh = meshFilter.sharedMesh;
            var normals = mesh.normals;
            for (int i = 0; i < normals.Length; i++)
                normals[i] = -normals[i];
            mesh.normals = normals;

            for (int s = 0; s < mesh.subMeshCount; s++)
            {
                var triangles = mesh.GetTriangles(s);
                for (int i = 0; i + 2 < triangles.Length; i += 3)
                {
                    var t = triangles[i];
                    triangles[i] = triangles[i + 1];
                    triangles[i + 1] = t;
                }
                mesh.SetTriangles(triangles, s);
            }
        }

        /// <summary>
        /// Vertices at the same position (within 0.1 mm, across all the meshes, in their local
        /// space) get the average of their normals, which hides the seams between meshes.
        /// </summary>
        public static void SmoothMeshes(List<Mesh> meshes)
        {
            var sums = new Dictionary<(long, long, long), Vector3>();
            var normalsPerMesh = new List<Vector3[]>(meshes.Count);
            var verticesPerMesh = new List<Vector3[]>(meshes.Count);
            foreach (var mesh in meshes)
            {
                var vertices = mesh != null ? mesh.vertices : new Vector3[0];
                var normals = mesh != null ? mesh.normals : new Vector3[0];
                verticesPerMesh.Add(vertices);
                normalsPerMesh.Add(normals);
                for (int i = 0; i < vertices.Length && i < normals.Length; i++)
                {
                    var key = positionKey(vertices[i]);
                    sums.TryGetValue(key, out var sum);
                    sums[key] = sum + normals[i];
                }
            }

            for (int m = 0; m < meshes.Count; m++)
            {
                if (meshes[m] == null) continue;
                var vertices = verticesPerMesh[m];
                var normals = normalsPerMesh[m];
                for (int i = 0; i < vertices.Length && i < normals.Length; i++)
                {
                    var sum = sums[positionKey(vertices[i])];
                    if (sum.sqrMagnitude > 0f)
                        normals[i] = sum.normalized;
                }
                meshes[m].normals = normals;
            }
        }

        static (long, long, long) positionKey(Vector3 v)
        {
            const float cell = 10000f;
            return ((long)Mathf.Round(v.x * cell), (long)Mathf.Round(v.y * cell), (long)Mathf.Round(v.z * cell));
        }

        /// <summary>
        /// Combines the source meshes (with their transforms, relative to the target) into one new
        /// mesh with a single sub mesh on the target. With disableSources the source objects are
        /// deactivated afterwards.
        /// </summary>
        public static void CombineMesh(MeshFilter[] sources, MeshFilter target, bool disableSources)
        {
            var combine = new List<CombineInstance>(sources.Length);
            var toTarget = target.transform.worldToLocalMatrix;
            int vertexCount = 0;
            foreach (var source in sources)
            {
                if (source == null || source.sharedMesh == null)
                    continue;
                vertexCount += source.sharedMesh.vertexCount;
                combine.Add(new CombineInstance
                {
                    mesh = source.sharedMesh,
                    transform = toTarget * source.transform.localToWorldMatrix
                });
            }

            var mesh = new Mesh();
            mesh.name = target.gameObject.name;
            if (vertexCount > 65535)
                mesh.indexFormat = IndexFormat.UInt32;
            mesh.CombineMeshes(combine.ToArray(), true, true);
            mesh.RecalculateBounds();
            target.sharedMesh = mesh;

            if (disableSources)
            {
                foreach (var source in sources)
                {
                    if (source != null)
                        source.gameObject.SetActive(false);
                }
            }
        }
    }
}
