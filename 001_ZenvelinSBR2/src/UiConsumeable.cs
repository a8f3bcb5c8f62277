/*
 * Fills one consumable row with the mechanic's icon and its amount.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// A consumable: its icon and the amount.
    /// </summary>
    public class UiConsumeable : MonoBehaviour
    {
        public Image Icon;
        public TextMeshProUGUI AmountTf;

        public void SetData(Mechanic mechanic, int amount)
        {
            Icon.sprite = MechanicVisuals.GetConsumeableIcon(mechanic);
            // The amount is shown behind an "x", so 5 shows as "x5" after FormatNumber.
            Localize.SetTextAndLocalizeFont(AmountTf, "x" + UtilsGame.FormatNumber(amount), Localize.Font.FontHeader, Localize.Preset.Shadow);
        }
    }
}
