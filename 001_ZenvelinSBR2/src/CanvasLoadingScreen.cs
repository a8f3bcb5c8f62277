/*
 * Shows a loading or error overlay with a title and body text. Passing persistent turns it into an
 * error screen: the canvas is raised above the others, the text turns red and a quit button
 * appears. QuitGame opens a prefilled support mail with the user's name and id and the shown text,
 * then quits.
 */
using System;
using Zenvelin.Helpers;
using Zenvelin.InputSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Zenvelin.SBR2
{
    public class CanvasLoadingScreen : UiBaseForMatrix<UiStack>
    {
        public UserAnchorProvider UserAnchorProvider;

        public TMPro.TextMeshProUGUI Title;
        public TMPro.TextMeshProUGUI Text;
        public GameObject TextBg;
        public RectTransform TextScrollView;

        [NonSerialized] public bool IsShowingError;
        public GameObject ErrorQuitBtn;

        protected bool wasShownWithMatrix;

        public override UiStack GetUiStack()
        {
            return UiStack.Loading;
        }

        public void Show()
        {
            // Remembered so Hide takes the same path as Show, even if the input matrix appears or
            // disappears in between.
            wasShownWithMatrix = InputMatrixProvider.InputMatrix.HasMatrix();
            if (wasShownWithMatrix)
            {
                SetActiveAndInput(true);
            }
            else
            {
                SetActiveVisually(true);
            }
        }

        public void Hide()
        {
            if (wasShownWithMatrix)
            {
                SetActiveAndInput(false);
            }
            else
            {
                SetActiveVisually(false);
            }
        }

        public void SetTextTerm(string titleTerm, string textTerm = "", bool persistent = false)
        {
            // An empty textTerm is not passed to Localize, so the body stays empty.
            SetText(Localize.Term(titleTerm), textTerm.Length > 0 ? Localize.Term(textTerm) : "", persistent);
        }

        public void SetText(string title, string text = "", bool persistent = false)
        {
            bool error = persistent; // a persistent text is an error screen
            IsShowingError = error;
            if (error)
            {
                // A high sorting order puts the error canvas above other canvases; Unity allows
                // values up to 32767.
                GetComponent<Canvas>().sortingOrder = 32000;

                Title.text = finalizeText(title, error);
                Text.text = finalizeText(text, error);
                // The text background is shown only when the body has non-whitespace content.
                TextBg.SetActive(text.Trim().Length > 0);
                ErrorQuitBtn.SetActive(true);
            }
            else
            {
                Title.text = finalizeText(title, error);
                Text.text = finalizeText(text, error);
                TextBg.SetActive(text.Trim().Length > 0);
                ErrorQuitBtn.SetActive(false);
            }
        }

        public void QuitGame()
        {
            // The body ends with the user name and id, or null when no user anchor is available,
            // followed by the shown text with its red colour tags.
            string escapedTitle = escapeURL("Airborne Motocross Error");
            string escapedText;
            if (UserAnchorProvider != null && UserAnchorProvider.UserAnchor != null)
            {
                escapedText = escapeURL("Please let me know what happened (just type it below):\n\n\n" +
                    "\n---------------------------" +
                    "\nname:" + UserAnchorProvider.UserAnchor.name + ",uid:" + UserAnchorProvider.UserAnchor.UniqueId + "|" + Text.text);
            }
            else
            {
                escapedText = escapeURL("Please let me know what happened (just type it below):\n\n\n" +
                    "\n---------------------------" +
                    "\nnull|" + Text.text);
            }

            Application.OpenURL("mailto:support@studio.example?subject="+escapedTitle+"&body="+escapedText);

            // Quits right after the mail link is handed to the system.
            Utils.Quit();
        }

        /// <summary>
        /// EscapeURL turns spaces into + and a literal + into %2B, so this replacement touches only
        /// spaces, which then arrive as %20 in the mail fields.
        /// </summary>
        protected string escapeURL(string url)
        {
           return UnityWebRequest.EscapeURL(url).Replace("+", "%20");
        }

        /// <summary>
        /// Wraps error text in a TextMeshPro rich-text red colour tag; non-error text passes
        /// through unchanged.
        /// </summary>
        public string finalizeText(string text, bool error)
        {
            IsShowingError = error;
            if (error)
            {
                return "<color=#ff0000>" + text + "</color>";
            }
            else
            {
                return text;
            }
        }
    }
}
