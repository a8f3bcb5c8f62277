/*
 * Shows the menu footer and passes a click on MetaMenuBtn to the delegate set by InitDelegates.
 * SetState stores the state and switches the footer's visibility and input with it.
 */
using System;
using Zenvelin.InputSystem;
using UnityEngine;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Menu footer with the button that opens the meta menu. Hidden while racing.
    /// </summary>
    public class UiFooter : UiBaseForMatrix<UiStack>
    {
        public enum State { Default, Hidden }

        public GameObject MetaMenuBtn;

        protected State state = State.Default;
        protected Action onOpenMetaMenu;

        public override UiStack GetUiStack()
        {
            return UiStack.Footer;
        }

        public void InitDelegates(Action onOpenMetaMenu)
        {
            this.onOpenMetaMenu = onOpenMetaMenu;
        }

        public State GetState()
        {
            return state;
        }

        public void SetState(State state)
        {
            this.state = state;
            // Only Hidden deactivates the footer; Default activates it and enables its input
            // again.
            SetActiveAndInput(state != State.Hidden);
        }

        public override bool OnPointerClick(GameObject target)
        {
            if (target == MetaMenuBtn)
            {
                // Without InitDelegates the click is still consumed but does nothing.
                onOpenMetaMenu?.Invoke();
                return true;
            }
            return false;
        }
    }
}
