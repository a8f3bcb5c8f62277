/*
 * Runs the game's start against local HTTP servers and checks the player's data along the way:
 * online checks, anchor registration, name sync, cloud save upload and download, recordings,
 * events, consent and name dialogs, language choice and key recharge while paused. Serve starts a
 * GameServerStub, keeps it for disposal and points SBR2_SERVER_URL at it, so the next Boot or
 * Reboot talks to it. A Relay can sit between game and stub to change a call's parameters, refuse
 * it with HTTP 500 or record its path. Reboot disposes the host, resets EngineLoop and boots
 * again, so files in DataDir and stub state carry across while the running game starts fresh.
 * Dispose tears down the host first and then every stub.
 */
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
        /// <summary>
        /// Every stub started by Serve; each is disposed only after the host in Dispose.
        /// </summary>
        readonly List<IDisposable> servers = new List<IDisposable>();

        static SaveGameProvider Saves => SerializedDefaults.SharedAsset<SaveGameProvider>();
        static SaveGame SaveGame => Saves.SaveGame;
        static UserAnchor Anchor => SerializedDefaults.SharedAsset<UserAnchorProvider>().UserAnchor;
        /// <summary>
        /// The local save game inside the test's DataDir, edited on disk by the offline test.
        /// </summary>
        string SaveFile => Path.Combine(DataDir, "savegame.json");

        /// <summary>A server stand-in of the test's own, which the next boot uses.</summary>
        GameServerStub Serve(string dir = null)
        {
            // dir is handed to the stub as given; Start returns the base URL, and only boots that
            // begin after this call use it.
            var stub = new GameServerStub(dir);
            servers.Add(stub);
            Environment.SetEnvironmentVariable("SBR2_SERVER_URL", stub.Start());
            return stub;
        }

        /// <summary>
        /// Files and stubs survive the reboot; EngineLoop.Reset runs between the old host's
        /// disposal and the new Boot.
        /// </summary>
        void Reboot()
        {
            Host.Dispose();
            EngineLoop.Reset();
            Boot();
        }

        void UntilReady() => Until(() => Game() != null && Game().GameIsReady);
        /// <summary>
        /// True only when the dialog exists and is active in the hierarchy, so a dialog that exists
        /// but is hidden does not count.
        /// </summary>
        bool Shown<T>() where T : Component => Dialog<T>() != null && Dialog<T>().gameObject.activeInHierarchy;


        [Fact]
        public void OfflineModeSendsNothingAndAFaultInInitEndsOnTheLoadingScreensErrorText()
        {
            // A static flag, reset in finally so that a failing assert cannot leave offline mode
            // on for later tests.
            Config.OfflineMode = true;
            try
            {
                BootFirstStart("Rider One");
                Assert.False(ServerAPI.IsOnline);
                // In offline mode UpdateIsOnline returns a request that stays New: nothing is
                // sent.
                Assert.Equal(RequestState.New, ServerAPI.Instance.UpdateIsOnline().State);
                Assert.False(Anchor.IsValid());
                // No server state file appears under DataDir/server, and the name stays unsynced.
                Assert.False(File.Exists(Path.Combine(DataDir, "server", GameServerStub.StateFileName)));
                Assert.Equal("Rider One", SaveGame.Name);
                Assert.False(SaveGame.NameSynced);

                // A save game whose inventory lost the drive items stops the start on the error text.
                string json = File.ReadAllText(SaveFile);
                // Rewrites every "Mechanic":0, and "Mechanic":1, entry in the save file to 9, so
                // the inventory check fails during init on the next boot.
                File.WriteAllText(SaveFile, json.Replace("\"Mechanic\":0,", "\"Mechanic\":9,").Replace("\"Mechanic\":1,", "\"Mechanic\":9,"));
                Reboot();
                var loading = Host.Main.LoadingScreen;
                // The start stops on the loading screen showing the error and the init log, and no
                // Game is created.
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
            // Binds a free loopback port and releases it at once, leaving a URL with nothing
            // listening, so the game's requests fail to connect.
            var closed = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            closed.Start();
            int port = ((System.Net.IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            Environment.SetEnvironmentVariable("SBR2_SERVER_URL", "http://127.0.0.1:" + port + "/");

            Boot();
            // The failed dialog shows its offline part, not the upgrade part; confirming carries
            // on through terms and name into a local-only game.
            Until(Shown<DialogSaveGameFailed>);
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
            UntilReady();
            // No valid anchor and an unsynced name: nothing reached a server.
            Assert.False(Anchor.IsValid());
            Assert.Equal("Rider Two", SaveGame.Name);
            Assert.False(SaveGame.NameSynced);
        }

        [Fact]
        public void TheServersNameWinsAnAnchorTheServerDoesNotKnowIsRegisteredAgainWithTheSameIdAndKeyAndAFailedNameLookupChangesNeither()
        {
            // After the first start, the stub's Answer is called directly to rename the player on
            // the server while the game is down.
            var first = Serve();
            BootFirstStart("Rider One");
            string id = Anchor.UniqueId, key = Anchor.PlayerKey;
            first.Answer(Endpoints.PlayerNameSet, new Dictionary<string, string> { { "uniqueId", id }, { "playerKey", key }, { "name", "Renamed" } });
            Reboot();
            UntilReady();
            Assert.Equal("Renamed", SaveGame.Name);
            // On reboot the server's name replaces the local one, and the init log records that
            // the anchor was found valid.
            Assert.Contains("anchor is valid on server", Main.InitLog);

            // A server that has never seen the anchor: the player registers again under it and the local name goes up.
            var second = Serve();
            Reboot();
            UntilReady();
            Assert.Contains("reregister succeded", Main.InitLog);
            Assert.Equal(id, Anchor.UniqueId);
            Assert.Equal(key, Anchor.PlayerKey);
            // Asking the second stub directly shows the re-registration kept the same id and key
            // and sent up the local name.
            Assert.Contains("\"name\":\"Renamed\"", second.Answer(Endpoints.PlayerNameGet, new Dictionary<string, string> { { "uniqueId", id } }));
            Assert.Equal("Renamed", SaveGame.Name);

            // A name lookup the server fails (HTTP 500) is no unknown anchor: nothing is registered and the server's name stays.
            second.Answer(Endpoints.PlayerNameSet, new Dictionary<string, string> { { "uniqueId", id }, { "playerKey", key }, { "name", "Server Name" } });
            // The relay refuses only PlayerNameGet with HTTP 500 and passes every other call;
            // Calls then shows the lookup was tried and PlayerNew was never called.
            using (var relay = new Relay(second, (path, p) => path != Endpoints.PlayerNameGet))
            {
                Environment.SetEnvironmentVariable("SBR2_SERVER_URL", relay.Url);
                Reboot();
                UntilReady();
                Assert.Contains(Endpoints.PlayerNameGet, relay.Calls);
                Assert.DoesNotContain(Endpoints.PlayerNew, relay.Calls);
                Assert.Equal(id, Anchor.UniqueId);
                Assert.Contains("\"name\":\"Server Name\"", second.Answer(Endpoints.PlayerNameGet, new Dictionary<string, string> { { "uniqueId", id } }));
            }
        }

        [Fact]
        public void UploadsInTheirThreeFormsKeepToTheIncrementAndADownloadOverwritesTheLocalSaveGame()
        {
            // The loading screen is gone after the first start, so the upload toast can be checked
            // on screen.
            BootFirstStart();
            var main = Host.Main;
            Assert.False(main.LoadingScreen.gameObject.activeSelf);
            // Each upload's result drives both the upload log and the sync toast text.
            Assert.True(Await(Saves.Upload(CancellationToken.None, false, "first")));
            Assert.Contains("Attempting upload because: first", main.SaveGameUploadLog);
            Assert.Contains("SaveGame uploaded successfully", main.SaveGameUploadLog);
            Assert.Equal("Sync OK SaveG.", main.UiSyncResult.TextTf.text);
            Assert.True(main.UiSyncResult.ToastCtn.activeSelf);

            // An older copy than the server's is refused, unless the increment is ignored.
            SaveGame.Increment -= 3;
            Request refused = null, forced = null;
            // In this overload the first argument decides whether the increment is ignored: false
            // here is refused, true below succeeds.
            Saves.Upload(false, r => refused = r, "older");
            Until(() => refused != null);
            Assert.Equal("savegameIncrementTooLow", refused.GetError());
            Assert.Equal("Sync failed SaveG.", main.UiSyncResult.TextTf.text);
            Assert.Contains("Error: savegameIncrementTooLow", main.SaveGameUploadLog);
            SaveGame.Name = "Uploaded";
            Saves.Upload(true, r => forced = r, "forced");
            Until(() => forced != null);
            Assert.True(forced.IsSuccess());
            // Increment after the forced upload; the download below must bring back exactly this
            // value.
            int uploaded = SaveGame.Increment;
            Saves.Upload("same again");
            // Split gives one more part than there are matches, so 4 parts means three successful
            // uploads in the log: first, forced and same again.
            Until(() => main.SaveGameUploadLog.Split("uploaded successfully").Length == 4);

            // A local name change that the download must overwrite with the uploaded name.
            SaveGame.Name = "Local only";
            Assert.True(Await(Saves.Download(CancellationToken.None)).IsSuccess());
            Assert.Equal("Uploaded", SaveGame.Name);
            Assert.Equal(uploaded, SaveGame.Increment);
        }

        [Fact]
        public void AnOldGameVersionShowsTheSaveGameFailedDialogAndLeavesTheGameOffline()
        {
            var server = Serve();
            BootFirstStart();
            // The relay sets the version parameter to 0.9 on every call whose path contains
            // "savegame" and passes all calls on.
            using (var relay = new Relay(server, (path, p) => { if (path.Contains("savegame")) p["version"] = "0.9"; return true; }))
            {
                Environment.SetEnvironmentVariable("SBR2_SERVER_URL", relay.Url);
                Reboot();
                Until(Shown<DialogSaveGameFailed>);
                var failed = Dialog<DialogSaveGameFailed>();
                Assert.True(failed.UpgradeNeededCtn.activeSelf);
                Assert.False(failed.OfflineCtn.activeSelf);
                Assert.Contains("too old", failed.ErrorTf.text);
                Do("click ButtonConfirm");
                // After confirming, the game goes offline and, even two seconds later, has not
                // started: the loading screen stays up.
                Until(() => !ServerAPI.IsOnline);
                Host.Wait(2f);
                Assert.Null(Game());
                Assert.True(Host.Main.LoadingScreen.gameObject.activeSelf);
            }
        }

        [Fact]
        public void RecordingsGoToTheServerAndTheirHeadersComeBackAtTheNextStart()
        {
            BootFirstStart("Rider One");
            var api = ServerAPI.Instance;
            var time = Recording.RecordingType.Time;
            // TimeInSec 42.5 appears in headers as recordingValue 42500, that is times 1000.
            var run = new Recording { Label = "1-1-1", Type = time, TimeInSec = 42.5f };
            Assert.True(Await(api.RecordingSet(Anchor.UniqueId, Anchor.PlayerKey, "", run)).IsSuccess());
            Assert.Equal(42.5f, Await(api.RecordingGet(Anchor.UniqueId, "1-1-1", time, "")).GetData<PlayerRecordingGetData>().recording.TimeInSec);
            // A label with no stored recording answers with the error code recordingNotFound.
            Assert.Equal("recordingNotFound", Await(api.RecordingGet(Anchor.UniqueId, "1-1-2", time, "")).GetError());
            // This difficulty query returns the only stored run with both its header and its
            // recording.
            var nearest = Await(api.RecordingsDifficulty("1-1-1", time, 0.5f, false)).GetData<RecordingsDifficultyData>().recordings.Single();
            Assert.Equal(42500, nearest.header.recordingValue);
            Assert.Equal(42.5f, nearest.recording.TimeInSec);
            // With the last argument true the query returns headers only, so recording is null.
            var header = Await(api.RecordingsValue("1-1-1", time, 40000, true)).GetData<RecordingsDifficultyData>().recordings.Single();
            Assert.Equal("Rider One", header.header.playerName);
            Assert.Null(header.recording);
            // Nothing of type Score exists for the label, so the list is empty.
            Assert.Empty(Await(api.RecordingsValue("1-1-1", Recording.RecordingType.Score, 0, true)).GetData<RecordingsDifficultyData>().recordings);

            Reboot();
            UntilReady();
            // After the reboot the header cache holds exactly the run uploaded above.
            var cached = SerializedDefaults.SharedAsset<RecordingLibrariesProvider>().Libs.CachedHeaders.Single();
            Assert.Equal("1-1-1", cached.recordingLabel);
            Assert.Equal(42500, cached.recordingValue);
        }

        [Fact]
        public void SupportNewsletterMessagesAndTheCompetitionsEventsReachTheServerAlsoThroughTheLegacyApi()
        {
            var server = Serve();
            // The event is added to the stub before boot so the start loads it into the
            // competition.
            string cup = server.AddEvent("Cup");
            BootFirstStart();
            var api = ServerAPI.Instance;
            string id = Anchor.UniqueId, key = Anchor.PlayerKey;
            Assert.NotEmpty(Await(api.SendSupportRequest("rider@mail.test", "Stuck on 1-0-1")).GetData<SupportRequestNewData>().supportRequestId);
            Assert.Equal("rider@mail.test", Await(api.NewsletterNew("rider@mail.test", "settings")).GetData<NewsletterNewData>().email);
            // An address such as "nobody" is refused with the error code invalidEmail.
            Assert.Equal("invalidEmail", Await(api.NewsletterNew("nobody", "settings")).GetError());
            Assert.Empty(Await(api.PlayerMessages(id, key)).GetData<PlayerMessagesData>().messages);

            // Main loaded the running events at the start; the player had joined none.
            var competition = SerializedDefaults.SharedAsset<CompetitionProvider>().Competition;
            Assert.True(competition.Initialized);
            Assert.Equal(cup, competition.Events.Single().eventUniqueId);
            Assert.Empty(competition.CohortIds);
            // Joining returns the cohort id, which the participation and cohort queries below must
            // echo.
            string cohort = Await(api.EventJoin(cup, id, key)).GetData<EventCohortIdData>().eventCohortUniqueId;
            Assert.Equal(1234, Await(api.EventParticipationDataSet(cup, id, key, 1234, 0, "{}")).GetData<EventParticipationData>().value);
            Assert.Equal(cohort, Await(api.EventParticipationDataGet(cup, id)).GetData<EventParticipationData>().eventCohortUniqueId);
            Assert.Equal(1234, Await(api.EventCohort(cup, cohort)).GetData<EventCohortData>().players.Single().value);
            Reboot();
            UntilReady();
            // After the reboot the competition knows the player's cohort for the cup.
            Assert.Equal(cohort, SerializedDefaults.SharedAsset<CompetitionProvider>().Competition.CohortIds[cup]);

            // The legacy API answers through its callbacks.
            GameObject.FindGameObjectWithTag("server").AddComponent<Zenvelin.SBR2.oldserver.OldServerAPI>();
            var legacy = Zenvelin.SBR2.oldserver.OldServerAPI.GetInstance();
            string supportId = null, email = null, error = null, pinged = null;
            // Ping reports only through the Unity log, so a log callback catches the line starting
            // with onServerPing; the callback is removed once all four results have arrived.
            Application.LogCallback onLog = (text, stack, type) => { if (text.StartsWith("onServerPing")) pinged = text; };
            Application.logMessageReceived += onLog;
            legacy.Ping();
            legacy.SendSupportRequest("rider@mail.test", "Again", (ok, data, e) => supportId = ok ? data.supportRequestId : e);
            legacy.NewsletterNew("rider@mail.test", "legacy", (ok, data, e) => email = ok ? data.email : e);
            legacy.NewsletterNew("nobody", "legacy", (ok, data, e) => error = ok ? data.email : e);
            Until(() => pinged != null && supportId != null && email != null && error != null);
            Application.logMessageReceived -= onLog;
            Assert.Equal("onServerPingResponse success", pinged);
            // The legacy support request answers with an id that parses as a GUID.
            Assert.True(Guid.TryParse(supportId, out _));
            Assert.Equal("rider@mail.test", email);
            Assert.Equal("invalidEmail", error);
        }

        [Fact]
        public void AnUnknownDeviceLanguageFallsBackToEnglishAndTheLanguageChosenInTheDialogRelabelsAndComesBack()
        {
            // Adds German to the first localization source and gives TabRegions a German text, so
            // the dialog has a German button and a label whose change can be checked.
            var source = I2.Loc.LocalizationManager.Sources[0];
            source.mLanguages.Add(new I2.Loc.LanguageData { Name = "German", Code = "de" });
            source.GetTermData("TabRegions").Languages = new[] { "Regions", "Regionen" };
            var culture = System.Globalization.CultureInfo.CurrentUICulture;
            // French has no entry in the source, so the detected language falls back to English;
            // the culture is restored in finally.
            System.Globalization.CultureInfo.CurrentUICulture = new System.Globalization.CultureInfo("fr-FR");
            try
            {
                BootFirstStart();
                Assert.Contains("Detected Language is: French.", Main.InitLog);
                Assert.Equal("English", I2.Loc.LocalizationManager.CurrentLanguage);
                Assert.Equal("English", SaveGame.Language);

                Host.Main.ShowChangeLanguageDialog();
                Until(Shown<DialogChangeLanguage>);
                Do("click Btn Language German");
                Until(() => Dialog<DialogChangeLanguage>() == null);
                Assert.Equal("German", SaveGame.Language);
                Assert.Equal("Regionen", Host.Main.Menu.UiTabBar.RegionsTabTf.text);

                // The save game's language (here as uploaded, since the start downloads it) wins over the device's.
                Assert.True(Await(Saves.Upload(CancellationToken.None, false, "language")));
                // The uploaded German save game wins over the French device culture on the next
                // start.
                Reboot();
                UntilReady();
                Assert.Equal("German", I2.Loc.LocalizationManager.CurrentLanguage);
                Assert.Contains("Final Language is: German.", Main.InitLog);
            }
            finally { System.Globalization.CultureInfo.CurrentUICulture = culture; }
        }

        [Fact]
        public void RefusedTermsAreAskedAgainTheConsentTogglesGoIntoTheSaveGameAndAnEmptyNameIsAskedAgain()
        {
            // A plain Boot rather than BootFirstStart, so the first-start dialogs appear.
            Boot();
            Until(Shown<DialogTermsOfService>);
            Do("key Escape");                                // back with nothing selected is taken and changes nothing
            Assert.False(Host.Main.LoadingScreen.IsShowingError);
            Do("click ToggleAds");
            Do("click ToggleAnalytics");
            // Each toggle writes the save game at once and its checkbox matches: ads, clicked
            // once, ends on; analytics, clicked twice, ends off.
            Do("click ToggleAnalytics");
            Assert.True(SaveGame.PersonalizedAdsEnabled);
            Assert.True(Dialog<DialogTermsOfService>().PersonalizedAdsCbx.Checked);
            Assert.False(SaveGame.AnalyticsEnabled);
            Assert.False(Dialog<DialogTermsOfService>().AnalyticsCbx.Checked);
            Assert.False(Dialog<DialogTermsOfService>().DemoBanner.activeSelf);
            // Refusing the terms shows the required dialog and leaves TermsOfServiceAccepted
            // false; confirming that dialog shows the terms again.
            Do("click ButtonNo");
            Until(Shown<DialogTermsOfServiceRequired>);
            Assert.False(SaveGame.TermsOfServiceAccepted);
            Do("click ButtonConfirm");
            Until(Shown<DialogTermsOfService>);
            Do("click ButtonYes");
            Until(Shown<DialogChooseName>);
            Assert.True(SaveGame.TermsOfServiceAccepted);
            // A name of only spaces is not taken: after the wait the name dialog shows again.
            Do("type   ");
            Do("click ButtonConfirm");
            Host.Wait(1f);
            Until(Shown<DialogChooseName>);
            Do("type Rider Three");
            Do("click ButtonConfirm");
            UntilReady();
            Assert.Equal("Rider Three", SaveGame.Name);
        }

        [Fact]
        public void ADemoGreetsFirstSkipsTheNameDialogAndSaysGoodbye()
        {
            // A static flag, reset in finally so later tests do not run as a demo.
            Config.IsDemo = true;
            try
            {
                Boot();
                Until(Shown<DialogDemoStart>);
                Assert.Null(Dialog<DialogTermsOfService>());
                Do("click ButtonConfirm");
                Until(Shown<DialogTermsOfService>);
                Assert.True(SaveGame.IntroMessageRead);
                Assert.True(Dialog<DialogTermsOfService>().DemoBanner.activeSelf);
                // The demo's paragraph has no heading: its text loses the left indent of the heading column, and only that.
                var paragraph = Dialog<DialogTermsOfService>().GetComponentInChildren<UiLegalTextParagraph>();
                // The left margin is preset to 200 so its change to 0 is visible, while the bottom
                // margin of 10 must survive.
                paragraph.TextTf.margin = new Vector4(200f, 0f, 0f, 10f);
                paragraph.SetData(Config.LegalDemoParagraphs[0].Text, Config.LegalDemoParagraphs[0].ShortText);
                Assert.Equal(new Vector4(0f, 0f, 0f, 10f), paragraph.TextTf.margin);
                Do("click ButtonYes");
                UntilReady();
                // The demo skips the name dialog and gives a generated name beginning with "Rider
                // ".
                Assert.StartsWith("Rider ", SaveGame.Name);

                // DemoEndMessageDialog returns a task that completes with true once the dialog is
                // confirmed.
                var end = Host.Main.DemoEndMessageDialog(0f);
                Until(Shown<DialogDemoEnd>);
                Do("click ButtonConfirm");
                Assert.True(Await(end));
            }
            finally { Config.IsDemo = false; }
        }

        [Fact]
        public void KeysRechargeWhileTheGameIsSuspendedUpToTheCapAndTheCheckStopsOnResume()
        {
            BootFirstStart();
            Until(() => Time.realtimeSinceStartup > 10f);
            // Unpausing first means the keys and timestamp are set while the check is not running;
            // the following pause(true) starts the recharge check.
            EngineLoop.ApplicationPause(false);
            SaveGame.SetResource(Resource.Key, 0);
            // Two and a half hours back: two whole one-hour periods give two keys, and the
            // timestamp moves up so the 1800 s left over remain, with two seconds of slack for the
            // wait.
            SaveGame.LastKeyTimestamp = Zenvelin.Helpers.Utils.GetTimestamp(-2, -30, 0);

            // Suspended (the loop stopped on resume starts again): two whole recharge periods give two keys, the half hour left over is kept.
            EngineLoop.ApplicationPause(true);
            Host.Wait(0.1f);
            Assert.Equal(2, SaveGame.GetResource(Resource.Key));
            Assert.InRange(Zenvelin.Helpers.Utils.GetTimestampDiff(SaveGame.LastKeyTimestamp), 1800, 1802);

            // Recharging fills up to the cap and never takes bought keys away.
            EngineLoop.ApplicationPause(false);
            SaveGame.SetResource(Resource.Key, Config.MaxRechargingKeys - 1);
            // Five hours back would be worth five keys, but from MaxRechargingKeys - 1 only one is
            // added, up to the cap.
            SaveGame.LastKeyTimestamp = Zenvelin.Helpers.Utils.GetTimestamp(-5, 0, 0);
            EngineLoop.ApplicationPause(true);
            Host.Wait(0.1f);
            Assert.Equal(Config.MaxRechargingKeys, SaveGame.GetResource(Resource.Key));
            EngineLoop.ApplicationPause(false);
            // Above the cap the count is left as it is: recharging never lowers it.
            SaveGame.SetResource(Resource.Key, Config.MaxRechargingKeys + 5);
            SaveGame.LastKeyTimestamp = Zenvelin.Helpers.Utils.GetTimestamp(-5, 0, 0);
            EngineLoop.ApplicationPause(true);
            Host.Wait(0.1f);
            Assert.Equal(Config.MaxRechargingKeys + 5, SaveGame.GetResource(Resource.Key));
        }

        /// <summary>Passes the game's calls on to a server stand-in; pass may change a call's parameters or refuse it with HTTP 500.</summary>
        sealed class Relay : IDisposable
        {
            /// <summary>
            /// Listens on Url and forwards each request to the stub; only one listener prefix is
            /// used.
            /// </summary>
            readonly System.Net.HttpListener listener = new System.Net.HttpListener();
            public readonly string Url;
            public readonly System.Collections.Concurrent.ConcurrentQueue<string> Calls = new System.Collections.Concurrent.ConcurrentQueue<string>();

            public Relay(GameServerStub server, Func<string, Dictionary<string, string>, bool> pass)
            {
                // The same free-port approach as the unreachable-server test: the port is released
                // just before HttpListener claims it.
                var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
                probe.Start();
                Url = "http://127.0.0.1:" + ((System.Net.IPEndPoint)probe.LocalEndpoint).Port + "/";
                probe.Stop();
                listener.Prefixes.Add(Url);
                listener.Start();
                // Handles one request at a time on a pool task until the listener is closed;
                // GetContext then throws and the loop ends.
                Task.Run(() =>
                {
                    while (listener.IsListening)
                    {
                        System.Net.HttpListenerContext ctx;
                        try { ctx = listener.GetContext(); } catch (Exception) { return; }
                        // The body is read as a URL-encoded form: pairs split on & and =, keys and
                        // values decoded, a missing value becomes ""; a repeated key makes
                        // ToDictionary throw.
                        var p = new StreamReader(ctx.Request.InputStream).ReadToEnd().Split('&').Select(kv => kv.Split('='))
                            .ToDictionary(kv => System.Net.WebUtility.UrlDecode(kv[0]), kv => kv.Length > 1 ? System.Net.WebUtility.UrlDecode(kv[1]) : "");
                        // The path with slashes trimmed is the endpoint name; it is logged before
                        // pass runs, so refused calls appear in Calls too.
                        string path = ctx.Request.Url.AbsolutePath.Trim('/');
                        Calls.Enqueue(path);
                        // pass may edit p in place, and the stub answers using the edited
                        // parameters.
                        if (pass(path, p))
                        {
                            byte[] body = System.Text.Encoding.UTF8.GetBytes(server.Answer(path, p));
                            ctx.Response.OutputStream.Write(body, 0, body.Length);
                        }
                        else ctx.Response.StatusCode = 500;
                        // Closing sends the response: the stub's answer as UTF-8, or an empty body
                        // with status 500 for a refused call.
                        ctx.Response.Close();
                    }
                });
            }

            /// <summary>
            /// Closing the listener ends the request loop in the background task.
            /// </summary>
            public void Dispose() => listener.Close();
        }

        public override void Dispose()
        {
            // The host goes first, then every stub started by Serve, so the game is not left with
            // a closed server while still running.
            base.Dispose();
            foreach (var s in servers) s.Dispose();
        }
    }
}
