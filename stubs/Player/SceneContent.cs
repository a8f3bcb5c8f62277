// Stand-in for the content of the engine scenes that the game's code reads and no field
// default gives (scenes and prefabs are not written): added when a scene root or prefab is
// built, before its objects wake.
using System.Linq;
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

                // Settings pages and their overlays: the buttons each matches by name.
                foreach (var page in root.GetComponentsInChildren<UiSettingsContentGeneral>(true))
                    Buttons(page, "Btn Music Minus", "Btn Music Plus", "Btn Sound Effect Minus", "Btn Sound Effect Plus", "Btn Button Sounds", "Btn Enable Audio", "Btn Show Debug Info", "Btn Main Change Language");
                foreach (var page in root.GetComponentsInChildren<UiSettingsContentGraphics>(true))
                    Buttons(page, "Btn Main Quality Minus", "Btn Main Quality Plus", "Btn Main Render Scale Minus", "Btn Main Render Scale Plus", "Btn Main Toggle PostProcessing", "Btn Main Toggle Shadows", "Btn Main Toggle Fullscreen");
                foreach (var page in root.GetComponentsInChildren<UiSettingsContentControlsKeyboard>(true))
                    Buttons(page, "Btn Main Use Gravity Inverted Controls", "Btn Main Use Tilt Inverted Controls", "Btn Key SpeedLeft", "Btn Key SpeedRight", "Btn Key TiltLeft", "Btn Key TiltRight", "Btn Key Action0", "Btn Key Action1", "Btn Key Action2", "Btn Key ResetToDefault");
                foreach (var page in root.GetComponentsInChildren<UiSettingsContentControlsTouch>(true))
                    Buttons(page, "Btn Main Use Gravity Inverted Controls", "Btn Main Use Tilt Inverted Controls", "Btn Main Touch Left Hand Controls", "Btn Main Touch Right Hand Controls", "Btn Main Touch Custom Controls");
                foreach (var page in root.GetComponentsInChildren<UiSettingsContentDebug>(true))
                    Buttons(page, "Btn Main Cam Minus", "Btn Main Cam Plus", "Btn Main Toggle Fps", "Btn Main Toggle HUD", "Btn Main Toggle Debug HUD", "Btn Show Recordings", "Btn Main Debug Reset Completely");
                // Each key cap, draggable control and icon of the controls pages is an object of its own.
                foreach (var page in root.GetComponentsInChildren<UiSettingsContentControlsKeyboard>(true))
                {
                    page.SpeedLeft = Own(page, page.SpeedLeft, "SpeedLeft"); page.SpeedRight = Own(page, page.SpeedRight, "SpeedRight");
                    page.TiltLeft = Own(page, page.TiltLeft, "TiltLeft"); page.TiltRight = Own(page, page.TiltRight, "TiltRight");
                    page.Action0 = Own(page, page.Action0, "Action0"); page.Action1 = Own(page, page.Action1, "Action1"); page.Action2 = Own(page, page.Action2, "Action2");
                }
                foreach (var overlay in root.GetComponentsInChildren<UiSettingsAssignNewKeyOverlay>(true))
                    overlay.Key = Own(overlay, overlay.Key, "Key");
                foreach (var editor in root.GetComponentsInChildren<UiSettingsAssignCustomTouch>(true))
                {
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
                foreach (var overlay in root.GetComponentsInChildren<UiSettingsAssignNewKeyOverlay>(true))
                    Buttons(overlay, "Btn Cancel");
                foreach (var overlay in root.GetComponentsInChildren<UiSettingsAssignCustomTouch>(true))
                    Buttons(overlay, "Btn Confirm", "Btn Reset");

                // The game's camera is the main camera (the debug menu reads its render settings there).
                var game = root.GetComponent<Game>();
                if (game != null && game.Camera != null) game.Camera.tag = "MainCamera";

                // The debug overlay's buttons; its container holds the main debug menu and that menu's buttons.
                foreach (var overlay in root.GetComponentsInChildren<UiDebugButtons>(true))
                {
                    Buttons(overlay, "Btn Main Debug Open Ctn", "Btn Main Debug Show Buttons");
                    if (overlay.MainDebugCtn.GetComponent<UiDebugMainCtn>() != null) continue;
                    var menu = overlay.MainDebugCtn.AddComponent<UiDebugMainCtn>();
                    SerializedDefaults.Fill(menu, overlay.MainDebugCtn);
                    Buttons(menu, "Btn Main Quality Minus", "Btn Main Quality Plus", "Btn Main Toggle Fps", "Btn Main Cam Plus", "Btn Main Cam Minus", "Btn Main Debug Game");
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
            }
        }

        static T Child<T>(Component parent, string name) where T : Component
        {
            var go = SerializedDefaults.NewObject(name);
            go.transform.SetParent(parent.transform, false);
            return go.AddComponent<T>();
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
    }
}
