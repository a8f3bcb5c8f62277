/*
 * Passes the mechanic and amount to the shared consumable widget for the icon, and writes the
 * name-with-amount text beside it.
 */
using TMPro;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// One consumable reward: icon, amount and name.
    /// </summary>
    public class UiRewardsConsumeable : UiRewardsBase
    {
        public UiConsumeable UiConsumeable;
        public TextMeshProUGUI NameTf;

        public void Show(Mechanic mechanic, int amount)
        {
            UiConsumeable.SetData(mechanic, amount);
            Localize.SetTextAndLocalizeFont(NameTf, Config.MechanicAndAmountToStringWithName(mechanic, amount), Localize.Font.FontHeader, Localize.Preset.Shadow);
        }
    }
}
