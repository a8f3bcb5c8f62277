/*
 * Shows one resource reward. The icon is picked from both the resource and the amount, and the
 * text holds the localized name with the amount.
 */
using TMPro;
using UnityEngine.UI;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// One resource reward: icon and amount with name.
    /// </summary>
    public class UiRewardsResource : UiRewardsBase
    {
        public Image Icon;
        public TextMeshProUGUI AmountTf;

        public void Show(Resource resource, int amount)
        {
            Icon.sprite = MechanicVisuals.GetResourceIcon(resource, amount);
            Localize.SetTextAndLocalizeFont(AmountTf, Config.ResourceAndAmountToLocalizedStringWithName(resource, amount), Localize.Font.FontHeader, Localize.Preset.Shadow);
        }
    }
}
