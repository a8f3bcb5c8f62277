// Stand-in for the content of the engine scenes that the game's code reads and no field
// default gives (scenes and prefabs are not written): added when a scene root or prefab is
// built, before its objects wake.
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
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

                // Menu: the levels' back button, the region, slot and item button templates with their
                // labels, and the three challenge entries of the level details.
                if (levels != null) levels.BackBtn.name = "Btn Levels Back To Region";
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
        }

        static T Child<T>(Component parent, string name) where T : Component
        {
            var go = SerializedDefaults.NewObject(name);
            go.transform.SetParent(parent.transform, false);
            return go.AddComponent<T>();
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
