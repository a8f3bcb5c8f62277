using Zenvelin.InputSystem;
using UnityEngine;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Server debug panel, opened from the main debug panel; its back button closes it and shows
    /// the main debug panel again.
    /// </summary>
    public class UiDebugServerCtn : UiBaseForMatrix<UiStack>
    {
        public GameObject MainDebugCtn;

        public override UiStack GetUiStack()
        {
            return UiStack.Debug;
        }

        public override bool OnPointerClick(GameObject target)
        {
            if (!target.transform.IsChildOf(transform))
                return false;

            if (target.name.Contains("Btn Server Back"))
            {
                SetActiveAndInput(false);
                MainDebugCtn.SetActive(true);
                return true;
            }

            return false;
        }
    }
}
