/*
 * Runs the in-race HUD: race or challenge timer and stopwatch, live rank, challenge or task text,
 * and the restart and pause buttons. Values arrive through SetTime, SetRank, SetChallengeData and
 * SetTaskText, which also switch between the race, challenge and task containers. Update keeps the
 * canvas in step with the ShowInGameHUDs setting. SetState stores a State that gates restart
 * requests. Key and touch input map to an Action, and onAction forwards a restart or a pause to
 * Game.
 */
using DG.Tweening;
using Zenvelin.Helpers;
using Zenvelin.Helpers.Control;
using Zenvelin.Helpers.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;
using UnityEngine.UIElements.Experimental;

namespace Zenvelin.SBR2
{
    public class UiGameMenu : Zenvelin.InputSystem.UiBaseForMatrix<UiStack>
    {
        public RuntimeDataProvider RuntimeDataProvider;

        public GameObject BtnRestart;
        public GameObject BtnMenu;

        public GameObject RaceCtn;
        public TextMeshProUGUI RaceTimeTf;
        public UiStopWatch RaceStopWatch;
        public TextMeshProUGUI RaceRankTf;
        public Animation RaceRankChangedAnimation;

        public GameObject ChallengeCtn;
        public TextMeshProUGUI ChallengeTimeTf;
        public UiStopWatch ChallengeStopWatch;
        public TextMeshProUGUI ChallengeTf;
        public TextMeshProUGUI ChallengeProgressTf;

        public GameObject TaskCtn;
        public TextMeshProUGUI TaskTextTf;

        protected Game game;
        protected enum Action
        {
            Restart,
            RestartFromBeginning,
            OpenPauseMenu
        }

        protected Canvas canvas;

        /// <summary>
        /// Cached after the first GetComponent call; later reads reuse it.
        /// </summary>
        public Canvas Canvas
        {
            get
            {
                if (canvas == null)
                {
                    canvas = GetComponent<Canvas>();
                }
                return canvas;
            }
        }

        /// <summary>
        /// Last value passed to SetState; onAction lets restart requests through only while it is
        /// Default.
        /// </summary>
        protected State state;

        public enum State
        {
            Default,
            WaitingToRace,
            TimeMachine
        }

        public override UiStack GetUiStack()
        {
            return UiStack.GameMenu;
        }

        protected void Awake()
        {
            game = Utils.FindObjectInAllLoadedScenes<Game>();
        }

        protected void OnEnable()
        {
            restartBtnPressedForSec = 0f;
        }

        protected void OnDisable()
        {
            restartBtnPressedForSec = 0f;
            tmpRank = -1; // reset rank on disable/enable cycle
        }

        /// <summary>
        /// With 2, the time text is rebuilt on every second limited call.
        /// </summary>
        protected int updateTimeEveryNthFrame = 2; // update the time only every nth frame to avoid too much text component rebuilding
        protected int updateTimeEveryNthFrameCounter = 0;

        protected float restartBtnPressedForSec;
        protected void Update()
        {
            // The counter only advances while it is above zero, and it drops back to zero once it
            // passes 1.2 seconds. Unscaled delta time keeps it counting even when Time.timeScale
            // is zero.
            if (restartBtnPressedForSec > 0f)
            {
                restartBtnPressedForSec += Time.unscaledDeltaTime;

                if (restartBtnPressedForSec > 1.2f)
                {
                    restartBtnPressedForSec = 0f;
                }
            }

            // Re-applied every frame, so a SetVisible call that disagrees with ShowInGameHUDs
            // holds only until the next Update. The comparison avoids writing the same value each
            // frame.
            if (Canvas.enabled != RuntimeDataProvider.Data.ShowInGameHUDs)
            {
                Canvas.enabled = RuntimeDataProvider.Data.ShowInGameHUDs;
            }
        }

        public void SetTimeVisible(bool visible, RaceType raceType)
        {
            // With visible true, the container for the race type is shown and the task text is
            // hidden. With visible false, the task text is shown and both timers are hidden. A
            // race type other than Race or Challenge with visible true leaves all three hidden.
            RaceCtn.gameObject.SetActive(visible && raceType == RaceType.Race);
            ChallengeCtn.gameObject.SetActive(visible && raceType == RaceType.Challenge);
            TaskCtn.gameObject.SetActive(!visible);
        }

        protected ChallengeConfig tmpChallengeConfig;
        protected float tmpChallengeProgress;

        public void SetChallengeData(bool visible, ChallengeConfig config, float progress = 0f)
        {
            // Containers are switched before the change check, so a repeated call still applies
            // visibility even when the texts are left alone.
            ChallengeCtn.gameObject.SetActive(visible);
            if(visible)
            {
                RaceCtn.gameObject.SetActive(false);
                TaskCtn.gameObject.SetActive(false);
            }

            // Skips the text rebuild when both the config reference and the progress match the
            // last call, with the progress compared by Utils.FloatEqual.
            if(tmpChallengeConfig == config)
            {
                if(Utils.FloatEqual(tmpChallengeProgress, progress))
                    return;
            }

            tmpChallengeConfig = config;
            tmpChallengeProgress = progress;

            if (visible && config != null)
            {
                // Balls1 shows the plain localized challenge string. Balls2 and Balls3 also pass
                // config.Value formatted by UtilsGame.FormatTime. Each type passes its own count
                // of 1, 2 or 3 to FormatChallengeProgress. Any other challenge type leaves the
                // texts unchanged.
                if (config.ChallengeType == ChallengeType.Balls1)
                {
                    Localize.SetTextAndLocalizeFont(ChallengeTf, Config.ChallengeToLocalizedString(config.ChallengeType), Localize.Font.FontTextBold);
                    Localize.SetTextAndLocalizeFont(ChallengeProgressTf, Config.FormatChallengeProgress(progress, 1), Localize.Font.FontTextBold);
                }
                else if (config.ChallengeType == ChallengeType.Balls2)
                {
                    Localize.SetTextAndLocalizeFont(ChallengeTf, Config.ChallengeToLocalizedString(config.ChallengeType), Localize.Font.FontTextBold, Localize.Preset.Default, UtilsGame.FormatTime(config.Value));
                    Localize.SetTextAndLocalizeFont(ChallengeProgressTf, Config.FormatChallengeProgress(progress, 2), Localize.Font.FontTextBold);
                }
                else if (config.ChallengeType == ChallengeType.Balls3)
                {
                    Localize.SetTextAndLocalizeFont(ChallengeTf, Config.ChallengeToLocalizedString(config.ChallengeType), Localize.Font.FontTextBold, Localize.Preset.Default, UtilsGame.FormatTime(config.Value));
                    Localize.SetTextAndLocalizeFont(ChallengeProgressTf, Config.FormatChallengeProgress(progress, 3), Localize.Font.FontTextBold);
                }
            }
        }

        public void SetTaskText(bool visible, string text)
        {
            // The text is written even when hidden. Showing it hides the challenge container,
            // while hiding it leaves the other containers as they are.
            TaskCtn.gameObject.SetActive(visible);
            Localize.SetTextAndLocalizeFont(TaskTextTf, text, Localize.Font.FontTextBold);
            if(visible)
            {
                ChallengeCtn.gameObject.SetActive(false);
            }
        }


        public void SetVisible(bool visible)
        {
            Canvas.enabled = visible;
        }

        public bool IsVisible()
        {
            return Canvas.enabled;
        }

        public void SetState(State state)
        {
            // Stored for onAction, which lets restart requests through only in Default. The
            // per-state button settings below are followed by the control-mode check, which sets
            // both buttons last.
            this.state = state;

            if (state == State.WaitingToRace)
            {
                BtnRestart.gameObject.SetActive(false);
                BtnMenu.gameObject.SetActive(true);
            }
            else if (state == State.TimeMachine)
            {
                BtnRestart.gameObject.SetActive(false);
                BtnMenu.gameObject.SetActive(false);
            }
            else
            {
                BtnRestart.gameObject.SetActive(true);
                BtnMenu.gameObject.SetActive(true);
            }

            // Show buttons only for controllers (not touch input).
            if (ControlDetector.Instance.Mode == ControlMode.Controller)
            {
                BtnRestart.gameObject.SetActive(true);
                BtnMenu.gameObject.SetActive(true);
            }
            else
            {
                BtnRestart.gameObject.SetActive(false);
                BtnMenu.gameObject.SetActive(false);
            }
        }

        public void SetTime(float timeInSec, bool limitUpdateFrequency = false)
        {
            // Unlimited calls always update and reset the counter; limited calls update only when
            // the incremented counter reaches the threshold.
            if (!limitUpdateFrequency || ++updateTimeEveryNthFrameCounter >= updateTimeEveryNthFrame)
            {
                updateTimeEveryNthFrameCounter = 0;

                // Only one timer is written per call, and the race timer takes priority when it is
                // active in the hierarchy. If neither is active, nothing is shown, though the
                // counter has still been reset.
                if (RaceTimeTf.gameObject.activeInHierarchy)
                {
                    RaceTimeTf.text = UtilsGame.FormatRaceTime(timeInSec);
                    RaceStopWatch.SetTime(timeInSec);
                }
                else if (ChallengeTimeTf.gameObject.activeInHierarchy)
                {
                    ChallengeTimeTf.text = UtilsGame.FormatRaceTime(timeInSec);
                    ChallengeStopWatch.SetTime(timeInSec);
                }
            }
        }

        /// <summary>
        /// -1 means no rank has been set since the last OnDisable; SetRank uses it to skip the
        /// change animation for the first rank.
        /// </summary>
        protected int tmpRank = -1;
        public void SetRank(int rank)
        {
            if (tmpRank == rank)
                return;

            bool rankWasNotSetBefore = (tmpRank == -1);
            
            tmpRank = rank;

            // Ranks up to 5 use a localized term built from the number, so rank 2 gives the term
            // Rank2, while rank 8 is shown as the plain text 8. A rank of zero or below is hidden
            // by the next line.
            if(rank <= 5)
            {
                Localize.SetTermAndLocalizeFont(RaceRankTf, "Rank" + rank, Localize.Font.FontHeader, Localize.Preset.Shadow);
            }
            else
            {
                RaceRankTf.text = rank + "";
            }
            RaceRankTf.gameObject.SetActive(rank > 0);

            // Animates only real changes. After OnDisable, a first call with 3 sets the text
            // silently, and a later call with 2 plays the animation. A call repeating the current
            // rank has already returned above.
            if (rank > 0 && rankWasNotSetBefore == false)
            {
                RaceRankChangedAnimation.Play();
            }
        }

        public override bool OnKeyDown(KeyCode key)
        {
            // Back is checked first, so while it is pressed the restart key is ignored for this
            // call.
            if(UtilsInput.BackPressed())
            {
                onAction(Action.OpenPauseMenu);
                return true;
            }

            if(key == Game.KeyRestartFromCheckpoint)
            {
                onAction(Action.Restart);
                return true;
            }
            return false;
        }

        public override bool OnTouchStart(GameObject target)
        {
            // IsChildOf also holds for this transform itself. Targets outside the HUD return
            // false.
            if (target.transform.IsChildOf(transform))
            {
                if (target.name.Contains("Btn Restart"))
                {
                    onAction(Action.Restart);
                    return true;
                }
            }

            return false;
        }

        public override bool OnTouchEnd(GameObject target)
        {
            if (target.transform.IsChildOf(transform))
            {
                if (target.name.Contains("Btn Restart"))
                {
                    onAction(Action.Restart);
                    return true;
                }
                if (target.name.Contains("Btn Menu Pause"))
                {
                    onAction(Action.OpenPauseMenu);
                    return true;
                }
            }

            return false;
        }

        protected void onAction(Action action)
        {
            restartBtnPressedForSec = 0;
            switch (action)
            {
                case Action.Restart:
                    // Restart requests are dropped unless the state is Default; pausing is always
                    // forwarded. The argument true matches what the crash and pause overlays pass
                    // for a checkpoint restart.
                    if(state == State.Default)
                        game.RequestRestart(true);
                    break;
                case Action.RestartFromBeginning:
                    if (state == State.Default)
                        game.RequestRestart(false);
                    break;
                case Action.OpenPauseMenu:
                    game.RequestPause(true);
                    break;
                default:
                    Debug.LogError("Unknown Action in UiGameMenu!");
                    break;
            }
        }
    }
}
