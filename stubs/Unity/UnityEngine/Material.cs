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
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public int renderQueue { get; set; } = 2000;
        public bool HasProperty(string nameID) => values.ContainsKey(nameID);
        public void SetColor(string nameID, Color value) => values[nameID] = value;
        public Color GetColor(string nameID) => values.TryGetValue(nameID, out var v) && v is Color c ? c : Color.white;
        public void SetFloat(string nameID, float value) => values[nameID] = value;
        public float GetFloat(string nameID) => values.TryGetValue(nameID, out var v) && v is float f ? f : 0f;
        public void SetInt(string nameID, int value) => values[nameID] = value;
        public int GetInt(string nameID) => values.TryGetValue(nameID, out var v) && v is int i ? i : 0;
        public void SetVector(string nameID, Vector4 value) => values[nameID] = value;
        public Vector4 GetVector(string nameID) => values.TryGetValue(nameID, out var v) && v is Vector4 f ? f : Vector4.zero;
        public void EnableKeyword(string keyword) => values["keyword:" + keyword] = true;
        public void DisableKeyword(string keyword) => values.Remove("keyword:" + keyword);
        public bool IsKeywordEnabled(string keyword) => values.ContainsKey("keyword:" + keyword);
    }

    public sealed class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
        public static int PropertyToID(string name) => name.GetHashCode();
    }
}
