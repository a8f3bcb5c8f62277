using UnityEngine;
using UnityEngine.UI;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// The icon of a mechanic (e.g. the one slotted in an action button).
    /// </summary>
    public class UiMechanicIcon : MonoBehaviour
    {
        public Image Icon;
    }
}
