using UnityEngine;

namespace Zenvelin.SBR2
{
    public class UiLegalTextParagraph : MonoBehaviour
    {
        public TMPro.TextMeshProUGUI TextTf;
        public TMPro.TextMeshProUGUI ShortTextTf;

        /// <summary>
        /// Without a short text the main text takes the full 1100 width and loses its left margin,
        /// so nothing is reserved for a heading column.
        /// </summary>
        public void SetData(string text, string shortText = null)
        {
            TextTf.text = text;

            if (string.IsNullOrEmpty(shortText))
            {
                TextTf.transform.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 1100);
                ShortTextTf.text = "";

                // disable left padding
                var textMargin = TextTf.margin;
                // In a TMP margin, x is the left side; only it is cleared, and later calls with a
                // short text do not put it back.
                textMargin.x = 0;
                TextTf.margin = textMargin;
            }
            else
            {
                ShortTextTf.text = shortText;
            }
        }
    }
}
