/*
 * Keyboard tutorial for the booster. Two Trigger2D zones pause the game and show the
 * UiGameTutorialBoosterKeyboardBoost panel, the first with the tilt-backward key and the second
 * with the boost key. When the player responds, the panel calls OnResume. OnResume hides the
 * panel, starts a boost or schedules a tilt back according to flags set on entry, and unpauses.
 * Separately, UpdateTutorial shows the booster intro dialog once, on the first change into
 * WaitingToRace.
 */
using Zenvelin.Helpers;
using Zenvelin.InputSystem;
using UnityEngine;

namespace Zenvelin.SBR2
{
    public class TutorialBoosterInLevelKeyboard : TutorialInLevel, ITrigger2DReceiver
    {
        public SaveGameProvider SaveGameProvider;
        public UiGameTutorialBoosterKeyboardBoost UiGameTutorialBoosterKeyboard;

        public Trigger2D HighlightBoosterKeyTrigger1;
        public Trigger2D HighlightBoosterKeyTrigger2;

        /// <summary>
        /// msgShown guards the intro dialog, and each hint flag keeps its zone from showing its
        /// hint again.
        /// </summary>
        protected bool msgShown;
        protected bool stuntHintShown;
        protected bool boostHintShown;

        protected Game.GameState lastKnownGameState;

        /// <summary>
        /// boostAfterUi and rotateBackAfterUi are set on zone entry and read in OnResume to decide
        /// what to do once the pause ends.
        /// </summary>
        protected bool boostAfterUi;

        protected bool rotateBackAfterUi;

        public void OnCustomTriggerEnter2D(Trigger2D trigger, Collider2D other)
        {
            if(trigger == HighlightBoosterKeyTrigger1 && !stuntHintShown)
            {
                stuntHintShown = true;
                game.RequestPause(false);
                var key = UtilsGameInput.GetKeyForMechanic(Mechanic.TiltBackward, this.SaveGameProvider.SaveGame.Inventory);
                UiGameTutorialBoosterKeyboard.SetActiveAndInputWithData(true, false, key, false);
                boostAfterUi = false;

                rotateBackAfterUi = true;
            }
            else if(trigger == HighlightBoosterKeyTrigger2 && !boostHintShown)
            {
                // The boost hint is only marked as shown when fuel is above the limit. With too
                // little fuel, the second zone shows the hint again on the next entry.
                boostHintShown = isAboveFuelLimit();
                game.RequestPause(false);
                var key = UtilsGameInput.GetKeyForMechanic(Mechanic.Boost, this.SaveGameProvider.SaveGame.Inventory);
                UiGameTutorialBoosterKeyboard.SetActiveAndInputWithData(true, isAboveFuelLimit(), key, true);
                boostAfterUi = isAboveFuelLimit();
                rotateBackAfterUi = false;
            }
        }

        /// <summary>
        /// Only fuel strictly above 0.4 counts as enough; exactly 0.4 does not.
        /// </summary>
        protected bool isAboveFuelLimit()
        {
            return game.TutorialGetBoosterFuel() > 0.4f;
        }

        public void OnCustomTriggerStay2D(Trigger2D trigger, Collider2D other)
        {
            // Do nothing
        }

        public void OnCustomTriggerExit2D(Trigger2D trigger, Collider2D other)
        {
            // Do nothing
        }

        public void Awake()
        {
            // Starting from Nothing means a first observed state of WaitingToRace counts as a
            // change and shows the dialog.
            lastKnownGameState = Game.GameState.Nothing;
        }
        
        public override void ResetTutorial()
        {
            // do nothing
        }

        public override void UpdateTutorial(Game.GameState state)
        {
            base.UpdateTutorial(state);

            // handle intro dialog
            if(msgShown == false && lastKnownGameState != Game.GameState.WaitingToRace && game.StateMachine.IsState(Game.GameState.WaitingToRace))
            {
                msgShown = true;
                onShowBoosterIntroDialog();
            }

            lastKnownGameState = game.StateMachine.State;
        }

        protected async void onShowBoosterIntroDialog()
        {
            // The token is cancelled in finally, whether the dialog task completes or throws.
            var tokenSource = new System.Threading.CancellationTokenSource();
            var cancellationToken = tokenSource.Token;
            
            try
            {
                await Main.Instance.TutorialBoosterIntroDialog(cancellationToken);
            }
            finally
            {
                tokenSource.Cancel();
            }
        }

        public override void OnResume()
        {
            UiGameTutorialBoosterKeyboard.SetActiveAndInput(false);

            // Execute the delayed start of the booster after the pause is complete.
            if (boostAfterUi)
            {
                // Only set after the second zone's hint was shown with enough fuel.
                game.OnTutorialStartBoostAfterPause();
            }

            game.RequestUnpause(true);

            // Tilt back to avoid accidental wheelies.
            if (rotateBackAfterUi)
            {
                // The tilt back is scheduled only if the tilt-backward key is still held when the
                // panel is dismissed.
                if (Input.GetKey(UtilsGameInput.GetKeyForMechanic(Mechanic.TiltBackward, this.SaveGameProvider.SaveGame.Inventory)))
                {
                    game.OnTutorialExecuteDelayed(2, () =>
                    {
                        game.OnTutorialTiltBack();
                    });
                }
            }
        }
    }
}
