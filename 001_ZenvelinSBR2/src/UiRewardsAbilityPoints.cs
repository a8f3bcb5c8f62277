/*
 * Fills an ability reward row from the gained data and, when it is given, from the ability's
 * current data.
 */
using TMPro;
using UnityEngine.UI;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Points gained for one ability, with its new total and level.
    /// </summary>
    public class UiRewardsAbilityPoints : UiRewardsBase
    {
        public Image Icon;
        public TextMeshProUGUI NameTf;
        public TextMeshProUGUI PointsTf;
        public TextMeshProUGUI TotalTf;

        public void Show(AbilityData gained, AbilityData current)
        {
            Icon.sprite = MechanicVisuals.GetAbilityIcon(gained.Mechanic);
            Localize.SetTextAndLocalizeFont(NameTf, Config.MechanicToLocalizedString(gained.Mechanic), Localize.Font.FontHeader, Localize.Preset.Shadow);
            Localize.SetTextAndLocalizeFont(PointsTf, "+" + UtilsGame.FormatNumber(gained.Points), Localize.Font.FontHeader, Localize.Preset.Shadow);

            // Without current data the total line is hidden and left untouched. Otherwise it shows
            // the current points, two spaces, the localized Level term and the level number.
            TotalTf.gameObject.SetActive(current != null);
            if (current != null)
            {
                Localize.SetTextAndLocalizeFont(TotalTf, UtilsGame.FormatNumber(current.Points) + "  " + Localize.Term("Level") + " " + current.Level, Localize.Font.FontText);
            }
        }
    }
}
