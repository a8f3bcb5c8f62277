using System;
using UnityEngine;
using UnityEngine.UI;
using Zenvelin.Helpers;
using Zenvelin.InputSystem;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Base of the reward screens that Rewards drives: they sit on the MenuOverlay stack, show what
    /// they are given and set Finished when the player continues (ContinueBtn, confirm or back key).
    /// Rewards polls Finished and hides the screen.
    /// </summary>
    public class UiRewardsBase : UiBaseForMatrix<UiStack>
    {
        [NonSerialized] public bool Finished;
        public Button ContinueBtn;

        public override UiStack GetUiStack()
        {
            return UiStack.MenuOverlay;
        }

        protected virtual void onContinue()
        {
            Finished = true;
        }

        public override bool OnKeyDown(KeyCode key)
        {
            if (UtilsInput.ConfirmPressed() || UtilsInput.BackPressed())
            {
                onContinue();
                return true;
            }
            return false;
        }

        public override bool OnPointerClick(GameObject target)
        {
            if (target == ContinueBtn.gameObject)
            {
                onContinue();
                return true;
            }
            return false;
        }
    }
}
