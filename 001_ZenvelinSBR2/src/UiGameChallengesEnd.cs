using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Zenvelin.Helpers;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Challenge result modal: shows the decoration of the challenge type and whether it was
    /// completed; "ConfirmBtn" or the confirm key set Finished for the caller to poll.
    /// </summary>
    public class UiGameChallengesEnd : UiBaseWithLetterBoxes
    {
        /// <summary>
        /// Inspector pair: the decoration object shown for a challenge type.
        /// </summary>
        [Serializable]
        public class ChallengeTypeToGameObject
        {
            public ChallengeType ChallengeType;
            public GameObject GameObject;
        }

        [NonSerialized] public bool Finished;
        public List<ChallengeTypeToGameObject> ChallengeDeco;
        public TextMeshProUGUI ResultTf;

        public override UiStack GetUiStack()
        {
            return UiStack.Modal;
        }

        public void Show(ChallengeConfig challengeConfig, bool completed)
        {
            Finished = false;
            foreach (var c in ChallengeDeco)
            {
                c.GameObject.SetActive(c.ChallengeType == challengeConfig.ChallengeType);
            }
            Localize.SetTermAndLocalizeFont(ResultTf, completed ? "ChallengeCompleted" : "ChallengeFailed", Localize.Font.FontHeader, Localize.Preset.Shadow);
            SetActiveAndInput(true);
        }

        protected void finish()
        {
            Finished = true;
            SetActiveAndInput(false);
        }

        public override bool OnKeyDown(KeyCode key)
        {
            if (UtilsInput.ConfirmPressed() || UtilsInput.BackPressed())
            {
                finish();
                return true;
            }
            return false;
        }

        public override bool OnPointerClick(GameObject target)
        {
            if (target.transform.IsChildOf(transform) && target.name == "ConfirmBtn")
            {
                finish();
                return true;
            }
            return false;
        }
    }
}
