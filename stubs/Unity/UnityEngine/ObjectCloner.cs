// Stand-in for Unity's Instantiate: copies a GameObject hierarchy (or a component's object, or a
// ScriptableObject) with its serialized fields, pointing references inside the copied hierarchy
// at their copies, then sends Awake/OnEnable like a newly loaded object.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class ObjectCloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                CopySerialized(so, copy, new Dictionary<object, object>());
                copy.name = so.name + "(Clone)";
                ScriptableObject.LiveInstances.Add(copy);
                EngineLoop.Invoke(copy, "Awake", null);
                EngineLoop.Invoke(copy, "OnEnable", null);
                return copy;
            }
            var go = original as GameObject ?? (original as Component)?.gameObject;
            // Any other kind of Object, such as a Mesh, comes back as the original itself, whereas
            // Unity's Instantiate makes a new object of that kind.
            if (go == null) return original;

            var map = new Dictionary<object, object>();
            var clone = CopyHierarchy(go, map);
            clone.name = go.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component src && !(src is Transform)) CopySerialized(src, (Component)pair.Value, map);

            // Attach the copy inactive, then activate so Awake/OnEnable run on the finished hierarchy.
            bool active = clone.activeSelf;
            clone.SetActiveSilently(false);
            if (parent != null) clone.transform.SetParent(parent, worldPositionStays);
            else { clone.transform.localPosition = go.transform.position; clone.transform.localRotation = go.transform.rotation; }
            clone.SetActive(active);
            return original is GameObject ? (Object)clone : (Object)map[original];
        }

        static GameObject CopyHierarchy(GameObject src, Dictionary<object, object> map)
        {
            var dst = new GameObject(src.name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
            map[src] = dst;
            map[src.transform] = dst.transform;
            dst.tag = src.tag;
            dst.layer = src.layer;
            dst.SetActiveSilently(src.activeSelf);
            var st = src.transform; var dt = dst.transform;
            dt.localPosition = st.localPosition; dt.localRotation = st.localRotation; dt.localScale = st.localScale;
            if (st is RectTransform sr && dt is RectTransform dr)
            {
                dr.anchorMin = sr.anchorMin; dr.anchorMax = sr.anchorMax; dr.pivot = sr.pivot; dr.sizeDelta = sr.sizeDelta;
            }
            foreach (var c in src.components)
            {
                if (c is Transform || c.isDestroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                dst.Attach(copy);
                if (copy is MonoBehaviour mb) EngineLoop.Track(mb);
                map[c] = copy;
            }
            foreach (var child in st.children)
            {
                var childCopy = CopyHierarchy(child.gameObject, map);
                childCopy.transform.parentField = dt;
                childCopy.sceneData.roots.Remove(childCopy);
                dt.children.Add(childCopy.transform);
            }
            return dst;
        }

        /// <summary>Copies public and [SerializeField] fields, as Unity's serializer does.</summary>
        internal static void CopySerialized(object src, object dst, Dictionary<object, object> map)
        {
            foreach (var f in SerializedFields(src.GetType()))
                f.SetValue(dst, CopyValue(f.GetValue(src), map));
            if (src is Behaviour sb && dst is Behaviour db) db.SetEnabledSilently(sb.enabled);
        }

        /// <summary>The serialized fields of the type and its bases below Object, the type's own first.</summary>
        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsSerialized(f)) yield return f;
        }

        internal static bool IsSerialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) &&
            !typeof(Delegate).IsAssignableFrom(f.FieldType);

        static object CopyValue(object value, Dictionary<object, object> map)
        {
            // A null field stays null in the copy, whereas Unity's serializer gives a null field
            // of a serializable class type a new instance.
            if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum) return value;
            if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            var type = value.GetType();
            if (value is Array arr)
            {
                var copy = Array.CreateInstance(type.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && type.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in list) copy.Add(CopyValue(item, map));
                return copy;
            }
            // A serializable class value is rebuilt as its runtime type, whereas Unity's
            // serializer without SerializeReference rebuilds it as the field's declared type.
            if (type.IsValueType || !type.IsSerializable) return value;
            var clone = Activator.CreateInstance(type, true);
            CopySerialized(value, clone, map);
            return clone;
        }
    }
}
