/*
 * Builds and owns one mesh of terrain ground. Create spawns a child GameObject under the given
 * parent and resets its transform, so the mesh sits in the parent's local space. It then sets up
 * the renderer and calls GenerateGeometry. GenerateGeometry turns a closed loop of 2D points, plus
 * per-point meta data, into one quad per point. Each quad stretches from a front edge at positive
 * z to a back edge at negative z, so the outline becomes a flat strip of ground. Running
 * GenerateGeometry again clears and refills the mesh the MeshFilter already holds instead of
 * making a new one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenvelin.SBR2
{
    [RequireComponent(typeof(MeshRenderer))]
    [RequireComponent(typeof(MeshFilter))]
    public class TerrainGroundSegment : MonoBehaviour
    {
        /// <summary>
        /// Filled by Reset rather than relied on from the inspector, so Create and GenerateGeometry
        /// can use them right after the object is built.
        /// </summary>
        public MeshFilter       MeshFilter;
        public MeshRenderer     MeshRenderer;
        
        public static TerrainGroundSegment Create(GameObject parent, List<Vector2> points, List<TerrainGenerator.MetaVertex> metaVertices, Material material, 
            float zPos, bool castShadows, uint renderingLayerMask)
        {
            // Counts the segments already present to give the new object a numbered name.
            // GetComponentsInChildren includes the parent itself and, by default, only active
            // objects. For example, with two segments present the new one is named "Terrain Ground
            // Segment 2".
            int segmentCount = parent.GetComponentsInChildren<TerrainGroundSegment>().Length;
            GameObject go = new GameObject("Terrain Ground Segment " + segmentCount,
                new Type[] { typeof(MeshRenderer), typeof(MeshFilter), typeof(TerrainGroundSegment)}
                );
            var instance = go.GetComponent<TerrainGroundSegment>();
            instance.transform.SetParent(parent.transform);
            instance.transform.localPosition = Vector3.zero;
            instance.transform.localScale = Vector3.one;
            instance.transform.localRotation = Quaternion.identity;
            // Reset must run before MeshRenderer is touched, because both public fields start out
            // null on a freshly added component.
            instance.Reset();
            instance.MeshRenderer.sharedMaterial = material;
            instance.MeshRenderer.renderingLayerMask = renderingLayerMask;
            instance.MeshRenderer.shadowCastingMode = castShadows ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off;
            instance.MeshRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
            instance.MeshRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
            instance.MeshRenderer.allowOcclusionWhenDynamic = false;
            instance.GenerateGeometry(points, metaVertices, zPos);

            return instance;
        }

        /// <summary>
        /// Unity also calls Reset in the editor when the component is added, so both paths get the
        /// references. Because of the RequireComponent attributes, the AddComponent branches only
        /// act as a fallback.
        /// </summary>
        public void Reset()
        {
            MeshFilter = gameObject.GetComponent<MeshFilter>();
            if(MeshFilter == null)
            {
                MeshFilter = gameObject.AddComponent<MeshFilter>();
            }
            
            MeshRenderer = gameObject.GetComponent<MeshRenderer>();
            if (MeshRenderer == null)
            {
                MeshRenderer = gameObject.AddComponent<MeshRenderer>();
            }
        }
        
        public void SetMaterial(Material material)
        {
            MeshRenderer.sharedMaterial = material;
        }

        public void GenerateGeometry(List<Vector2> points, List<TerrainGenerator.MetaVertex> metaVertices, float zPos)
        {
            GenerateGeometry(points, metaVertices, zPos, Vector2.zero);
        }
        
        public void GenerateGeometry(List<Vector2> points, List<TerrainGenerator.MetaVertex> metaVertices, float zPos, Vector2 offset)
        {
            Mesh mesh;
            if (MeshFilter.sharedMesh == null)
            {
                mesh = new Mesh();
            }
            else
            {
                mesh = MeshFilter.sharedMesh;
                // Clear drops the old vertices and triangles first, so new arrays of a different
                // size can be assigned without clashing with the old index data.
                mesh.Clear();
            }

            // Each input point starts one quad, so the arrays hold 4 vertices, 4 UVs and 6
            // triangle indices per point. For example, 3 points give 12 vertices and 18 indices.
            int vertCount                   = points.Count;
            Vector3 point0, point1;
            TerrainGenerator.MetaVertex metaVert0, metaVert1;
            int quadCount                   = 2;
            int verticesPerQuad             = 4;
            Vector3[] vertices              = new Vector3[vertCount * verticesPerQuad];
            Vector2[] uvs                   = new Vector2[vertCount * verticesPerQuad];
            int[] triangles                 = new int[vertCount * quadCount * 3];
            int vertIndex                   = 0;
            int uvsIndex                    = 0;
            int triIndex                    = 0;
            int quadIndex                   = 0;

            for (int i = 0; i < vertCount; i++)
            {
                point0 = new Vector3(points[i].x, points[i].y, 0);
                // The modulo wraps the last point back to point 0, which closes the loop.
                // metaVertices needs at least as many entries as points. An empty points list
                // skips the loop and leaves an empty mesh.
                point1 = new Vector3(points[(i+1) % vertCount].x, points[(i+1) % vertCount].y, 0);
                metaVert0 = metaVertices[i];
                metaVert1 = metaVertices[(i+1) % vertCount];

                // quad
                vertices[vertIndex++] = point0 + new Vector3(0, metaVert0.OffsetTopTotal, zPos * metaVert0.WidthFront);
                vertices[vertIndex++] = point1 + new Vector3(0, metaVert1.OffsetTopTotal, zPos * metaVert1.WidthFront);

                // The back edge is added from point1 back to point0 at -zPos times the back width,
                // so the four vertices run around the quad in order.
                vertices[vertIndex++] = point1 + new Vector3(0, metaVert1.OffsetTopTotal, -zPos * metaVert1.WidthBack);
                vertices[vertIndex++] = point0 + new Vector3(0, metaVert0.OffsetTopTotal, -zPos * metaVert0.WidthBack);

                // U is 0 along the front edge and 1 along the back edge. V runs from 0 at point0
                // to 1 at point1, so every quad maps the whole texture once.
                uvs[uvsIndex++] = new Vector2(0, 0);
                uvs[uvsIndex++] = new Vector2(0, 1);

                uvs[uvsIndex++] = new Vector2(1, 1);
                uvs[uvsIndex++] = new Vector2(1, 0);

                // vertIndex now points just past the four new vertices: -4 is point0 front, -3
                // point1 front, -2 point1 back and -1 point0 back. The two triangles share the
                // diagonal from point0 front to point1 back, and their winding decides which side
                // is rendered.
                triangles[triIndex++] = vertIndex - 2;
                triangles[triIndex++] = vertIndex - 3;
                triangles[triIndex++] = vertIndex - 4;

                triangles[triIndex++] = vertIndex - 4;
                triangles[triIndex++] = vertIndex - 1;
                triangles[triIndex++] = vertIndex - 2;

                quadIndex++;
            }
            mesh.vertices = vertices;
            mesh.uv = uvs;
            mesh.triangles = triangles;
            // Normals are derived from the triangle layout, so they are recalculated only after
            // the triangles are assigned.
            mesh.RecalculateNormals();
            MeshFilter.sharedMesh = mesh;
        }
    }
}
