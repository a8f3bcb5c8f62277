/*
 * Runs a level through a state machine with the states Nothing, Restart, WaitingToRace, Racing,
 * Crashed and Pause. loadLevel schedules Restart, Restart respawns and moves on to WaitingToRace,
 * the first control key starts Racing, and a crash, a pause or the goal leaves Racing. Level
 * objects are looked up once per loaded scene and cached by type, and resets, pausing, quality
 * changes and checkpoint notices all loop over these cached lists. While racing with the time
 * machine item, FixedUpdate stores snapshots that a rewind plays back. Each Racing update also
 * samples the ride into frames, which become a ghost for later attempts in this session.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering.Universal;
using Zenvelin.Helpers;
using Zenvelin.SBR2.server;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Root of the scene "Game" (tag "game"). Runs one level at a time: SetLevelToLoad and
    /// SwitchToGame load the level scene, spawn the rider at the SpawnPoint (or a checkpoint) with
    /// the equipped items, turn the keys into bike input, time the race, handle crash, restart and
    /// pause, and at the goal build the RaceResult, show the rewards and hand the result to Main.
    /// </summary>
    public class Game : MonoBehaviour
    {
        public enum GameState { Nothing, WaitingToRace, Racing, Restart, Crashed, Pause }

        public SaveGameProvider SaveGameProvider;
        public RuntimeDataProvider RuntimeDataProvider;
        public RecordingLibrariesProvider RecordingLibrariesProvider;
        public UserAnchorProvider UserAnchorProvider;
        public GameTimeReference GameTimeReference;

        public GameObject CameraHolder;
        public Camera Camera;
        public Cameraman2D Cameraman;
        public CameraParticles CameraParticles;
        /// <summary>Parent of the rider and the ghosts (the bike's rocket pool sits on it).</summary>
        public GameObject World;

        public UiGameMenu UiGameMenu;
        public UiGamePause UiGamePause;
        public UiGameCrashed UiGameCrashed;
        public UiGameRaceEnd UiGameRaceEnd;
        public UiGameRestartLoadingOverlay UiGameRestartLoadingOverlay;
        public UiGameTimeMachine UiGameTimeMachine;
        public UiGameRecordingViewWait UiGameRecordingViewWait;
        public UiGameRecordingViewPlay UiGameRecordingViewPlay;
        public UiGameRecordingViewPause UiGameRecordingViewPause;
        public UiGameRecordingViewEnd UiGameRecordingViewEnd;
        public Rewards Rewards;

        public float CrashedUiDelayInSec = 1f;
        public float TimeMachineMaxSec = 10f;
        public float GhostSampleInSec = 0.05f;

        /// <summary>
        /// Created in Awake and driven from Update. Callers either change state immediately or
        /// schedule a change.
        /// </summary>
        public SimpleStateMachine<GameState, object> StateMachine { get; protected set; }

        public bool GameIsReady { get; protected set; }
        public bool IsALevelLoaded => loadedLevelScene != null;
        public bool IsRacing => StateMachine != null && StateMachine.IsState(GameState.Racing);
        /// <summary>
        /// Time in the menu counts as paused, even while the state machine is still in Racing.
        /// </summary>
        public bool IsPaused => inMenu || (StateMachine != null && StateMachine.IsState(GameState.Pause));

        public Inventory Inventory
        {
            // The runtime data's inventory wins. The save game's inventory is used only when there
            // is no runtime data or it has no inventory.
            get
            {
                var data = RuntimeDataProvider != null ? RuntimeDataProvider.Data : null;
                return data != null && data.Inventory != null ? data.Inventory : SaveGameProvider.SaveGame.Inventory;
            }
        }

        protected Action<UiMainMenuTabBar.TabId, bool> onSwitchToMenu;
        protected Action<RaceResult> onGameLoopFinished;

        // the level
        protected RaceType raceType;
        protected LevelConfig levelConfig;
        protected ChallengeConfig challengeConfig;
        protected Item itemWithMap;
        /// <summary>
        /// Set by SetLevelToLoad and cleared at the start of loadLevel. While it is set,
        /// SwitchToGame(true) loads the new level instead of resuming.
        /// </summary>
        protected bool levelToLoad;
        protected string loadedLevelScene;
        protected SpawnPoint spawnPoint;
        protected bool recordingView;
        /// <summary>
        /// Makes LightningsInLevel.OnLateEnable run once per loaded level, on the first
        /// WaitingToRace, and not again on each restart.
        /// </summary>
        protected bool lateEnableDone;
        /// <summary>
        /// Maps a component type to its list of objects in the level scene. Cleared on every load
        /// and unload, so a new scene is searched again.
        /// </summary>
        protected Dictionary<Type, object> levelObjectCache = new Dictionary<Type, object>();

        // the rider
        protected GameObject bikeAndCharacter;
        protected Bike bike;
        protected List<BikeAndCharacterGhost> ghosts = new List<BikeAndCharacterGhost>();

        // the race
        protected float raceTime;
        /// <summary>
        /// The time scale that the bike's slow motion asks for. It reaches Time.timeScale only
        /// while racing; setFrozen restores it when the race resumes.
        /// </summary>
        protected float slowMotionScale = 1f;
        /// <summary>
        /// Non-null exactly while setFrozen holds the bike's bodies, so it doubles as the frozen
        /// flag.
        /// </summary>
        protected Vector2[] frozenVelocities;
        protected float[] frozenAngularVelocities;
        /// <summary>
        /// In seconds and sorted ascending once loaded, so index 0 is the fastest opponent.
        /// </summary>
        protected List<float> opponentTimes = new List<float>();
        protected bool inMenu;
        /// <summary>
        /// The state that RequestUnpause returns to. Only Racing or WaitingToRace are ever stored.
        /// </summary>
        protected GameState stateBeforePause = GameState.Racing;
        protected Coroutine crashedUiCoroutine;

        // checkpoint
        protected CheckpointInLevel checkpoint;
        /// <summary>
        /// Captured together with checkpointTime in onCheckpointReached and handed to the bike on a
        /// checkpoint restart.
        /// </summary>
        protected List<object> checkpointStates;
        protected float checkpointTime;

        // time machine: snapshots of { bike states, level states, race time }
        protected List<object[]> rewindBuffer = new List<object[]>();
        /// <summary>
        /// True from the moment the bike reports that the time machine started until it reports
        /// that it stopped. While true, FixedUpdate plays snapshots back instead of recording them.
        /// </summary>
        protected bool rewinding;

        // ghosts: samples of (x, y, rotZ, turned) every GhostSampleInSec of race time
        protected List<Vector4> runFrames = new List<Vector4>();
        /// <summary>
        /// Keyed by level id and held only in this Game's memory. storeRun replaces an entry only
        /// with a faster run.
        /// </summary>
        protected Dictionary<string, List<Vector4>> bestRuns = new Dictionary<string, List<Vector4>>();
        protected Dictionary<string, float> bestRunTimes = new Dictionary<string, float>();

        // input (UiGameDebugInfo reads these by name)
        protected bool speedRightPressed, speedLeftPressed, tiltLeft, tiltRight;
        protected bool bikeSpeedUp, bikeBoost, bikeBrake, useGravityInvertedControls;
        protected bool tilting;
        /// <summary>
        /// The held state of the three action keys in the previous frame, used to detect press and
        /// release edges.
        /// </summary>
        protected bool[] actionHeld = new bool[3];
        /// <summary>
        /// Set by a tutorial hook; while true, updateInput boosts without the key being held.
        /// </summary>
        protected bool tutorialBoost;
        /// <summary>
        /// Counts down in Update. While positive, updateInput forces a forward tilt.
        /// </summary>
        protected float tutorialTiltBackTimer;

        #region Keys

        /// <summary>
        /// Static so that the key properties work without a Game instance. Before any Awake has
        /// run, the default keys apply.
        /// </summary>
        protected static SaveGameProvider keySource;
        protected static SaveGame keys => keySource != null ? keySource.SaveGame : null;

        public static KeyCode KeySpeedLeft => keys != null ? keys.KeyboardSpeedLeft : SaveGame.KeyboardDefaultSpeedLeft;
        public static KeyCode KeySpeedRight => keys != null ? keys.KeyboardSpeedRight : SaveGame.KeyboardDefaultSpeedRight;
        public static KeyCode KeyTiltLeft => keys != null ? keys.KeyboardTiltLeft : SaveGame.KeyboardDefaultTiltLeft;
        public static KeyCode KeyTiltRight => keys != null ? keys.KeyboardTiltRight : SaveGame.KeyboardDefaultTiltRight;
        public static KeyCode KeyAction0 => keys != null ? keys.KeyboardAction0 : SaveGame.KeyboardDefaultAction0;
        public static KeyCode KeyAction1 => keys != null ? keys.KeyboardAction1 : SaveGame.KeyboardDefaultAction1;
        public static KeyCode KeyAction2 => keys != null ? keys.KeyboardAction2 : SaveGame.KeyboardDefaultAction2;
        public static KeyCode KeyRestartFromCheckpoint => keys != null ? keys.KeyboardRestartFromCheckpoint : SaveGame.KeyboardDefaultKeyRestartFromCheckpoint;

        /// <summary>
        /// The schemes are numbered in blocks: touch 1-19, keyboard 20-39, controller 40 and up.
        /// </summary>
        public static GameControlSchemeType GetControlSchemeType(GameControlScheme scheme)
        {
            // Examples: 45 gives Controller, 25 gives Keyboard, 5 gives Touch. Any value below 20,
            // including 0, counts as touch.
            if ((int)scheme >= 40)
                return GameControlSchemeType.Controller;
            if ((int)scheme >= 20)
                return GameControlSchemeType.Keyboard;
            return GameControlSchemeType.Touch;
        }

        #endregion

        #region Setup

        private void Awake()
        {
            // Set first, so the static key properties read this save game from now on.
            keySource = SaveGameProvider;

            // The camera moves with its holder.
            if (Camera != null && CameraHolder != null && Camera.transform.parent != CameraHolder.transform)
                Camera.transform.SetParent(CameraHolder.transform, false);
            // Added when missing, because the quality methods read this component for the
            // post-processing setting.
            if (Camera != null && Camera.GetComponent<UniversalAdditionalCameraData>() == null)
                Camera.gameObject.AddComponent<UniversalAdditionalCameraData>();

            StateMachine = new SimpleStateMachine<GameState, object>("Game");
            StateMachine.AddState(GameState.Nothing, enterNothing);
            StateMachine.AddState(GameState.Restart, enterRestart);
            StateMachine.AddState(GameState.WaitingToRace, enterWaitingToRace, updateWaitingToRace);
            StateMachine.AddState(GameState.Racing, enterRacing, updateRacing);
            StateMachine.AddState(GameState.Crashed, enterCrashed, null, exitCrashed);
            StateMachine.AddState(GameState.Pause, enterPause, null, exitPause);
            // Enters Nothing right away, so the machine has a defined state before the first
            // Update.
            StateMachine.ChangeImmediately(GameState.Nothing);
        }

        private void Start()
        {
            hideAllUis();
            // Readiness is reported only after all game UIs were hidden.
            GameIsReady = true;
        }

        public void InitDelegates(Action<UiMainMenuTabBar.TabId, bool> onSwitchToMenu, Action<RaceResult> onGameLoopFinished)
        {
            this.onSwitchToMenu = onSwitchToMenu;
            this.onGameLoopFinished = onGameLoopFinished;
        }

        public Transform GetGameCameraHolder()
        {
            return CameraHolder.transform;
        }

        public float GetDistanceTo(Vector3 position)
        {
            // Ghosts read a negative distance as "no player".
            return bike != null ? bike.GetDistanceTo(position) : -1f;
        }

        #endregion

        #region Switching between menu and game, loading

        public void SetLevelToLoad(RaceType raceType, LevelConfig levelConfig, ChallengeConfig challengeConfig = null, Item itemWithMap = null)
        {
            this.raceType = raceType;
            this.levelConfig = levelConfig;
            this.challengeConfig = challengeConfig;
            this.itemWithMap = itemWithMap;
            // Only records the request. The load itself starts with the next SwitchToGame.
            levelToLoad = true;
        }

        public void SwitchToGame(bool resumeRace)
        {
            inMenu = false;
            CameraHolder.SetActive(true);
            // The far clip plane is set back to 3000 every time the game is shown.
            Camera.farClipPlane = 3000f;

            // Resuming needs a loaded level and no pending load. Otherwise a pending level is
            // loaded; with neither, the call only turns the camera on.
            if (resumeRace && IsALevelLoaded && !levelToLoad)
            {
                // Back to the screen the menu was opened from.
                show(UiGameMenu, true);
                if (StateMachine.IsState(GameState.Pause))
                    show(recordingView ? (Zenvelin.InputSystem.UiBaseForMatrix<UiStack>)UiGameRecordingViewPause : UiGamePause, true);
                else if (StateMachine.IsState(GameState.Crashed))
                    show(UiGameCrashed, true);
                return;
            }

            if (levelToLoad)
                StartCoroutine(loadLevel());
        }

        public void SwitchToMenu()
        {
            inMenu = true;
            hideAllUis();
            // Stops the bike's input so that no action stays active on the bike while the menu is
            // open.
            if (bike != null)
                bike.StopAllInput();
            clearInput();
            // The menu runs on scaled time; slow motion comes back with the race.
            Time.timeScale = 1f;
        }

        /// <summary>
        /// Goes to the menu from a race screen. With isGameActive the race stays loaded and
        /// SwitchToGame(true) comes back to the state it was left in.
        /// </summary>
        public void RequestMenu(UiMainMenuTabBar.TabId tabToOpen, bool isGameActive, GameState fromState, bool? backToPause)
        {
            // Pauses only when the race stays loaded and the caller wants to come back to the
            // pause screen. The pause is entered without its UI, and SwitchToGame(true) shows it
            // on return.
            if (isGameActive && backToPause == true && !StateMachine.IsState(GameState.Pause))
                StateMachine.ChangeImmediately(GameState.Pause, false);
            if (onSwitchToMenu != null)
                onSwitchToMenu(tabToOpen, isGameActive);
        }

        public void RequestLevelUnloadWhileInMenu()
        {
            StartCoroutine(unloadLevel());
        }

        protected IEnumerator loadLevel()
        {
            // Cleared before the first yield, so another SwitchToGame during the load neither
            // resumes nor starts a second load.
            levelToLoad = false;
            // The old level and rider go first. The new scene name is recorded only after loading,
            // so IsALevelLoaded stays false in between.
            yield return unloadLevel();

            var sceneName = UtilsGame.GetLevelSzeneName(levelConfig.Difficulty, levelConfig.Region, levelConfig.Level);
            yield return SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
            loadedLevelScene = sceneName;
            // Starts the type lookups afresh for the new scene.
            levelObjectCache.Clear();

            // A level without a SpawnPoint starts at the origin.
            var spawnPoints = levelObjects<SpawnPoint>();
            spawnPoint = spawnPoints.Count > 0 ? spawnPoints[0] : null;

            foreach (var goal in levelObjects<GoalInLevel>())
                goal.InitDelegates(onGoalReached);
            foreach (var changer in levelObjects<QualityChanger>())
                changer.ChangeQualityLevel(QualitySettings.GetQualityLevel());

            var runtimeData = RuntimeDataProvider != null ? RuntimeDataProvider.Data : null;
            // The flag is used up here, so it applies to this one load only.
            recordingView = runtimeData != null && runtimeData.DebugShowRecordingsInNextLevel;
            if (runtimeData != null)
                runtimeData.DebugShowRecordingsInNextLevel = false;

            checkpoint = null;
            checkpointStates = null;
            lateEnableDone = false;
            // Opponent times arrive later from the server. Until they do, calcRank sees an empty
            // list and reports rank 1.
            loadOpponents();

            show(UiGameMenu, true);
            UiGameMenu.SetTimeVisible(raceType != RaceType.Explore, raceType);
            if (raceType == RaceType.Challenge)
                UiGameMenu.SetChallengeData(true, challengeConfig, 0f);

            // Scheduled rather than immediate, so Restart runs from the state machine's Update
            // once the scene is in place.
            StateMachine.ScheduleStateChange(GameState.Restart, false);
        }

        protected IEnumerator unloadLevel()
        {
            // Entering Nothing first stops the old bike's input and any rewind before the bike is
            // destroyed.
            StateMachine.ChangeImmediately(GameState.Nothing);
            destroyRider();
            if (loadedLevelScene != null)
            {
                var name = loadedLevelScene;
                // Cleared before the unload yields, so IsALevelLoaded and levelObjects treat the
                // level as gone at once.
                loadedLevelScene = null;
                spawnPoint = null;
                yield return SceneManager.UnloadSceneAsync(name);
            }
            levelObjectCache.Clear();
            slowMotionScale = 1f;
            // Restores the time scales. With the rider already destroyed, no bodies are touched.
            setFrozen(false);
        }

        /// <summary>The level scene's objects of a type, found once per level.</summary>
        protected List<T> levelObjects<T>()
        {
            object cached;
            if (levelObjectCache.TryGetValue(typeof(T), out cached))
                return (List<T>)cached;
            var list = new List<T>();
            // With no level loaded, the empty list is returned without caching it, so a search
            // happens once a level is there.
            if (loadedLevelScene == null)
                return list;
            // The list is cached before it is filled. Objects created after this first search are
            // not added to it.
            levelObjectCache[typeof(T)] = list;
            var scene = SceneManager.GetSceneByName(loadedLevelScene);
            if (scene.IsValid())
            {
                // Inactive objects are included, so parts that are disabled at load are found as
                // well.
                foreach (var root in scene.GetRootGameObjects())
                    list.AddRange(root.GetComponentsInChildren<T>(true));
            }
            return list;
        }

        #endregion

        #region States

        private void Update()
        {
            StateMachine.Update();

            // Tutorials receive the current state every frame, whatever that state is.
            foreach (var tutorial in levelObjects<TutorialInLevel>())
                tutorial.UpdateTutorial(StateMachine.State);

            if (tutorialTiltBackTimer > 0f)
                tutorialTiltBackTimer -= Time.deltaTime;
        }

        protected void enterNothing(GameState previous, object[] data)
        {
            if (bike != null)
            {
                bike.StopAllInput();
                bike.SetGameIsWaitingOrRacing(false);
            }
            stopRewinding();
        }

        /// <summary>
        /// (Re)starts the race: resets the level objects, spawns a fresh rider at the spawn point
        /// or at the last checkpoint (data[0] = from checkpoint) and waits for the start.
        /// </summary>
        protected void enterRestart(GameState previous, object[] data)
        {
            // A checkpoint restart needs a true first data entry and a reached checkpoint.
            // Anything else restarts from the beginning.
            bool fromCheckpoint = data != null && data.Length > 0 && data[0] is bool b && b && checkpoint != null;

            hideAllUis();
            show(UiGameMenu, true);
            // The overlay is shown at the old bike's pose, before spawnRider destroys that bike.
            if (bike != null && UiGameRestartLoadingOverlay != null)
                UiGameRestartLoadingOverlay.SetActiveAndInput(true, bike.transform.position, bike.transform.eulerAngles.z, bike.IsTurned);

            stopRewinding();
            rewindBuffer.Clear();
            slowMotionScale = 1f;
            tutorialBoost = false;
            // The level is reset before the rider spawns, so the new bike starts in a fresh level.
            resetLevel(fromCheckpoint);
            spawnRider(fromCheckpoint);

            raceTime = fromCheckpoint ? checkpointTime : 0f;
            if (!fromCheckpoint)
            {
                checkpoint = null;
                checkpointStates = null;
                runFrames.Clear();
            }
            else if (runFrames.Count > 0)
            {
                // Drops the frames recorded after the checkpoint. Example: checkpoint at 2.0 s
                // with 0.05 s samples keeps 40 frames (0 to 1.95 s), and sampling goes on with
                // frame 40 at 2.0 s.
                int keep = Mathf.Clamp(Mathf.CeilToInt(raceTime / GhostSampleInSec), 0, runFrames.Count);
                runFrames.RemoveRange(keep, runFrames.Count - keep);
            }
            // Ghosts are spawned after the rider, because spawnRider's destroyRider also removes
            // the existing ghosts.
            spawnGhosts();
            UiGameMenu.SetTime(raceTime);

            // Always ends in WaitingToRace, so every restart waits for a key again.
            StateMachine.ScheduleStateChange(GameState.WaitingToRace);
        }

        protected void enterWaitingToRace(GameState previous, object[] data)
        {
            show(UiGameRestartLoadingOverlay, false);
            if (bike != null)
            {
                // The bike is paused and the level and physics are frozen until the race starts.
                bike.SetPaused(true);
                bike.SetGameIsWaitingOrRacing(true);
            }
            setLevelPaused(true);
            setFrozen(true);
            UiGameMenu.SetState(UiGameMenu.State.WaitingToRace);

            // Runs only on the first wait after a load, because lateEnableDone is reset only in
            // loadLevel.
            if (!lateEnableDone)
            {
                lateEnableDone = true;
                foreach (var lightnings in levelObjects<LightningsInLevel>())
                    lightnings.OnLateEnable();
            }

            // Coming back from Pause does not show the wait screen again.
            if (recordingView && previous != GameState.Pause)
                show(UiGameRecordingViewWait, true);
        }

        protected void updateWaitingToRace(int frames)
        {
            // In the recording view the race starts through RecordingViewWaitRequestResume, not
            // through keys. In the menu, keys are ignored.
            if (recordingView || inMenu)
                return;

            // The race starts with the first control key.
            if (key(KeySpeedLeft) || key(KeySpeedRight) || key(KeyTiltLeft) || key(KeyTiltRight)
                || key(KeyAction0) || key(KeyAction1) || key(KeyAction2))
            {
                StateMachine.ScheduleStateChange(GameState.Racing);
            }
        }

        protected void enterRacing(GameState previous, object[] data)
        {
            if (bike != null)
            {
                bike.SetPaused(false);
                bike.SetGameIsWaitingOrRacing(true);
            }
            setLevelPaused(false);
            setFrozen(false);
            // A rewind that was running before a pause keeps its menu state after resuming.
            UiGameMenu.SetState(rewinding ? UiGameMenu.State.TimeMachine : UiGameMenu.State.Default);
            if (recordingView)
            {
                // During a replay the bike stays paused, so only the race time and the ghosts
                // move.
                if (bike != null)
                    bike.SetPaused(true);
                show(UiGameRecordingViewPlay, true);
            }
        }

        protected void updateRacing(int frames)
        {
            if (inMenu)
                return;

            // Time.deltaTime includes slow motion, so the race clock slows down with it.
            raceTime += Time.deltaTime;
            UiGameMenu.SetTime(raceTime, true);
            // In a race the rank is shown live against the opponents loaded so far.
            if (raceType == RaceType.Race)
                UiGameMenu.SetRank(calcRank(raceTime));
            updateGhosts();

            if (recordingView)
            {
                // The replay ends once the race time passes the stored best run. Without a stored
                // run this happens right away, because the time is then 0.
                if (raceTime > longestGhostTime())
                {
                    StateMachine.ChangeImmediately(GameState.Nothing);
                    hideAllUis();
                    show(UiGameRecordingViewEnd, true);
                }
                return;
            }

            if (bike == null)
                return;

            updateInput();

            // A frame is added when the race time reaches the next sample slot. Example: with 0.05
            // s samples, frame 20 is taken at 1.0 s. At most one frame is added per update.
            if (raceTime >= runFrames.Count * GhostSampleInSec)
                runFrames.Add(new Vector4(bike.transform.position.x, bike.transform.position.y, bike.transform.eulerAngles.z, bike.IsTurned ? 1f : 0f));

            // Either a bike crash or a game over from the character leads to Crashed.
            if (bike.Crashed || (bike.Character != null && bike.Character.GameOverTriggered))
                StateMachine.ScheduleStateChange(GameState.Crashed);
        }

        protected void enterCrashed(GameState previous, object[] data)
        {
            if (bike != null)
            {
                bike.StopAllInput();
                bike.SetGameIsWaitingOrRacing(false);
            }
            stopRewinding();
            clearInput();
            // The handle is kept so that exitCrashed can cancel a display that is still pending.
            crashedUiCoroutine = StartCoroutine(showCrashedUi());
        }

        protected IEnumerator showCrashedUi()
        {
            // Uses real time, so the delay holds under slow motion as well.
            yield return new WaitForSecondsRealtime(CrashedUiDelayInSec);
            // Checked again after the wait, so a restart or the menu in between keeps the screen
            // hidden.
            if (StateMachine.IsState(GameState.Crashed) && !inMenu)
                show(UiGameCrashed, true);
        }

        protected void exitCrashed(GameState next, object[] data)
        {
            if (crashedUiCoroutine != null)
                StopCoroutine(crashedUiCoroutine);
            show(UiGameCrashed, false);
        }

        /// <summary>data[0]: show the pause screen.</summary>
        protected void enterPause(GameState previous, object[] data)
        {
            // Pausing from any other state, for example through RequestMenu, keeps the state
            // remembered before.
            if (previous == GameState.Racing || previous == GameState.WaitingToRace)
                stateBeforePause = previous;
            if (bike != null)
            {
                bike.StopAllInput();
                bike.SetPaused(true);
            }
            clearInput();
            setLevelPaused(true);
            setFrozen(true);
            if (data != null && data.Length > 0 && data[0] is bool showUi && showUi)
                show(recordingView ? (Zenvelin.InputSystem.UiBaseForMatrix<UiStack>)UiGameRecordingViewPause : UiGamePause, true);
        }

        protected void exitPause(GameState next, object[] data)
        {
            // Both pause screens are hidden, since either one may have been shown.
            show(UiGamePause, false);
            show(UiGameRecordingViewPause, false);
        }

        public void RequestPause(bool showPauseUi)
        {
            // Requests from any state other than Racing or WaitingToRace are ignored.
            if (StateMachine.IsState(GameState.Racing) || StateMachine.IsState(GameState.WaitingToRace))
                StateMachine.ScheduleStateChange(GameState.Pause, showPauseUi);
        }

        /// <summary>
        /// Back to the state the pause came from; immediately (tutorials) or on the next update
        /// (the pause screen).
        /// </summary>
        public void RequestUnpause(bool immediately)
        {
            if (!StateMachine.IsState(GameState.Pause))
                return;
            // Tutorials need the state back at once; the pause screen waits for the next update.
            if (immediately)
                StateMachine.ChangeImmediately(stateBeforePause);
            else
                StateMachine.ScheduleStateChange(stateBeforePause);
        }

        public void RequestRestart(bool fromCheckpoint)
        {
            // Ignored when no level is loaded.
            if (IsALevelLoaded)
                StateMachine.ScheduleStateChange(GameState.Restart, fromCheckpoint);
        }

        #endregion

        #region Recording view (replays)

        public void RecordingViewWaitRequestResume()
        {
            show(UiGameRecordingViewWait, false);
            // Starting a replay skips the key check in updateWaitingToRace.
            StateMachine.ScheduleStateChange(GameState.Racing);
        }

        public void RecordingViewPlayPause()
        {
            show(UiGameRecordingViewPlay, false);
            // recordingView is set, so enterPause shows the recording pause screen.
            RequestPause(true);
        }

        public void RecordingViewPlayUnpause()
        {
            RequestUnpause(false);
        }

        public void RecordingViewPlayRequestRestart()
        {
            recordingViewRestart();
        }

        public void RecordingViewPlayRequestOpenMenu()
        {
            recordingViewToMenu();
        }

        public void RecordingViewEndRequestRestart()
        {
            recordingViewRestart();
        }

        public void RecordingViewEndRequestOpenMenu()
        {
            recordingViewToMenu();
        }

        protected void recordingViewRestart()
        {
            hideAllUis();
            RequestRestart(false);
        }

        protected void recordingViewToMenu()
        {
            hideAllUis();
            // Nothing is entered first, so the replay stops and the bike gets no input before the
            // menu opens.
            StateMachine.ChangeImmediately(GameState.Nothing);
            if (onSwitchToMenu != null)
                onSwitchToMenu(UiMainMenuTabBar.TabId.LastOpened, false);
        }

        #endregion

        #region Rider

        protected void spawnRider(bool fromCheckpoint)
        {
            // Also destroys the ghosts and clears the input state.
            destroyRider();

            var position = Vector3.zero;
            var rotation = Quaternion.identity;
            var turn = SpawnPoint.TurnBehaviour.TurnRight;
            if (fromCheckpoint)
            {
                // A checkpoint spawns at its SpawnLocation if one is set, otherwise at its own
                // position. The rotation stays identity.
                position = checkpoint.SpawnLocation != null ? checkpoint.SpawnLocation.position : checkpoint.transform.position;
                turn = checkpoint.StartTurnBehaviour;
            }
            else if (spawnPoint != null)
            {
                position = spawnPoint.transform.position;
                rotation = spawnPoint.transform.rotation;
                turn = spawnPoint.StartTurnBehaviour;
            }

            // Spawned inactive, so the item flags are set before Bike.Awake.
            var prefab = Resources.Load<GameObject>("Prefabs/BikeAndCharacter");
            // Deactivating the loaded prefab makes each clone start inactive as well.
            prefab.SetActive(false);
            bikeAndCharacter = Instantiate(prefab, position, rotation, World.transform);
            var root = bikeAndCharacter.GetComponent<BikeAndCharacter>();
            // The search includes inactive children, because the clone is still inactive at this
            // point.
            bike = root != null && root.Bike != null ? root.Bike : bikeAndCharacter.GetComponentInChildren<Bike>(true);

            applyMechanics(bike);
            // The spawn point's list is copied into a new list for the bike.
            if (spawnPoint != null && spawnPoint.MechanicsToPreload != null)
                bike.MechanicsToPreload = new List<Mechanic>(spawnPoint.MechanicsToPreload);
            bike.InitDelegates(onItemCollected, onStartSlowMotion, onEndSlowMotion, onCheckpointReached, onStunt,
                onTurned, onResized, onMechanicChargeChanged, onMechanicExecuted, onMechanicStarted, onMechanicStopped,
                onTriggerExecuted, onVelocityChangeEvent);
            // Activating now runs the bike's startup with its item flags and delegates already
            // set.
            bikeAndCharacter.SetActive(true);

            // Checkpoint states restore the bike's saved pose together with the turn. Otherwise a
            // left start turns a bike that isn't turned yet, once.
            if (fromCheckpoint && checkpointStates != null)
                bike.SetStateFromCheckpoint(checkpointStates, turn);
            else if (turn == SpawnPoint.TurnBehaviour.TurnLeft && !bike.IsTurned)
                bike.ForceTurn();

            // The camera is reset and centred on the new rider at once instead of following it
            // over.
            Cameraman.SetGameCamera(CameraHolder.transform, Camera);
            Cameraman.Reset();
            var tracked = bikeAndCharacter.GetComponentInChildren<ICameraman2DObject>(true);
            Cameraman.SetObjectToTrack(tracked);
            if (tracked != null)
                Cameraman.CenterCameraOnTrackedObjects(true);
            if (CameraParticles != null)
                CameraParticles.InitDependencies(Camera, bike);
        }

        protected void destroyRider()
        {
            // Destroy takes effect later, so the references are cleared right away to keep the
            // rest of the code off the dying rider.
            if (bikeAndCharacter != null)
                Destroy(bikeAndCharacter);
            bikeAndCharacter = null;
            bike = null;
            frozenVelocities = null;
            foreach (var ghost in ghosts)
            {
                if (ghost != null)
                    Destroy(ghost.gameObject);
            }
            ghosts.Clear();
            clearInput();
        }

        /// <summary>
        /// Sets the bike's item flags from the mechanics of the equipped items and their bonuses.
        /// </summary>
        protected void applyMechanics(Bike bike)
        {
            var inventory = Inventory;
            // A missing inventory turns every item flag off.
            bool has(Mechanic m) => inventory != null && inventory.IsMechanicInSlots(m);

            bike.ItemBoosterEnabled = has(Mechanic.Boost);
            bike.ItemBoosterFullAtStart = has(Mechanic.BoosterFullAtStart);
            bike.ItemRocketLauncherEnabled = has(Mechanic.Rocket);
            bike.ItemRocketsFullAtStart = has(Mechanic.RocketsFullAtStart);
            bike.ItemForceFieldEnabled = has(Mechanic.ForceField);
            bike.ItemJumpEnabled = has(Mechanic.Jump);
            bike.ItemJumpInAirEnabled = has(Mechanic.JumpInAir);
            bike.ItemSizeEnabled = has(Mechanic.Size);
            bike.ItemGliderEnabled = has(Mechanic.Glider);
            bike.ItemBrakeEnabled = has(Mechanic.Brake);
            bike.ItemDashEnabled = has(Mechanic.Dash);
            bike.ItemTeleportEnabled = has(Mechanic.Teleport);
            bike.ItemTeleportFullAtStart = has(Mechanic.TeleportFullAtStart);
            bike.ItemStopEnabled = has(Mechanic.Stop);
            bike.ItemBounceEnabled = has(Mechanic.Bounce);
            bike.ItemEjectorEnabled = has(Mechanic.Eject);
            bike.ItemMagnetEnabled = has(Mechanic.Magnet);
            bike.ItemGravityEnabled = has(Mechanic.Gravity);
            bike.ItemGravityImmunityEnabled = has(Mechanic.GravityImmunity);
            bike.ItemTimeMachineEnabled = has(Mechanic.TimeMachine);
            bike.ItemFreezeImmunityEnabled = has(Mechanic.FreezeImmunity);
            // Turning needs both speed directions on the controls.
            bike.ItemTurnEnabled = has(Mechanic.SpeedLeft) && has(Mechanic.SpeedRight);
            if (bike.Character != null)
            {
                bike.Character.ItemJetpackEnabled = has(Mechanic.Jetpack);
                bike.Character.ItemJetpackFullAtStart = has(Mechanic.JetpackFullAtStart);
                bike.Character.ItemNoCrashHelmet = has(Mechanic.NoCrashHelmet);
            }
        }

        #endregion

        #region Input

        protected static bool key(KeyCode keyCode)
        {
            // KeyCode.None means the key is unbound and never counts as held.
            return keyCode != KeyCode.None && Input.GetKey(keyCode);
        }

        /// <summary>
        /// Turns the held keys into the bike's input. Speed towards the facing direction speeds up,
        /// the other direction turns (if allowed) and brakes. Tilt and brake are sent every frame
        /// while held.
        /// </summary>
        protected void updateInput()
        {
            bool sr = key(KeySpeedRight), sl = key(KeySpeedLeft), tl = key(KeyTiltLeft), tr = key(KeyTiltRight);
            // Any change in the four direction keys counts as an input event for the bike.
            if (sr != speedRightPressed || sl != speedLeftPressed || tl != tiltLeft || tr != tiltRight)
                bike.OnButtonOrKeyPressed();

            // Turning happens on the press of the key that points against the facing. Example:
            // facing right and pressing Left turns the bike; once turned, pressing Right turns it
            // back.
            if (bike.ItemTurnEnabled && ((sl && !speedLeftPressed && !bike.IsTurned) || (sr && !speedRightPressed && bike.IsTurned)))
                bike.Turn();
            speedRightPressed = sr;
            speedLeftPressed = sl;
            tiltLeft = tl;
            tiltRight = tr;

            // Forward and backward depend on the facing. With the bike turned, Left speeds up and
            // Right brakes.
            bool forward = bike.IsTurned ? sl : sr;
            bool backward = bike.IsTurned ? sr : sl;

            bool wasSpeedUp = bikeSpeedUp;
            bikeSpeedUp = forward;
            if (bikeSpeedUp)
                bike.SpeedUp();
            else if (wasSpeedUp)
                bike.StopSpeedUp();

            // Tilt keys follow the bike unless tilt-inverted controls are off; inverted gravity
            // swaps them when the player chose so.
            var saveGame = SaveGameProvider.SaveGame;
            useGravityInvertedControls = saveGame.UseGravityInvertedControls && bike.BikeBody != null && bike.BikeBody.gravityScale < 0f;
            bool tiltForward = tr, tiltBackward = tl;
            // Example: bike turned, tilt-inverted off, normal gravity gives true XOR false, so the
            // keys are swapped. The same case with gravity-inverted controls active gives true XOR
            // true, so they are not swapped.
            if ((bike.IsTurned && !saveGame.UseTiltInvertedControls) ^ useGravityInvertedControls)
            {
                tiltForward = tl;
                tiltBackward = tr;
            }
            // The tutorial tilt-back overrides the keys while its timer runs.
            if (tutorialTiltBackTimer > 0f)
            {
                tiltForward = true;
                tiltBackward = false;
            }
            // Holding both tilt keys or neither cancels out. StopTilt is sent only once, after a
            // tilt ends.
            if (tiltForward != tiltBackward)
            {
                if (tiltForward)
                    bike.TiltForward();
                else
                    bike.TiltBackward();
                tilting = true;
            }
            else if (tilting)
            {
                bike.StopTilt();
                tilting = false;
            }

            // Action slots
            bool boostHeld = false, brakeHeld = backward && !forward;
            var inventory = Inventory;
            var actionKeys = new KeyCode[] { KeyAction0, KeyAction1, KeyAction2 };
            // The slots are taken as SlotCategory.Action0 plus i, so Action0, Action1 and Action2
            // must be consecutive enum values.
            for (int i = 0; i < actionKeys.Length; i++)
            {
                // An empty slot acts as its default mechanic.
                var slot = (SlotCategory)((int)SlotCategory.Action0 + i);
                var mechanic = Config.GetDefaultMechanic(inventory != null ? inventory.GetMechanicInSlot(slot) : null, slot);
                bool held = key(actionKeys[i]);
                if (mechanic.HasValue)
                {
                    // Mechanics are triggered only on press and release edges, not every held
                    // frame.
                    if (held != actionHeld[i])
                    {
                        bike.OnButtonOrKeyPressed();
                        onActionKey(mechanic.Value, held);
                    }
                    if (held && mechanic.Value == Mechanic.Boost)
                        boostHeld = true;
                    if (held && mechanic.Value == Mechanic.Brake)
                        brakeHeld = true;
                }
                // Updated even for slots without a mechanic, so a mechanic added later does not
                // see a false edge.
                actionHeld[i] = held;
            }

            // Braking is on when only the backward key is held, or when a Brake action key is
            // held.
            bool wasBrake = bikeBrake;
            bikeBrake = brakeHeld;
            if (bikeBrake)
                bike.Brake();
            else if (wasBrake)
                bike.StopBrake();

            // The tutorial boost ends when the fuel runs out or the player holds boost. From then
            // on the key alone controls boosting.
            if (tutorialBoost && (bike.BoosterFuel <= 0f || boostHeld))
                tutorialBoost = false;
            bool wasBoost = bikeBoost;
            // Boosting needs the booster item, whatever the tutorial asks for.
            bikeBoost = bike.ItemBoosterEnabled && (boostHeld || tutorialBoost);
            if (bikeBoost)
                bike.Boost();
            else if (wasBoost)
                bike.StopBoost();
        }

        /// <summary>
        /// Press and release of an action key, each mechanic gated by its item flag.
        /// </summary>
        protected void onActionKey(Mechanic mechanic, bool down)
        {
            // Rocket, Dash, Teleport, Jetpack and TimeMachine act on both edges: a press starts
            // aiming, charging, selecting or running, and the release fires or stops. The other
            // mechanics act on press only.
            switch (mechanic)
            {
                case Mechanic.Jump:
                    if (down && bike.ItemJumpEnabled) bike.Jump();
                    break;
                case Mechanic.Rocket:
                    if (!bike.ItemRocketLauncherEnabled) break;
                    if (down) bike.StartRocketAim(); else bike.ShootRocket();
                    break;
                case Mechanic.ForceField:
                    if (down && bike.ItemForceFieldEnabled) bike.StartForceField();
                    break;
                case Mechanic.Size:
                    if (down && bike.ItemSizeEnabled) bike.Resize();
                    break;
                case Mechanic.Glider:
                    if (down && bike.ItemGliderEnabled) bike.ToggleGlider();
                    break;
                case Mechanic.Dash:
                    if (!bike.ItemDashEnabled) break;
                    if (down) bike.StartChargingDash(); else bike.Dash();
                    break;
                case Mechanic.Teleport:
                    if (!bike.ItemTeleportEnabled) break;
                    // A release teleports only if a target selection was started.
                    if (down) bike.StartTeleportTargetSelection(); else if (bike.TeleportSelectionStartRequested) bike.Teleport();
                    break;
                case Mechanic.Stop:
                    if (down && bike.ItemStopEnabled) bike.Stop();
                    break;
                case Mechanic.Bounce:
                    if (down && bike.ItemBounceEnabled) bike.ToggleBounce();
                    break;
                case Mechanic.Eject:
                    if (down && bike.ItemEjectorEnabled) bike.Eject();
                    break;
                case Mechanic.Gravity:
                    if (down && bike.ItemGravityEnabled) bike.ToggleGravity();
                    break;
                case Mechanic.Jetpack:
                    if (bike.Character == null || !bike.Character.ItemJetpackEnabled) break;
                    if (down) bike.Character.StartJetpack(); else bike.Character.StopJetpack();
                    break;
                case Mechanic.TimeMachine:
                    if (!bike.ItemTimeMachineEnabled) break;
                    // Starting needs the bike to react to input and at least one stored snapshot.
                    // A release always stops the time machine.
                    if (down && bike.ReactToInput() && rewindBuffer.Count > 0) bike.StartTimeMachine(); else if (!down) bike.StopTimeMachine();
                    break;
            }
        }

        protected void clearInput()
        {
            // With everything reset, the next updateInput treats every key still held as a fresh
            // press.
            speedRightPressed = speedLeftPressed = tiltLeft = tiltRight = false;
            bikeSpeedUp = bikeBoost = bikeBrake = tilting = false;
            for (int i = 0; i < actionHeld.Length; i++)
                actionHeld[i] = false;
        }

        #endregion

        #region Bike delegates

        protected void onItemCollected(string item)
        {
            Debug.Log("Game: item collected " + item);
        }

        protected void onStartSlowMotion(float timeScale)
        {
            // Always stored, but applied only while racing. Otherwise setFrozen applies it when
            // the race resumes.
            slowMotionScale = timeScale;
            if (IsRacing)
                Time.timeScale = slowMotionScale;
        }

        protected void onEndSlowMotion()
        {
            slowMotionScale = 1f;
            if (IsRacing)
                Time.timeScale = 1f;
        }

        protected void onCheckpointReached(CheckpointInLevel reached)
        {
            // Checkpoints are ignored in replays and when there is no bike.
            if (reached == null || bike == null || recordingView)
                return;
            checkpoint = reached;
            // The bike's state and the race time are taken together, so a checkpoint restart
            // continues from both.
            checkpointStates = bike.GetStateForCheckpoint();
            checkpointTime = raceTime;
            foreach (var pickup in levelObjects<PickupInLevel>())
                pickup.OnCheckpointReached();
            foreach (var movement in levelObjects<MovementOnPathInLevel>())
                movement.OnCheckpointReached();
        }

        protected void onStunt(Bike.Stunt stunt)
        {
            Debug.Log("Game: stunt " + stunt);
        }

        protected void onTurned(bool isTurned)
        {
        }

        protected void onResized(float newScale)
        {
        }

        protected void onMechanicChargeChanged(Mechanic mechanic, float progress)
        {
        }

        /// <summary>
        /// Gravity toggles the gravity zones on alert; the result says whether any toggled.
        /// </summary>
        protected bool onMechanicExecuted(Mechanic mechanic)
        {
            // Every mechanic other than Gravity counts as executed.
            if (mechanic != Mechanic.Gravity)
                return true;

            bool toggled = false;
            foreach (var gravity in levelObjects<GravityInLevel>())
            {
                bool before = gravity.IsAlertAndOn;
                gravity.ToggleIfAlert();
                // Reports true if at least one zone changed. If every zone kept its state, the
                // result is false.
                toggled |= before != gravity.IsAlertAndOn;
            }
            return toggled;
        }

        protected void onMechanicStarted(Mechanic mechanic)
        {
            if (mechanic == Mechanic.TimeMachine)
            {
                rewinding = true;
                UiGameMenu.SetState(UiGameMenu.State.TimeMachine);
                show(UiGameTimeMachine, true);
            }
        }

        protected void onMechanicStopped(Mechanic mechanic)
        {
            // The rewinding check makes repeated calls harmless; stopRewinding calls this on every
            // restart.
            if (mechanic == Mechanic.TimeMachine && rewinding)
            {
                rewinding = false;
                if (UiGameMenu != null)
                    UiGameMenu.SetState(UiGameMenu.State.Default);
                show(UiGameTimeMachine, false);
            }
        }

        /// <summary>
        /// The level's own triggers that the bike forwards.
        /// </summary>
        protected void onTriggerExecuted(TriggerInLevel trigger)
        {
            switch (trigger.Key)
            {
                case TriggerInLevel.TriggerKey.BoosterUnlock:
                    // The unlock happens once. A second trigger finds the booster already enabled
                    // and skips AwakeBoosterAfterUnlock.
                    if (!bike.ItemBoosterEnabled)
                    {
                        bike.ItemBoosterEnabled = true;
                        bike.AwakeBoosterAfterUnlock();
                    }
                    break;
                case TriggerInLevel.TriggerKey.JumpUnlock:
                    bike.ItemJumpEnabled = true;
                    break;
                case TriggerInLevel.TriggerKey.GliderUnlockAndAdd:
                    bike.ItemGliderEnabled = true;
                    break;
                case TriggerInLevel.TriggerKey.GliderUse:
                    if (bike.ItemGliderEnabled && !bike.IsGliding)
                        bike.ToggleGlider();
                    break;
                case TriggerInLevel.TriggerKey.ChangeBiomeTo:
                    BiomeType biome;
                    // StringValue names the biome. If it does not parse, FloatValue is rounded to
                    // the enum number, so 2.4 selects value 2.
                    if (!Enum.TryParse(trigger.StringValue, out biome))
                        biome = (BiomeType)Mathf.RoundToInt(trigger.FloatValue);
                    foreach (var manager in levelObjects<BiomeManagerInLevel>())
                        manager.ChangeBiomeTo(biome, false);
                    break;
                default:
                    Debug.Log("Game: trigger " + trigger.Key + " " + trigger.name);
                    break;
            }
        }

        protected void onVelocityChangeEvent(Bike.VelocityChangeEvent e)
        {
            // A hard impact shakes the camera.
            if (e.EventType == Bike.VelocityChangeEventType.Impact && Cameraman != null)
                Cameraman.ChangeFollowSpeedByFactorForTime(new Vector2(0.5f, 0.5f), 0.2f);
        }

        protected void onGoalReached()
        {
            // The goal counts only while racing and never during a replay.
            if (!IsRacing || recordingView)
                return;

            if (bike != null)
                bike.OnLevelGoalReached();
            foreach (var goal in levelObjects<GoalInLevel>())
                goal.ShowWinEffect();
            // Entering Nothing stops the race clock and the bike's input. The time is handed to
            // finishRace by value.
            StateMachine.ChangeImmediately(GameState.Nothing);
            StartCoroutine(finishRace(raceTime));
        }

        #endregion

        #region Time machine

        private void FixedUpdate()
        {
            // Snapshots are recorded and replayed only while racing with the time machine item.
            if (!IsRacing || bike == null || !bike.ItemTimeMachineEnabled)
                return;

            if (rewinding)
            {
                // Steps back one snapshot per physics tick; an empty buffer ends the rewind.
                if (rewindBuffer.Count == 0)
                {
                    bike.StopTimeMachine();
                    return;
                }
                // Snapshots are taken from the end, so a rewind replays the newest one first.
                var snapshot = rewindBuffer[rewindBuffer.Count - 1];
                rewindBuffer.RemoveAt(rewindBuffer.Count - 1);
                bike.SetRewindStatesOfBikeAndChar((List<object>)snapshot[0]);
                var roots = rewindRoots();
                var levelStates = (List<List<object>>)snapshot[1];
                // Roots and stored level states are paired by their index.
                for (int i = 0; i < roots.Count && i < levelStates.Count; i++)
                    RewinderUtils.SetRewindStatesInChildrenInOrder(roots[i], levelStates[i], true);
                // The race time is restored as well, so the clock runs backwards during a rewind.
                raceTime = (float)snapshot[2];
            }
            else
            {
                var levelStates = new List<List<object>>();
                foreach (var root in rewindRoots())
                    levelStates.Add(RewinderUtils.GetRewindStatesInChildren(root, true));
                rewindBuffer.Add(new object[] { bike.GetRewindStatesOfBikeAndChar(), levelStates, raceTime });
                // Example: 10 s with a fixedDeltaTime of 0.02 keeps 500 snapshots and drops the
                // oldest beyond that.
                int max = Mathf.Max(1, Mathf.RoundToInt(TimeMachineMaxSec / Time.fixedDeltaTime));
                if (rewindBuffer.Count > max)
                    rewindBuffer.RemoveRange(0, rewindBuffer.Count - max);
            }
        }

        protected List<Transform> rewindRoots()
        {
            var roots = new List<Transform>();
            foreach (var rewinders in levelObjects<RewindersForTimeMachineInLevel>())
            {
                // Only roots marked as affected take part, both in recording and in playback.
                if (rewinders.AffectedByTimeMachine)
                    roots.Add(rewinders.transform);
            }
            return roots;
        }

        protected void stopRewinding()
        {
            if (bike != null && bike.TimeMachineIsActive)
                bike.StopTimeMachine();
            // Called unconditionally; onMechanicStopped does nothing unless a rewind is running.
            onMechanicStopped(Mechanic.TimeMachine);
        }

        #endregion

        #region Level objects

        protected void resetLevel(bool fromCheckpoint)
        {
            // On a checkpoint restart, checkpoints and treasure spawn points keep their state. The
            // other objects reset, some with the checkpoint flag passed on.
            if (!fromCheckpoint)
            {
                foreach (var o in levelObjects<CheckpointInLevel>()) o.Reset();
                foreach (var o in levelObjects<TreasureSpawnPointInLevel>()) o.ResetEverything();
            }
            foreach (var o in levelObjects<GoalInLevel>()) o.Reset();
            foreach (var o in levelObjects<TriggerInLevel>()) o.ResetEverything();
            foreach (var o in levelObjects<PickupInLevel>()) o.ResetEverything(fromCheckpoint);
            foreach (var o in levelObjects<MovementOnPathInLevel>()) o.Reset(fromCheckpoint);
            foreach (var o in levelObjects<ForceInLevel>()) o.ResetState(!fromCheckpoint);
            foreach (var o in levelObjects<GravityInLevel>()) o.ResetEverything();
            foreach (var o in levelObjects<ExplosionInLevel>()) o.Reset();
            foreach (var o in levelObjects<LeafPileInLevel>()) o.Reset();
            foreach (var o in levelObjects<PendulumInLevel>()) o.Reset();
            foreach (var o in levelObjects<PhysicsGroupInLevel>()) o.Reset();
            foreach (var o in levelObjects<RigidbodyInLevel>()) o.Reset();
            foreach (var o in levelObjects<RotateInLevel>()) o.Reset();
            foreach (var o in levelObjects<SeesawInLevel>()) o.Reset();
            foreach (var o in levelObjects<TutorialInLevel>()) o.ResetTutorial();
        }

        protected void setLevelPaused(bool paused)
        {
            foreach (var o in levelObjects<GravityInLevel>()) o.SetPaused(paused);
            foreach (var o in levelObjects<MovementOnPathInLevel>()) o.SetPaused(paused);
            foreach (var o in levelObjects<PickupInLevel>()) o.SetPaused(paused);
            foreach (var o in levelObjects<RotateInLevel>()) o.SetPaused(paused);
            if (CameraParticles != null)
                CameraParticles.SetPaused(paused);
        }

        /// <summary>
        /// Holds the race (waiting, pause): game time stops and the bike's bodies stop simulating
        /// with their motion kept. Engine time keeps running for the screens; the rider pauses its
        /// own bodies (Bike.SetPaused).
        /// </summary>
        protected void setFrozen(bool frozen)
        {
            Time.timeScale = frozen ? 1f : slowMotionScale;
            if (GameTimeReference != null)
                GameTimeReference.TimeScale = frozen ? 0f : 1f;
            // Returns early without a bike, or when the bodies are already in the requested state.
            // This also makes repeated calls harmless.
            if (bike == null || frozen == (frozenVelocities != null))
                return;

            var bodies = new Rigidbody2D[] { bike.BikeBody, bike.FrontWheelBody, bike.BackWheelBody };
            if (frozen)
            {
                // Missing bodies are skipped, and their slots stay zero.
                frozenVelocities = new Vector2[bodies.Length];
                frozenAngularVelocities = new float[bodies.Length];
            }
            for (int i = 0; i < bodies.Length; i++)
            {
                if (bodies[i] == null)
                    continue;
                if (frozen)
                {
                    frozenVelocities[i] = bodies[i].velocity;
                    frozenAngularVelocities[i] = bodies[i].angularVelocity;
                    bodies[i].simulated = false;
                }
                else
                {
                    bodies[i].simulated = true;
                    bodies[i].velocity = frozenVelocities[i];
                    bodies[i].angularVelocity = frozenAngularVelocities[i];
                }
            }
            // Setting the field back to null marks the bodies as running again.
            if (!frozen)
                frozenVelocities = null;
        }

        #endregion

        #region Race end

        /// <summary>
        /// Writes the outcome into the save game, shows the result and the rewards, then hands the
        /// result to Main (or restarts when the player asked for it).
        /// </summary>
        protected IEnumerator finishRace(float time)
        {
            clearInput();
            int rank = calcRank(time);
            bool success;
            // Example: a race succeeds only in first place. A challenge with Value 60 succeeds at
            // 58 s but not at 61 s; with no Value or one of 0 it always succeeds. Explore always
            // succeeds.
            if (raceType == RaceType.Race)
                success = rank == 1;
            else if (raceType == RaceType.Challenge)
                success = challengeConfig == null || challengeConfig.Value <= 0 || time <= challengeConfig.Value;
            else
                success = true;

            // Only races carry a rank; all other race types pass 0.
            var result = buildRaceResult(success, raceType == RaceType.Race ? rank : 0);
            if (success)
            {
                // Only successful runs become ghosts or are uploaded.
                storeRun(time);
                uploadRecording(time);
            }
            // A won challenge shows all of its balls (Balls1-3 are worth 1-3).
            if (raceType == RaceType.Challenge)
                UiGameMenu.SetChallengeData(true, challengeConfig, success ? (int)challengeConfig.ChallengeType : 0f);

            if (raceType != RaceType.Explore && UiGameRaceEnd != null)
            {
                UiGameRaceEnd.Finished = false;
                UiGameRaceEnd.RequestedRestartFromBeginning = false;
                UiGameRaceEnd.RequestedRestartFromCheckpoint = false;
                // Compared with the fastest opponent. Example: 41.2 s against 40.0 s gives +1.2,
                // and without opponents the difference is 0.
                float difference = opponentTimes.Count > 0 ? time - opponentTimes[0] : 0f;
                UiGameRaceEnd.Show(result, time, difference);
                // Polled every frame until the result screen reports that it is done.
                while (!UiGameRaceEnd.Finished)
                    yield return null;
                if (UiGameRaceEnd.RequestedRestartFromBeginning || UiGameRaceEnd.RequestedRestartFromCheckpoint)
                {
                    // A restart ends the coroutine here, skipping the rewards and
                    // onGameLoopFinished.
                    RequestRestart(UiGameRaceEnd.RequestedRestartFromCheckpoint);
                    yield break;
                }
            }

            // If no Rewards is assigned, one is searched in all loaded scenes.
            var rewards = Rewards != null ? Rewards : Utils.FindObjectInAllLoadedScenes<Rewards>(true);
            // Rewards are shown only outside Explore and only for levels that have a reward
            // config.
            if (rewards != null && raceType != RaceType.Explore
                && Config.GetReward(levelConfig.Difficulty, levelConfig.Region, levelConfig.Level) != null)
            {
                rewards.ShowLevelReward(Rewards.CalcRewardForLevel(result), true, Rewards.PresentAs.Chest, allowRewardDoublingWithAds: true);
                while (!rewards.Finished)
                    yield return null;
            }

            hideAllUis();
            // UIs are hidden first; then the result goes to Main.
            if (onGameLoopFinished != null)
                onGameLoopFinished(result);
        }

        protected RaceResult buildRaceResult(bool success, int rank)
        {
            var saveGame = SaveGameProvider.SaveGame;
            var result = new RaceResult();
            result.LevelConfig = levelConfig;
            result.Success = success;
            result.Rank = rank;

            if (success)
            {
                // Read before FinishLevel marks the level as finished, so this tells whether it is
                // the first win.
                result.FirstRaceSuccess = !saveGame.IsLevelFinished(levelConfig);
                saveGame.FinishLevel(levelConfig);
                // Example: finishing difficulty 1, region 3 with 999 unlocks region 4, level 1 if
                // that exists; otherwise it unlocks difficulty 2, region 1, level 1.
                foreach (var next in levelConfig.UnlocksLevels)
                {
                    // 999 opens the next region, or the next difficulty after the last region.
                    if (next != 999)
                        unlockLevel(result, levelConfig.Difficulty, levelConfig.Region, next);
                    else if (Config.GetLevelConfig(levelConfig.Difficulty, levelConfig.Region + 1, 1) != null)
                        unlockLevel(result, levelConfig.Difficulty, levelConfig.Region + 1, 1);
                    else
                        unlockLevel(result, levelConfig.Difficulty + 1, 1, 1);
                }

                // Winning difficulty 1, region 0, level 1 completes the controls tutorial.
                if (levelConfig.IsLevel(1, 0, 1))
                    saveGame.CompleteTutorial(SaveGame.Tutorial.Controls);

                // Only a challenge not completed before is recorded and reported as new.
                if (raceType == RaceType.Challenge && challengeConfig != null
                    && !saveGame.GetLevelData(challengeConfig).HasCompletetedChallenge(challengeConfig.ChallengeType))
                {
                    saveGame.CompleteLevelChallenge(challengeConfig);
                    result.CompletedNewChallenge = challengeConfig;
                }

                // A map item opens its level once.
                if (itemWithMap != null && Inventory != null)
                    Inventory.RemoveItem(itemWithMap);
                itemWithMap = null;
            }

            // Persisted after every finish, failures included.
            SaveGameProvider.Persist();
            return result;
        }

        protected void unlockLevel(RaceResult result, int difficulty, int region, int level)
        {
            var saveGame = SaveGameProvider.SaveGame;
            // Levels that don't exist or are already unlocked are skipped, so winning again
            // reports nothing new.
            if (Config.GetLevelConfig(difficulty, region, level) == null || saveGame.IsLevelUnlocked(difficulty, region, level))
                return;

            // Checked before UnlockLevel, which would otherwise make the region and difficulty
            // look known already.
            bool newDifficulty = !saveGame.IsDifficultyUnlocked(difficulty);
            bool newRegion = !saveGame.IsRegionUnlocked(difficulty, region);
            saveGame.UnlockLevel(difficulty, region, level);
            result.DidUnlockNewLevel = true;
            if (newRegion)
            {
                result.DidUnlockNewRegion = true;
                result.UnlockedRegion = region;
            }
            if (newDifficulty)
            {
                result.DidUnlockNewDifficulty = true;
                result.UnlockedDiffculty = difficulty;
            }
        }

        /// <summary>1 plus the number of opponents faster than the given time.</summary>
        protected int calcRank(float time)
        {
            // Example: opponents at 40, 42 and 45 s with a time of 43 s give rank 3. An equal time
            // does not count as faster.
            int rank = 1;
            foreach (var opponentTime in opponentTimes)
            {
                if (opponentTime < time)
                    rank++;
            }
            return rank;
        }

        #endregion

        #region Recordings and ghosts

        protected string levelLabel => levelConfig.GetLevelId();

        /// <summary>
        /// The opponents of a race are the recorded times on the server near the player's own best
        /// (from the recording headers), or near the middle difficulty without one.
        /// </summary>
        protected void loadOpponents()
        {
            opponentTimes.Clear();
            // Opponents are loaded only for races and only while online.
            if (raceType != RaceType.Race || !ServerAPI.IsOnline)
                return;

            var label = levelLabel;
            int ownBest = -1;
            var headers = RecordingLibrariesProvider != null ? RecordingLibrariesProvider.Libs.CachedHeaders : null;
            if (headers != null)
            {
                foreach (var header in headers)
                {
                    // Takes the smallest valid own time recording for this level. ownBest stays -1
                    // when there is none.
                    if (header.recordingLabel == label && header.recordingType == Recording.RecordingType.Time && header.recordingValid)
                        ownBest = ownBest < 0 ? header.recordingValue : Mathf.Min(ownBest, header.recordingValue);
                }
            }

            // The level is captured, so a reply that arrives after another level was set is
            // dropped.
            var loadingFor = levelConfig;
            Action<Request> onLoaded = (request) =>
            {
                if (loadingFor != levelConfig || !request.IsSuccess())
                    return;
                var data = request.GetData<RecordingsDifficultyData>();
                if (data == null || data.recordings == null)
                    return;
                // The player's own recordings are left out by their unique id.
                var ownId = UserAnchorProvider != null && UserAnchorProvider.UserAnchor != null ? UserAnchorProvider.UserAnchor.UniqueId : null;
                foreach (var entry in data.recordings)
                {
                    // Values are divided by 1000, so 42500 becomes 42.5 seconds.
                    if (entry.header != null && entry.header.playerUniqueId != ownId && entry.header.recordingValid)
                        opponentTimes.Add(entry.header.recordingValue / 1000f);
                }
                // Sorted so that index 0 is the fastest, as finishRace expects.
                opponentTimes.Sort();
            };

            // With an own best, opponents are looked up near that value; otherwise by the
            // difficulty value 0.5.
            if (ownBest > 0)
                ServerAPI.Instance.RecordingsValue(label, Recording.RecordingType.Time, ownBest, true, onLoaded);
            else
                ServerAPI.Instance.RecordingsDifficulty(label, Recording.RecordingType.Time, 0.5f, true, onLoaded);
        }

        protected void uploadRecording(float time)
        {
            var anchor = UserAnchorProvider != null ? UserAnchorProvider.UserAnchor : null;
            // Uploading needs the server to be online and a valid user anchor.
            if (!ServerAPI.IsOnline || anchor == null || !anchor.IsValid())
                return;

            var recording = new Recording();
            recording.Label = levelLabel;
            recording.Type = Recording.RecordingType.Time;
            recording.TimeInSec = time;
            ServerAPI.Instance.RecordingSet(anchor.UniqueId, anchor.PlayerKey, null, recording);
        }

        /// <summary>The best run of each level in this session is kept as a ghost.</summary>
        protected void storeRun(float time)
        {
            var label = levelLabel;
            float best;
            // A run is kept only if it has frames and beats this session's best time for the
            // level. The frames are copied, because runFrames is reused.
            if (runFrames.Count > 0 && (!bestRunTimes.TryGetValue(label, out best) || time < best))
            {
                bestRunTimes[label] = time;
                bestRuns[label] = new List<Vector4>(runFrames);
            }
        }

        protected void spawnGhosts()
        {
            List<Vector4> frames;
            // Without a stored run for this level, no ghost appears.
            if (levelConfig == null || !bestRuns.TryGetValue(levelLabel, out frames) || frames.Count == 0)
                return;
            var prefab = Resources.Load<GameObject>("Prefabs/BikeAndCharacterGhost");
            // The ghost is placed under World, so destroyRider finds it in the ghosts list.
            var ghost = prefab != null ? Instantiate(prefab, World.transform).GetComponent<BikeAndCharacterGhost>() : null;
            if (ghost == null)
                return;
            ghost.gameObject.SetActive(true);
            ghost.Game = this;
            ghosts.Add(ghost);
            // Posed right away, so the ghost does not show its prefab pose for the first frame.
            updateGhosts();
        }

        protected void updateGhosts()
        {
            List<Vector4> frames;
            if (ghosts.Count == 0 || !bestRuns.TryGetValue(levelLabel, out frames) || frames.Count == 0)
                return;
            // Example: 1.03 s with 0.05 s samples gives index 20.6, so i is 20, j is 21 and t is
            // 0.6. The position is 60% of the way to frame 21, and the turn flag comes from frame
            // 21 because t is at least 0.5. Past the end, both clamp to the last frame.
            float index = raceTime / GhostSampleInSec;
            int i = Mathf.Clamp(Mathf.FloorToInt(index), 0, frames.Count - 1);
            int j = Mathf.Min(i + 1, frames.Count - 1);
            var a = frames[i];
            var b = frames[j];
            float t = Mathf.Clamp01(index - i);
            foreach (var ghost in ghosts)
            {
                if (ghost != null)
                    ghost.SetPose(new Vector3(Mathf.Lerp(a.x, b.x, t), Mathf.Lerp(a.y, b.y, t), 0f), Mathf.LerpAngle(a.z, b.z, t), (t < 0.5f ? a.w : b.w) > 0.5f);
            }
        }

        protected float longestGhostTime()
        {
            float best;
            // Returns 0 when this level has no stored run.
            return levelConfig != null && bestRunTimes.TryGetValue(levelLabel, out best) ? best : 0f;
        }

        #endregion

        #region Tutorial hooks

        public float TutorialGetBoosterFuel()
        {
            // Reports 0 while the booster item is off.
            return bike != null && bike.ItemBoosterEnabled ? bike.BoosterFuel : 0f;
        }

        /// <summary>Boosts after the tutorial pause until the fuel ends or the key takes over.</summary>
        public void OnTutorialStartBoostAfterPause()
        {
            tutorialBoost = true;
        }

        public void OnTutorialExecuteDelayed(float delayInSec, Action action)
        {
            StartCoroutine(executeDelayed(delayInSec, action));
        }

        protected IEnumerator executeDelayed(float delayInSec, Action action)
        {
            // Real time, so the delay also passes while the game is frozen or in slow motion.
            yield return new WaitForSecondsRealtime(delayInSec);
            action();
        }

        /// <summary>Tilts forward for a moment to end an accidental wheelie.</summary>
        public void OnTutorialTiltBack()
        {
            // Updateinput forces a forward tilt for 0.3 s of frame time while Update counts this
            // down.
            tutorialTiltBackTimer = 0.3f;
        }

        #endregion

        #region Quality

        /// <summary>Applies the level and the save game's overrides, and saves the level.</summary>
        public void ChangeQuality(int newQualityLevel)
        {
            var saveGame = SaveGameProvider.SaveGame;
            // The level is stored in the save game object; this method does not call Persist.
            saveGame.GfxGraphicsQualityLevel = newQualityLevel;
            ChangeQualityWithOverrides(newQualityLevel, saveGame.GfxPostProcessing, saveGame.GfxShadows, saveGame.GfxRenderScale);
        }

        /// <summary>
        /// Applies a quality level; each override (post-processing 0/1, shadows 0/1, render
        /// scale) is skipped when negative.
        /// </summary>
        public void ChangeQualityWithOverrides(int newQualityLevel, int postProcessing, int shadows, float renderScale)
        {
            // The second argument applies the expensive changes of the quality switch as well.
            QualitySettings.SetQualityLevel(newQualityLevel, true);
            // Looked up after the switch, so the render scale goes to the new level's pipeline
            // asset.
            var pipeline = QualitySettings.GetRenderPipelineAssetAt(QualitySettings.GetQualityLevel()) as UniversalRenderPipelineAsset;
            // A render scale of 0 is skipped as well, not only negative values.
            if (pipeline != null && renderScale > 0f)
                pipeline.renderScale = renderScale;
            if (shadows >= 0)
                UtilsUniversalRenderPipelineAsset.CurrentMainLightCastShadows = shadows == 1;
            var cameraData = Camera.GetComponent<UniversalAdditionalCameraData>();
            if (cameraData != null && postProcessing >= 0)
                cameraData.renderPostProcessing = postProcessing == 1;

            // Level objects receive the level actually in effect after the switch.
            foreach (var changer in levelObjects<QualityChanger>())
                changer.ChangeQualityLevel(QualitySettings.GetQualityLevel());
        }

        public void CopyQualitySettingsToSaveGame()
        {
            var saveGame = SaveGameProvider.SaveGame;
            // Writes back the current values as 0 or 1, so passing them to
            // ChangeQualityWithOverrides reproduces this setup.
            saveGame.GfxGraphicsQualityLevel = QualitySettings.GetQualityLevel();
            var pipeline = QualitySettings.GetRenderPipelineAssetAt(QualitySettings.GetQualityLevel()) as UniversalRenderPipelineAsset;
            if (pipeline != null)
                saveGame.GfxRenderScale = pipeline.renderScale;
            saveGame.GfxShadows = UtilsUniversalRenderPipelineAsset.CurrentMainLightCastShadows ? 1 : 0;
            var cameraData = Camera.GetComponent<UniversalAdditionalCameraData>();
            if (cameraData != null)
                saveGame.GfxPostProcessing = cameraData.renderPostProcessing ? 1 : 0;
        }

        #endregion

        #region UI

        protected static void show(Zenvelin.InputSystem.UiBaseForMatrix<UiStack> ui, bool active)
        {
            // Null screens are ignored, and a screen already in the requested state is not touched
            // again.
            if (ui != null && ui.IsActive() != active)
                ui.SetActiveAndInput(active);
        }

        protected void hideAllUis()
        {
            // Hides every game screen, including the in-race menu.
            show(UiGameMenu, false);
            show(UiGamePause, false);
            show(UiGameCrashed, false);
            show(UiGameRaceEnd, false);
            show(UiGameRestartLoadingOverlay, false);
            show(UiGameTimeMachine, false);
            show(UiGameRecordingViewWait, false);
            show(UiGameRecordingViewPlay, false);
            show(UiGameRecordingViewPause, false);
            show(UiGameRecordingViewEnd, false);
        }

        #endregion
    }
}
