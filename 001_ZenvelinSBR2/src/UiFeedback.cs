/*
 * Takes the player's feedback message and sends it to the server, then reports progress and
 * outcome in StatusTf. Clicks on SendBtn and CloseBtn, and the back key, arrive through
 * OnPointerClick and OnKeyDown. send prefixes the message with the player's id and save-game name,
 * keeps the returned request and hands onSendComplete to ServerAPI as the callback. On success,
 * that callback updates and persists the save game.
 */
using Zenvelin.Helpers;
using Zenvelin.InputSystem;
using Zenvelin.SBR2.server;
using TMPro;
using UnityEngine;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Feedback form from the meta menu: the typed message (and an optional e-mail address) goes
    /// to the server as a support request, tagged with the player's id. A successful send marks
    /// the feedback as given in the save game.
    /// </summary>
    public class UiFeedback : UiBaseForMatrix<UiStack>
    {
        public UserAnchorProvider UserAnchorProvider;
        public SaveGameProvider SaveGameProvider;

        public TMP_InputField EmailInput;
        public TMP_InputField MessageInput;
        public TextMeshProUGUI StatusTf;
        public GameObject SendBtn;
        public GameObject CloseBtn;

        /// <summary>
        /// Read only to check Finished; each accepted send replaces it.
        /// </summary>
        protected Request sendRequest;

        public override UiStack GetUiStack()
        {
            return UiStack.MenuOverlay;
        }

        public void OnEnable()
        {
            // Clears the status text left from an earlier opening, such as "FeedbackSent".
            StatusTf.text = "";
        }

        public override bool OnKeyDown(KeyCode key)
        {
            if (UtilsInput.BackPressed())
            {
                SetActiveAndInput(false);
                return true;
            }
            return false;
        }

        public override bool OnPointerClick(GameObject target)
        {
            if (target == CloseBtn)
            {
                SetActiveAndInput(false);
                return true;
            }
            if (target == SendBtn)
            {
                send();
                return true;
            }
            return false;
        }

        protected void send()
        {
            // One request at a time; an empty message is not sent.
            if (sendRequest != null && !sendRequest.Finished)
                return;
            // Whitespace-only text counts as empty too.
            if (string.IsNullOrWhiteSpace(MessageInput.text))
            {
                StatusTf.SetTermAndLocalizeFont("FeedbackEmpty", Localize.Font.FontText);
                return;
            }

            // With id "u1", name "P" and message "Hi", the text is "uid:u1|name:P|Hi"; the e-mail
            // goes as its own argument and may be empty.
            string text = "uid:" + UserAnchorProvider.UserAnchor.UniqueId + "|name:" + SaveGameProvider.SaveGame.Name + "|" + MessageInput.text;
            StatusTf.SetTermAndLocalizeFont("FeedbackSending", Localize.Font.FontText);
            sendRequest = ServerAPI.Instance.SendSupportRequest(EmailInput.text, text, onSendComplete);
        }

        protected void onSendComplete(Request request)
        {
            if (request.IsSuccess())
            {
                // The message is cleared only on success, so after a failure the same text can be
                // sent again.
                MessageInput.text = "";
                SaveGameProvider.SaveGame.AlphaFeedbackGiven = true;
                SaveGameProvider.Persist();
                StatusTf.SetTermAndLocalizeFont("FeedbackSent", Localize.Font.FontText);
            }
            else
            {
                // The localized failure term is followed by the request's own error message.
                StatusTf.SetTextAndLocalizeFont(Localize.Term("FeedbackFailed") + " " + request.GetErrorMessage(), Localize.Font.FontText);
            }
        }
    }
}
