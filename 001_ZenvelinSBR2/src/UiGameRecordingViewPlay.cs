/*
 * Handles input while a recording view plays. Back or a Pause button pauses, and the checkpoint
 * restart key or a Restart button restarts. Both actions go straight to Game's recording-view play
 * calls.
 */
using Zenvelin.Helpers;
using Zenvelin.InputSystem;
using UnityEngine;

namespace Zenvelin.SBR2
{
    public class UiGameRecordingViewPlay : Zenvelin.InputSystem.UiBaseForMatrix<UiStack>
    {
        protected Game game;
        protected enum Action
        {
            Pause,
            Restart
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
            // Back wins over the restart key when both hold in the same call.
            if (UtilsInput.BackPressed())
            {
                onAction(Action.Pause);
                return true;
            }

            // The same key constant the race HUD uses for its checkpoint restart.
            if (key == Game.KeyRestartFromCheckpoint)
            {
                onAction(Action.Restart);
                return true;
            }

            return false;
        }

        public override bool OnPointerClick(GameObject target)
        {
            // Pause is tested before Restart, so a name containing both pauses.
            if (target.name.Contains("Pause"))
            {
                onAction(Action.Pause);
                return true;
            }
            if (target.name.Contains("Restart"))
            {
                onAction(Action.Restart);
                return true;
            }
            return false;
        }

        protected void onAction(Action action)
        {
            switch (action)
            {
                case Action.Pause:
                    game.RecordingViewPlayPause();
                    break;
                case Action.Restart:
                    game.RecordingViewPlayRequestRestart();
                    break;
                default:
                    Debug.LogError("Unknown Action in " + name + "!");
                    break;
            }
        }
    }
}
