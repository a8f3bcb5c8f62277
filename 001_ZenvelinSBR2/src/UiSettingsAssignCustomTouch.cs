/*
 * Lets the player place seven touch controls by dragging and stores where each one ends up. Show
 * loads the saved layout into the seven UiDragable widgets. A click handled by OnPointerClick
 * either copies the widget data back into the save game or restores the save game's default touch
 * layout. Either way the overlay persists and closes. The onComplete callback stored by Show is
 * called last, so the caller can react to the new layout.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenvelin.InputSystem;
using Zenvelin.Helpers;
using TMPro;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Modal overlay where the player drags the seven touch controls into place; Show opens it and
    /// the Confirm button saves the layout, the Reset button the default one, and both close it.
    /// </summary>
    public class UiSettingsAssignCustomTouch : UiBaseForMatrix<UiStack>
    {
        public SaveGameProvider SaveGameProvider;

        public UiDragable SpeedLeft;
        public UiDragable SpeedRight;
        public UiDragable TiltLeft;
        public UiDragable TiltRight;
        public UiDragable Action0;
        public UiDragable Action1;
        public UiDragable Action2;

        /// <summary>
        /// Set on every Show and called after the overlay closes; Show must run before Confirm or
        /// Reset can be clicked, because the callback is invoked without a check.
        /// </summary>
        protected System.Action onComplete;

        public override UiStack GetUiStack()
        {
            return UiStack.Modal;
        }

        public void Show(System.Action onComplete)
        {
            this.SetActiveAndInput(true);
            this.onComplete = onComplete;

            // The saved layout is applied only when TouchSpeedLeft is a non-zero vector. A zero
            // vector counts as "nothing saved", and then all seven widgets keep whatever placement
            // they already have, not just SpeedLeft.
            if(this.SaveGameProvider.SaveGame.TouchSpeedLeft.sqrMagnitude > 0)
            {
                this.SpeedLeft.SetRectData(this.SaveGameProvider.SaveGame.TouchSpeedLeft);
                this.SpeedRight.SetRectData(this.SaveGameProvider.SaveGame.TouchSpeedRight);
                this.TiltLeft.SetRectData(this.SaveGameProvider.SaveGame.TouchTiltLeft);
                this.TiltRight.SetRectData(this.SaveGameProvider.SaveGame.TouchTiltRight);
                this.Action0.SetRectData(this.SaveGameProvider.SaveGame.TouchAction0);
                this.Action1.SetRectData(this.SaveGameProvider.SaveGame.TouchAction1);
                this.Action2.SetRectData(this.SaveGameProvider.SaveGame.TouchAction2);
            }
            
        }

        /// <summary>
        /// Buttons are matched by a substring of their GameObject name and only when they sit under
        /// this overlay. It returns true only for Confirm or Reset; any other click gives false.
        /// </summary>
        public override bool OnPointerClick(GameObject target)
        {
            if (target.transform.IsChildOf(this.transform))
            {
                if (target.name.Contains("Confirm"))
                {
                    this.SaveGameProvider.SaveGame.TouchSpeedLeft = this.SpeedLeft.GetRectData();
                    this.SaveGameProvider.SaveGame.TouchSpeedRight = this.SpeedRight.GetRectData();
                    this.SaveGameProvider.SaveGame.TouchTiltLeft = this.TiltLeft.GetRectData();
                    this.SaveGameProvider.SaveGame.TouchTiltRight = this.TiltRight.GetRectData();
                    this.SaveGameProvider.SaveGame.TouchAction0 = this.Action0.GetRectData();
                    this.SaveGameProvider.SaveGame.TouchAction1 = this.Action1.GetRectData();
                    this.SaveGameProvider.SaveGame.TouchAction2 = this.Action2.GetRectData();
                    // Persist runs after all seven fields are written, so the stored layout is
                    // never half updated.
                    this.SaveGameProvider.Persist();

                    this.SetActiveAndInput(false);
                    this.onComplete();
                    return true;
                }

                // Reset changes only the save game, not the widgets on screen; the next Show
                // reloads them from the restored data.
                if (target.name.Contains("Reset"))
                {
                    this.SaveGameProvider.SaveGame.ResetTouchToDefault();
                    this.SaveGameProvider.Persist();

                    this.SetActiveAndInput(false);
                    this.onComplete();
                    return true;
                }
            }

            return false;
        }
    }
}
