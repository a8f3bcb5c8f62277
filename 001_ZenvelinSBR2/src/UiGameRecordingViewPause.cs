/*
 * Shows the recording view's pause overlay. Back or a Resume button resumes, and other buttons
 * restart or open the main menu. Each action forwards exactly one call to Game and does nothing
 * else here.
 */
using Zenvelin.Helpers;
using UnityEngine;

namespace Zenvelin.SBR2
{
    public class UiGameRecordingViewPause : UiBaseWithLetterBoxes
    {
        protected Game game;
        protected enum Action
        {
            Resume,
            Restart,
            Menu
        }

        public override UiStack GetUiStack()
        {
            return UiStack.GameOverlay;
        }

        protected void Awake()
        {
            game = Utils.FindObjectInAllLoadedScenes<Game>();
        }

        public override bool OnKeyDown(KeyCode key)
        {
            if (UtilsInput.BackPressed())
            {
                onAction(Action.Resume);
                return true;
            }

            return false;
        }

        public override bool OnPointerClick(GameObject target)
        {
            // Checked in the order Resume, Restart, Menu, so a name holding several keys takes the
            // first match. Unmatched targets return false.
            if (target.name.Contains("Resume"))
            {
                onAction(Action.Resume);
                return true;
            }

            if (target.name.Contains("Restart"))
            {
                onAction(Action.Restart);
                return true;
            }

            if (target.name.Contains("Menu"))
            {
                onAction(Action.Menu);
                return true;
            }
            return false;
        }

        protected void onAction(Action action)
        {
            switch (action)
            {
                case Action.Resume:
                    game.RecordingViewPlayUnpause();
                    break;
                case Action.Restart:
                    // Uses the same Game call as the restart key and Restart button of the playing
                    // overlay.
                    game.RecordingViewPlayRequestRestart();
                    break;
                case Action.Menu:
                    game.RecordingViewPlayRequestOpenMenu();
                    break;
                default:
                    Debug.LogError("Unknown Action in UiGameRestartChoice!");
                    break;
            }
        }
    }
}
