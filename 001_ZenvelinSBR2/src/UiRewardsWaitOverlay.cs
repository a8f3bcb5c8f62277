using UnityEngine;
using Zenvelin.InputSystem;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Shown while rewards are being consumed and saved: blocks the screens below and swallows
    /// every key and click.
    /// </summary>
    public class UiRewardsWaitOverlay : UiBaseForMatrix<UiStack>
    {
        public override UiStack GetUiStack()
        {
            return UiStack.MenuOverlay;
        }

        public override bool OnKeyDown(KeyCode key)
        {
            return true;
        }

        public override bool OnPointerClick(GameObject target)
        {
            return true;
        }
    }
}
