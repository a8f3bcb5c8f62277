using UnityEngine;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// A tooltip bubble; its owner positions, scales and shows or hides it.
    /// </summary>
    public class UiTooltip : MonoBehaviour
    {
    }
}
