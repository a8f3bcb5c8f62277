using TMPro;
using UnityEngine;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// The closed chest (or gift) before its content is shown; opening it continues.
    /// </summary>
    public class UiRewardsChest : UiRewardsBase
    {
        public GameObject ChestCtn;
        public GameObject GiftCtn;
        public TextMeshProUGUI TitleTf;
        public TextMeshProUGUI KeysTf;

        public void Show(RewardBundle reward, Rewards.PresentAs presentAs)
        {
            bool isGift = presentAs == Rewards.PresentAs.Gift;
            ChestCtn.SetActive(!isGift);
            GiftCtn.SetActive(isGift);
            Localize.SetTermAndLocalizeFont(TitleTf, isGift ? "RewardGift" : "RewardChest", Localize.Font.FontHeader, Localize.Preset.Shadow);

            // The keys the chest cost (already paid when this is shown).
            KeysTf.gameObject.SetActive(!isGift && reward.RequiredKeys > 0);
            Localize.SetTextAndLocalizeFont(KeysTf, Config.ResourceAndAmountToStringWithIcon(Resource.Key, reward.RequiredKeys), Localize.Font.FontText);
        }
    }
}
