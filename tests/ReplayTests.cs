/*
 * Runs the tutorial race through the GameTest harness (boot, Until polling, Do commands,
 * Host.Wait, single EngineLoop frames) to check how the replay ghost shows, how the recording-view
 * dialogs move between waiting, playing, paused and ended, and how the time machine rewinds.
 * FinishARun is the setup the first two facts share. It starts a race, moves the bike 10 m and
 * fires the goal trigger directly, so a finished run exists before anything is replayed. The
 * static helpers query the live scene each time they are read, so after a restart they return
 * whatever bike or object exists then.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using Zenvelin.SBR2;
using GameState = Zenvelin.SBR2.Game.GameState;

namespace Zenvelin.Tests
{
    /// <summary>Ghosts, the recording view and the time machine in the tutorial race.</summary>
    public class ReplayTests : GameTest
    {
        /// <summary>
        /// Looked up again on every read, so it follows the bike that is rebuilt on a restart. It
        /// is null when no bike exists.
        /// </summary>
        static Bike Bike => Object.FindObjectsOfType<Bike>().FirstOrDefault();
        /// <summary>
        /// Returns the first object with a matching name, or null. FindObjectsOfType skips inactive
        /// objects, so a disabled object cannot be found by name.
        /// </summary>
        static GameObject Named(string name) => Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).FirstOrDefault(g => g.name == name);
        static GameState State => Game().StateMachine.State;
        static bool Shown<T>() where T : Component => Dialog<T>() != null;

        void WaitToRace()
        {
            // Both conditions must hold, so the test only goes on once a level is loaded and the
            // state machine is waiting for the start.
            Until(() => Game().IsALevelLoaded && State == GameState.WaitingToRace);
        }

        void Race()
        {
            // The speed key is held until the state turns Racing and then released, so the bike
            // does not keep accelerating during the checks that follow.
            Input.SimulateKeyDown(Zenvelin.SBR2.Game.KeySpeedRight);
            Until(() => State == GameState.Racing);
            Input.SimulateKeyUp(Zenvelin.SBR2.Game.KeySpeedRight);
        }

        /// <summary>A first start's tutorial race ridden to the goal in half a second, riding 10 m.</summary>
        void FinishARun()
        {
            BootToRace();
            Race();
            Host.Wait(0.25f);
            // The waits on either side let frames run while the race is recorded, so the 10 m jump
            // is part of the finished run. The recording-view fact expects the ghost at x = 10 for
            // this reason.
            Bike.transform.position = new Vector3(10f, 1f, 0f);
            Host.Wait(0.25f);
            // The goal is reached by sending OnTriggerEnter2D with the bike's collider, without
            // relying on physics contact.
            Named("GoalTrigger").SendMessage("OnTriggerEnter2D", Bike.GetComponent<Collider2D>());
            Until(() => Shown<UiGameRaceEnd>());
        }

        [Fact]
        public void TheGhostFadesAsThePlayerRidesOnItAndShowsFullyWhileWaiting()
        {
            FinishARun();
            // No ghost exists yet while the first run's end screen is shown.
            Assert.Null(Dialog<BikeAndCharacterGhost>());
            Do("click Btn RestartFromBeginning");
            WaitToRace();
            // After the restart the ghost of the finished run exists and starts exactly where the
            // bike stands.
            var ghost = Dialog<BikeAndCharacterGhost>().BikeGhost;
            Assert.Equal(Bike.transform.position, ghost.transform.position);
            // One frame runs before Visibility is read, so the value reflects the waiting state:
            // fully shown.
            EngineLoop.Frame();
            Assert.Equal(1f, ghost.Visibility);
            Race();
            EngineLoop.Frame();
            // Once racing starts with the bike on top of the ghost, the ghost is fully hidden.
            Assert.Equal(0f, ghost.Visibility);
            Bike.transform.position = ghost.transform.position + new Vector3(3f, 0f, 0f);
            EngineLoop.Frame();
            // With the bike 3 m ahead of the ghost, visibility is 0.4 to three decimals. Together
            // with the 0 m case this shows it rises with distance.
            Assert.Equal(0.4f, ghost.Visibility, 3);

            // A colour volume over the ghost tints it without an error over the race.
            var volume = new GameObject("ColorVolume").AddComponent<Zenvelin.Helpers.ColorVolume.ColorVolume>();
            // Parenting with worldPositionStays false keeps the volume's local values; its world
            // position is set right after to cover the ghost.
            volume.transform.SetParent(Named("Level").transform, false);
            volume.transform.position = ghost.transform.position;
            volume.Color = Color.red;
            Host.Wait(0.2f);
            // The 0.2 s wait lets the volume apply its tint, so the ghost's colour differs from
            // its default.
            Assert.NotEqual(ghost.DefaultColor, ghost.Color);
            Assert.False(Host.Main.LoadingScreen.IsShowingError);
        }

        [Fact]
        public void TheRecordingViewWaitsPlaysPausesAndEndsOnTheBestRun()
        {
            FinishARun();
            // Set before the next level is entered, so that level opens in the recording view and
            // not in a normal start.
            SerializedDefaults.SharedAsset<RuntimeDataProvider>().Data.DebugShowRecordingsInNextLevel = true;
            Do("click Btn Menu");
            // Each poll clicks ContinueBtn whenever one is present, which clears any number of
            // intermediate screens until the tutorial-completed dialog appears.
            Until(() => { if (Named("ContinueBtn") != null) Do("click ContinueBtn"); return Dialog<DialogTutorialCompleted>() != null; });
            Do("click ButtonNext");
            Until(() => GameObject.Find("Btn Level 0-1") != null);
            Do("click Btn Level 0-1");
            Until(() => GameObject.Find("UiLevelDetailsDialog") != null);
            Do("click StartRaceBtn");
            WaitToRace();
            // The level waits in the recording view's wait dialog instead of the usual race start.
            Assert.True(Shown<UiGameRecordingViewWait>());

            // Confirm plays the best run as a ghost; back pauses and resumes; the restart key waits again.
            Do("key Return");
            Until(() => State == GameState.Racing && Shown<UiGameRecordingViewPlay>());
            Assert.False(Shown<UiGameRecordingViewWait>());
            Host.Wait(0.3f);
            // After 0.3 s the replayed ghost stands at x = 10, where FinishARun moved the bike
            // 0.25 s into its run.
            Assert.Equal(10f, Dialog<BikeAndCharacterGhost>().BikeGhost.transform.position.x);
            Do("key Escape");
            Until(() => State == GameState.Pause && Shown<UiGameRecordingViewPause>());
            Assert.False(Shown<UiGameRecordingViewPlay>());
            Do("key Escape");
            Until(() => State == GameState.Racing && Shown<UiGameRecordingViewPlay>());
            // The restart-from-checkpoint key leaves playback and returns to the wait dialog.
            Do("key " + Zenvelin.SBR2.Game.KeyRestartFromCheckpoint);
            Until(() => State == GameState.WaitingToRace && Shown<UiGameRecordingViewWait>());

            // The view ends after the run's time; its restart button waits again, and after the next
            // end its menu button goes to the menu.
            Do("key Return");
            Until(() => Shown<UiGameRecordingViewEnd>());
            // When the replay has run out its time, the state machine holds no state.
            Assert.Equal(GameState.Nothing, State);
            Do("click Btn Restart");
            Until(() => State == GameState.WaitingToRace && Shown<UiGameRecordingViewWait>());
            // Resume on the wait dialog plays the run again until it ends a second time.
            Do("click Btn Resume");
            Until(() => Shown<UiGameRecordingViewEnd>());
            Do("click Btn Menu");
            // The menu unloads the level and shows the level list again.
            Until(() => !Game().IsALevelLoaded && GameObject.Find("Btn Level 0-1") != null);
        }

        [Fact]
        public void TheTimeMachineRecordsTheRaceAndRewindsBikeAndLevelObjectsWhileItsKeyIsHeld()
        {
            BootToRace();
            // A time machine item added to the inventory and put in action slot 2; the bike takes it on when the race restarts from the pause menu.
            var inventory = Game().Inventory;
            // A time-machine item of the Active category, built directly and not drawn from a shop
            // or reward.
            var item = new Item(new[] { -1, -1 }, 1, ItemQuality.Common, MechanicCategory.Active, Mechanic.TimeMachine, 1f, null);
            inventory.AddNewItem(item);
            // SetItemInSlot reports whether the item was placed in action slot 2.
            Assert.True(inventory.SetItemInSlot(SlotCategory.Action2, item));
            Do("key Escape");
            Do("click Btn StartFromBeginning");
            // Waiting for ItemTimeMachineEnabled confirms the restarted bike picked up the slotted
            // item.
            Until(() => State == GameState.WaitingToRace && Bike.ItemTimeMachineEnabled);

            // A level part the time machine rewinds, with a pickup in it.
            var rewinders = new GameObject("Rewinders").AddComponent<RewindersForTimeMachineInLevel>();
            rewinders.transform.SetParent(Named("Level").transform, false);
            var pickup = new GameObject("Pickup").AddComponent<PickupInLevel>();
            pickup.transform.SetParent(rewinders.transform, false);
            Trigger<TriggerInLevel>("Collect", pickup.gameObject);
            var area = Trigger<TriggerAreaInLevel>("Area", parent: rewinders);

            Race();
            Host.Wait(0.5f);
            Bike.transform.position = new Vector3(20f, 1f, 0f);
            // Touching the collect trigger collects the pickup, which deactivates it.
            Do("touch CollectTrigger");
            Assert.False(pickup.gameObject.activeSelf);
            // The area trigger is turned off by hand so the rewind has a second change to undo.
            area.Trigger2D.gameObject.SetActive(false);
            Host.Wait(0.5f);
            // Holding Action2 starts the time machine on the next frame and shows its overlay.
            Input.SimulateKeyDown(Zenvelin.SBR2.Game.KeyAction2);
            EngineLoop.Frame();
            Assert.True(Bike.TimeMachineIsActive);
            Assert.True(Shown<UiGameTimeMachine>());
            Host.Wait(0.7f);
            // About 1 s was raced and 0.7 s is rewound, so the bike is back where it stood before
            // the 20 m jump.
            Assert.Equal(new Vector3(0f, 1f, 0f), Bike.transform.position);
            Assert.True(pickup.gameObject.activeSelf);
            Assert.True(area.Trigger2D.gameObject.activeSelf);
            Input.SimulateKeyUp(Zenvelin.SBR2.Game.KeyAction2);
            EngineLoop.Frame();
            Assert.False(Bike.TimeMachineIsActive);
            Assert.False(Shown<UiGameTimeMachine>());
            Assert.Equal(GameState.Racing, State);
            // The race clock is parsed with the invariant culture. About 1 s raced minus 0.7 s
            // rewound gives roughly 0.3, which must fall within 0.1 to 0.5.
            float time = float.Parse(Named("RaceTimeTf").GetComponent<TMPro.TMP_Text>().text, System.Globalization.CultureInfo.InvariantCulture);
            Assert.InRange(time, 0.1f, 0.5f);
            // The rewound pickup is collected again.
            Do("touch CollectTrigger");
            Assert.False(pickup.gameObject.activeSelf);
        }
    }
}
