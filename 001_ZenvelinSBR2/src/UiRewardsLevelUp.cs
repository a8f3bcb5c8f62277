/*
 * Shows the player level reached at a given XP total and lists the ability points from the reward,
 * one per line.
 */
using System.Linq;
using TMPro;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// The player reached a new level: shows the level and the ability points it granted.
    /// </summary>
    public class UiRewardsLevelUp : UiRewardsBase
    {
        public TextMeshProUGUI TitleTf;
        public TextMeshProUGUI LevelTf;
        public TextMeshProUGUI AbilitiesTf;

        public void Show(RewardBundle reward, bool leveledUp, int xpGained, int xpTotal)
        {
            // The title term depends on leveledUp. The level shown is derived from xpTotal, not
            // from the gain.
            Localize.SetTermAndLocalizeFont(TitleTf, leveledUp ? "LevelUp" : "PlayerLevel", Localize.Font.FontHeader, Localize.Preset.Shadow);
            Localize.SetTextAndLocalizeFont(LevelTf, UtilsGame.FormatNumber(Config.GetPlayerLevelForXp(xpTotal)), Localize.Font.FontHeader, Localize.Preset.Shadow);

            var lines = reward.HasAbilities() ? reward.Abilities.Mechanics.Select(kv => Config.MechanicToLocalizedString(kv.Key) + " +" + kv.Value) : Enumerable.Empty<string>();
            string text = string.Join("\n", lines);
            // Each line is the ability name, a space, a plus sign and its points. With no
            // abilities the text is empty and the field is hidden.
            AbilitiesTf.gameObject.SetActive(text.Length > 0);
            Localize.SetTextAndLocalizeFont(AbilitiesTf, text, Localize.Font.FontText);
        }
    }
}
