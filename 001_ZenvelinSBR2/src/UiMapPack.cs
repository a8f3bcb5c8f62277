using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// A map pack: the map icon tinted by quality and the number of maps.
    /// </summary>
    public class UiMapPack : MonoBehaviour
    {
        public Image Icon;
        public Image Bg;
        public TextMeshProUGUI AmountTf;

        public void SetData(Config.MapPackConfig mapPackConfig)
        {
            Icon.sprite = MechanicVisuals.GetItemIcon(Mechanic.Map);
            Bg.color = MechanicVisuals.GetItemBgColor(mapPackConfig.ItemQuality);
            Localize.SetTextAndLocalizeFont(AmountTf, "x" + UtilsGame.FormatNumber(mapPackConfig.Maps), Localize.Font.FontHeader, Localize.Preset.Shadow);
        }
    }
}
