// Stand-in for UnityEngine.SceneManagement.SceneManager: scenes are built from the code
// (DESIGN.md): loading scene N makes a root GameObject N, tagged with N in lower case, carrying
// the MonoBehaviour class named N with its serialized defaults filled before Awake; a scene with
// no such class loads empty. Single mode unloads the other scenes first; async loads and
// unloads happen on the next frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public static class SceneManager
    {
        static readonly Dictionary<string, Type> behaviourTypes = new Dictionary<string, Type>();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        public static int sceneCount => SceneRegistry.Loaded.Count;
        public static Scene GetActiveScene() => new Scene(SceneRegistry.ActiveSceneData);
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            SceneRegistry.ActiveSceneData = scene.data;
            return true;
        }
        public static Scene GetSceneAt(int index) => new Scene(SceneRegistry.Loaded[index]);
        public static Scene GetSceneByName(string name) => new Scene(SceneRegistry.Loaded.FirstOrDefault(s => s.name == name));
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            OnNextFrame(op, () => Load(sceneName, mode));
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (!scene.isLoaded || SceneRegistry.Loaded.Count <= 1) return null;
            var op = new AsyncOperation();
            OnNextFrame(op, () => Unload(scene.data));
            return op;
        }

        /// <summary>The MonoBehaviour class of that name in the loaded assemblies, or null.</summary>
        internal static Type BehaviourNamed(string name)
        {
            if (behaviourTypes.TryGetValue(name, out var type)) return type;
            type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(ScriptableObject.SafeTypes)
                .FirstOrDefault(t => t.Name == name && !t.IsAbstract && !t.IsGenericTypeDefinition && typeof(MonoBehaviour).IsAssignableFrom(t));
            return behaviourTypes[name] = type;
        }

        // Runs the work once a later frame has begun (and scene activation is allowed), then completes the operation.
        static void OnNextFrame(AsyncOperation op, Action work)
        {
            var context = EngineLoop.SyncContext;
            int frame = Time.frameCount;
            System.Threading.SendOrPostCallback tick = null;
            tick = _ =>
            {
                if (Time.frameCount <= frame || !op.allowSceneActivation) { context.Post(tick, null); return; }
                work();
                op.isDone = true;
            };
            if (context == null) { work(); op.isDone = true; }
            else context.Post(tick, null);
        }

        static void Load(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (var old in SceneRegistry.Loaded.ToArray()) Unload(old);
            var data = SceneRegistry.Add(sceneName);
            var previous = SceneRegistry.ActiveSceneData;
            SceneRegistry.ActiveSceneData = data;
            var type = BehaviourNamed(sceneName);
            if (type != null)
            {
                var root = SerializedDefaults.NewObject(sceneName);
                root.tag = sceneName.ToLowerInvariant();
                root.SetActiveSilently(false);
                SerializedDefaults.Fill(root.AddComponent(type), root);
                SerializedDefaults.RaiseBuilt(root);
                root.SetActive(true);
            }
            if (mode == LoadSceneMode.Additive && previous != data && previous.loaded) SceneRegistry.ActiveSceneData = previous;
            sceneLoaded?.Invoke(new Scene(data), mode);
        }

        static void Unload(SceneRegistry.SceneData data)
        {
            if (!data.loaded) return;
            foreach (var root in data.roots.ToArray()) Object.DestroyImmediate(root);
            data.loaded = false;
            SceneRegistry.Loaded.Remove(data);
            sceneUnloaded?.Invoke(new Scene(data));
        }

        internal static void Reset()
        {
            sceneLoaded = null;
            sceneUnloaded = null;
        }
    }
}
