// Stand-in for UnityEngine.Material: named property values kept as state (no shading).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public Material(Material source) { name = source.name; foreach (var kv in source.values) values[kv.Key] = kv.Value; shader = source.shader; }
        public Material(Shader shader) { this.shader = shader; }
        public void CopyPropertiesFromMaterial(Material mat) { values.Clear(); foreach (var kv in mat.values) values[kv.Key] = kv.Value; }
        public Shader shader { get; set; }
        public void SetFloat(string nameID, float value) => values[nameID] = value;
        public float GetFloat(string nameID) => values.TryGetValue(nameID, out var v) && v is float f ? f : 0f;
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// Always gives a new shader here, unlike Unity, which returns null when no shader has that
        /// name.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }
}
