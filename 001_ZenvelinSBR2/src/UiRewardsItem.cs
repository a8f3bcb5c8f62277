/*
 * Fills an item reward screen from one Item, with the quality label tinted in that quality's
 * foreground color.
 */
using TMPro;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// One new item: icon, name, quality and description.
    /// </summary>
    public class UiRewardsItem : UiRewardsBase
    {
        public UiItem UiItem;
        public TextMeshProUGUI NameTf;
        public TextMeshProUGUI QualityTf;
        public TextMeshProUGUI DescriptionTf;

        public void Show(Item item)
        {
            // The shared item widget draws the item's icon.
            UiItem.SetData(item);
            Localize.SetTextAndLocalizeFont(NameTf, item.GetName(), Localize.Font.FontHeader, Localize.Preset.Shadow);
            Localize.SetTextAndLocalizeFont(QualityTf, Config.ItemQualityToLocalizedString(item.ItemQuality), Localize.Font.FontHeader);
            QualityTf.color = MechanicVisuals.GetItemFgColor(item.ItemQuality);

            // A mechanic without a description (null) hides the description field instead of
            // showing empty text.
            var description = Config.MechanicToLocalizedDescription(item.Mechanic);
            DescriptionTf.gameObject.SetActive(description != null);
            if (description != null)
            {
                Localize.SetTextAndLocalizeFont(DescriptionTf, description, Localize.Font.FontText);
            }
        }
    }
}
