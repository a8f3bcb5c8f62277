// Stand-in for UnityEngine.Resources: text assets are the files in the game's Resources folder
// (001_ZenvelinSBR2/Resources); a prefab "Path/N" is an inactive template GameObject N carrying
// the MonoBehaviour class named N with its serialized defaults (DESIGN.md); other art is a blank
// placeholder named after the path. Each path loads once, as an asset does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();
        static string folder;

        /// <summary>The folder text assets come from: 001_ZenvelinSBR2/Resources found above the program or the working folder.</summary>
        public static string Folder
        {
            get
            {
                if (folder != null) return folder;
                foreach (var start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
                    for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                    {
                        var candidate = Path.Combine(dir.FullName, "001_ZenvelinSBR2", "Resources");
                        if (Directory.Exists(candidate)) return folder = candidate;
                    }
                return null;
            }
        }

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type systemTypeInstance)
        {
            var key = (path, systemTypeInstance);
            if (loaded.TryGetValue(key, out var asset) && asset) return asset;
            string name = path.Substring(path.LastIndexOf('/') + 1);
            if (systemTypeInstance == typeof(GameObject)) asset = Prefab(name);
            else if (systemTypeInstance == typeof(TextAsset)) asset = Text(path, name);
            else if (typeof(ScriptableObject).IsAssignableFrom(systemTypeInstance)) asset = systemTypeInstance.IsAbstract ? null : ScriptableObject.CreateInstance(systemTypeInstance);
            else if (!systemTypeInstance.IsAbstract && systemTypeInstance.GetConstructor(Type.EmptyTypes) != null && !typeof(Component).IsAssignableFrom(systemTypeInstance))
                asset = (Object)Activator.CreateInstance(systemTypeInstance);
            if (asset == null) return null;
            asset.name = name;
            loaded[key] = asset;
            return asset;
        }

        static GameObject Prefab(string name)
        {
            var go = SerializedDefaults.NewObject(name);
            go.SetActiveSilently(false);
            go.isPrefabAsset = true;
            go.sceneData.roots.Remove(go);
            go.sceneData = null;
            var type = SceneManagement.SceneManager.BehaviourNamed(name);
            if (type != null) SerializedDefaults.Fill(go.AddComponent(type), go);
            SerializedDefaults.RaiseBuilt(go);
            return go;
        }

        static TextAsset Text(string path, string name)
        {
            if (Folder == null) return null;
            var dir = Path.Combine(Folder, Path.GetDirectoryName(path) ?? "");
            var file = Directory.Exists(dir) ? Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name) : null;
            return file == null ? null : new TextAsset(File.ReadAllBytes(file));
        }

        internal static void Reset() => loaded.Clear();
    }
}
