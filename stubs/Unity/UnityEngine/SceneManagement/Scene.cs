// Stand-in for UnityEngine.SceneManagement.Scene: a handle on a loaded scene's root objects.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal readonly SceneRegistry.SceneData data;
        internal Scene(SceneRegistry.SceneData data) { this.data = data; }

        public string name => data?.name;
        public int handle => data?.handle ?? 0;
        public bool isLoaded => data != null && data.loaded;
        public int rootCount => data?.roots.Count ?? 0;
        public bool IsValid() => data != null;
        /// <summary>
        /// The roots come back even for an unloaded scene, and an invalid scene gives an empty
        /// array. Unity throws an ArgumentException when the scene is not loaded.
        /// </summary>
        public GameObject[] GetRootGameObjects() => data == null ? new GameObject[0] : data.roots.ToArray();
        public override bool Equals(object other) => other is Scene s && s.data == data;
        public override int GetHashCode() => handle;
    }

    /// <summary>The stand-in's list of loaded scenes; new objects go to the active one.</summary>
    internal static class SceneRegistry
    {
        internal sealed class SceneData
        {
            internal string name;
            internal int handle;
            internal bool loaded = true;
            internal readonly List<GameObject> roots = new List<GameObject>();
        }

        static int nextHandle;
        internal static readonly List<SceneData> Loaded = new List<SceneData>();
        internal static SceneData DontDestroyOnLoad = new SceneData { name = "DontDestroyOnLoad", handle = -1 };
        static SceneData active;

        internal static SceneData ActiveSceneData
        {
            get
            {
                if (active == null || !active.loaded) active = Loaded.Count > 0 ? Loaded[0] : Add("Main");
                return active;
            }
            set => active = value;
        }

        internal static SceneData Add(string name)
        {
            var s = new SceneData { name = name, handle = ++nextHandle };
            Loaded.Add(s);
            return s;
        }

        internal static IEnumerable<GameObject> AllRootObjects()
        {
            foreach (var s in Loaded.ToArray())
                foreach (var r in s.roots.ToArray()) yield return r;
            foreach (var r in DontDestroyOnLoad.roots.ToArray()) yield return r;
        }

        internal static void Reset()
        {
            Loaded.Clear();
            DontDestroyOnLoad = new SceneData { name = "DontDestroyOnLoad", handle = -1 };
            active = null;
        }
    }
}
