using Zenvelin.InputSystem;
using UnityEngine;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Base of the in-game overlays that frame the view with a black bar at the top and at the
    /// bottom while they are shown. Subclasses that override OnEnable/OnDisable call the base.
    /// </summary>
    public class UiBaseWithLetterBoxes : UiBaseForMatrix<UiStack>
    {
        public GameObject LetterBoxTop;
        public GameObject LetterBoxBottom;

        public virtual void OnEnable()
        {
            setLetterBoxesVisible(true);
        }

        public virtual void OnDisable()
        {
            setLetterBoxesVisible(false);
        }

        protected void setLetterBoxesVisible(bool visible)
        {
            // The bars may live outside this object (shared by several overlays), so they are
            // switched explicitly instead of following this object's active state.
            if (LetterBoxTop != null)
                LetterBoxTop.SetActive(visible);
            if (LetterBoxBottom != null)
                LetterBoxBottom.SetActive(visible);
        }
    }
}
