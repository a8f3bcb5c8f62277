using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Zenvelin.Player;
using Zenvelin.SBR2;

namespace Zenvelin.Tests
{
    /// <summary>Base of the game's tests: the Player's boot scene on a fresh data folder, with the server stand-in, driven without real-time pacing.</summary>
    public abstract class GameTest : EngineTest
    {
        protected readonly string DataDir = Path.Combine(Path.GetTempPath(), "sbr2-test-" + Guid.NewGuid().ToString("N"));
        protected PlayerHost Host;

        protected GameTest()
        {
            Directory.CreateDirectory(DataDir);
            Environment.SetEnvironmentVariable("SBR2_DATA_DIR", DataDir);
            Environment.SetEnvironmentVariable("SBR2_SERVER_URL", null);
            Environment.SetEnvironmentVariable("SBR2_DEBUG", null);
            I2.Loc.LocalizationManager.Reset();
        }

        /// <summary>Boots as the Player does, without answering anything.</summary>
        protected void Boot()
        {
            Host = new PlayerHost { RealTime = false };
            Host.Boot();
        }

        /// <summary>Boots a first start: accepts the terms, types a name, and runs until the game is up.</summary>
        protected void BootFirstStart(string name = "Rider One")
        {
            Boot();
            Until(() => Dialog<DialogTermsOfService>() != null);
            Do("click ButtonYes");
            Until(() => Dialog<DialogChooseName>() != null);
            Do("type " + name);
            Do("click ButtonConfirm");
            Until(() => Game() != null && Game().GameIsReady && Dialog<DialogChooseName>() == null);
        }

        /// <summary>A first start up to the tutorial race's wait for the first key.</summary>
        protected void BootToRace()
        {
            BootFirstStart();
            Until(() => Game().IsALevelLoaded && Game().StateMachine.State == SBR2.Game.GameState.WaitingToRace);
        }

        /// <summary>A first start, then the menu request a race screen sends: the menu opens on the tutorial region's levels.</summary>
        protected void BootToMenu()
        {
            BootFirstStart();
            Until(() => Game().IsALevelLoaded);
            Game().RequestMenu(UiMainMenuTabBar.TabId.Regions, false, SBR2.Game.GameState.Racing, null);
            Until(() => !Game().IsALevelLoaded && GameObject.Find("Btn Level 0-1") != null);
        }

        /// <summary>A level trigger as a level scene holds it, with its collider child name + "Trigger", under parent, else under the receiver it acts on.</summary>
        protected static T Trigger<T>(string name, GameObject receiver = null, Component parent = null) where T : Component
        {
            var go = new GameObject(name);
            go.SetActive(false);
            var trigger2D = new GameObject(name + "Trigger");
            trigger2D.transform.SetParent(go.transform, false);
            trigger2D.AddComponent<BoxCollider2D>();
            var t = go.AddComponent<T>();
            if (t is TriggerInLevel tl) { tl.Trigger2D = trigger2D.AddComponent<Zenvelin.Helpers.Trigger2D>(); if (receiver != null) tl.ReceiversInLevel = new[] { receiver }; }
            if (t is TriggerAreaInLevel ta) { ta.Trigger2D = trigger2D.AddComponent<Zenvelin.Helpers.Trigger2D>(); ta.triggerLayers = ~0; }
            SerializedDefaults.Fill(t, go);
            if (parent != null || receiver != null) go.transform.SetParent(parent != null ? parent.transform : receiver.transform, false);
            go.SetActive(true);
            EngineLoop.Frame();
            return t;
        }

        protected T Await<T>(Task<T> task) { Until(() => task.IsCompleted); return task.Result; }
        protected T Await<T>(T request) where T : SBR2.server.Request { Until(() => request.Finished); return request; }

        protected static T Dialog<T>() where T : Component => UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault();
        protected static Game Game() => UnityEngine.Object.FindObjectOfType<Game>();

        protected string Do(string command)
        {
            var output = new StringWriter();
            Host.Execute(command, output);
            return output.ToString();
        }

        protected void Until(Func<bool> condition, float seconds = 60f) => Assert(Host.RunUntil(condition, seconds), "timed out");

        static void Assert(bool condition, string message) { if (!condition) throw new Xunit.Sdk.XunitException(message); }

        public override void Dispose()
        {
            Host?.Dispose();
            base.Dispose();
            Environment.SetEnvironmentVariable("SBR2_SERVER_URL", null);
            try { Directory.Delete(DataDir, true); } catch (IOException) { }
        }
    }
}
