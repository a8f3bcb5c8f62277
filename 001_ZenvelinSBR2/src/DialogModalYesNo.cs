using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Zenvelin.Helpers;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Yes/no dialog: Yes answers true; No and Back answer false. Subclasses that override
    /// OnKeyDown without calling the base keep Back from closing the dialog.
    /// </summary>
    public class DialogModalYesNo : DialogModal<bool>
    {
        public Button ButtonYes;
        public Button ButtonNo;

        protected override async Task<bool> show(CancellationToken ct)
        {
            // The linked source stops the pending waits once one of them finished.
            using (var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct))
            {
                var ct2 = linkedCts.Token;
                var yesButtonTask = UtilsAsync.PressButton(ct2, ButtonYes);
                var noButtonTask = UtilsAsync.PressButton(ct2, ButtonNo);
                var answerTask = waitForAnswer(ct2);

                var finishedTask = await waitForFirst(yesButtonTask, noButtonTask, answerTask);
                linkedCts.Cancel();

                if (finishedTask == answerTask)
                {
                    return answer;
                }
                return finishedTask == yesButtonTask;
            }
        }

        public override bool OnKeyDown(KeyCode key)
        {
            if (UtilsInput.BackPressed())
            {
                setAnswer(false);
                return true;
            }
            return false;
        }
    }
}
