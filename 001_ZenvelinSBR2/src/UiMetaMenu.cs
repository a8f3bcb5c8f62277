using System;
using Zenvelin.Helpers;
using Zenvelin.InputSystem;
using UnityEngine;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Overlay menu opened from the footer or the tab bar: feedback, settings, quit. Every choice
    /// closes the overlay first; Back or the close button only closes it.
    /// </summary>
    public class UiMetaMenu : UiBaseForMatrix<UiStack>
    {
        public GameObject FeedbackBtn;
        public GameObject SettingsBtn;
        public GameObject QuitBtn;
        public GameObject CloseBtn;

        protected Action onOpenFeedback;
        protected Action onOpenSettings;
        protected Action onQuitGame;

        public override UiStack GetUiStack()
        {
            return UiStack.MenuOverlay;
        }

        public void InitDelegates(Action onOpenFeedback, Action onOpenSettings, Action onQuitGame)
        {
            this.onOpenFeedback = onOpenFeedback;
            this.onOpenSettings = onOpenSettings;
            this.onQuitGame = onQuitGame;
        }

        public override bool OnKeyDown(KeyCode key)
        {
            if (UtilsInput.BackPressed())
            {
                SetActiveAndInput(false);
                return true;
            }
            return false;
        }

        public override bool OnPointerClick(GameObject target)
        {
            Action action = null;
            if (target == FeedbackBtn)
                action = onOpenFeedback;
            else if (target == SettingsBtn)
                action = onOpenSettings;
            else if (target == QuitBtn)
                action = onQuitGame;
            else if (target != CloseBtn)
                return false;

            // Closed before the action, so the opened screen lands on top of the menu overlay stack.
            SetActiveAndInput(false);
            action?.Invoke();
            return true;
        }
    }
}
