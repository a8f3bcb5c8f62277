using UnityEngine;

namespace Zenvelin.Helpers.ColorVolume
{
    /// <summary>
    /// Bakes the colour volumes into the meshes of the loaded scenes (an authoring step).
    /// </summary>
    public static class ColorVolumeBaker
    {
        /// <summary>
        /// bakeTarget: every vertex of every MeshFilter mesh gets the colour of the volume it is in
        /// (white outside) as its vertex colour. generateUVs: the second UV set gets (1, 0) for
        /// vertices inside a volume and (0, 0) outside, for shaders that mask by UV.
        /// </summary>
        public static void Bake(bool generateUVs, bool bakeTarget)
        {
            var volumes = Object.FindObjectsOfType<ColorVolume>(true);
            if (volumes.Length == 0 || (!generateUVs && !bakeTarget))
                return;

            foreach (var filter in Object.FindObjectsOfType<MeshFilter>(true))
            {
                var mesh = filter.sharedMesh;
                if (mesh == null)
                    continue;

                var vertices = mesh.vertices;
                var colors = new Color[vertices.Length];
                var uvs = new Vector2[vertices.Length];
                for (int i = 0; i < vertices.Length; i++)
                {
                    var world = filter.transform.TransformPoint(vertices[i]);
                    colors[i] = Color.white;
                    foreach (var volume in volumes)
                    {
                        if (volume.ContainsPoint(world))
                        {
                            colors[i] = volume.Color;
                            uvs[i] = new Vector2(1f, 0f);
                        }
                    }
                }

                if (bakeTarget)
                    mesh.colors = colors;
                if (generateUVs)
                    mesh.uv2 = uvs;
            }
        }
    }
}
