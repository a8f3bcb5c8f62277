using System.Threading;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenvelin.Helpers;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Asks for the player's name and returns it trimmed (may be empty; Main asks again then).
    /// </summary>
    public class DialogChooseName : DialogModal<string>
    {
        public TMP_InputField NameInputField;
        public Button ButtonConfirm;

        public static async Task<string> Spawn(CancellationToken ct)
        {
            return await DialogModal<string>.SpawnFromScene<DialogChooseName>(nameof(DialogChooseName), ct);
        }

        protected override async Task<string> show(CancellationToken ct)
        {
            NameInputField.text = "";
            using (var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct))
            {
                var ct2 = linkedCts.Token;
                await waitForFirst(UtilsAsync.PressButton(ct2, ButtonConfirm), waitForAnswer(ct2));
                linkedCts.Cancel();
            }
            return NameInputField.text == null ? "" : NameInputField.text.Trim();
        }

        public override bool OnKeyDown(KeyCode key)
        {
            // Return submits the typed name; Back is ignored since a name is required.
            if (key == KeyCode.Return || key == KeyCode.KeypadEnter)
            {
                setAnswer(NameInputField.text);
                return true;
            }
            return false;
        }
    }
}
