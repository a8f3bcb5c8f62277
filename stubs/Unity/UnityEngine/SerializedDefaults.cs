// Stand-in for what Unity's deserialization gives a scene object or asset that no scene file
// describes: strings "", arrays and lists empty, [Serializable] classes a new instance, a
// ScriptableObject reference the one shared asset of that type, and (for scene objects) a
// Component reference the one of that type in the scene (for the game's own classes; an engine
// component such as a text is the naming object's own), else a new child carrying it, and a
// GameObject reference a new child; both children are named after the field.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class SerializedDefaults
    {
        static readonly Dictionary<Type, ScriptableObject> sharedAssets = new Dictionary<Type, ScriptableObject>();

        /// <summary>The one project asset of this type (made on first use).</summary>
        public static ScriptableObject SharedAsset(Type type)
        {
            if (type.IsAbstract) return null;
            if (!sharedAssets.TryGetValue(type, out var asset) || !asset)
            {
                asset = (ScriptableObject)Activator.CreateInstance(type, true);
                asset.name = type.Name;
                sharedAssets[type] = asset;
                ScriptableObject.LiveInstances.Add(asset);
                Fill(asset, null);
                EngineLoop.Invoke(asset, "Awake", null);
                EngineLoop.Invoke(asset, "OnEnable", null);
            }
            return asset;
        }
        public static T SharedAsset<T>() where T : ScriptableObject => (T)SharedAsset(typeof(T));

        /// <summary>Stand-in hook: a scene root or prefab was built from its class and is not awake yet, so a host can add what a scene or prefab file would hold.</summary>
        public static event Action<GameObject> Built;
        internal static void RaiseBuilt(GameObject root) => Built?.Invoke(root);

        internal static void Reset() { sharedAssets.Clear(); Built = null; }

        /// <summary>Gives each serialized field that is still null its deserialized default.</summary>
        public static void Fill(object target, GameObject owner) => Fill(target, owner, 0);

        static void Fill(object target, GameObject owner, int depth)
        {
            if (depth > 8) return;
            foreach (var f in ObjectCloner.SerializedFields(target.GetType()))
            {
                var current = f.GetValue(target);
                if (current is Object o ? o : current != null) continue;
                var value = DefaultFor(f.FieldType, f.Name, owner, depth);
                if (value != null) f.SetValue(target, value);
            }
        }

        static object DefaultFor(Type type, string fieldName, GameObject owner, int depth)
        {
            if (type == typeof(string)) return "";
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
            if (typeof(ScriptableObject).IsAssignableFrom(type)) return SharedAsset(type);
            if (typeof(GameObject) == type)
                return owner == null ? null : NewChild(owner, fieldName);
            if (typeof(Component).IsAssignableFrom(type))
            {
                if (owner == null || type.IsAbstract || type.IsInterface) return null;
                // The game's own components are one to a scene; engine parts (texts, images,
                // buttons) belong to the object that names them.
                var existing = type.Assembly == typeof(Object).Assembly ? null : Object.FindObjectOfType(type, true);
                if (existing != null) return existing;
                if (type == typeof(Transform)) return NewChild(owner, fieldName).transform;
                // Screens sit side by side under the scene's root (a screen is not nested in the
                // screen that names it) and wait, hidden, until the game shows them.
                bool screen = type.GetInterface("IUiBaseForMatrix") != null;
                var child = NewChild(screen ? owner.transform.root.gameObject : owner, fieldName);
                if (screen) child.SetActiveSilently(false);
                var component = child.AddComponent(type);
                Fill(component, child, depth + 1);
                return component;
            }
            if (typeof(Object).IsAssignableFrom(type) || type.IsValueType || type.IsAbstract || type.IsInterface || typeof(Delegate).IsAssignableFrom(type)) return null;
            if (!type.IsSerializable || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
            if (typeof(IEnumerable).IsAssignableFrom(type)) return null;
            var instance = Activator.CreateInstance(type, true);
            Fill(instance, owner, depth + 1);
            return instance;
        }

        /// <summary>An object of a built scene or prefab; it has a RectTransform, so UI code finds one wherever it looks.</summary>
        public static GameObject NewObject(string name) => new GameObject(name, typeof(RectTransform));

        static GameObject NewChild(GameObject owner, string fieldName)
        {
            var child = NewObject(fieldName);
            child.transform.SetParent(owner.transform, false);
            // A control the scene's author made clickable carries an EventTrigger, so its clicks
            // reach the game's input system.
            var lower = fieldName.ToLowerInvariant();
            if (lower.Contains("btn") || lower.Contains("button")) child.AddComponent<EventSystems.EventTrigger>();
            return child;
        }
    }
}
