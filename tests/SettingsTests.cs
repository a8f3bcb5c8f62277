/*
 * Drives the settings dialog through the string commands passed to Do ("click", "key", "screen")
 * and checks that each control changes both a SaveGame field and the live engine state fed from
 * it: audio buses, quality level, render pipeline, key bindings, touch layouts and the debug
 * overlay. Every test begins with OpenSettings, which reboots a game whose controls tutorial is
 * already marked complete and opens the settings from the meta menu. Save and Settings are
 * properties rather than cached fields, so each read resolves again after the reboot inside
 * OpenSettings. Dispose puts back the static debug switches that the debug-build tests change
 * before the base class tears the host down.
 */
using System.Linq;
using System.Threading;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Xunit;
using Zenvelin.Helpers;
using Zenvelin.SBR2;

namespace Zenvelin.Tests
{
    public class SettingsTests : GameTest
    {
        /// <summary>
        /// A property, not a field: each read asks SerializedDefaults again, so no provider from
        /// before the Host.Dispose and Boot in OpenSettings is held on to.
        /// </summary>
        static SaveGameProvider Save => SerializedDefaults.SharedAsset<SaveGameProvider>();
        /// <summary>
        /// Only meaningful once the Menu dialog exists, as it does after OpenSettings has run.
        /// </summary>
        static UiSettings Settings => Dialog<Menu>().UiSettings;

        /// <summary>A player past the controls tutorial, booted into the menu, who opens the settings from the meta menu.</summary>
        protected void OpenSettings(bool debugBuild = false)
        {
            // BootFirstStart runs the first-start flow; the tutorial flag is then set on the live
            // save game and uploaded, and the start downloads the save game (see the language test
            // in StartTests), so the flag reaches the next boot only once this upload has
            // completed.
            BootFirstStart();
            Save.SaveGame.CompleteTutorial(SaveGame.Tutorial.Controls);
            var upload = Save.Upload(CancellationToken.None, true, "test");
            Until(() => upload.IsCompleted);
            // The old host must be disposed before Boot, and the environment variable is set
            // between the two so that the new boot already sees it when it starts.
            Host.Dispose();
            if (debugBuild) System.Environment.SetEnvironmentVariable("SBR2_DEBUG", "1");
            Boot();
            // Clicks are issued only once the game reports ready and the UiFooter dialog is
            // present; clicking earlier would find no buttons.
            Until(() => Game() != null && Game().GameIsReady && Dialog<UiFooter>() != null);
            Do("click MetaMenuBtn");
            Do("click SettingsBtn");
            Assert.True(Settings.IsActive());
        }

        /// <summary>
        /// Returns the text of the first TMP_Text whose GameObject has the given name;
        /// FindObjectsOfType looks only at active objects, and First throws if none matches, which
        /// fails the test.
        /// </summary>
        string Text(string name) => Object.FindObjectsOfType<TMPro.TMP_Text>().First(t => t.name == name).text;

        [Fact]
        public void GeneralPageStepsVolumesTogglesAudioAndDebugInfoAndChangesLanguage()
        {
            OpenSettings();
            // A freshly opened settings dialog always starts on the general tab.
            Assert.Equal(UiSettings.TabGeneral, Settings.CurrentTab);
            // Not a debug build: no debug tab (asking for it opens the general page) and no debug overlay.
            Assert.False(Settings.TabDebugBtn.activeSelf);
            Dialog<Menu>().OpenSettings(UiSettings.TabDebug);
            Assert.Equal(UiSettings.TabGeneral, Settings.CurrentTab);
            Assert.Null(Dialog<UiDebugButtons>());
            var save = Save.SaveGame;
            // The saved value and the live playlist volume must move together, and the label shows
            // the volume as a percentage: 0.6 appears as "60".
            Do("click Btn Music Plus");
            Assert.Equal(0.6f, save.MusicVolume, 3);
            Assert.Equal(0.6f, PlaylistController.InstanceByName(Config.AudioMusicPlaylistControllerId).PlaylistVolume, 3);
            Assert.Contains("60", Text("MusicVolumeTf"));
            // Seven minus clicks end at exactly 0 for both the save game and the effects bus, so
            // the volume stops at zero instead of going below it.
            for (int i = 0; i < 7; i++) Do("click Btn Sound Effect Minus");
            Assert.Equal(0f, save.SoundEffectsVolume);
            Assert.Equal(0f, MasterAudio.GrabBusByName(Config.AudioEffectsBusId).volume);

            // The starting values are read first so that the assertions hold whichever way the
            // defaults lie.
            bool audio = save.EnableAudio, sounds = save.ButtonSounds;
            Do("click Btn Enable Audio");
            Assert.Equal(!audio, save.EnableAudio);
            // MixerMuted ends equal to the old EnableAudio value: switching audio off mutes the
            // mixer, switching it on unmutes it.
            Assert.Equal(audio, MasterAudio.MixerMuted);
            Do("click Btn Button Sounds");
            Assert.Equal(!sounds, save.ButtonSounds);

            // The build info and the FPS counter start out visible; the one-second wait lets the
            // FPS text be drawn before the screen dump is read.
            Assert.True(Host.Main.UiBuildInfoAlwaysVisible.gameObject.activeSelf);
            Host.Wait(1f);
            Assert.Contains("UiFps/FpsTf", Do("screen"));
            // This one button clears both ShowBuildInfo and ShowFps and hides both displays.
            Do("click Btn Show Debug Info");
            Assert.False(save.ShowBuildInfo);
            Assert.False(save.ShowFps);
            Assert.False(Host.Main.UiBuildInfoAlwaysVisible.gameObject.activeSelf);
            Assert.False(Host.Main.UiFps.FpsTf.enabled);
            // The screen lists only the texts drawn.
            Assert.DoesNotContain("UiFps/FpsTf", Do("screen"));

            // Opening and closing the language dialog take frames to complete, hence the Until
            // waits around the click.
            Do("click Btn Main Change Language");
            Until(() => Dialog<DialogChangeLanguage>() != null);
            Do("click Btn Language English");
            Until(() => Dialog<DialogChangeLanguage>() == null);
            Assert.Equal("English", save.Language);

            // Closing the page writes the changes once.
            Do("click CloseBtn");
            Assert.False(Settings.IsActive());
            // A fresh SaveGame loaded from the file shows that closing wrote the change to disk,
            // not only to the live object.
            var saved = ScriptableObject.CreateInstance<SaveGame>();
            saved.Load(Save.FileName);
            Assert.Equal(0.6f, saved.MusicVolume, 3);
        }

        [Fact]
        public void GraphicsPageStepsQualityInItsRangeAndTogglesRenderSettings()
        {
            OpenSettings();
            Do("click TabGraphicsBtn");
            var save = Save.SaveGame;
            // QualitySettings.renderPipeline is the asset of the current quality level, so this
            // reference is only valid until the level changes.
            var pipeline = (UniversalRenderPipelineAsset)QualitySettings.renderPipeline;
            int level = QualitySettings.GetQualityLevel();
            Do("click Btn Main Quality Plus");
            // The level is capped at 4: from 4 a plus click stays at 4, from any lower level it
            // goes up by one.
            Assert.Equal(System.Math.Min(level + 1, 4), QualitySettings.GetQualityLevel());
            // Six minus clicks are more than the levels above 0 on any path here, so the level
            // ends at 0, is saved, and the label shows the QualityLevel0 translation.
            for (int i = 0; i < 6; i++) Do("click Btn Main Quality Minus");
            Assert.Equal(0, QualitySettings.GetQualityLevel());
            Assert.Equal(0, save.GfxGraphicsQualityLevel);
            Assert.Contains(I2.Loc.LocalizationManager.GetTranslation("QualityLevel0"), Text("QualityTextTf"));

            // Taken again because the quality level just changed, and with it the pipeline asset
            // in use.
            pipeline = (UniversalRenderPipelineAsset)QualitySettings.renderPipeline;
            float scale = pipeline.renderScale;
            Do("click Btn Main Render Scale Minus");
            // Render scale moves in steps of 0.1 and is kept within 0.1 to 1.9; from 1.0, for
            // example, one minus click gives 0.9.
            Assert.Equal(Mathf.Clamp(scale - 0.1f, 0.1f, 1.9f), save.GfxRenderScale, 3);
            // Twenty-five plus clicks exceed the 18 steps between 0.1 and 1.9, so the scale must
            // stop at 1.9, which the label shows as "190".
            for (int i = 0; i < 25; i++) Do("click Btn Main Render Scale Plus");
            Assert.Equal(1.9f, pipeline.renderScale, 3);
            Assert.Contains("190", Text("RenderScaleTextTf"));

            // Post-processing is stored as 0 or 1 and mirrored on the game camera's URP camera
            // data.
            int post = save.GfxPostProcessing;
            Do("click Btn Main Toggle PostProcessing");
            Assert.Equal(post == 1 ? 0 : 1, save.GfxPostProcessing);
            Assert.Equal(save.GfxPostProcessing == 1, Game().Camera.GetComponent<UniversalAdditionalCameraData>().renderPostProcessing);
            bool shadows = UtilsUniversalRenderPipelineAsset.CurrentMainLightCastShadows;
            Do("click Btn Main Toggle Shadows");
            Assert.Equal(!shadows, UtilsUniversalRenderPipelineAsset.CurrentMainLightCastShadows);
            // Shadows are saved as 1 when the main light now casts them, 0 otherwise.
            Assert.Equal(shadows ? 0 : 1, save.GfxShadows);
            bool full = Screen.fullScreen;
            Do("click Btn Main Toggle Fullscreen");
            // The fullscreen change takes effect a little later, so the test waits before reading
            // Screen.fullScreen.
            Host.Wait(0.1f);
            Assert.Equal(!full, Screen.fullScreen);
        }

        [Fact]
        public void KeyboardPageRebindsKeysWarnsOfTakenKeysCancelsAndResets()
        {
            OpenSettings();
            // With no touch seen so far, the controls tab opens the keyboard page; the touch test
            // touches the screen first to get the other page.
            Do("click TabControlsBtn");
            var save = Save.SaveGame;
            // AssignKeyUi is the overlay that waits for the next key press after a binding button
            // is clicked.
            var overlay = Dialog<UiSettingsContentControlsKeyboard>().AssignKeyUi;

            Do("click Btn Key SpeedLeft");
            Assert.True(overlay.IsActive());
            // A free key closes the overlay within the 0.2 s wait and is stored at once.
            Do("key Q");
            Host.Wait(0.2f);
            Assert.False(overlay.IsActive());
            Assert.Equal(KeyCode.Q, save.KeyboardSpeedLeft);

            // A key bound elsewhere shows the warning, still binds after a second.
            Do("click Btn Key Action0");
            Do("key Space");
            Assert.True(overlay.KeyAlreadyInUseMsg.activeSelf);
            // At 0.5 s the overlay is still open with the warning; by 1.2 s in all it has closed
            // and Space is bound to Action0.
            Host.Wait(0.5f);
            Assert.True(overlay.IsActive());
            Host.Wait(0.7f);
            Assert.Equal(KeyCode.Space, save.KeyboardAction0);

            // Escape and the cancel button leave the binding as it was; the overlay opens without the last warning.
            Do("click Btn Key TiltRight");
            Assert.False(overlay.KeyAlreadyInUseMsg.activeSelf);
            Do("key Escape");
            Assert.False(overlay.IsActive());
            Do("click Btn Key TiltRight");
            Do("click Btn Cancel");
            Assert.False(overlay.IsActive());
            // After both Escape and the cancel button, TiltRight still holds its default and the
            // settings page stays open.
            Assert.Equal(SaveGame.KeyboardDefaultTiltRight, save.KeyboardTiltRight);
            Assert.True(Settings.IsActive());

            // Reset puts back both bindings changed above, SpeedLeft and Action0.
            Do("click Btn Key ResetToDefault");
            Assert.Equal(SaveGame.KeyboardDefaultSpeedLeft, save.KeyboardSpeedLeft);
            Assert.Equal(SaveGame.KeyboardDefaultAction0, save.KeyboardAction0);

            // The inverted-control flags are read first so each click can be checked as a flip
            // whatever their defaults.
            bool gravity = save.UseGravityInvertedControls, tilt = save.UseTiltInvertedControls;
            Do("click Btn Main Use Gravity Inverted Controls");
            Do("click Btn Main Use Tilt Inverted Controls");
            Assert.Equal(!gravity, save.UseGravityInvertedControls);
            Assert.Equal(!tilt, save.UseTiltInvertedControls);
        }

        [Fact]
        public void TouchPageSwitchesHandSchemesSavesACustomLayoutIntoThePreviewAndResetsIt()
        {
            OpenSettings();
            // A began touch followed by an empty touch list makes the controls tab open the touch
            // page rather than the keyboard page, as the next asserts show.
            Input.SimulateTouches(new Touch { position = Vector2.one, phase = TouchPhase.Began });
            Host.Wait(0.1f);
            Input.SimulateTouches();
            Do("click TabControlsBtn");
            var page = Dialog<UiSettingsContentControlsTouch>();
            Assert.NotNull(page);
            Assert.Null(Dialog<UiSettingsContentControlsKeyboard>());
            var save = Save.SaveGame;

            // Each hand scheme shows only its own container and is written to the save game at
            // once.
            Do("click Btn Main Touch Left Hand Controls");
            Assert.Equal(GameControlScheme.TouchLeftHand, save.GetControlScheme());
            Assert.True(page.LeftHandCtn.activeSelf);
            Assert.False(page.RightHandCtn.activeSelf);
            Do("click Btn Main Touch Right Hand Controls");
            Assert.Equal(GameControlScheme.TouchRightHand, save.GetControlScheme());
            Assert.True(page.RightHandCtn.activeSelf);

            // The custom scheme is taken only once the editor is confirmed, with the layout dragged there.
            Do("click Btn Main Touch Custom Controls");
            Assert.True(page.AssignCustomTouchUi.IsActive());
            Assert.Equal(GameControlScheme.TouchRightHand, save.GetControlScheme());
            // SetRectData stands for the player dragging the SpeedLeft control; the scheme stays
            // TouchRightHand until Confirm.
            var dragged = new Vector4(100f, 200f, 300f, 150f);
            page.AssignCustomTouchUi.SpeedLeft.SetRectData(dragged);
            Do("click Btn Confirm");
            Assert.False(page.AssignCustomTouchUi.IsActive());
            Assert.Equal(GameControlScheme.TouchCustom, save.GetControlScheme());
            Assert.Equal(dragged, save.TouchSpeedLeft);
            Assert.True(page.CustomCtn.activeSelf);
            var preview = page.CustomTouchPreview.SpeedLeft;
            // The preview draws the custom layout scaled down by a factor greater than 0 and at
            // most 1.
            Assert.True(preview.transform.localScale.x > 0f && preview.transform.localScale.x <= 1f);

            // Reset puts the default layout back instead of saving the dragged one.
            Do("click Btn Main Touch Custom Controls");
            // The dragged rect here must be discarded: Reset closes the editor and stores
            // Vector4.zero for SpeedLeft.
            page.AssignCustomTouchUi.SpeedLeft.SetRectData(new Vector4(50f, 60f, 300f, 150f));
            Do("click Btn Reset");
            Assert.False(page.AssignCustomTouchUi.IsActive());
            Assert.Equal(Vector4.zero, save.TouchSpeedLeft);
        }

        [Fact]
        public void ADebugBuildShowsTheDebugTabTheOverlayItsMenuAndTheGameDebugPanel()
        {
            // debugBuild sets SBR2_DEBUG before the reboot, which is what makes the debug tab
            // appear.
            OpenSettings(debugBuild: true);
            Do("click TabDebugBtn");
            Assert.True(Settings.ContentDebug.gameObject.activeSelf);
            // Twenty plus clicks leave DistanceOffset at -10, and the label shows it as 10 without
            // the sign.
            for (int i = 0; i < 20; i++) Do("click Btn Main Cam Plus");
            Assert.Equal(-10f, Game().Cameraman.DistanceOffset);
            Assert.Contains("is 10", Text("CamOffsetTf"));
            // Starting from a known 60 fixes the toggle's sequence: the first click sets 30, the
            // second sets the screen's refresh rate.
            Application.targetFrameRate = 60;
            Do("click Btn Main Toggle Fps");
            Assert.Equal(30, Application.targetFrameRate);
            Do("click Btn Main Toggle Fps");
            Assert.Equal(Screen.currentResolution.refreshRate, Application.targetFrameRate);
            var data = SerializedDefaults.SharedAsset<RuntimeDataProvider>().Data;
            // The HUD toggle clears ShowInGameHUDs and hides the FPS counter; it is clicked again
            // to restore them before the debug HUDs are switched on for the overlay checks below.
            Do("click Btn Main Toggle HUD");
            Assert.False(data.ShowInGameHUDs);
            Assert.False(Host.Main.UiFps.gameObject.activeSelf);
            Do("click Btn Main Toggle HUD");
            Do("click Btn Main Toggle Debug HUD");
            Assert.True(data.ShowDebugHUDs);
            Do("click CloseBtn");

            // The boot scene's overlay shows with the debug HUDs; hiding its canvases hides the game
            // debug panel's and those made later.
            var overlay = Dialog<UiDebugButtons>();
            var gameDebug = Object.FindObjectOfType<GameDebug>();
            // Gives the overlay's canvas a moment to come up after the settings dialog closes.
            Host.Wait(0.1f);
            Assert.True(overlay.Canvas.enabled);
            Assert.False(overlay.MainDebugCtn.activeSelf);
            Do("click Btn Main Debug Open Ctn");
            Assert.True(overlay.MainDebugCtn.activeSelf);
            Do("click Btn Main Debug Open Ctn");
            Do("click Btn Main Debug Show Buttons");
            // A debug canvas created while the buttons are hidden starts hidden as well, and shows
            // again together with the game debug panel.
            var later = Object.Instantiate(Resources.Load<GameObject>("UiDebugCanvas")).GetComponent<UiDebugCanvas>();
            Assert.False(gameDebug.GetComponent<Canvas>().enabled || later.Canvas.enabled);
            Do("click Btn Main Debug Show Buttons");
            Assert.True(gameDebug.GetComponent<Canvas>().enabled && later.Canvas.enabled);

            // The main debug menu steps quality, opens the server panel and comes back, and hands
            // over to the game's debug panel.
            Do("click Btn Main Debug Open Ctn");
            // A quality minus click from the debug menu goes down one level and never below 0.
            int level = QualitySettings.GetQualityLevel();
            Do("click Btn Main Quality Minus");
            Assert.Equal(System.Math.Max(level - 1, 0), QualitySettings.GetQualityLevel());
            // Its reward gives five chips (taken with the menu closed); the render toggles keep it open.
            var save = Save.SaveGame;
            int chips = save.GetResource(Resource.Chip), gems = save.GetResource(Resource.Gem);
            Do("click Btn Main Debug Reward");
            Do("click Btn Main Debug Open Ctn");
            // Clicks ContinueBtn whenever it appears until the reward sequence reports Finished;
            // the counts are compared only after that.
            Until(() => { if (GameObject.Find("ContinueBtn") != null) Do("click ContinueBtn"); return Game().Rewards.Finished; });
            Assert.Equal(chips + 5, save.GetResource(Resource.Chip));
            Assert.Equal(gems, save.GetResource(Resource.Gem));
            Do("click Btn Main Debug Open Ctn");
            bool shadows = UtilsUniversalRenderPipelineAsset.CurrentMainLightCastShadows;
            Do("click Btn Main Toggle Shadows");
            Assert.Equal(!shadows, UtilsUniversalRenderPipelineAsset.CurrentMainLightCastShadows);
            Assert.True(overlay.MainDebugCtn.activeSelf);
            // The server panel replaces the main debug menu, and its Back button brings the menu
            // back.
            Do("click Btn Main Debug Server");
            Assert.False(overlay.MainDebugCtn.activeSelf);
            Do("click Btn Server Back");
            Assert.True(overlay.MainDebugCtn.activeSelf);
            Do("click Btn Main Debug Game");
            Assert.False(overlay.MainDebugCtn.activeSelf);
            Assert.True(gameDebug.GameDebugButtonsCtn.activeSelf);
            Assert.True(gameDebug.UiGameDebugInfo.IsActive());
            // The game debug info lists input state names such as speedRightPressed.
            Assert.Contains("speedRightPressed", gameDebug.UiGameDebugInfo.Text.text);
            Do("click Btn GameClose");
            Assert.False(gameDebug.GameDebugButtonsCtn.activeSelf);
        }

        [Fact]
        public void ADebugBuildsRaceTakesEachSlotChoiceOnceAndItsTestLevelPresetsEquipTheRocket()
        {
            // Set here directly because BootToRace takes no debug flag; Dispose resets
            // Config.Debug afterwards.
            System.Environment.SetEnvironmentVariable("SBR2_DEBUG", "1");
            BootToRace();
            // The test levels as the Forcefield and Level Rocket presets: each equips the rocket it grants.
            var levels = Object.FindObjectOfType<GameDebugTestLevel>().DebugLevels;
            levels[0].name = "Level Forcefield";
            levels[1].name = "Level Rocket";
            Do("click Btn ChangeLevel");
            Assert.Equal(Mechanic.Rocket, Game().Inventory.GetMechanicInSlot(SlotCategory.Action1));
            // After each ChangeLevel the test waits for WaitingToRace, so the next press starts
            // from a settled race.
            Until(() => Game().StateMachine.State == SBR2.Game.GameState.WaitingToRace);
            Do("click Btn ChangeLevel");
            Assert.Equal(Mechanic.Rocket, Game().Inventory.GetMechanicInSlot(SlotCategory.Action2));
            Until(() => Game().StateMachine.State == SBR2.Game.GameState.WaitingToRace);

            // The slots panel, closed through the info toggle and opened again, assigns a choice once.
            Do("click Btn Main Debug Open Ctn");
            Do("click Btn Main Debug Game");
            Do("click ToggleSlotsBtn");
            Do("click Btn ToggleInfo");
            Do("click ToggleSlotsBtn");
            var inventory = Game().Inventory;
            int changes = 0;
            // Counting starts here, so only the dropdown change below is counted and not the slot
            // changes made by the level loads.
            inventory.OnSlotItemsChanged += i => changes++;
            var action0 = Object.FindObjectOfType<GameDebug>().UiGameDebugSlots.DebugSlotAction0;
            // Picks the first option that is not "-" and fires onValueChanged as a player's choice
            // would; a count of 1 after closing and reopening the panel shows the choice is
            // applied once.
            action0.onValueChanged.Invoke(action0.options.FindIndex(o => o.text != "-"));
            Assert.Equal(1, changes);
        }

        public override void Dispose()
        {
            // These statics outlive the host, so they are reset before base.Dispose; otherwise
            // later tests would start with debug on or with debug canvases hidden.
            Config.Debug = false;
            UiDebugButtons.ShowDebugCanvases = true;
            UiDebugButtons.HiddenDebugCanvases.Clear();
            base.Dispose();
        }
    }
}
