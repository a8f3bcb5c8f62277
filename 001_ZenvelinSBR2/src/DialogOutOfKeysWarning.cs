/*
 * Asks whether to go on into the race and whether this warning should appear again, and returns
 * both answers together in one Result. show clears the checkbox, then waits for whichever comes
 * first: Yes, No, or a Back key press. Only Yes counts as proceeding. OnPointerClick toggles the
 * checkbox while the dialog is open, and the checkbox is read only after the wait, so ShowAgain
 * reflects its final state however the dialog ended.
 */
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Zenvelin.Helpers;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Warns before a race that can drop items while the player holds no key. Yes proceeds,
    /// No/Back cancels; the checkbox decides whether the warning shows again.
    /// </summary>
    public class DialogOutOfKeysWarning : DialogModal<DialogOutOfKeysWarning.Result>
    {
        public class Result
        {
            public bool Proceed;
            public bool ShowAgain;
        }

        public Button ButtonYes;
        public Button ButtonNo;
        public Button DoNotShowAgainBtn;
        public UiCheckbox DoNotShowAgainCbx;

        public static async Task<Result> Spawn(CancellationToken ct)
        {
            return await DialogModal<Result>.SpawnFromScene<DialogOutOfKeysWarning>(nameof(DialogOutOfKeysWarning), ct);
        }

        protected override async Task<Result> show(CancellationToken ct)
        {
            // The checkbox starts unchecked on every showing, so ShowAgain is true unless the
            // player ticks the box.
            DoNotShowAgainCbx.Checked = false;
            bool proceed;
            using (var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct))
            {
                var ct2 = linkedCts.Token;
                var yesButtonTask = UtilsAsync.PressButton(ct2, ButtonYes);
                var noButtonTask = UtilsAsync.PressButton(ct2, ButtonNo);
                var finishedTask = await waitForFirst(yesButtonTask, noButtonTask, waitForAnswer(ct2));
                linkedCts.Cancel();
                // Both No and Back (the answer task) leave proceed false.
                proceed = finishedTask == yesButtonTask;
            }
            // The checkbox reads "do not show again", so its value is inverted: checked gives
            // ShowAgain false.
            return new Result { Proceed = proceed, ShowAgain = !DoNotShowAgainCbx.Checked };
        }

        public override bool OnKeyDown(KeyCode key)
        {
            if (UtilsInput.BackPressed())
            {
                // The null answer is never returned. Setting it only ends waitForAnswer, and show
                // builds its own Result.
                setAnswer(null);
                return true;
            }
            return false;
        }

        public override bool OnPointerClick(GameObject target)
        {
            if (target == DoNotShowAgainBtn.gameObject)
            {
                DoNotShowAgainCbx.Checked = !DoNotShowAgainCbx.Checked;
                return true;
            }
            return false;
        }
    }
}
