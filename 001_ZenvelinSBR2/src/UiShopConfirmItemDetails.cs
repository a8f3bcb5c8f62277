/*
 * MonoBehaviour with no logic of its own. It only holds Inspector-assigned references to an item
 * view, value rows, and name, description and quality text fields.
 */
using Zenvelin.Helpers;
using TMPro;
using UnityEngine;

namespace Zenvelin.SBR2
{
    public class UiShopConfirmItemDetails : MonoBehaviour
    {
        public UiItemValue[] Values;
        public TMPro.TextMeshProUGUI NameTf;
        public TMPro.TextMeshProUGUI DescriptionTf;
        public TMPro.TextMeshProUGUI QualityTf;
        public UiItem UiItem;
    }
}
