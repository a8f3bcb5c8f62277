/*
 * Shows a batch of map rewards under one icon, with a title giving the map count and the map names
 * one per line.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// All new maps on one screen: their number and one line per map.
    /// </summary>
    public class UiRewardsMaps : UiRewardsBase
    {
        public UiItem UiItem;
        public TextMeshProUGUI TitleTf;
        public TextMeshProUGUI MapsTf;

        public void Show(List<Item> maps)
        {
            if (maps.Count > 0)
            {
                // The icon takes the highest quality among the maps. With an empty list it keeps
                // whatever it showed before.
                UiItem.SetData(Mechanic.Map, maps.Max(m => m.ItemQuality));
            }
            Localize.SetTextAndLocalizeFont(TitleTf, Config.MechanicAndAmountToStringWithName(Mechanic.Map, maps.Count), Localize.Font.FontHeader, Localize.Preset.Shadow);
            Localize.SetTextAndLocalizeFont(MapsTf, string.Join("\n", maps.Select(m => m.GetName())), Localize.Font.FontText);
        }
    }
}
