// Stand-in for the Unity player loop: sends the MonoBehaviour messages in Unity's order
// (Awake, OnEnable, Start, FixedUpdate, Update, coroutines, LateUpdate, OnDisable, OnDestroy,
// OnApplicationPause), pumps the main-thread SynchronizationContext and DOTween each frame,
// and runs deferred destruction at the end of the frame. Hosts and tests drive it with Frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<(Object obj, float time)> pendingDestroy = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), (MethodInfo, bool)> methodCache = new Dictionary<(Type, string), (MethodInfo, bool)>();
        static MainThreadContext context;
        static float fixedAccumulator;

        /// <summary>The main-thread context; <see cref="Reset"/> installs it on the calling thread.</summary>
        public static System.Threading.SynchronizationContext SyncContext => context;

        /// <summary>Destroys every object and clears time, input, tweens and queued work, then makes the calling thread the main thread.</summary>
        public static void Reset()
        {
            foreach (var root in SceneManagement.SceneRegistry.AllRootObjects().ToArray()) Object.DestroyImmediate(root);
            foreach (var so in ScriptableObject.LiveInstances.ToArray()) so.isDestroyed = true;
            ScriptableObject.LiveInstances.Clear();
            behaviours.Clear();
            pendingDestroy.Clear();
            Coroutines.Clear();
            SceneManagement.SceneRegistry.Reset();
            SerializedDefaults.Reset();
            SceneManagement.SceneManager.Reset();
            Resources.Reset();
            QualitySettings.Reset();
            DG.Tweening.TweenEngine.Reset();
            Time.Reset();
            Input.Reset();
            Application.ResetLogHandlers();
            fixedAccumulator = 0f;
            context = new MainThreadContext();
            System.Threading.SynchronizationContext.SetSynchronizationContext(context);
        }

        static void EnsureContext()
        {
            if (context == null) context = new MainThreadContext();
            if (System.Threading.SynchronizationContext.Current != context)
                System.Threading.SynchronizationContext.SetSynchronizationContext(context);
        }

        /// <summary>Runs one frame that advances the clock by deltaTime seconds.</summary>
        public static void Frame(float deltaTime = 1f / 60f)
        {
            EnsureContext();
            Time.Advance(deltaTime);
            Input.BeginFrame();

            fixedAccumulator += deltaTime * Time.timeScale;
            // No cap limits the catch-up here, so a long frame runs every owed FixedUpdate,
            // whereas Unity limits catch-up with Time.maximumDeltaTime.
            while (fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.fixedTime += Time.fixedDeltaTime;
                Time.inFixedTimeStep = true;
                Send("FixedUpdate", startedOnly: true);
                Time.inFixedTimeStep = false;
                Coroutines.Resume(Coroutines.Phase.FixedUpdate);
            }

            // Start runs after the fixed steps here, so a behaviour starting this frame gets no
            // FixedUpdate until the next frame, whereas in Unity's order Start comes before the
            // first FixedUpdate.
            StartPending();
            Send("Update", startedOnly: true);
            Coroutines.Resume(Coroutines.Phase.Update);
            context.Pump();
            Send("LateUpdate", startedOnly: true);
            DG.Tweening.TweenEngine.Update(deltaTime * Time.timeScale, deltaTime);
            Coroutines.Resume(Coroutines.Phase.EndOfFrame);
            RunPendingDestroy();
        }

        public static void Frames(int count, float deltaTime = 1f / 60f) { for (int i = 0; i < count; i++) Frame(deltaTime); }
        public static void RunFor(float seconds, float deltaTime = 1f / 60f)
        {
            float end = Time.unscaledTime + seconds - deltaTime * 0.5f;
            do Frame(deltaTime); while (Time.unscaledTime < end);
        }
        /// <summary>Runs frames until the condition holds; false when maxSeconds of game time passed first.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds = 30f, float deltaTime = 1f / 60f)
        {
            float end = Time.unscaledTime + maxSeconds;
            while (!condition())
            {
                if (Time.unscaledTime >= end) return false;
                Frame(deltaTime);
            }
            return true;
        }

        /// <summary>Sends OnApplicationPause to every active behaviour, as when the app goes to the background.</summary>
        public static void ApplicationPause(bool paused)
        {
            foreach (var b in behaviours.ToArray()) if (b.isActiveAndEnabled) Invoke(b, "OnApplicationPause", paused);
        }
        public static void ApplicationQuit()
        {
            foreach (var b in behaviours.ToArray()) if (b.isActiveAndEnabled) Invoke(b, "OnApplicationQuit", null);
        }

        static void StartPending()
        {
            foreach (var b in behaviours.ToArray())
            {
                if (b.started || !b.isActiveAndEnabled) continue;
                b.started = true;
                var result = Invoke(b, "Start", null);
                if (result is System.Collections.IEnumerator routine && b.isActiveAndEnabled) b.StartCoroutine(routine);
            }
        }

        static void Send(string message, bool startedOnly)
        {
            foreach (var b in behaviours.ToArray())
                if ((!startedOnly || b.started) && b.isActiveAndEnabled) Invoke(b, message, null);
        }

        /// <summary>The message method by name (null if none) and whether it takes one argument.</summary>
        internal static (MethodInfo method, bool takesArgument) FindMethod(Type type, string name)
        {
            lock (methodCache)
            {
                if (methodCache.TryGetValue((type, name), out var cached)) return cached;
                MethodInfo found = null;
                for (var t = type; t != null && found == null && t != typeof(Object); t = t.BaseType)
                {
                    foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsAbstract && !m.ContainsGenericParameters) { found = m; break; }
                }
                return methodCache[(type, name)] = (found, found != null && found.GetParameters().Length == 1);
            }
        }

        /// <summary>Calls a message by name the way Unity does: private or public, no or one argument; exceptions are logged.</summary>
        public static object Invoke(object target, string name, object argument)
        {
            var (m, takesArgument) = FindMethod(target.GetType(), name);
            if (m == null) return null;
            try
            {
                return m.Invoke(target, takesArgument ? new[] { argument } : null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        /// <summary>A copied behaviour (Instantiate) gets its frame messages; it wakes when its copy is activated.</summary>
        internal static void Track(MonoBehaviour mb) => behaviours.Add(mb);

        internal static void OnComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb) behaviours.Add(mb);
            if (c.gameObject.activeInHierarchy) Activate(c);
        }

        static void Activate(Component c)
        {
            if (c.isDestroyed) return;
            if (!c.awoken)
            {
                c.awoken = true;
                if (c is MonoBehaviour) Invoke(c, "Awake", null);
            }
            if (c.isDestroyed || !c.gameObject.activeInHierarchy) return;
            if (c is Behaviour b && b.enabled && !c.enabledCalled)
            {
                c.enabledCalled = true;
                Invoke(c, "OnEnable", null);
            }
        }

        static void Deactivate(Component c)
        {
            if (c.enabledCalled)
            {
                c.enabledCalled = false;
                Invoke(c, "OnDisable", null);
            }
        }

        internal static void OnBehaviourEnabledChanged(Behaviour b)
        {
            if (b.gameObject == null || !b.gameObject.activeInHierarchy || b.isDestroyed) return;
            if (b.enabled) Activate(b); else Deactivate(b);
        }

        /// <summary>After SetActive or SetParent: sends Awake/OnEnable or OnDisable to the subtree whose state changed.</summary>
        internal static void OnHierarchyActivationChanged(GameObject go, bool wasActiveInHierarchy)
        {
            bool now = go.activeInHierarchy;
            if (now == wasActiveInHierarchy) return;
            foreach (var t in Subtree(go.transform))
            {
                if (now && !t.gameObject.activeInHierarchy) continue;
                foreach (var c in t.gameObject.components.ToArray())
                {
                    if (now) Activate(c);
                    else
                    {
                        Deactivate(c);
                        if (c is MonoBehaviour mb) Coroutines.StopAll(mb);
                    }
                }
            }
        }

        static IEnumerable<Transform> Subtree(Transform t)
        {
            yield return t;
            foreach (var c in t.children.ToArray())
                foreach (var d in Subtree(c)) yield return d;
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (obj is ScriptableObject || obj is GameObject || obj is Component) pendingDestroy.Add((obj, Time.time + delay));
            else obj.isDestroyed = true;
        }

        static void RunPendingDestroy()
        {
            var due = pendingDestroy.Where(p => p.time <= Time.time).ToList();
            pendingDestroy.RemoveAll(p => p.time <= Time.time);
            foreach (var (obj, _) in due) if (obj) obj.DestroyNow();
        }

        internal static void DestroyGameObject(GameObject go)
        {
            foreach (var child in go.transform.children.ToArray()) child.gameObject.DestroyNow();
            foreach (var c in go.components.ToArray()) DestroyComponentCore(c, true);
            if (go.transform.parentField != null) go.transform.parentField.children.Remove(go.transform);
            go.sceneData?.roots.Remove(go);
            go.isDestroyed = true;
        }

        internal static void DestroyComponent(Component c)
        {
            if (c is Transform) { c.gameObject.DestroyNow(); return; }
            DestroyComponentCore(c, false);
            c.gameObject.components.Remove(c);
        }

        static void DestroyComponentCore(Component c, bool withGameObject)
        {
            Deactivate(c);
            if (c is MonoBehaviour mb)
            {
                Coroutines.StopAll(mb);
                if (c.awoken) Invoke(c, "OnDestroy", null);
                behaviours.Remove(mb);
            }
            c.isDestroyed = true;
        }
    }
}
