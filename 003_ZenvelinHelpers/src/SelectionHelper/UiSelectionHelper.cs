using UnityEngine;

namespace Zenvelin.Helpers.SelectionHelper
{
    /// <summary>
    /// Marks a UI (this object and its children) for the UiSelectionHelperRoot, so that the UI can
    /// ask whether it has the focus (e.g. to react to back only when no other UI is in front).
    /// </summary>
    public class UiSelectionHelper : MonoBehaviour
    {
        public bool HasFocus()
        {
            return isActiveAndEnabled && UiSelectionHelperRoot.Instance.GetFocusedHelper() == this;
        }

        protected void OnEnable()
        {
            UiSelectionHelperRoot.Instance.Register(this);
        }

        protected void OnDisable()
        {
            UiSelectionHelperRoot.Unregister(this);
        }
    }
}
