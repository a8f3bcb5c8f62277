/*
 * Shows the recording view's waiting overlay. Back, confirm or a Resume button all lead to the
 * single call Game.RecordingViewWaitRequestResume.
 */
using Zenvelin.Helpers;
using UnityEngine;

namespace Zenvelin.SBR2
{
    public class UiGameRecordingViewWait : UiBaseWithLetterBoxes
    {
        protected Game game;
        protected enum Action
        {
            StartView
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
            // Back and confirm are treated alike; either key sends the one StartView action.
            if (UtilsInput.BackPressed() || UtilsInput.ConfirmPressed())
            {
                onAction(Action.StartView);
                return true;
            }

            return false;
        }

        public override bool OnPointerClick(GameObject target)
        {
            // Only names containing Resume are handled; any other target returns false.
            if (target.name.Contains("Resume"))
            {
                onAction(Action.StartView);
                return true;
            }

            return false;
        }

        protected void onAction(Action action)
        {
            switch (action)
            {
                case Action.StartView:
                    game.RecordingViewWaitRequestResume();
                    break;
                default:
                    Debug.LogError("Unknown Action in " + name + "!");
                    break;
            }
        }
    }
}
