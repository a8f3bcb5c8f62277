// Stand-in for the engine's player: builds the boot scene the way the game expects it, starts
// the game server stand-in unless SBR2_SERVER_URL is set, runs the frame loop and carries out
// typed commands (key, click, type, touch, wait, screen, quit).
using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenvelin.GameServer;
using Zenvelin.InputSystem;
using Zenvelin.SBR2;
using Zenvelin.SBR2.server;

namespace Zenvelin.Player
{
    public sealed class PlayerHost : IDisposable
    {
        public const float FrameTime = 1f / 60f;
        GameServerStub server;

        public bool Quit { get; private set; }
        public Main Main { get; private set; }

        /// <summary>Resets the engine, starts the server stand-in if no server is set, and builds the boot scene.</summary>
        public void Boot()
        {
            EngineLoop.Reset();
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("SBR2_SERVER_URL")))
            {
                server = new GameServerStub(Path.Combine(Application.persistentDataPath, "server"));
                Environment.SetEnvironmentVariable("SBR2_SERVER_URL", server.Start());
            }
            // The asset values a project holds beyond the deserialized defaults; SBR2_DEBUG=1 is a debug build's config.
            Config.Debug = Environment.GetEnvironmentVariable("SBR2_DEBUG") == "1";
            SerializedDefaults.SharedAsset<SaveGameProvider>().FileName = "savegame.json";
            SerializedDefaults.Built += SceneContent.Add;
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += SceneContent.Level;
            Add<EventSystem>("EventSystem", "Untagged");
            Add<KeyEventCatcherUpdater>("KeyEventCatcherUpdater", "Untagged");
            Add<ServerAPI>("Server", "server");
            Main = Add<Main>("Main", "main", SceneContent.Add);
            if (Config.Debug) Add<UiDebugButtons>("UiDebugButtons", "Untagged", SceneContent.Add);
        }

        /// <summary>Makes a boot-scene object carrying T, its serialized fields given their deserialized defaults before Awake.</summary>
        static T Add<T>(string name, string tag, Action<GameObject> setUp = null) where T : Component
        {
            var go = new GameObject(name);
            go.tag = tag;
            go.SetActive(false);
            var component = go.AddComponent<T>();
            SerializedDefaults.Fill(component, go);
            setUp?.Invoke(go);
            go.SetActive(true);
            return component;
        }

        /// <summary>False runs frames as fast as they go (tests); the game's clock advances the same.</summary>
        public bool RealTime { get; set; } = true;

        /// <summary>Runs frames for the given seconds of game time, in real time unless RealTime is off.</summary>
        public void Wait(float seconds) => RunUntil(() => false, seconds);

        /// <summary>Runs frames until the condition holds or the seconds of game time passed; true when it held.</summary>
        public bool RunUntil(Func<bool> condition, float seconds)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            for (int frame = 1; frame * FrameTime <= seconds + 1e-4f; frame++)
            {
                if (condition()) return true;
                EngineLoop.Frame(FrameTime);
                // Without real time a frame still yields a little, so the server's answers arrive.
                int sleep = RealTime ? (int)(frame * FrameTime * 1000f - clock.ElapsedMilliseconds) : 1;
                if (sleep > 0) System.Threading.Thread.Sleep(sleep);
            }
            return condition();
        }

        /// <summary>Carries out one command line; what it shows goes to output.</summary>
        public void Execute(string line, TextWriter output)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return;
            int space = line.IndexOf(' ');
            string verb = space < 0 ? line : line.Substring(0, space);
            string arg = space < 0 ? "" : line.Substring(space + 1).Trim();
            switch (verb)
            {
                case "key":
                    var key = (KeyCode)Enum.Parse(typeof(KeyCode), arg, true);
                    Input.SimulateKeyDown(key);
                    EngineLoop.Frame(FrameTime);
                    Input.SimulateKeyUp(key);
                    EngineLoop.Frame(FrameTime);
                    break;
                case "click":
                    var target = FindActive(arg);
                    if (target == null) output.WriteLine("no active object named '" + arg + "'");
                    else Click(target);
                    EngineLoop.Frame(FrameTime);
                    break;
                case "type":
                    var field = ActiveObjects().Select(g => g.GetComponent<TMPro.TMP_InputField>()).FirstOrDefault(f => f != null);
                    if (field == null) output.WriteLine("no active input field");
                    else field.text = arg;
                    EngineLoop.Frame(FrameTime);
                    break;
                case "touch":
                    // The contact the physics would report: A's trigger entered by B's collider, else the rider's bike's.
                    var names = arg.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                    var touched = names.Length > 0 ? FindActive(names[0]) : null;
                    var other = names.Length > 1 ? FindActive(names[1])?.GetComponent<Collider2D>() : UnityEngine.Object.FindObjectOfType<Bike>()?.GetComponent<Collider2D>();
                    if (touched == null) output.WriteLine("no active object named '" + arg + "'");
                    else if (other == null) output.WriteLine("no collider to touch with");
                    else touched.SendMessage("OnTriggerEnter2D", other);
                    EngineLoop.Frame(FrameTime);
                    break;
                case "wait":
                    Wait(float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture));
                    break;
                case "screen":
                    output.Write(Screen());
                    break;
                case "quit":
                    Application.Quit();
                    Quit = true;
                    break;
                default:
                    output.WriteLine("unknown command '" + verb + "' (key, click, type, touch, wait, screen, quit)");
                    break;
            }
        }

        static GameObject[] ActiveObjects() => UnityEngine.Object.FindObjectsOfType<GameObject>();

        static GameObject FindActive(string name) => ActiveObjects().FirstOrDefault(g => g.name == name);

        /// <summary>A pointer press and release on the object, as the EventSystem sends it after a raycast hit.</summary>
        public static void Click(GameObject target)
        {
            var data = new PointerEventData(EventSystem.current)
            {
                pointerEnter = target, rawPointerPress = target, pointerPress = target, eligibleForClick = true,
                pointerCurrentRaycast = new RaycastResult { gameObject = target }, pointerPressRaycast = new RaycastResult { gameObject = target }
            };
            ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerEnterHandler);
            data.pointerPress = ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerDownHandler) ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);
            ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerExitHandler);
        }

        /// <summary>The path and text of each text drawn (its object active, the component enabled), then the objects a click reaches.</summary>
        public static string Screen()
        {
            var sb = new StringBuilder();
            foreach (var text in UnityEngine.Object.FindObjectsOfType<TMPro.TMP_Text>())
            {
                if (string.IsNullOrWhiteSpace(text.text) || !text.enabled) continue;
                sb.Append(PathOf(text.transform)).Append(": ").AppendLine(text.text.Replace("\n", " / "));
            }
            var clickable = ActiveObjects().Where(g => g.GetComponent<EventTrigger>() != null || g.GetComponent<UnityEngine.UI.Button>() != null).Select(g => g.name).Distinct();
            sb.Append("click: ").AppendLine(string.Join(", ", clickable));
            return sb.ToString();
        }

        static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;

        public void Dispose()
        {
            if (server == null) return;
            server.Stop();
            server = null;
            Environment.SetEnvironmentVariable("SBR2_SERVER_URL", null);
        }
    }
}
