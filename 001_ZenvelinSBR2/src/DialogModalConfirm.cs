using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Zenvelin.Helpers;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Dialog with a single confirm button: the button or the confirm key (while the button is
    /// shown) answer true, Back dismisses it with false.
    /// </summary>
    public class DialogModalConfirm : DialogModal<bool>
    {
        public Button ButtonConfirm;

        protected override async Task<bool> show(CancellationToken ct)
        {
            using (var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct))
            {
                var ct2 = linkedCts.Token;
                var confirmButtonTask = UtilsAsync.PressButton(ct2, ButtonConfirm);
                var answerTask = waitForAnswer(ct2);

                var finishedTask = await waitForFirst(confirmButtonTask, answerTask);
                linkedCts.Cancel();

                return finishedTask == confirmButtonTask || answer;
            }
        }

        public override bool OnKeyDown(KeyCode key)
        {
            if (UtilsInput.ConfirmPressed() && ButtonConfirm.gameObject.activeInHierarchy)
            {
                setAnswer(true);
                return true;
            }
            if (UtilsInput.BackPressed())
            {
                setAnswer(false);
                return true;
            }
            return false;
        }
    }
}
