/*
 * Shows the pause overlay. Back or the resume button unpauses, two buttons restart from the
 * beginning or from a checkpoint, and a settings button opens the main menu. Unlike the crash
 * overlay, onAction here calls Game without hiding the overlay first.
 */
using Zenvelin.Helpers;
using UnityEngine;

namespace Zenvelin.SBR2
{
    public class UiGamePause : UiBaseWithLetterBoxes
    {
        protected Game game;
        protected enum Action
        {
            ResumeRace,
            StartFromBeginning,
            StartFromCheckpoint,
            OpenMenu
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
                // Back resumes the race rather than leaving to the menu.
                onAction(Action.ResumeRace);
                return true;
            }

            return false;
        }

        public override bool OnPointerClick(GameObject target)
        {
            // Substring matches are tested in this order, so a name holding several keys goes to
            // the first match. Unmatched targets return false.
            if (target.name.Contains("StartFromBeginning"))
            {
                onAction(Action.StartFromBeginning);
                return true;
            }

            if (target.name.Contains("StartFromCheckpoint"))
            {
                onAction(Action.StartFromCheckpoint);
                return true;
            }

            if (target.name.Contains("ResumeRace"))
            {
                onAction(Action.ResumeRace);
                return true;
            }

            if (target.name.Contains("OpenSettings"))
            {
                onAction(Action.OpenMenu);
                return true;
            }
            return false;
        }

        protected void onAction(Action action)
        {
            switch (action)
            {
                case Action.StartFromBeginning:
                    game.RequestRestart(false);
                    break;
                case Action.StartFromCheckpoint:
                    game.RequestRestart(true);
                    break;
                case Action.ResumeRace:
                    game.RequestUnpause(false);
                    break;
                case Action.OpenMenu:
                    // The menu request carries GameState.Pause and a true backToPause, where the
                    // crash overlay passes Crashed and null.
                    bool backToPause = true;
                    game.RequestMenu(UiMainMenuTabBar.TabId.LastOpened, true, Game.GameState.Pause, backToPause);
                    break;
                default:
                    Debug.LogError("Unknown Action in UiGameRestartChoice!");
                    break;
            }
        }

    }
}
