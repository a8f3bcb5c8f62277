// Stand-in for UnityEngine.Renderer and its kinds (MeshRenderer, SpriteRenderer, TrailRenderer)
// with MaterialPropertyBlock: plain state, nothing is drawn. Bounds are computed for real from
// the mesh or sprite.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum SpriteMaskInteraction { None = 0, VisibleInsideMask = 1, VisibleOutsideMask = 2 }
    public enum SpriteDrawMode { Simple = 0, Sliced = 1, Tiled = 2 }

    public class Renderer : Component
    {
        [SerializeField] Material[] m_Materials = new Material[0];
        [SerializeField] bool m_Enabled = true;
        readonly Dictionary<int, MaterialPropertyBlock> blocks = new Dictionary<int, MaterialPropertyBlock>();

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        [field: SerializeField] public uint renderingLayerMask { get; set; } = 1;
        [field: SerializeField] public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        [field: SerializeField] public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
        [field: SerializeField] public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
        [field: SerializeField] public bool allowOcclusionWhenDynamic { get; set; } = true;

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
        }
        public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set { m_Materials = (Material[])(value ?? new Material[0]).Clone(); } }

        public void SetPropertyBlock(MaterialPropertyBlock properties) => SetPropertyBlock(properties, -1);
        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            if (properties == null) { blocks.Remove(materialIndex); return; }
            var copy = new MaterialPropertyBlock(); copy.CopyFrom(properties); blocks[materialIndex] = copy;
        }
        public void GetPropertyBlock(MaterialPropertyBlock dest) => GetPropertyBlock(dest, -1);
        public void GetPropertyBlock(MaterialPropertyBlock dest, int materialIndex)
        {
            if (blocks.TryGetValue(materialIndex, out var b)) dest.CopyFrom(b); else dest.Clear();
        }

        /// <summary>The drawn shape's box in local space (none for a plain renderer).</summary>
        internal virtual Bounds? LocalShape() => null;
        public Bounds bounds
        {
            get
            {
                var local = LocalShape();
                if (local == null) return new Bounds(transform.position, Vector3.zero);
                Vector3 min = local.Value.min, max = local.Value.max;
                var b = new Bounds(transform.TransformPoint(min), Vector3.zero);
                for (int i = 1; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z)));
                return b;
            }
        }
    }

    public sealed class MeshRenderer : Renderer
    {
        internal override Bounds? LocalShape()
        {
            var mesh = GetComponent<MeshFilter>()?.sharedMesh;
            return mesh != null ? mesh.bounds : (Bounds?)null;
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        [field: SerializeField] public Sprite sprite { get; set; }
        [field: SerializeField] public Color color { get; set; } = Color.white;
        [field: SerializeField] public SpriteDrawMode drawMode { get; set; }
        [SerializeField] Vector2 m_Size = Vector2.one;
        public Vector2 size { get => drawMode == SpriteDrawMode.Simple && sprite != null ? (Vector2)sprite.bounds.size : m_Size; set => m_Size = value; }
        /// <summary>
        /// The box is centred on the transform's origin. Unity uses the sprite's own bounds, whose
        /// centre shifts with the sprite's pivot, so the two agree only for a centred pivot.
        /// </summary>
        internal override Bounds? LocalShape() => sprite != null ? new Bounds(Vector3.zero, size) : (Bounds?)null;
    }

    public sealed class TrailRenderer : Renderer
    {
        [field: SerializeField] public bool emitting { get; set; } = true;
    }

    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public void Clear() => values.Clear();
        internal void CopyFrom(MaterialPropertyBlock other) { values.Clear(); foreach (var kv in other.values) values[kv.Key] = kv.Value; }
        public void SetColor(string name, Color value) => values[name] = value;
    }
}
