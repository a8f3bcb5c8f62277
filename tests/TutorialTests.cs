/*
 * Boots a first start through the terms and name dialogs into the tutorial race. Before the game
 * looks up the level, it can add test objects under the level scene's root: a booster tutorial
 * with a trailer tutorial level, a trailer with timed objects and biomes, or the first tutorial
 * level. The debug test level needs no added objects. Each test then checks which abilities are
 * granted and slotted, and how hints pause the race on trigger entries and resume on keys. It also
 * checks timed scene and biome switches and the level changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Zenvelin.Helpers;
using Zenvelin.SBR2;

namespace Zenvelin.Tests
{
    /// <summary>The tutorial race of a first start with level tutorials or a trailer placed in its scene, as a level scene holds them, or a debug build's test level.</summary>
    public class TutorialTests : GameTest
    {
        /// <summary>
        /// The first bike found, or null before a level is loaded; the tests read it only once the
        /// race is waiting.
        /// </summary>
        static Bike Bike => UnityEngine.Object.FindObjectsOfType<Bike>().FirstOrDefault();
        static Game.GameState State => Game().StateMachine.State;
        /// <summary>
        /// The running game's inventory, looked up anew on each access.
        /// </summary>
        static Inventory Inventory => Game().Inventory;

        /// <summary>
        /// Collects the bike's active mechanics into a fresh list, so each Contains check sees that
        /// moment's state only.
        /// </summary>
        static List<Mechanic> Active()
        {
            var list = new List<Mechanic>();
            Bike.GetActiveMechanics(list);
            return list;
        }

        /// <summary>Boots a first start whose level scene gets the given content once built (after the level scene's own content, before the game looks it up).</summary>
        void StartRace(Action<Transform> content)
        {
            Boot();
            // After the scene content's own level hook, which the boot registers first.
            SceneManager.sceneLoaded += (scene, mode) => { if (scene.name.StartsWith("Level-")) content(scene.GetRootGameObjects()[0].transform); };
            Until(() => Dialog<DialogTermsOfService>() != null);
            Do("click ButtonYes");
            Until(() => Dialog<DialogChooseName>() != null);
            Do("type Rider One");
            Do("click ButtonConfirm");
            // Game() is checked for null first, since the game may not exist yet while the level
            // loads.
            Until(() => Game() != null && Game().IsALevelLoaded && State == Zenvelin.SBR2.Game.GameState.WaitingToRace);
        }

        /// <summary>
        /// Also searches inactive objects, since the hint stays hidden until a trigger shows it;
        /// First throws if there is none.
        /// </summary>
        static UiGameTutorialBoosterKeyboardBoost Hint() => UnityEngine.Object.FindObjectsOfType<UiGameTutorialBoosterKeyboardBoost>(true).First();

        /// <summary>
        /// Creates a named object, parents it under level without keeping world position, and adds
        /// T.
        /// </summary>
        static T Add<T>(Transform level, string name) where T : Component
        {
            var go = SerializedDefaults.NewObject(name);
            go.transform.SetParent(level, false);
            return go.AddComponent<T>();
        }

        [Fact]
        public void TheBoosterTutorialIntroducesTheBoosterAndPausesForTheTiltAndBoostKeys()
        {
            TutorialBoosterInLevelKeyboard tutorial = null;
            StartRace(level =>
            {
                Add<TutorialLevelTrailer1>(level, "TutorialLevel").Container = Add<Transform>(level, "Container").gameObject;
                var go = SerializedDefaults.NewObject("TutorialBooster");
                // The object stays inactive while its triggers and fields are set, so Unity defers
                // the tutorial's Awake until activation, when everything is filled.
                go.SetActive(false);
                go.transform.SetParent(level, false);
                tutorial = go.AddComponent<TutorialBoosterInLevelKeyboard>();
                tutorial.HighlightBoosterKeyTrigger1 = Add<Trigger2D>(go.transform, "HighlightTrigger1");
                tutorial.HighlightBoosterKeyTrigger2 = Add<Trigger2D>(go.transform, "HighlightTrigger2");
                SerializedDefaults.Fill(tutorial, go);
                go.SetActive(true);
            });
            // The trailer's tutorial level grants the jump and the booster and puts the booster in
            // its action slot (the jump is a control, which no action slot takes).
            Assert.True(Inventory.HasMechanic(Mechanic.Jump));
            Assert.Equal(Mechanic.Boost, Inventory.GetMechanicInSlot(SlotCategory.Action0));
            var trailerLevel = UnityEngine.Object.FindObjectOfType<TutorialLevelTrailer1>();
            // ToggleContainer flips the container's active state; two calls restore it.
            trailerLevel.ToggleContainer();
            Assert.False(trailerLevel.Container.activeSelf);
            trailerLevel.ToggleContainer();
            Assert.True(trailerLevel.Container.activeSelf);

            // The intro dialog comes once the race waits for its first key.
            Until(() => Dialog<DialogTutorialBoosterIntro>() != null);
            Do("click ButtonConfirm");
            Until(() => Dialog<DialogTutorialBoosterIntro>() == null);
            Input.SimulateKeyDown(Zenvelin.SBR2.Game.KeySpeedRight);
            Until(() => State == Zenvelin.SBR2.Game.GameState.Racing);
            Input.SimulateKeyUp(Zenvelin.SBR2.Game.KeySpeedRight);
            // SendMessage calls OnTriggerEnter2D directly with the bike's collider, so no physics
            // contact is needed to fire a trigger.
            var body = Bike.GetComponent<Collider2D>();
            var hint = Hint();

            // The stunt hint pauses the race until the tilt key goes down; held on, the bike tilts
            // back by itself two seconds later.
            tutorial.HighlightBoosterKeyTrigger1.SendMessage("OnTriggerEnter2D", body);
            Until(() => State == Zenvelin.SBR2.Game.GameState.Pause && hint.gameObject.activeSelf);
            Assert.Equal(Zenvelin.SBR2.Game.KeyTiltLeft, hint.KeyToPress.Key);
            Host.Wait(0.5f);
            Input.SimulateKeyDown(Zenvelin.SBR2.Game.KeyTiltLeft);
            Host.Wait(0.1f);
            // A short wait after the tilt key is enough for the race to resume and the hint to
            // hide.
            Assert.Equal(Zenvelin.SBR2.Game.GameState.Racing, State);
            Assert.False(hint.gameObject.activeSelf);
            Assert.Contains(Mechanic.TiltBackward, Active());
            Host.Wait(2f);
            // The key is still held, yet after two seconds the active tilt has turned to
            // TiltForward.
            Assert.Contains(Mechanic.TiltForward, Active());
            Input.SimulateKeyUp(Zenvelin.SBR2.Game.KeyTiltLeft);

            // The boost hint with an empty tank says so and closes on the boost key (here bound to '@'), boosting nothing.
            SerializedDefaults.SharedAsset<SaveGameProvider>().SaveGame.KeyboardAction0 = KeyCode.At;
            var boostKey = UtilsGameInput.GetKeyForMechanic(Mechanic.Boost, Inventory);
            tutorial.HighlightBoosterKeyTrigger2.SendMessage("OnTriggerEnter2D", body);
            Until(() => State == Zenvelin.SBR2.Game.GameState.Pause && hint.gameObject.activeSelf);
            Assert.Equal(Localize.Term("TutorialBoostNoBoosterFuel"), hint.TextTf.text);
            Host.Wait(0.5f);
            Do("key " + boostKey);
            Assert.Equal(Zenvelin.SBR2.Game.GameState.Racing, State);
            // The tank is empty, so the key closes the hint without any boost.
            Assert.DoesNotContain(Mechanic.Boost, Active());

            // Refuelled (as a level's fuel pickup does), the next pass asks for the boost key and
            // boosts once it is released, until the tank is empty.
            Bike.AddBoosterFuel(1f);
            tutorial.HighlightBoosterKeyTrigger2.SendMessage("OnTriggerEnter2D", body);
            Until(() => State == Zenvelin.SBR2.Game.GameState.Pause && hint.gameObject.activeSelf);
            Assert.Equal("Press @ to boost!", hint.TextTf.text);
            Host.Wait(0.5f);
            Input.SimulateKeyDown(boostKey);
            EngineLoop.Frame();
            // After one frame with the key down the hint is still open; it closes on release, not
            // on press.
            Assert.True(hint.gameObject.activeSelf);
            Input.SimulateKeyUp(boostKey);
            Host.Wait(0.1f);
            Assert.Equal(Zenvelin.SBR2.Game.GameState.Racing, State);
            Assert.Contains(Mechanic.Boost, Active());
            Until(() => !Active().Contains(Mechanic.Boost));
            // The boost drains the one unit of fuel to exactly zero.
            Assert.Equal(0f, Bike.BoosterFuel);
        }

        [Fact]
        public void TheTrailerGrantsItsAbilitiesAndSwapsItsScenesAndBiomesOnTime()
        {
            Trailer1 trailer = null;
            GameObject a = null, b = null, c = null, d = null;
            StartRace(level =>
            {
                var go = SerializedDefaults.NewObject("Trailer");
                go.SetActive(false);
                go.transform.SetParent(level, false);
                trailer = go.AddComponent<Trailer1>();
                trailer.Music = go.AddComponent<AudioSource>();
                // Turned off so that music starts only from the trailer, which the check before
                // the race relies on.
                trailer.Music.playOnAwake = false;
                trailer.StartEffects = Add<ParticleSystem>(go.transform, "StartEffects").gameObject;
                // Kept inactive so the race start is what shows the effects.
                trailer.StartEffects.SetActive(false);
                a = Add<Transform>(go.transform, "A").gameObject; b = Add<Transform>(go.transform, "B").gameObject;
                c = Add<Transform>(go.transform, "C").gameObject; d = Add<Transform>(go.transform, "D").gameObject;
                trailer.BiomeManager = Add<BiomeManagerInLevel>(level, "Biomes");
                trailer.BiomeManager.Biomes.Add(new BiomeManagerInLevel.Biome { Type = BiomeType.Forest });
                trailer.BiomeManager.Biomes.Add(new BiomeManagerInLevel.Biome { Type = BiomeType.Winter });
                // First list: a at 0 s on Forest, b at 0.5 s on Winter; second list: c at 0 s on
                // Fall, d at 1 s on Forest.
                trailer.TimedObjects = new List<Trailer1.TimeToGo> { Timed(a, TerrainType.Forest, 0f), Timed(b, TerrainType.Winter, 0.5f) };
                trailer.TimedObjects2 = new List<Trailer1.TimeToGo> { Timed(c, TerrainType.Fall, 0f), Timed(d, TerrainType.Forest, 1f) };
                go.SetActive(true);
            });
            Assert.True(Inventory.HasMechanic(Mechanic.Jump));
            Assert.Equal(Mechanic.Boost, Inventory.GetMechanicInSlot(SlotCategory.Action0));
            Assert.Equal(Mechanic.Glider, Inventory.GetMechanicInSlot(SlotCategory.Action2));
            // Before the race only the entries timed at zero are active.
            Assert.True(a.activeSelf && c.activeSelf && !b.activeSelf && !d.activeSelf);
            Assert.False(trailer.Music.isPlaying);

            // The race starts the music and the start effects; the timed scenes follow, the
            // first list's switching the biome, the second list's leaving it.
            Input.SimulateKeyDown(Zenvelin.SBR2.Game.KeySpeedRight);
            Until(() => State == Zenvelin.SBR2.Game.GameState.Racing);
            // One frame after Racing lets the trailer react to the start.
            EngineLoop.Frame();
            Assert.True(trailer.Music.isPlaying);
            Assert.True(trailer.StartEffects.activeSelf);
            // At 0.6 s b has replaced a and the biome is Winter, while c still waits for d's 1 s.
            Host.Wait(0.6f);
            Assert.True(b.activeSelf && !a.activeSelf && c.activeSelf);
            Assert.Equal(BiomeType.Winter, trailer.BiomeManager.CurrentBiome);
            // At about 1.1 s d has replaced c, and the biome stays Winter.
            Host.Wait(0.5f);
            Assert.True(d.activeSelf && !c.activeSelf);
            Assert.Equal(BiomeType.Winter, trailer.BiomeManager.CurrentBiome);

            // A pause starts the schedule over.
            Do("key Escape");
            Until(() => State == Zenvelin.SBR2.Game.GameState.Pause);
            EngineLoop.Frame();
            // One frame after the pause, the time-zero entries are active again as before the
            // race.
            Assert.True(a.activeSelf && c.activeSelf && !b.activeSelf && !d.activeSelf);
        }

        /// <summary>
        /// Builds a schedule entry that enables go at the given second for the given terrain.
        /// </summary>
        static Trailer1.TimeToGo Timed(GameObject go, TerrainType terrain, float enable) => new Trailer1.TimeToGo { GameObject = go, TerrainType = terrain, EnableTime = enable };

        [Fact]
        public void TheFirstTutorialLevelPutsOwnedAbilitiesInTheirSlotsAndGrantsNone()
        {
            StartRace(level =>
            {
                // These items are added and Action0 cleared before the tutorial level component
                // exists, so the level has to put owned abilities back into their slots.
                Inventory.AddNewItem(ItemFactory.Instance.CreateItem(Mechanic.Boost, ItemQuality.Common, 1, 0, 1, true));
                Inventory.AddNewItem(ItemFactory.Instance.CreateItem(Mechanic.Glider, ItemQuality.Common, 1, 0, 1, true));
                Inventory.SetItemInSlot(SlotCategory.Action0, null);
                Add<TutorialLevel101>(level, "TutorialLevel");
            });
            Assert.Equal(Mechanic.Boost, Inventory.GetMechanicInSlot(SlotCategory.Action0));
            Assert.Null(Inventory.GetMechanicInSlot(SlotCategory.Action1));
            Assert.Equal(Mechanic.Glider, Inventory.GetMechanicInSlot(SlotCategory.Action2));
            Assert.False(Inventory.HasMechanic(Mechanic.Jump));
        }

        [Fact]
        public void ADebugBuildsTestLevelSwitchesItsLevelsInTurnWithTheirAbilitiesAndRestarts()
        {
            // The variable is set for the whole process, so it remains set for anything that runs
            // after this test in the same process.
            Environment.SetEnvironmentVariable("SBR2_DEBUG", "1");
            StartRace(level => { });
            var levels = UnityEngine.Object.FindObjectOfType<GameDebugTestLevel>().DebugLevels;
            Input.SimulateKeyDown(Zenvelin.SBR2.Game.KeySpeedRight);
            Until(() => State == Zenvelin.SBR2.Game.GameState.Racing);
            Input.SimulateKeyUp(Zenvelin.SBR2.Game.KeySpeedRight);

            // Each click moves on to the next debug level, swapping the action slots.
            Do("click Btn ChangeLevel");
            Assert.True(levels[0].activeSelf && !levels[1].activeSelf);
            Assert.Null(Inventory.GetMechanicInSlot(SlotCategory.Action0));
            Assert.Equal(Mechanic.Teleport, Inventory.GetMechanicInSlot(SlotCategory.Action2));
            // The level change restarts the race, so the test waits until it is waiting again
            // before the next click.
            Until(() => State == Zenvelin.SBR2.Game.GameState.WaitingToRace);
            Do("click Btn ChangeLevel");
            Assert.True(!levels[0].activeSelf && levels[1].activeSelf);
            Assert.Equal(Mechanic.Boost, Inventory.GetMechanicInSlot(SlotCategory.Action0));
            Assert.Equal(Mechanic.Jetpack, Inventory.GetMechanicInSlot(SlotCategory.Action2));
            // After the last level the list wraps back to the first.
            Do("click Btn ChangeLevel");
            Assert.True(levels[0].activeSelf && !levels[1].activeSelf);
        }
    }
}
