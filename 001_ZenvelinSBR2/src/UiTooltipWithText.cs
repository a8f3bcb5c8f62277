using TMPro;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// A tooltip bubble holding a text.
    /// </summary>
    public class UiTooltipWithText : UiTooltip
    {
        public TextMeshProUGUI Text;

        public void SetData(string text)
        {
            Localize.SetTextAndLocalizeFont(Text, text, Localize.Font.FontText);
        }
    }
}
