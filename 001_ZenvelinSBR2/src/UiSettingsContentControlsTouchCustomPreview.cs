/*
 * Draws a scaled-down copy of the saved custom touch layout inside the PreviewScreen rectangle.
 * UpdatePreview works out one scale factor from the preview size and the screen's rect in preview
 * space. It then places each of the seven UiDragable widgets from its stored Vector4, with z and w
 * scaled. The preview is rebuilt on enable and when the touch settings panel calls UpdatePreview
 * after the custom layout changes.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenvelin.InputSystem;
using Zenvelin.Helpers;

namespace Zenvelin.SBR2
{
    public class UiSettingsContentControlsTouchCustomPreview : MonoBehaviour
    {
        public SaveGameProvider SaveGameProvider;

        public RectTransform PreviewScreen;

        public UiDragable SpeedLeft;
        public UiDragable SpeedRight;
        public UiDragable TiltLeft;
        public UiDragable TiltRight;
        public UiDragable Action0;
        public UiDragable Action1;
        public UiDragable Action2;

        public UiMechanicIcon Action0Icon;
        public UiMechanicIcon Action1Icon;
        public UiMechanicIcon Action2Icon;

        public void OnEnable()
        {
            this.UpdatePreview();
        }
        
        public void UpdatePreview()
        {
            SaveGame saveGame = this.SaveGameProvider.SaveGame;
            var worldRect = Utils.GetScreenAsRectInTargetSpace(this.PreviewScreen);

            // Example: a 400×300 preview and a 1600×900 screen rect give ratios 0.25 and 0.333, so
            // the factor is 0.25. Taking the smaller ratio keeps both axes inside the preview.
            var ratio1 = this.PreviewScreen.rect.width / worldRect.width;
            var ratio2 = this.PreviewScreen.rect.height / worldRect.height;
            float factor = Mathf.Min(ratio1, ratio2);
            
            this.applyTransformRelative(this.SpeedLeft, saveGame.TouchSpeedLeft, factor);
            this.applyTransformRelative(this.SpeedRight, saveGame.TouchSpeedRight, factor);
            this.applyTransformRelative(this.TiltLeft, saveGame.TouchTiltLeft, factor);
            this.applyTransformRelative(this.TiltRight, saveGame.TouchTiltRight, factor);
            this.applyTransformRelative(this.Action0, saveGame.TouchAction0, factor);
            this.applyTransformRelative(this.Action1, saveGame.TouchAction1, factor);
            this.applyTransformRelative(this.Action2, saveGame.TouchAction2, factor);
        }

        /// <summary>
        /// Works on a copy of rectData, since Vector4 is a struct, so the save game is left
        /// unchanged. Only z and w are multiplied; x and y pass through as stored. The widget's
        /// local scale is set to the same factor.
        /// </summary>
        protected void applyTransformRelative(UiDragable target, Vector4 rectData, float factor)
        {
            rectData.z *= factor;
            rectData.w *= factor;
            target.SetRectData(rectData);
            target.transform.localScale = new Vector3(factor, factor, 1);
        }
    }
}
