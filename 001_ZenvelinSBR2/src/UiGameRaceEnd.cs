/*
 * Shows the end-of-race modal with either a success panel or a fail panel carrying rank, verdict
 * and time. Show fills both panels first and only then activates the modal. A button click records
 * the choice in the public flags, Finished plus at most one restart flag, and hides the modal. The
 * flags stay set for other code to read.
 */
using DG.Tweening;
using Zenvelin.Helpers;
using Zenvelin.Helpers.Control;
using System;
using UnityEngine;

namespace Zenvelin.SBR2
{
    public class UiGameRaceEnd : UiBaseWithLetterBoxes
    {
        /// <summary>
        /// NonSerialized keeps these runtime results out of Unity's serialized data, so they do not
        /// appear in the Inspector.
        /// </summary>
        [NonSerialized] public bool Finished;
        [NonSerialized] public bool RequestedRestartFromCheckpoint;
        [NonSerialized] public bool RequestedRestartFromBeginning;
        public GameObject SuccessCtn;
        public TMPro.TextMeshProUGUI SuccessTimeTf;
        public GameObject FailCtn;
        public TMPro.TextMeshProUGUI FailRankTf;
        public TMPro.TextMeshProUGUI FailTextTf;
        public TMPro.TextMeshProUGUI FailTimeTf;

        public RuntimeDataProvider RuntimeDataProvider;
        public SaveGameProvider SaveGameProvider;

        public override UiStack GetUiStack()
        {
            return UiStack.Modal;
        }

        protected bool completedAllChallengesJustNow;

        public void Show(RaceResult raceResult, float time, float timeDifference)
        {
            // Texts are written before activation, so the modal appears already showing this
            // race's values.
            updateVisuals(raceResult, time, timeDifference);
            SetActiveAndInput(true);
        }

        protected void updateVisuals(RaceResult raceResult, float time, float timeDifference)
        {
            SuccessCtn.SetActive(raceResult.Success);
            // Both panels are always filled, but only the one matching raceResult.Success is
            // active. The time difference sits next to the time, colored green here and red in the
            // fail panel.
            Localize.SetTermAndLocalizeFont(SuccessTimeTf, "YourTimeWithValue", Localize.Font.FontText, Localize.Preset.Default,
                UtilsGame.FormatRaceTime(time), 
                Config.ColorGreenTextOnBlackHex,
                UtilsGame.FormatRaceTimeDifference(timeDifference)
            );

            FailCtn.SetActive(!raceResult.Success);
            if (raceResult.Rank > 0)
            {
                Localize.SetTermAndLocalizeFont(FailRankTf, "RankLong", Localize.Font.FontHeader, Localize.Preset.Shadow, raceResult.Rank + "");
            }
            else
            {
                FailRankTf.text = "";
            }

            // A difference above zero and at most 1 gives the yellow RaceAlmostWon text, for
            // example 0.4. A difference of 1.5, zero or a negative value gives the white RaceLost
            // text.
            if(timeDifference > 0 && timeDifference <= 1)
            {
                Localize.SetTermAndLocalizeFont(FailTextTf, "RaceAlmostWon", Localize.Font.FontTextBold);
                FailTextTf.color = Config.ColorYellowText;
            }
            else
            {
                Localize.SetTermAndLocalizeFont(FailTextTf, "RaceLost", Localize.Font.FontTextBold);
                FailTextTf.color = Config.ColorWhiteText;
            }
            Localize.SetTermAndLocalizeFont(FailTimeTf, "YourTimeWithValue", Localize.Font.FontText, Localize.Preset.Default,
                UtilsGame.FormatRaceTime(time),
                Config.ColorRedTextOnBlackHex,
                UtilsGame.FormatRaceTimeDifference(timeDifference)
            );
        }

        public override bool OnPointerClick(GameObject target)
        {
            if (target.transform.IsChildOf(transform))
            {
                // Menu and confirm need an exact name, while the restart buttons need only a
                // substring. Every match sets Finished and hides the modal, and only targets under
                // this transform are considered.
                if (target.name == "Btn Menu" || target.name == "ConfirmBtn")
                {
                    Finished = true;
                    SetActiveAndInput(false);
                    return true;
                }
                else if (target.name.Contains("Btn RestartFromBeginning"))
                {
                    RequestedRestartFromBeginning = true;
                    Finished = true;
                    SetActiveAndInput(false);
                    return true;
                }
                else if (target.name.Contains("Btn RestartFromCheckpoint"))
                {
                    RequestedRestartFromCheckpoint = true;
                    Finished = true;
                    SetActiveAndInput(false);
                    return true;
                }
            }
            return false;
        }
    }
}
