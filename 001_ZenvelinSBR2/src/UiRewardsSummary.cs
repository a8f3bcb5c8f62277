/*
 * Fills a summary reward screen in one of two modes and records whether the player chose to double
 * the reward. ShowItemsResourcesAndXp sets every section from the reward, XP and daily chest data.
 * ShowAbilities reuses the items field for ability lines and hides everything else. Both go
 * through setTextOrHide, so a section with no text is hidden rather than shown empty.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Summary of a reward: items, resources, player level/XP and the daily chest progress, or
    /// the abilities gained. DoubleBtn (shown only if an ad can double the reward) sets Double
    /// and Finished; Rewards then plays the ad.
    /// </summary>
    public class UiRewardsSummary : UiRewardsBase
    {
        /// <summary>
        /// Read by the reward flow after Finished; only the double button sets it.
        /// </summary>
        [NonSerialized] public bool Double;

        public TextMeshProUGUI TitleTf;
        public TextMeshProUGUI TextTf;
        public TextMeshProUGUI ItemsTf;
        public TextMeshProUGUI ResourcesTf;
        public GameObject XpCtn;
        public TextMeshProUGUI XpTf;
        public Image XpProgress;
        public GameObject DailyRewardCtn;
        public TextMeshProUGUI DailyRewardTf;
        public Image DailyRewardProgress;
        public Button DoubleBtn;

        public void ShowItemsResourcesAndXp(RewardBundle reward, RepeatingReward dailyReward, int xpGained, int xpTotal, string title, string text, bool allowButton)
        {
            setTitleAndText(title, text);

            var items = reward.HasItems() ? reward.Items.Items.Select(i => i.GetName()) : Enumerable.Empty<string>();
            setTextOrHide(ItemsTf, string.Join("\n", items));
            setTextOrHide(ResourcesTf, reward.HasResources() ? reward.Resources.ToStringWithIcons("  ") : "");

            // XP line: a plus sign with the formatted gain, two spaces, the PlayerLevel term and
            // the level derived from xpTotal. The bar fills with the progress within that level.
            XpCtn.SetActive(xpGained > 0);
            Localize.SetTextAndLocalizeFont(XpTf, "+" + UtilsGame.FormatNumber(xpGained) + "  " + Localize.Term("PlayerLevel") + " " + Config.GetPlayerLevelForXp(xpTotal), Localize.Font.FontText);
            XpProgress.fillAmount = Config.GetPlayerLevelProgressForXp(xpTotal);

            DailyRewardCtn.SetActive(dailyReward != null);
            if (dailyReward != null)
            {
                // For example, it reads the DailyChest term followed by 3 / 5 when Progress is 3
                // and ProgressGoal is 5.
                Localize.SetTextAndLocalizeFont(DailyRewardTf, Localize.Term("DailyChest") + " " + dailyReward.Progress + " / " + dailyReward.ProgressGoal, Localize.Font.FontText);
                DailyRewardProgress.fillAmount = dailyReward.ProgressRatio;
            }

            DoubleBtn.gameObject.SetActive(allowButton);
        }

        public void ShowAbilities(RewardBundle reward)
        {
            setTitleAndText(Localize.Term("Abilities"), null);
            var lines = reward.Abilities.Mechanics.Select(kv => Config.MechanicToLocalizedString(kv.Key) + " +" + kv.Value);
            // Ability lines go into ItemsTf, each formatted as the name plus the points.
            setTextOrHide(ItemsTf, string.Join("\n", lines));
            setTextOrHide(ResourcesTf, "");
            XpCtn.SetActive(false);
            DailyRewardCtn.SetActive(false);
            DoubleBtn.gameObject.SetActive(false);
        }

        protected void setTitleAndText(string title, string text)
        {
            // A null title falls back to the Rewards term. A null or empty text hides TextTf.
            Localize.SetTextAndLocalizeFont(TitleTf, title ?? Localize.Term("Rewards"), Localize.Font.FontHeader, Localize.Preset.Shadow);
            setTextOrHide(TextTf, text);
        }

        protected void setTextOrHide(TextMeshProUGUI tf, string text)
        {
            // Null is written as an empty string, so a hidden field holds no leftover text.
            tf.gameObject.SetActive(!string.IsNullOrEmpty(text));
            Localize.SetTextAndLocalizeFont(tf, text ?? "", Localize.Font.FontText);
        }

        public override bool OnPointerClick(GameObject target)
        {
            if (target == DoubleBtn.gameObject)
            {
                // Double is set before onContinue, so it is already true when Finished is
                // observed.
                Double = true;
                onContinue();
                return true;
            }
            return base.OnPointerClick(target);
        }
    }
}
