using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// One mechanic value row of an item: icon plus the localized value (optionally with the
    /// mechanic's name in front).
    /// </summary>
    public class UiItemValue : MonoBehaviour
    {
        public Image Icon;
        public TextMeshProUGUI ValueTf;

        public void SetData(float value, Mechanic mechanic, bool withName, Localize.Font font, Localize.Preset preset)
        {
            Icon.sprite = MechanicVisuals.GetItemIcon(mechanic);
            string text = Config.MechanicValueToLocalizedString(value, mechanic);
            if (withName)
            {
                text = Config.MechanicToLocalizedString(mechanic) + " " + text;
            }
            Localize.SetTextAndLocalizeFont(ValueTf, text, font, preset);
        }
    }
}
