using UnityEngine;
using UnityEngine.UI;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Item icon on a background tinted by the item quality.
    /// </summary>
    public class UiItem : MonoBehaviour
    {
        public Image Icon;
        public Image Bg;

        public void SetData(Item item)
        {
            SetData(item.Mechanic, item.ItemQuality);
        }

        public void SetData(Mechanic mechanic, ItemQuality itemQuality)
        {
            Icon.sprite = MechanicVisuals.GetItemIcon(mechanic);
            Bg.color = MechanicVisuals.GetItemBgColor(itemQuality);
        }
    }
}
