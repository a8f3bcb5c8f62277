// Stand-in for UnityEngine.GameObject: components, activation with Unity's Awake/OnEnable/OnDisable
// order, tags, layers and the searches.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform transformField;
        internal SceneRegistry.SceneData sceneData;
        bool activeSelfField = true;
        /// <summary>A loaded prefab stays asleep; SetActive on it sets the flag its copies start with.</summary>
        internal bool isPrefabAsset;
        bool assetActive = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = components.Any(c => c == typeof(RectTransform));
            transformField = rect ? new RectTransform() : new Transform();
            Attach(transformField);
            sceneData = SceneRegistry.ActiveSceneData;
            sceneData.roots.Add(this);
            foreach (var c in components)
                if (c != typeof(RectTransform) && c != typeof(Transform)) AddComponent(c);
        }

        public Transform transform => transformField;
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted here, unlike Unity, which throws when the tag being set is not
        /// defined in the Tag Manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is kept here, while Unity accepts only layers 0 to 31 and logs an error
        /// otherwise.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf => isPrefabAsset ? assetActive : activeSelfField;
        public bool activeInHierarchy => !isDestroyed && activeSelfField && (transformField.parent == null || transformField.parent.gameObject.activeInHierarchy);
        public Scene scene => new Scene(transform.root.gameObject.sceneData);

        public bool CompareTag(string t) => tag == t;

        internal void Attach(Component c)
        {
            c.gameObjectField = this;
            components.Add(c);
        }

        internal void MoveToScene(SceneRegistry.SceneData target)
        {
            if (sceneData == target) return;
            sceneData?.roots.Remove(this);
            sceneData = target;
            if (transformField.parent == null) target.roots.Add(this);
        }

        public void SetActive(bool value)
        {
            if (isPrefabAsset) { assetActive = value; return; }
            if (activeSelfField == value) return;
            bool before = activeInHierarchy;
            activeSelfField = value;
            EngineLoop.OnHierarchyActivationChanged(this, before);
        }

        internal void SetActiveSilently(bool value) => activeSelfField = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        /// <summary>
        /// No DisallowMultipleComponent check is made here, so a second copy of such a type is
        /// added, while Unity refuses it with an error.
        /// </summary>
        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return transformField;
            if (type == typeof(RectTransform))
            {
                if (transformField is RectTransform r) return r;
                var rt = new RectTransform();
                transformField.ReplaceWith(rt);
                return rt;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            EngineLoop.OnComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.isDestroyed && type.IsInstanceOfType(c));
        public T[] GetComponents<T>() => components.Where(c => !c.isDestroyed && c is T).Cast<T>().ToArray();
        public Component[] GetComponents(Type type) => components.Where(c => !c.isDestroyed && type.IsInstanceOfType(c)).ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var result = new List<Component>();
            CollectInChildren(this, type, includeInactive, result);
            return result.ToArray();
        }
        static void CollectInChildren(GameObject go, Type type, bool includeInactive, List<Component> result)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            result.AddRange(go.GetComponents(type));
            foreach (var child in go.transformField.children.ToArray()) CollectInChildren(child.gameObject, type, includeInactive, result);
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive) => GetComponentsInParent(typeof(T), includeInactive).Cast<T>().ToArray();
        public Component[] GetComponentsInParent(Type type, bool includeInactive = false)
        {
            var result = new List<Component>();
            for (var t = transformField; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) result.AddRange(t.gameObject.GetComponents(type));
            return result.ToArray();
        }

        /// <summary>
        /// The options argument is ignored, so a missing receiver passes silently, unlike Unity,
        /// which with RequireReceiver logs an error when no component has the method.
        /// </summary>
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            foreach (var c in components.OfType<MonoBehaviour>().ToArray()) EngineLoop.Invoke(c, methodName, value);
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (var root in SceneRegistry.AllRootObjects())
                    if (root.activeInHierarchy && root.name == parts[0])
                    {
                        if (parts.Length == 1) return root;
                        var t = root.transform.Find(parts[1]);
                        if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                    }
                return null;
            }
            return SceneRegistry.AllRootObjects().SelectMany(r => r.GetComponentsInChildren<Transform>(false)).Select(t => t.gameObject).FirstOrDefault(g => g.name == name);
        }
        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        /// <summary>
        /// An undefined tag gives an empty array in this stub, unlike Unity, which throws a
        /// UnityException for a tag not in the Tag Manager.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            FindObjectsOfType<GameObject>().Where(g => g.tag == tag).ToArray();

        internal override void DestroyNow()
        {
            if (isDestroyed) return;
            EngineLoop.DestroyGameObject(this);
        }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
}
