// Stand-in for UnityEngine.Input: key, mouse-button and touch state that a driver (the Player
// host or a test) sets; a press or release shows as GetKeyDown/GetKeyUp for exactly one frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        static readonly List<(KeyCode key, bool press)> pending = new List<(KeyCode, bool)>();
        static readonly List<Touch> touchList = new List<Touch>();

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetMouseButton(int button) => held.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => down.Contains(KeyCode.Mouse0 + button);
        public static bool anyKeyDown => down.Count > 0;
        public static string inputString { get; private set; } = "";
        public static bool mousePresent => true;
        public static bool touchSupported => false;
        public static int touchCount => touchList.Count;

        /// <summary>Driver call: the key (or KeyCode.MouseN) goes down at the start of the next frame.</summary>
        public static void SimulateKeyDown(KeyCode key) { lock (pending) pending.Add((key, true)); }
        /// <summary>Driver call: the key goes up at the start of the next frame.</summary>
        public static void SimulateKeyUp(KeyCode key) { lock (pending) pending.Add((key, false)); }

        /// <summary>Driver call: the fingers on the screen from now on (none lifts them all).</summary>
        public static void SimulateTouches(params Touch[] fingers) { touchList.Clear(); touchList.AddRange(fingers); }

        /// <summary>Applies at most one change per key per frame, so a press and its release land on two frames.</summary>
        internal static void BeginFrame()
        {
            down.Clear();
            up.Clear();
            var text = new System.Text.StringBuilder();
            lock (pending)
            {
                var touched = new HashSet<KeyCode>();
                for (int i = 0; i < pending.Count; i++)
                {
                    var (key, press) = pending[i];
                    if (touched.Contains(key)) continue;
                    touched.Add(key);
                    pending.RemoveAt(i--);
                    if (press && held.Add(key)) { down.Add(key); if (key >= KeyCode.A && key <= KeyCode.Z) text.Append((char)key); }
                    if (!press && held.Remove(key)) up.Add(key);
                }
            }
            inputString = text.ToString();
        }

        internal static void Reset()
        {
            held.Clear(); down.Clear(); up.Clear(); touchList.Clear();
            lock (pending) pending.Clear();
            inputString = "";
        }
    }
}
