using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;
using Zenvelin.GameServer;
using Zenvelin.SBR2;
using Zenvelin.SBR2.server;

namespace Zenvelin.Tests
{
    /// <summary>The start and the player's data: online check, identity, cloud save, consent and onboarding, language, key recharge.</summary>
    public class StartTests : GameTest
    {
        readonly List<IDisposable> servers = new List<IDisposable>();

        static SaveGameProvider Saves => SerializedDefaults.SharedAsset<SaveGameProvider>();
        static SaveGame SaveGame => Saves.SaveGame;
        static UserAnchor Anchor => SerializedDefaults.SharedAsset<UserAnchorProvider>().UserAnchor;
        string SaveFile => Path.Combine(DataDir, "savegame.json");

        /// <summary>A server stand-in of the test's own, which the next boot uses.</summary>
        GameServerStub Serve(string dir = null)
        {
            var stub = new GameServerStub(dir);
            servers.Add(stub);
            Environment.SetEnvironmentVariable("SBR2_SERVER_URL", stub.Start());
            return stub;
        }

        void Reboot()
        {
            Host.Dispose();
            EngineLoop.Reset();
            Boot();
        }

        void BootToGame()
        {
            Boot();
            Until(() => Game() != null && Game().GameIsReady);
        }

        T Await<T>(Task<T> task) { Until(() => task.IsCompleted); return task.Result; }
        T Await<T>(T request) where T : Request { Until(() => request.Finished); return request; }

        [Fact]
        public void OfflineModeSendsNothingAndAFaultInInitEndsOnTheLoadingScreensErrorText()
        {
            Config.OfflineMode = true;
            try
            {
                BootFirstStart("Rider One");
                Assert.False(ServerAPI.IsOnline);
                Assert.Equal(RequestState.New, ServerAPI.Instance.UpdateIsOnline().State);
                Assert.False(Anchor.IsValid());
                Assert.False(File.Exists(Path.Combine(DataDir, "server", GameServerStub.StateFileName)));
                Assert.Equal("Rider One", SaveGame.Name);
                Assert.False(SaveGame.NameSynced);

                // A save game whose inventory lost the drive items stops the start on the error text.
                string json = File.ReadAllText(SaveFile);
                File.WriteAllText(SaveFile, json.Replace("\"Mechanic\":0,", "\"Mechanic\":9,").Replace("\"Mechanic\":1,", "\"Mechanic\":9,"));
                Reboot();
                var loading = Host.Main.LoadingScreen;
                Until(() => loading.IsShowingError);
                Assert.True(loading.gameObject.activeSelf);
                Assert.Contains("Validity check failed", loading.Text.text);
                Assert.Contains("INIT LOG", loading.Text.text);
                Assert.Null(Game());
            }
            finally { Config.OfflineMode = false; }
        }

        [Fact]
        public void AnUnreachableServerIsReportedAndTheGameStartsOnItsLocalSaveGame()
        {
            var closed = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            closed.Start();
            int port = ((System.Net.IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            Environment.SetEnvironmentVariable("SBR2_SERVER_URL", "http://127.0.0.1:" + port + "/");

            Boot();
            Until(() => Dialog<DialogSaveGameFailed>() != null && Dialog<DialogSaveGameFailed>().isActiveAndEnabled);
            var failed = Dialog<DialogSaveGameFailed>();
            Assert.False(ServerAPI.IsOnline);
            Assert.True(failed.OfflineCtn.activeSelf);
            Assert.False(failed.UpgradeNeededCtn.activeSelf);
            Do("click ButtonConfirm");
            Until(() => Dialog<DialogTermsOfService>() != null);
            Do("click ButtonYes");
            Until(() => Dialog<DialogChooseName>() != null);
            Do("type Rider Two");
            Do("click ButtonConfirm");
            Until(() => Game() != null && Game().GameIsReady);
            Assert.False(Anchor.IsValid());
            Assert.Equal("Rider Two", SaveGame.Name);
            Assert.False(SaveGame.NameSynced);
        }

        public override void Dispose()
        {
            base.Dispose();
            foreach (var s in servers) s.Dispose();
        }
    }
}
