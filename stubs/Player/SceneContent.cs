// Stand-in for the content of the engine scenes that the game's code reads and no field
// default gives (scenes and prefabs are not written): added when a scene root or prefab is
// built, before its objects wake.
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zenvelin.Helpers;
using Zenvelin.Helpers.ColorVolume;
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

                // The terms dialog's consent buttons, which it tells apart by name, each with its own checkbox.
                foreach (var terms in root.GetComponentsInChildren<DialogTermsOfService>(true))
                {
                    terms.PersonalizedAdsBtn.name = "ToggleAds";
                    terms.AnalyticsBtn.name = "ToggleAnalytics";
                    terms.PersonalizedAdsCbx = Filled<UiCheckbox>(terms.PersonalizedAdsBtn.gameObject);
                    terms.AnalyticsCbx = Filled<UiCheckbox>(terms.AnalyticsBtn.gameObject);
                }

                // The crash overlay's buttons, matched by name.
                foreach (var crashed in root.GetComponentsInChildren<UiGameCrashed>(true))
                    if (crashed.Buttons.Length == 0)
                        crashed.Buttons = new[] { "Btn RestartFromBeginning", "Btn RestartFromCheckpoint", "Btn Menu" }.Select(n => Clickable(crashed, n)).ToArray();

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
                    if (pause.transform.childCount <= 2)
                        foreach (var n in new[] { "Btn ResumeRace", "Btn StartFromBeginning", "Btn StartFromCheckpoint", "Btn OpenSettings" }) Clickable(pause, n);
                foreach (var end in root.GetComponentsInChildren<UiGameRaceEnd>(true))
                    if (end.transform.Find("Btn Menu") == null)
                        foreach (var n in new[] { "Btn Menu", "Btn RestartFromBeginning", "Btn RestartFromCheckpoint" }) Clickable(end, n);
                SceneManager.sceneLoaded -= Level;
                SceneManager.sceneLoaded += Level;
            }
        }

        /// <summary>The layer of a level's ground.</summary>
        public const int GroundLayer = 8;

        /// <summary>A level scene (Level-DRL): ground, the spawn point at the start, a checkpoint at x 50, the goal at x 100.</summary>
        static void Level(Scene scene, LoadSceneMode mode)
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
    }
}
