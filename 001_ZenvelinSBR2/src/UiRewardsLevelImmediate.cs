using TMPro;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// The resources granted right at the end of a level (before the chest).
    /// </summary>
    public class UiRewardsLevelImmediate : UiRewardsBase
    {
        public TextMeshProUGUI TitleTf;
        public TextMeshProUGUI ResourcesTf;

        public void Show(ResourceBundle resources)
        {
            Localize.SetTermAndLocalizeFont(TitleTf, "RewardLevel", Localize.Font.FontHeader, Localize.Preset.Shadow);
            Localize.SetTextAndLocalizeFont(ResourcesTf, resources.ToStringWithIcons("  "), Localize.Font.FontHeader, Localize.Preset.Shadow);
        }
    }
}
