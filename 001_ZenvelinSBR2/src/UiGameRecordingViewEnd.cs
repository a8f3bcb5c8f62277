/*
 * Shows the overlay at the end of a recording view, offering a restart or the main menu. Confirm
 * opens the menu. Clicks are matched by name substring, Restart before Menu, and both actions go
 * straight to Game's recording-view end requests without hiding this overlay here.
 */
using Zenvelin.InputSystem;
using UnityEngine;

namespace Zenvelin.SBR2
{
    public class UiGameRecordingViewEnd : UiBaseWithLetterBoxes
    {
        protected Game game;
        protected enum Action
        {
            Restart,
            Menu
        }

        public override UiStack GetUiStack()
        {
            return UiStack.GameOverlay;
        }

        protected void Awake()
        {
            game = Zenvelin.Helpers.Utils.FindObjectInAllLoadedScenes<Game>();
        }

        public override bool OnKeyDown(KeyCode key)
        {
            // Only confirm is handled; back and other keys return false.
            if (Zenvelin.Helpers.UtilsInput.ConfirmPressed())
            {
                onAction(Action.Menu);
                return true;
            }

            return false;
        }

        public override bool OnPointerClick(GameObject target)
        {
            // A name containing both Restart and Menu is treated as Restart.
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
                case Action.Restart:
                    game.RecordingViewEndRequestRestart();
                    break;
                case Action.Menu:
                    game.RecordingViewEndRequestOpenMenu();
                    break;
                default:
                    Debug.LogError("Unknown Action in " + name + "!");
                    break;
            }
        }
    }
}
