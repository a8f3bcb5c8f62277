using TMPro;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Optional extra screen a caller of Rewards.ShowGenericRewards passes in; shown before the
    /// reward sequence ends. Show activates it itself, Rewards hides it once Finished.
    /// </summary>
    public class UiRewardsExtra : UiRewardsBase
    {
        public TextMeshProUGUI RewardTf;

        public void Show(RewardBundle reward)
        {
            Finished = false;
            Localize.SetTextAndLocalizeFont(RewardTf, reward.HasResources() ? reward.Resources.ToStringWithIcons("  ") : "", Localize.Font.FontText);
            SetActiveAndInput(true);
        }
    }
}
