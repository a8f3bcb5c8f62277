// Stand-in for UnityEngine.ScriptableObject: CreateInstance with Awake and OnEnable, as Unity
// sends them to a new asset instance.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        internal static readonly List<ScriptableObject> LiveInstances = new List<ScriptableObject>();

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            // An abstract type throws here from Activator, while Unity logs a warning and returns
            // null.
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            LiveInstances.Add(so);
            SerializedDefaults.Fill(so, null);
            EngineLoop.Invoke(so, "Awake", null);
            EngineLoop.Invoke(so, "OnEnable", null);
            return so;
        }

        internal static Type[] SafeTypes(System.Reflection.Assembly asm)
        {
            try { return asm.GetTypes(); }
            catch (System.Reflection.ReflectionTypeLoadException e) { return Array.FindAll(e.Types, t => t != null); }
        }

        internal override void DestroyNow()
        {
            if (isDestroyed) return;
            EngineLoop.Invoke(this, "OnDisable", null);
            EngineLoop.Invoke(this, "OnDestroy", null);
            isDestroyed = true;
            LiveInstances.Remove(this);
        }
    }
}
