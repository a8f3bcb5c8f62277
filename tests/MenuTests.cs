/*
 * Drives the main menu of a booted game as a player would, and checks what it shows and starts.
 * The areas covered are the region and level lists, the level details dialog with its race and
 * challenge tabs, each region's own scroll position, the out-of-keys warning, and the first item
 * tutorial after a restart. Each test boots through the GameTest helpers and edits the shared save
 * game directly to set up its starting state. It then sends clicks, keys and waits with Do and
 * polls with Until until the UI reaches the expected state.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Zenvelin.SBR2;

namespace Zenvelin.Tests
{
    public class MenuTests : GameTest
    {
        /// <summary>
        /// Reads the live save game from the shared provider asset on every access, so changes made
        /// through it reach the running menu without a reboot.
        /// </summary>
        static SaveGame SaveGame => SerializedDefaults.SharedAsset<SaveGameProvider>().SaveGame;
        /// <summary>
        /// Level scenes are named "Level-" plus the level id, so Loaded("101") is true only once
        /// scene "Level-101" has finished loading.
        /// </summary>
        static bool Loaded(string level) => SceneManager.GetSceneByName("Level-" + level).isLoaded;
        /// <summary>
        /// GameObject.Find returns only active objects, so Shown is false both for hidden and for
        /// absent objects.
        /// </summary>
        static bool Shown(string name) => GameObject.Find(name) != null;
        /// <summary>
        /// Takes the first TMP text on the named object or its children; it throws when the object
        /// is missing or inactive, so each call here follows a Shown or Until that proves it
        /// exists.
        /// </summary>
        static string Text(string name) => GameObject.Find(name).GetComponentInChildren<TMPro.TMP_Text>().text;

        [Fact]
        public void RegionsLeadToLevelsWhoseDetailsStartARaceOrAChallenge()
        {
            BootToMenu();
            Assert.Contains("Tutorial", Text("RegionNameLbl"));
            Assert.False(Shown("Btn Level 0-2"));

            // A key the level list doesn't handle changes nothing; back goes to the regions: one button
            // per region with its finished levels; a locked region stays closed.
            Do("key Return");
            Assert.True(Shown("Btn Level 0-1"));
            Do("key Escape");
            Until(() => Shown("Btn Region 0"));
            // The region button holds the name and the finished/total count on two lines; with
            // nothing finished yet it reads "0/6".
            Assert.Equal("Tutorial\n0/6", Text("Btn Region 0"));
            Do("click Btn Region 1");
            // The button is still there after the click, which shows the locked region's level
            // list did not open.
            Assert.True(Shown("Btn Region 1"));
            Do("click Btn Region 0");
            Until(() => Shown("Btn Level 0-1"));

            // A locked level's details start nothing.
            Do("click Btn Level 1-1");
            Until(() => Shown("UiLevelDetailsDialog"));
            // Btn Level 1-1 sits in region 0's list, and its dialog title reads "Tutorial - 2".
            Assert.Equal("Tutorial - 2", Text("TitleTf"));
            Assert.Equal("Locked", Text("RaceInfoTf"));
            Do("click StartRaceBtn");
            // The one-second wait gives a load time to begin, so the next asserts show that the
            // click was ignored rather than merely slow.
            Do("wait 1");
            Assert.True(Shown("UiLevelDetailsDialog"));
            Assert.False(Game().IsALevelLoaded);
            Do("click CloseBtn");
            Assert.False(Shown("UiLevelDetailsDialog"));

            // The first level opens on the race tab; its challenges tab lists three entries, and one starts that challenge.
            Do("click Btn Level 0-1");
            Until(() => Shown("UiLevelDetailsDialog"));
            Assert.Equal(UiLevelDetailsDialog.Tab.Race, Object.FindObjectOfType<UiLevelDetailsDialog>().CurrentTab);
            Do("click TabChallengesBtn");
            Assert.Equal("0 / 3 challenges completed", Text("CompletedChallengesTf"));
            Do("click Challenge Entry 1");
            // One poll checks the scene, the challenge label and the timer at "0.00" together,
            // since the HUD fills in after the scene has loaded.
            Until(() => Loaded("101") && Shown("ChallengeTf") && Text("ChallengeTf") == "Collect all balls in 3:00" && Text("ChallengeTimeTf") == "0.00");
            // The challenge HUD takes the place of the race timer.
            Assert.False(Shown("RaceTimeTf"));
            Assert.False(Shown("UiLevelDetailsDialog"));

            // Won, the challenge shows all of its own balls as done.
            Until(() => Game().StateMachine.IsState(SBR2.Game.GameState.WaitingToRace));
            // Before the start, none of the challenge's balls count as done.
            Assert.Equal("0 / 2", Text("ChallengeProgressTf"));
            Input.SimulateKeyDown(SBR2.Game.KeySpeedRight);
            Until(() => Game().IsRacing);
            // The goal is touched right after the race starts, with no ball picked up on the way.
            Do("touch GoalTrigger");
            Until(() => Dialog<UiGameRaceEnd>() != null);
            Assert.Equal("2 / 2", Text("ChallengeProgressTf"));
        }

        [Fact]
        public void AfterACoinLevelsDetailsARaceLevelsDetailsListItsChallengesAgain()
        {
            BootToMenu();
            SaveGame.FinishLevel(1, 0, 6);
            SaveGame.UnlockLevel(1, 1, 1);
            SaveGame.UnlockLevel(1, 1, -3);
            // Region 1 opens only after the save game edits above; going back to the regions lets
            // the list pick them up.
            Do("click Btn Levels Back To Region");
            Until(() => Shown("Btn Region 1"));
            Do("click Btn Region 1");
            Until(() => Shown("Btn Level 1-0"));
            Do("click Btn Level 1-0");
            Until(() => Shown("UiLevelDetailsDialog"));
            Do("click CloseBtn");
            // The details of a region 1 level are opened and closed first, so this checks that the
            // earlier dialog's state does not hide level 0-1's challenge entries.
            Do("click Btn Level 0-1");
            Until(() => Shown("UiLevelDetailsDialog"));
            Do("click TabChallengesBtn");
            Assert.True(Shown("Challenge Entry 1"));
        }

        [Fact]
        public void TheLevelListComesBackToEachRegionsOwnScrollPosition()
        {
            BootToMenu();
            SaveGame.UnlockLevel(1, 1, 1);
            SaveGame.UnlockLevel(2, 1, 1);
            // The list scrolls: its content is five views wide.
            var scroll = Object.FindObjectOfType<UiLevels>().LevelsScrollRect;
            ((RectTransform)scroll.transform).sizeDelta = new Vector2(1000f, 100f);
            scroll.content.sizeDelta = new Vector2(5000f, 100f);
            // Goes back to the regions, optionally switches difficulty, and opens region 1. A
            // scrollTo of zero or more sets the position and waits so the list can record it; a
            // negative one leaves whatever position the list restored.
            void Open(string difficultyBtn, float scrollTo)
            {
                Do("click Btn Levels Back To Region");
                if (difficultyBtn != null) Do("click " + difficultyBtn);
                Do("click Btn Region 1");
                Until(() => Shown("Btn Level 1-0"));
                if (scrollTo >= 0f) { scroll.horizontalNormalizedPosition = scrollTo; Do("wait 0.1"); }
            }

            // Region 1 of difficulty 1 and of difficulty 2 are two regions of the game.
            Open(null, 0.75f);
            Open("DifficultyNextBtn", 0.25f);
            Open("DifficultyPrevBtn", -1f);
            // The last Open returns to difficulty 1 without scrolling, so 0.75 must be difficulty
            // 1's own remembered position and not difficulty 2's 0.25, compared to three decimals.
            Assert.Equal(0.75f, scroll.horizontalNormalizedPosition, 3);
        }

        [Fact]
        public void WithoutKeysALevelThatDropsItemsWarnsFirst()
        {
            BootToMenu();
            SaveGame.UnlockLevel(1, 0, 2);
            // With no keys, starting level 1-1 must raise the warning first.
            SaveGame.SetResource(Resource.Key, 0);
            Do("click Btn Levels Back To Region");
            Do("click Btn Region 0");
            Until(() => Shown("Btn Level 1-1"));

            // No keeps the menu; Yes with "don't show again" starts the race and the warning stays off.
            Do("click Btn Level 1-1");
            Do("click StartRaceBtn");
            Until(() => Dialog<DialogOutOfKeysWarning>() != null);
            Do("click ButtonNo");
            Until(() => Dialog<DialogOutOfKeysWarning>() == null);
            // The wait gives a load time to begin, proving No started nothing.
            Do("wait 1");
            Assert.False(Game().IsALevelLoaded);
            Assert.True(SaveGame.ShowOutOfKeysWarning);

            Do("click Btn Level 1-1");
            Do("click StartRaceBtn");
            Until(() => Dialog<DialogOutOfKeysWarning>() != null);
            Do("click DoNotShowAgainBtn");
            Do("click ButtonYes");
            Until(() => Loaded("102"));
            Assert.False(SaveGame.ShowOutOfKeysWarning);
        }
    
        [Fact]
        public void AfterTheSecondTutorialLevelTheMenuShowsTheFirstItemTutorialUntilTheInventoryIsOpened()
        {
            BootFirstStart();
            SaveGame.FinishLevel(1, 0, 1);
            SaveGame.FinishLevel(1, 0, 2);
            SaveGame.CompleteTutorial(SaveGame.Tutorial.Controls);
            bool uploaded = false;
            // Upload reports through its callback; Until waits for it before the host is disposed,
            // so the second Boot reads the state set here.
            SerializedDefaults.SharedAsset<SaveGameProvider>().Upload(false, r => uploaded = true, "test");
            Until(() => uploaded);
            Host.Dispose();
            Boot();

            Until(() => Shown("Tutorial EquipFirstBikeItem"));
            Assert.False(Shown("Tutorial EquipSecondBikeItem"));
            Assert.False(Game().IsALevelLoaded);
            Assert.Null(Object.FindObjectOfType<UiInventory>());

            // The masked tab is the one way on; its click completes the tutorial into the save game and still opens the tab.
            Do("click RegionsTabBtn");
            // Under the mask a click on another tab changes nothing.
            Assert.True(Shown("Tutorial EquipFirstBikeItem"));
            Do("click InventoryTabBtn");
            Until(() => !Shown("Tutorial EquipFirstBikeItem"));
            Assert.True(SaveGame.IsTutorialCompleted(SaveGame.Tutorial.EquipFirstBikeItem));
            Until(() => Object.FindObjectOfType<UiInventory>() != null);

            // Shown again over a plain button, the step hooks that button, not the tab it hooked before.
            var plain = SerializedDefaults.NewObject("Btn Plain");
            plain.transform.SetParent(Object.FindObjectOfType<UiMainMenuTabBar>().transform, false);
            plain.AddComponent<UnityEngine.UI.Button>();
            bool completed = false;
            Main.Instance.ShowMenuTutorialStep(SaveGame.Tutorial.EquipFirstBikeItem, 1, t => completed = true, new[] { plain.GetComponent<RectTransform>() });
            Do("click Btn Plain");
            // The completion callback has run by the time Do returns, so the flag can be checked
            // at once.
            Assert.True(completed);
        }
    }
}
