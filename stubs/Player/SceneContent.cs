// Stand-in for the content of the engine scenes that the game's code reads and no field
// default gives (scenes and prefabs are not written): added when a scene root or prefab is
// built, before its objects wake.
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zenvelin.Helpers;
using Zenvelin.Helpers.ColorVolume;
using Zenvelin.Helpers.SelectionHelper;
using Zenvelin.SBR2;

namespace Zenvelin.Player
{
    public static class SceneContent
    {
        public static void Add(GameObject root)
        {
            {
                // The garage showroom recycles two terrain pieces laid side by side.
                var scenery = root.GetComponent<InventoryScenery>();
                if (scenery != null && scenery.Terrains.Length == 0)
                    scenery.Terrains = new[] { Piece(scenery, "Terrain 0", 0f), Piece(scenery, "Terrain 1", 20f) };

                // Bikes take their tint from the colour volumes they ride through.
                foreach (var bike in root.GetComponentsInChildren<Bike>(true))
                    if (bike.GetComponent<ColorVolumeReceiver>() == null) bike.gameObject.AddComponent<ColorVolumeReceiver>();

                // Screens that switch their own canvas carry one.
                foreach (var screen in root.GetComponentsInChildren<MonoBehaviour>(true))
                    if ((screen is UiGameMenu || screen is UiDebugButtons || screen is UiDebugCanvas || screen is CanvasLoadingScreen) && screen.GetComponent<Canvas>() == null)
                        screen.gameObject.AddComponent<Canvas>();

                // The boot scene shows its loading screen from the start (Main hides it once Init is done).
                var main = root.GetComponent<Main>();
                if (main != null && main.LoadingScreen != null)
                    main.LoadingScreen.gameObject.SetActive(true);

                // The terms dialog's consent buttons, which it tells apart by name, each with its own
                // checkbox, and one paragraph widget for each legal paragraph.
                foreach (var terms in root.GetComponentsInChildren<DialogTermsOfService>(true))
                {
                    terms.PersonalizedAdsBtn.name = "ToggleAds";
                    terms.AnalyticsBtn.name = "ToggleAnalytics";
                    terms.PersonalizedAdsCbx = Filled<UiCheckbox>(terms.PersonalizedAdsBtn.gameObject);
                    terms.AnalyticsCbx = Filled<UiCheckbox>(terms.AnalyticsBtn.gameObject);
                    if (terms.GetComponentInChildren<UiLegalTextParagraph>(true) == null)
                        for (int i = 0; i < Config.LegalParagraphs.Length; i++) Build<UiLegalTextParagraph>(terms, "Paragraph " + i).gameObject.SetActive(true);
                }

                // The crash overlay's buttons, matched by name.
                foreach (var crashed in root.GetComponentsInChildren<UiGameCrashed>(true))
                    if (crashed.Buttons.Length == 0)
                        crashed.Buttons = new[] { "Btn RestartFromBeginning", "Btn RestartFromCheckpoint", "Btn Menu" }.Select(n => Clickable(crashed, n)).ToArray();

                // Settings pages and their overlays: the buttons each matches by name; each key cap,
                // draggable control and icon of the controls pages is an object of its own.
                foreach (var page in root.GetComponentsInChildren<UiSettingsContentGeneral>(true))
                    Buttons(page, "Btn Music Minus", "Btn Music Plus", "Btn Sound Effect Minus", "Btn Sound Effect Plus", "Btn Button Sounds", "Btn Enable Audio", "Btn Show Debug Info", "Btn Main Change Language");
                foreach (var page in root.GetComponentsInChildren<UiSettingsContentGraphics>(true))
                    Buttons(page, "Btn Main Quality Minus", "Btn Main Quality Plus", "Btn Main Render Scale Minus", "Btn Main Render Scale Plus", "Btn Main Toggle PostProcessing", "Btn Main Toggle Shadows", "Btn Main Toggle Fullscreen");
                foreach (var page in root.GetComponentsInChildren<UiSettingsContentControlsTouch>(true))
                    Buttons(page, "Btn Main Use Gravity Inverted Controls", "Btn Main Use Tilt Inverted Controls", "Btn Main Touch Left Hand Controls", "Btn Main Touch Right Hand Controls", "Btn Main Touch Custom Controls");
                foreach (var page in root.GetComponentsInChildren<UiSettingsContentDebug>(true))
                    Buttons(page, "Btn Main Cam Minus", "Btn Main Cam Plus", "Btn Main Toggle Fps", "Btn Main Toggle HUD", "Btn Main Toggle Debug HUD", "Btn Show Recordings", "Btn Main Debug Reset Completely");
                foreach (var page in root.GetComponentsInChildren<UiSettingsContentControlsKeyboard>(true))
                {
                    Buttons(page, "Btn Main Use Gravity Inverted Controls", "Btn Main Use Tilt Inverted Controls", "Btn Key SpeedLeft", "Btn Key SpeedRight", "Btn Key TiltLeft", "Btn Key TiltRight", "Btn Key Action0", "Btn Key Action1", "Btn Key Action2", "Btn Key ResetToDefault");
                    page.SpeedLeft = Own(page, page.SpeedLeft, "SpeedLeft"); page.SpeedRight = Own(page, page.SpeedRight, "SpeedRight");
                    page.TiltLeft = Own(page, page.TiltLeft, "TiltLeft"); page.TiltRight = Own(page, page.TiltRight, "TiltRight");
                    page.Action0 = Own(page, page.Action0, "Action0"); page.Action1 = Own(page, page.Action1, "Action1"); page.Action2 = Own(page, page.Action2, "Action2");
                }
                foreach (var overlay in root.GetComponentsInChildren<UiSettingsAssignNewKeyOverlay>(true))
                {
                    overlay.Key = Own(overlay, overlay.Key, "Key");
                    Buttons(overlay, "Btn Cancel");
                }
                foreach (var editor in root.GetComponentsInChildren<UiSettingsAssignCustomTouch>(true))
                {
                    Buttons(editor, "Btn Confirm", "Btn Reset");
                    editor.SpeedLeft = Own(editor, editor.SpeedLeft, "SpeedLeft"); editor.SpeedRight = Own(editor, editor.SpeedRight, "SpeedRight");
                    editor.TiltLeft = Own(editor, editor.TiltLeft, "TiltLeft"); editor.TiltRight = Own(editor, editor.TiltRight, "TiltRight");
                    editor.Action0 = Own(editor, editor.Action0, "Action0"); editor.Action1 = Own(editor, editor.Action1, "Action1"); editor.Action2 = Own(editor, editor.Action2, "Action2");
                }
                foreach (var preview in root.GetComponentsInChildren<UiSettingsContentControlsTouchCustomPreview>(true))
                {
                    preview.SpeedLeft = Own(preview, preview.SpeedLeft, "SpeedLeft"); preview.SpeedRight = Own(preview, preview.SpeedRight, "SpeedRight");
                    preview.TiltLeft = Own(preview, preview.TiltLeft, "TiltLeft"); preview.TiltRight = Own(preview, preview.TiltRight, "TiltRight");
                    preview.Action0 = Own(preview, preview.Action0, "Action0"); preview.Action1 = Own(preview, preview.Action1, "Action1"); preview.Action2 = Own(preview, preview.Action2, "Action2");
                    preview.Action0Icon = Own(preview, preview.Action0Icon, "Action0Icon"); preview.Action1Icon = Own(preview, preview.Action1Icon, "Action1Icon"); preview.Action2Icon = Own(preview, preview.Action2Icon, "Action2Icon");
                }

                // The game's camera is the main camera (the debug menu reads its render settings there).
                var game = root.GetComponent<Game>();
                if (game != null && game.Camera != null) game.Camera.tag = "MainCamera";

                // The debug overlay's buttons; its container holds the main debug menu (closed until
                // opened) with that menu's buttons, and the server panel the menu opens goes back to it.
                foreach (var overlay in root.GetComponentsInChildren<UiDebugButtons>(true))
                {
                    Buttons(overlay, "Btn Main Debug Open Ctn", "Btn Main Debug Show Buttons");
                    if (overlay.MainDebugCtn.GetComponent<UiDebugMainCtn>() != null) continue;
                    var menu = overlay.MainDebugCtn.AddComponent<UiDebugMainCtn>();
                    SerializedDefaults.Fill(menu, overlay.MainDebugCtn);
                    Buttons(menu, "Btn Main Quality Minus", "Btn Main Quality Plus", "Btn Main Toggle Fps", "Btn Main Cam Plus", "Btn Main Cam Minus", "Btn Main Debug Game",
                        "Btn Main Debug Save", "Btn Main Debug Reward", "Btn Main Debug Reset", "Btn Main Use Gravity Inverted Controls", "Btn Main Quality Render Scale Minus", "Btn Main Quality Render Scale Plus", "Btn Main Toggle PostProcessing", "Btn Main Toggle HUD", "Btn Main Toggle Shadows", "Btn Main Debug Server");
                    menu.UiDebugServerCtn.MainDebugCtn = menu.gameObject;
                    Buttons(menu.UiDebugServerCtn, "Btn Server Back");
                    overlay.MainDebugCtn.SetActive(false);
                }

                // The level map holds one button for each grid position a level of a region uses.
                var levels = root.GetComponentInChildren<UiLevels>(true);
                if (levels != null && levels.GetComponentInChildren<UiLevelButton>(true) == null)
                {
                    Build<ContentSizeFitterForChildren>(levels, "Levels Content").gameObject.SetActive(true);
                    foreach (var position in Config.Levels.Select(l => l.PositionInUiGrid).Distinct())
                    {
                        var button = Build<UiLevelButton>(levels, "Btn Level " + position.x + "-" + position.y);
                        button.GridPosition = position;
                        button.ConnectionLines = Enumerable.Range(0, 5).Select(i => Child<Image>(button, "Line " + i)).ToArray();
                        button.gameObject.AddComponent<Button>();
                        button.gameObject.AddComponent<CanvasGroup>();
                        button.gameObject.AddComponent<EventTrigger>();
                        button.gameObject.SetActive(true);
                    }
                }

                // Menu: the levels' back button, the region, slot and item button templates with their
                // labels, and the three challenge entries of the level details.
                if (levels != null) levels.BackBtn.name = "Btn Levels Back To Region";
                // The level map's selection helper tells it whether a back press is its own.
                if (levels != null && levels.GetComponent<UiSelectionHelper>() == null) levels.gameObject.AddComponent<UiSelectionHelper>();
                var regions = root.GetComponentInChildren<UiRegions>(true);
                if (regions != null && regions.RegionBtnTemplate.GetComponent<Button>() == null)
                {
                    regions.RegionBtnTemplate.AddComponent<Button>();
                    Child<TextMeshProUGUI>(regions.RegionBtnTemplate.transform, "Label");
                }
                // The garage showroom's bike rolls at a walking pace.
                if (scenery != null && scenery.Speed == 0f) scenery.Speed = 1.5f;
                var inventory = root.GetComponentInChildren<UiInventory>(true);
                if (inventory != null && inventory.SlotBtnTemplate.GetComponentInChildren<TextMeshProUGUI>(true) == null)
                {
                    Child<TextMeshProUGUI>(inventory.SlotBtnTemplate.transform, "Label");
                    Child<TextMeshProUGUI>(inventory.ItemBtnTemplate.transform, "Label");
                }
                var challenges = root.GetComponentInChildren<UiLevelDetailsChallenges>(true);
                if (challenges != null && challenges.GetComponentInChildren<UiLevelChallengeEntry>(true) == null)
                    for (int i = 0; i < 3; i++)
                    {
                        var entry = Build<UiLevelChallengeEntry>(challenges, "Challenge Entry " + i);
                        entry.gameObject.AddComponent<EventTrigger>();
                        entry.gameObject.SetActive(true);
                    }

                // Menu tutorials: one step each; the equip steps point at the inventory tab, the
                // first map step gets its level button from the code.
                var tutorials = root.GetComponentInChildren<UiTutorials>(true);
                var tabBar = root.GetComponentInChildren<UiMainMenuTabBar>(true);
                if (tutorials != null && tabBar != null && tutorials.Tutorials.Count == 0)
                    foreach (var tutorial in new[] { SaveGame.Tutorial.EquipFirstBikeItem, SaveGame.Tutorial.EquipSecondBikeItem, SaveGame.Tutorial.EquipBooster, SaveGame.Tutorial.FirstMapLevel })
                    {
                        var step = Build<UiTutorialInverseMask>(tutorials, "Tutorial " + tutorial);
                        step.Tutorial = tutorial;
                        step.TutorialStep = 1;
                        if (tutorial != SaveGame.Tutorial.FirstMapLevel)
                            step.ActiveTriggers.Add(tabBar.InventoryTabBtn.GetComponent<EventTrigger>());
                        tutorials.Tutorials.Add(step.gameObject);
                    }
            }
            {
                // ---- Race: the rider prefab, the race screens' buttons, the level scenes ----
                // One rider: the bike holds the root's rider, whose head ends the race on the
                // ground layer; the bike's body collider sits on the bike, where level triggers
                // look for their receiver.
                var rider = root.GetComponent<BikeAndCharacter>();
                if (rider != null && rider.Bike.Character != rider.Character)
                {
                    Object.DestroyImmediate(rider.Bike.Character.gameObject);
                    rider.Bike.Character = rider.Character;
                    rider.Character.GroundLayers = 1 << GroundLayer;
                    rider.Bike.gameObject.AddComponent<BoxCollider2D>();
                    var head = Child<CircleCollider2D>(rider.Character, "Head").gameObject.AddComponent<CharacterTrigger>();
                    head.IsHead = true;
                }
                // The ghost prefab: its bike belongs to the root and shares the root's rider, tinted like the bike.
                var ghostRoot = root.GetComponent<BikeAndCharacterGhost>();
                if (ghostRoot != null && ghostRoot.BikeGhost.BikeAndCharacterGhost != ghostRoot)
                {
                    Object.DestroyImmediate(ghostRoot.BikeGhost.BikeAndCharacterGhost.gameObject);
                    Object.DestroyImmediate(ghostRoot.BikeGhost.CharacterGhost.gameObject);
                    ghostRoot.BikeGhost.BikeAndCharacterGhost = ghostRoot;
                    ghostRoot.BikeGhost.CharacterGhost = ghostRoot.CharacterGhost;
                    ghostRoot.BikeGhost.gameObject.AddComponent<ColorVolumeReceiver>();
                }
                foreach (var pause in root.GetComponentsInChildren<UiGamePause>(true))
                    Buttons(pause, "Btn ResumeRace", "Btn StartFromBeginning", "Btn StartFromCheckpoint", "Btn OpenSettings");
                // The recording view's screens, matched by name.
                foreach (var wait in root.GetComponentsInChildren<UiGameRecordingViewWait>(true))
                    Buttons(wait, "Btn Resume");
                foreach (var play in root.GetComponentsInChildren<UiGameRecordingViewPlay>(true))
                    Buttons(play, "Btn Pause", "Btn Restart");
                foreach (var pause in root.GetComponentsInChildren<UiGameRecordingViewPause>(true))
                    Buttons(pause, "Btn Resume", "Btn Restart", "Btn Menu");
                foreach (var end in root.GetComponentsInChildren<UiGameRecordingViewEnd>(true))
                    Buttons(end, "Btn Restart", "Btn Menu");
                foreach (var end in root.GetComponentsInChildren<UiGameRaceEnd>(true))
                    Buttons(end, "Btn Menu", "Btn RestartFromBeginning", "Btn RestartFromCheckpoint");
            }
            {
                // ---- Debug build (Config.Debug): the game's debug panel in the Game scene ----
                if (Config.Debug && root.GetComponent<Game>() != null && root.GetComponentInChildren<GameDebug>(true) == null)
                {
                    var gameDebug = Build<GameDebug>(root.transform, "GameDebug");
                    gameDebug.gameObject.AddComponent<Canvas>();
                    gameDebug.gameObject.AddComponent<UiDebugCanvas>();
                    var buttons = Filled<UiGameDebugButtons>(gameDebug.GameDebugButtonsCtn);
                    buttons.ToggleSlotsBtn.AddComponent<EventTrigger>();
                    Buttons(buttons, "Btn ToggleInfo", "Btn GameClose");
                    gameDebug.GameDebugButtonsCtn.SetActive(false);
                    gameDebug.gameObject.SetActive(true);
                }
            }
            {
                // ---- Shop: the confirmation's refresh toggle, which it tells by name, holding its own checkbox ----
                foreach (var confirm in root.GetComponentsInChildren<DialogShopConfirm>(true))
                    if (confirm.RefreshShopCtn.transform.Find("DoNotAskAgainBtn") == null)
                        confirm.RefreshDoNotCheckAgainCbx = Filled<UiCheckbox>(Clickable(confirm.RefreshShopCtn.transform, "DoNotAskAgainBtn"));
            }
            {
                // ---- Level clouds: the cloud prefab a cloud area spawns snows from its particles ----
                if (root.name == "Cloud1" && root.GetComponent<CloudInLevel>() == null)
                    Filled<CloudInLevel>(root);
            }
            {
                // ---- Time machine: the bike's time machine canvas prefab is a canvas; the rider's
                // bike rewinds its place with a transform rewinder ----
                if (root.name == "TimeMachineCanvas" && root.GetComponent<Canvas>() == null)
                    root.AddComponent<Canvas>();
                var rewound = root.GetComponent<BikeAndCharacter>();
                if (rewound != null && rewound.Bike.GetComponent<RewinderForTransform>() == null)
                    rewound.Bike.gameObject.AddComponent<RewinderForTransform>();
            }
            {
                // ---- Containers: the texts a shown or hidden container holds sit inside it ----
                foreach (var end in root.GetComponentsInChildren<UiGameRaceEnd>(true))
                {
                    Into(end.SuccessCtn, end.SuccessTimeTf);
                    Into(end.FailCtn, end.FailRankTf, end.FailTextTf, end.FailTimeTf);
                }
                foreach (var hud in root.GetComponentsInChildren<UiGameMenu>(true))
                {
                    Into(hud.RaceCtn, hud.RaceTimeTf, hud.RaceRankTf);
                    Into(hud.ChallengeCtn, hud.ChallengeTimeTf, hud.ChallengeTf, hud.ChallengeProgressTf);
                    Into(hud.TaskCtn, hud.TaskTextTf);
                }
                // A key cap's label sits on the cap it labels.
                foreach (var key in root.GetComponentsInChildren<UiKey>(true))
                {
                    Into(key.KeyText, key.KeyTextTf);
                    Into(key.KeyWideText, key.KeyWideTextTf);
                    Into(key.KeyWideCmd, key.KeyWideCmdTf);
                }
                foreach (var header in root.GetComponentsInChildren<UiHeader>(true))
                    Into(header.ResourcesCtn, header.GemsTf, header.CoinsTf, header.KeysTf, header.KeyTimerTf);
                foreach (var details in root.GetComponentsInChildren<UiLevelDetailsDialog>(true))
                {
                    Into(details.ExploreCtn, details.ExploreInfoTf);
                    Into(details.RaceCtn, details.RaceInfoTf);
                }
                foreach (var confirm in root.GetComponentsInChildren<DialogShopConfirm>(true))
                {
                    Into(confirm.CoinsCtn, confirm.CoinsTextTf);
                    Into(confirm.ShardsCtn, confirm.ShardsTextTf);
                    Into(confirm.KeysCtn, confirm.KeysTextTf);
                    Into(confirm.AbilityPointsCtn, confirm.AbilityPointsTextTf);
                    Into(confirm.ItemCtn, confirm.ItemTextTf);
                    Into(confirm.MapPackCtn, confirm.MapPackTextTf);
                    Into(confirm.ConsumeableCtn, confirm.ConsumeableAmountTf, confirm.ConsumeableTextTf, confirm.ConsumeableHintTf);
                    Into(confirm.RefreshShopCtn, confirm.RefreshShopTextTf);
                }
                foreach (var summary in root.GetComponentsInChildren<UiRewardsSummary>(true))
                {
                    Into(summary.XpCtn, summary.XpTf);
                    Into(summary.DailyRewardCtn, summary.DailyRewardTf);
                }
                foreach (var sync in root.GetComponentsInChildren<UiSyncResult>(true))
                    Into(sync.ToastCtn, sync.TextTf);
            }
        }

        /// <summary>The layer of a level's ground.</summary>
        public const int GroundLayer = 8;

        /// <summary>A level scene (Level-DRL): ground, the spawn point at the start, a checkpoint at x 50, the goal at x 100.</summary>
        public static void Level(Scene scene, LoadSceneMode mode)
        {
            if (!scene.name.StartsWith("Level-") || scene.rootCount > 0) return;
            var previous = SceneManager.GetActiveScene();
            SceneManager.SetActiveScene(scene);
            var level = SerializedDefaults.NewObject("Level");
            level.SetActive(false);
            var ground = Child<BoxCollider2D>(level.transform, "Ground");
            ground.gameObject.layer = GroundLayer;
            Child<SpawnPoint>(level.transform, "SpawnPoint").transform.position = new Vector3(0f, 1f, 0f);

            var checkpoint = Build<CheckpointInLevel>(level.transform, "Checkpoint");
            checkpoint.transform.position = new Vector3(50f, 0f, 0f);
            var trigger = Child<TriggerInLevel>(checkpoint, "CheckpointTrigger");
            trigger.Key = TriggerInLevel.TriggerKey.Checkpoint;
            trigger.ReceiversInLevel = new[] { checkpoint.gameObject };
            trigger.Trigger2D = Child<Trigger2D>(trigger, "Trigger");
            trigger.Trigger2D.gameObject.AddComponent<BoxCollider2D>();
            SerializedDefaults.Fill(trigger, trigger.gameObject);
            checkpoint.gameObject.SetActive(true);

            var goal = SerializedDefaults.NewObject("Goal").AddComponent<GoalInLevel>();
            goal.gameObject.SetActive(false);
            goal.transform.SetParent(level.transform, false);
            goal.transform.position = new Vector3(100f, 0f, 0f);
            goal.TearTrigger = Child<Trigger2D>(goal, "TearTrigger");
            goal.DetectGliderTriggerLeft = Child<Trigger2D>(goal, "DetectGliderTriggerLeft");
            goal.DetectGliderTriggerRight = Child<Trigger2D>(goal, "DetectGliderTriggerRight");
            Child<Trigger2D>(goal, "GoalTrigger").gameObject.AddComponent<BoxCollider2D>();
            SerializedDefaults.Fill(goal, goal.gameObject);
            goal.gameObject.SetActive(true);

            // Detail for the higher quality levels: props from level 3, a god ray from level 2.
            var quality = Child<QualityChanger>(level.transform, "QualityProps");
            var props = SerializedDefaults.NewObject("HighQualityProps");
            props.transform.SetParent(quality.transform, false);
            quality.gameObject.AddComponent<QualityEnabler>().Actions = new[] { new QualityEnabler.QualityEnableAction { QualityLevel = 3, Targets = new[] { props } } };
            var ray = Child<QualityChanger>(level.transform, "GodRay");
            ray.gameObject.AddComponent<MeshRenderer>();
            ray.gameObject.AddComponent<GodRayInLevel>();

            // A debug build's test-level switch: its test levels in turn, each with its preset abilities.
            if (Config.Debug)
            {
                var test = Child<GameDebugTestLevel>(level.transform, "DebugTestLevel");
                test.DebugLevels = new[] { "Level Teleport", "Level Jetpack" }.Select(n => Child<Transform>(test, n).gameObject).ToArray();
                var switcher = Build<UiGameDebugTestLevelButtons>(level.transform, "DebugTestLevelButtons");
                Buttons(switcher, "Btn ChangeLevel");
                switcher.gameObject.SetActive(true);
            }
            level.SetActive(true);
            SceneManager.SetActiveScene(previous);
        }

        static T Child<T>(Component parent, string name) where T : Component
        {
            var go = SerializedDefaults.NewObject(name);
            go.transform.SetParent(parent.transform, false);
            return go.AddComponent<T>();
        }

        static T Filled<T>(GameObject owner) where T : Component
        {
            var component = owner.AddComponent<T>();
            SerializedDefaults.Fill(component, owner);
            return component;
        }

        /// <summary>The owner's own part for a field: the child made for it, else a new one.</summary>
        static T Own<T>(Component owner, T current, string name) where T : Component
        {
            if (current != null && current.transform.parent == owner.transform && current.name == name) return current;
            var part = Build<T>(owner, name);
            part.gameObject.SetActive(true);
            return part;
        }

        static void Buttons(Component parent, params string[] names)
        {
            foreach (var name in names)
                if (parent.transform.Find(name) == null) Clickable(parent, name);
        }

        static GameObject Clickable(Component parent, string name)
        {
            var go = SerializedDefaults.NewObject(name);
            go.transform.SetParent(parent.transform, false);
            go.AddComponent<EventTrigger>();
            return go;
        }

        /// <summary>An inactive child carrying T with its serialized defaults, as a scene author places one.</summary>
        static T Build<T>(Component parent, string name) where T : Component
        {
            var go = SerializedDefaults.NewObject(name);
            go.SetActive(false);
            go.transform.SetParent(parent.transform, false);
            var component = go.AddComponent<T>();
            SerializedDefaults.Fill(component, go);
            return component;
        }

        static GameObject Piece(Component owner, string name, float x)
        {
            var piece = SerializedDefaults.NewObject(name);
            piece.transform.SetParent(owner.transform, false);
            piece.transform.localPosition = new Vector3(x, 0f, 0f);
            return piece;
        }

        /// <summary>Puts the parts inside the container that shows and hides them.</summary>
        static void Into(GameObject container, params Component[] parts)
        {
            foreach (var part in parts) part.transform.SetParent(container.transform, false);
        }
    }
}
