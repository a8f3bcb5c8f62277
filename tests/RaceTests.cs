/*
 * Race flow tests run from a real boot. They cover the tutorial race through the checkpoint and
 * goal to the reward screens and menu, the Action1 jump of an empty slot, dash charging and
 * cooldown, a crash with the restart options, and ranking against another player's recording
 * uploaded to a server stub. Keys are simulated through Input, and time is advanced by EngineLoop
 * frames or Host.Wait. State is read from the game's state machine, the bike's body and named UI
 * texts.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Zenvelin.GameServer;
using Zenvelin.Player;
using Zenvelin.SBR2;
using Zenvelin.Helpers;
using Zenvelin.SBR2.server;

namespace Zenvelin.Tests
{
    public class RaceTests : GameTest
    {
        static SaveGame SaveGame => SerializedDefaults.SharedAsset<SaveGameProvider>().SaveGame;
        static Bike Bike => Object.FindObjectsOfType<Bike>().FirstOrDefault();
        /// <summary>
        /// Without the include-inactive flag, only active objects are found. The result is null
        /// when none has the name.
        /// </summary>
        static GameObject Named(string name) => Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).FirstOrDefault(g => g.name == name);
        static bool Shown<T>() where T : Component => Dialog<T>() != null;
        static Game.GameState State => Game().StateMachine.State;
        static string Text(string name) => Named(name).GetComponent<TMPro.TMP_Text>().text;

        List<Mechanic> Active()
        {
            var list = new List<Mechanic>();
            Bike.GetActiveMechanics(list);
            return list;
        }

        /// <summary>Holds a key for some frames (the Player's "key" presses and releases in two).</summary>
        void Hold(KeyCode key, int frames = 3) { Input.SimulateKeyDown(key); EngineLoop.Frames(frames); }
        /// <summary>
        /// One frame after the key-up lets the release take effect before anything is asserted.
        /// </summary>
        void Release(KeyCode key) { Input.SimulateKeyUp(key); EngineLoop.Frame(); }

        [Fact]
        public void FirstStartRacesTheTutorialFromTheFirstKeyThroughTheCheckpointToTheGoalAndTheMenu()
        {
            BootToRace();
            // Before the first key the clock reads 0.00 and the bike waits at (0, 1, 0).
            Assert.Equal("0.00", Named("RaceTimeTf").GetComponent<TMPro.TMP_Text>().text);
            Assert.Equal(new Vector3(0f, 1f, 0f), Bike.transform.position);

            Hold(Zenvelin.SBR2.Game.KeySpeedRight);
            Until(() => State == Zenvelin.SBR2.Game.GameState.Racing);
            // One more frame after Racing begins lets the held speed key show up as an active
            // mechanic.
            EngineLoop.Frame();
            Assert.Contains(Mechanic.SpeedRight, Active());
            Hold(Zenvelin.SBR2.Game.KeyTiltLeft);
            Assert.Contains(Mechanic.TiltBackward, Active());
            Release(Zenvelin.SBR2.Game.KeyTiltLeft);
            Release(Zenvelin.SBR2.Game.KeySpeedRight);
            Assert.DoesNotContain(Mechanic.SpeedRight, Active());
            Assert.DoesNotContain(Mechanic.TiltBackward, Active());
            // In the air the released tilt fades with its ramp; then the no-tilt drag stops the spin and no torque is added.
            Host.Wait(0.5f);
            float torque = Bike.BikeBody.totalTorque;
            // Three fixed physics steps pass. The drag must read 120 and the body's torque must
            // not have grown over them.
            EngineLoop.Frames(3, Time.fixedDeltaTime);
            Assert.Equal(120f, Bike.BikeBody.angularDrag);
            Assert.Equal(torque, Bike.BikeBody.totalTorque);

            Do("touch Trigger");
            // Touching the trigger switches on the checkpoint's On child.
            Assert.True(Named("Checkpoint").transform.Find("On").gameObject.activeSelf);

            Do("touch GoalTrigger");
            Until(() => Shown<UiGameRaceEnd>());
            Assert.Equal(Zenvelin.SBR2.Game.GameState.Nothing, State);
            // A won race's end screen shows its time and none of the fail texts.
            string screen = Do("screen");
            Assert.Contains("SuccessTimeTf: Your time:", screen);
            Assert.DoesNotContain("Fail", screen);
            Do("click Btn Menu");
            // The level's rewards, screen after screen (the summary offering the ad double), then Main takes the result to the menu.
            bool doubleOffered = false;
            Until(() =>
            {
                // The |= keeps the flag once the summary has shown an active double button, even
                // after later screens replace it. ContinueBtn is clicked whenever present until
                // the tutorial-completed dialog appears.
                doubleOffered |= Dialog<UiRewardsSummary>()?.DoubleBtn.gameObject.activeInHierarchy == true;
                if (Named("ContinueBtn") != null) Do("click ContinueBtn");
                return Dialog<DialogTutorialCompleted>() != null;
            });
            Assert.True(doubleOffered);
            Assert.True(Game().IsPaused);
            Assert.True(SaveGame.IsLevelFinished(Config.GetLevelConfig(1, 0, 1)));
            // The race result is saved: level (1, 0, 1) is finished, and the controls tutorial no
            // longer needs showing.
            Assert.False(SaveGame.NeedsToShowTutorial(SaveGame.Tutorial.Controls));
        }

        [Fact]
        public void TheAction1KeyOfAnEmptySlotJumpsOnceTheBikeMayJump()
        {
            BootToRace();
            Assert.Null(SaveGame.Inventory.GetItemInSlot(SlotCategory.Action1));
            Hold(Zenvelin.SBR2.Game.KeySpeedRight);
            Until(() => State == Zenvelin.SBR2.Game.GameState.Racing);
            Release(Zenvelin.SBR2.Game.KeySpeedRight);
            var body = Bike.BikeBody;
            Hold(Zenvelin.SBR2.Game.KeyAction1, 1);
            Release(Zenvelin.SBR2.Game.KeyAction1);
            // While the bike may not jump, the Action1 press adds no force at all.
            Assert.Equal(Vector2.zero, body.totalForce);

            // Allowed (as the level's jump unlock does), the key's jump lifts the body.
            Bike.ItemJumpEnabled = true;
            Hold(Zenvelin.SBR2.Game.KeyAction1, 1);
            Assert.True(body.totalForce.y > 0f);
        }

        [Fact]
        public void ADashNeedsItsChargeAndWaitsForItsCooldown()
        {
            BootToRace();
            Hold(Zenvelin.SBR2.Game.KeySpeedRight);
            Until(() => State == Zenvelin.SBR2.Game.GameState.Racing);
            Release(Zenvelin.SBR2.Game.KeySpeedRight);
            var body = Bike.BikeBody;
            Bike.ItemDashEnabled = true;
            Bike.Dash();                                   // a release without a charge does nothing
            Bike.StartChargingDash();
            // The dash is charged for 1.2 s before release.
            Host.Wait(1.2f);
            Bike.Dash();
            var dashed = body.totalForce;
            Assert.True(dashed.magnitude > 0f);
            Bike.StartChargingDash();                      // pressed again in the cooldown: no charge, no dash
            EngineLoop.Frame();
            Bike.Dash();
            // A press during the cooldown charges nothing, so the force left by the first dash is
            // unchanged.
            Assert.Equal(dashed, body.totalForce);
        }

        [Fact]
        public void AHeadOnTheGroundCrashesAndTheOverlayRestartsFromTheCheckpointOrTheStart()
        {
            BootToRace();
            Hold(Zenvelin.SBR2.Game.KeySpeedRight);
            Until(() => State == Zenvelin.SBR2.Game.GameState.Racing);
            Do("touch Trigger");
            // The checkpoint is reached before the crash, so the restart below has it to return
            // to.
            Host.Wait(0.5f);

            Do("touch Head Ground");
            Until(() => State == Zenvelin.SBR2.Game.GameState.Crashed);
            // The crash clears every active mechanic.
            Assert.Empty(Active());
            Until(() => Shown<UiGameCrashed>());
            Do("click Btn RestartFromCheckpoint");
            Until(() => State == Zenvelin.SBR2.Game.GameState.WaitingToRace);
            Assert.False(Shown<UiGameCrashed>());
            Assert.Equal(50f, Bike.transform.position.x);
            // The bike is back at the checkpoint's x of 50, and the clock keeps the time already
            // raced instead of resetting.
            Assert.NotEqual("0.00", Named("RaceTimeTf").GetComponent<TMPro.TMP_Text>().text);

            // Racing, the clock is redrawn every second frame; back pauses the race (the clock stands), back again resumes it.
            Hold(Zenvelin.SBR2.Game.KeySpeedRight);
            Until(() => State == Zenvelin.SBR2.Game.GameState.Racing);
            string last = Text("RaceTimeTf");
            int redraws = 0;
            // The for-increment reads the text again after each frame. Over 12 frames, 6 changes
            // means one redraw every second frame.
            for (int i = 0; i < 12; i++, last = Text("RaceTimeTf"))
            {
                EngineLoop.Frame();
                if (Text("RaceTimeTf") != last) redraws++;
            }
            Assert.Equal(6, redraws);
            Do("key Escape");
            Until(() => Shown<UiGamePause>());
            string time = Named("RaceTimeTf").GetComponent<TMPro.TMP_Text>().text;
            Host.Wait(0.5f);
            // Half a second in the pause leaves the clock's text unchanged.
            Assert.Equal(time, Named("RaceTimeTf").GetComponent<TMPro.TMP_Text>().text);
            Do("click Btn StartFromBeginning");
            Until(() => State == Zenvelin.SBR2.Game.GameState.WaitingToRace);
            // Starting from the beginning resets the position to (0, 1, 0) and the clock to 0.00,
            // and turns the checkpoint off again.
            Assert.Equal(new Vector3(0f, 1f, 0f), Bike.transform.position);
            Assert.Equal("0.00", Named("RaceTimeTf").GetComponent<TMPro.TMP_Text>().text);
            Assert.False(Named("Checkpoint").transform.Find("On").gameObject.activeSelf);
        }

        [Fact]
        public void AnotherPlayersRecordingOnTheServerIsAnOpponentTheRaceRanksAgainst()
        {
            // A second player uploads a 0.5 s run of the tutorial level to the server the game starts on.
            using (var server = new GameServerStub(Path.Combine(DataDir, "server")))
            {
                // Creating a player gives the uniqueId and playerKey that the recording upload
                // sends along.
                var rider = Newtonsoft.Json.Linq.JObject.Parse(server.Answer(Endpoints.PlayerNew, new Dictionary<string, string>()));
                // A 0.5 s time run labelled with the tutorial level's id. Its JSON is sent
                // Base64-encoded as the upload's data.
                var run = new Recording { Label = Config.GetLevelConfig(1, 0, 1).GetLevelId(), Type = Recording.RecordingType.Time, TimeInSec = 0.5f };
                server.Answer(Endpoints.PlayerRecordingSet, new Dictionary<string, string> { { "uniqueId", (string)rider["uniqueId"] }, { "playerKey", (string)rider["playerKey"] },
                    { "label", run.Label }, { "type", "0" }, { "value", run.GetValue().ToString() }, { "data", Request.Base64Encode(JsonUtility.ToJson(run)) } });
            }
            BootToRace();
            // The level started again from the menu asks for its opponents' headers, which it reads without a warning.
            var warnings = new List<string>();
            // Every warning logged from here on is collected, and the list must stay empty through
            // the opponent lookup.
            Application.logMessageReceived += (text, stack, type) => { if (type == LogType.Warning) warnings.Add(text); };
            Game().RequestMenu(UiMainMenuTabBar.TabId.Regions, false, State, null);
            // The level button must be present and the previous level unloaded before a new start
            // is clicked.
            Until(() => Named("Btn Level 0-1") != null && !Game().IsALevelLoaded);
            Do("click Btn Level 0-1");
            Do("click StartRaceBtn");
            Until(() => Game().IsALevelLoaded && State == Zenvelin.SBR2.Game.GameState.WaitingToRace);
            Hold(Zenvelin.SBR2.Game.KeySpeedRight);
            Until(() => State == Zenvelin.SBR2.Game.GameState.Racing);
            Assert.Equal("1st", Text("RaceRankTf"));
            // The player ranks first at the start. Once the opponent's 0.5 s run is beaten on the
            // clock, the rank drops to 2nd.
            Until(() => Text("RaceRankTf") == "2nd");
            Assert.Empty(warnings);

            Do("touch GoalTrigger");
            Until(() => Shown<UiGameRaceEnd>());
            Assert.Equal("You finished in place 2.", Text("FailRankTf"));
            // The fail time shows the player's time, then a colour-tagged plus difference. The
            // pattern accepts any two decimals for both.
            Assert.Matches(@"^Your time: 0\.\d\d <color=#\w+>\+0\.\d\d</color>$", Text("FailTimeTf"));
        }
    }
}
