// Stand-in for UnityEngine's animation components: plain state, nothing is animated. Animator
// keeps its parameters; Animation keeps its clips (a clip asked for by name is a placeholder of
// length 1 unless set) and tracks what is playing.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    public sealed class AnimationClip : Object
    {
        public float length { get; set; } = 1f;
    }

    public sealed class AnimationState
    {
        internal AnimationState(AnimationClip clip) { this.clip = clip; }
        public AnimationClip clip { get; }
        public bool enabled { get; set; }
        public float time { get; set; }
        public float weight { get; set; }
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        [field: SerializeField] public AnimationClip clip { get; set; }
        AnimationState State(string name)
        {
            if (!states.TryGetValue(name, out var s))
                states[name] = s = new AnimationState(clip != null && clip.name == name ? clip : new AnimationClip { name = name });
            return s;
        }
        public void AddClip(AnimationClip clip, string newName) => states[newName] = new AnimationState(clip);
        public AnimationClip GetClip(string name) => State(name).clip;
        public bool IsPlaying(string name) => states.TryGetValue(name, out var s) && s.enabled;
        public bool Play() => clip != null && Play(clip.name);
        /// <summary>
        /// Unlike Unity, which returns false when no clip has this name, a placeholder clip is made
        /// and true is returned; mode is ignored and time never advances.
        /// </summary>
        public bool Play(string animation, PlayMode mode = PlayMode.StopSameLayer)
        {
            Stop();
            var s = State(animation); s.enabled = true; s.time = 0f; s.weight = 1f;
            return true;
        }
        public void Stop() { foreach (var s in states.Values) { s.enabled = false; s.time = 0f; } }
        public IEnumerator GetEnumerator() => new List<AnimationState>(states.Values).GetEnumerator();
    }

    public sealed class Animator : Behaviour
    {
        readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
        public float speed { get; set; } = 1f;

        /// <summary>
        /// Gives string.GetHashCode, not Unity's hash values.
        /// </summary>
        public static int StringToHash(string name) => name.GetHashCode();
        public void SetBool(string name, bool value) => parameters[StringToHash(name)] = value;
        public void Update(float deltaTime) { }
    }
}
