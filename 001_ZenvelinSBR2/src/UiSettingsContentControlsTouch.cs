/*
 * Settings panel for touch controls. It toggles the two inverted-control options and picks the
 * left-hand, right-hand or custom touch scheme. The left and right schemes are set and persisted
 * at once. The custom scheme is set only from the callback that the custom-layout overlay calls
 * after Confirm or Reset, and that callback also refreshes the custom preview.
 * updateCtnFromSaveGame shows the container for the stored scheme. While the panel is enabled, the
 * EventSystem drag threshold is set to zero and is restored on disable.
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
    public class UiSettingsContentControlsTouch : MonoBehaviour, IUiEventReceiver, IKeyEventReceiver
    {
        public SaveGameProvider SaveGameProvider;

        public TextMeshProUGUI GravityInvertedControlsTf;
        public TextMeshProUGUI TiltInvertedControlsTf;

        public UiSettingsAssignCustomTouch AssignCustomTouchUi;
        public UiSettingsContentControlsTouchCustomPreview CustomTouchPreview;

        public GameObject RightHandCtn;
        public GameObject LeftHandCtn;
        public GameObject CustomCtn;

        /// <summary>
        /// Holds the EventSystem drag threshold from before OnEnable so that OnDisable can put it
        /// back.
        /// </summary>
        protected int pixelDragThreshold;

        public void OnEnable()
        {
            this.updateTextfieldsFromSaveGame();
            this.updateCtnFromSaveGame();

            // Makes dragging possible at great distances.
            if (EventSystem.current != null)
            {
                this.pixelDragThreshold = EventSystem.current.pixelDragThreshold;
                // With a zero threshold, a drag begins on the first pixel of movement.
                EventSystem.current.pixelDragThreshold = 0;
            }
        }

        private void OnDisable()
        {
            if (EventSystem.current != null)
            {
                // Restores the threshold saved by OnEnable; OnEnable and OnDisable must alternate
                // for the saved value to be the right one.
                EventSystem.current.pixelDragThreshold = this.pixelDragThreshold;
            }
        }

        public bool OnKeyUp(KeyCode key)
        {
            return false;
        }

        public bool OnPointerClick(GameObject target)
        {
            if (target.transform.IsChildOf(this.transform))
            {
                // toggle inverted controls
                if (target.name.Contains("Btn Main Use Gravity Inverted Controls"))
                {
                    this.SaveGameProvider.SaveGame.UseGravityInvertedControls = !this.SaveGameProvider.SaveGame.UseGravityInvertedControls;
                    this.SaveGameProvider.Persist();
                    this.updateTextfieldsFromSaveGame();
                    return true;
                }
                
                // toggle inverted controls
                if (target.name.Contains("Btn Main Use Tilt Inverted Controls"))
                {
                    this.SaveGameProvider.SaveGame.UseTiltInvertedControls = !this.SaveGameProvider.SaveGame.UseTiltInvertedControls;
                    this.SaveGameProvider.Persist();
                    this.updateTextfieldsFromSaveGame();
                    return true;
                }
                
                // set touch non-custom left hand
                if (target.name.Contains("Btn Main Touch Left Hand Controls"))
                {
                    // Scheme, persist, then container refresh, so the visible panel follows the
                    // stored scheme.
                    this.SaveGameProvider.SaveGame.SetControlScheme(GameControlScheme.TouchLeftHand);
                    this.SaveGameProvider.Persist();
                    this.updateCtnFromSaveGame();
                    return true;
                }

                // set touch non-custom right hand
                if (target.name.Contains("Btn Main Touch Right Hand Controls"))
                {
                    this.SaveGameProvider.SaveGame.SetControlScheme(GameControlScheme.TouchRightHand);
                    this.SaveGameProvider.Persist();
                    this.updateCtnFromSaveGame();
                    return true;
                }

                // set touch controls to custom
                if (target.name.Contains("Btn Main Touch Custom Controls"))
                {
                    // The scheme is switched to custom only inside the callback. Both overlay
                    // buttons, Confirm and Reset, call it, so Reset also leaves the scheme set to
                    // custom. The preview is refreshed after persisting, so it reads the new
                    // layout.
                    this.AssignCustomTouchUi.Show(delegate
                    {
                        this.SaveGameProvider.SaveGame.SetControlScheme(GameControlScheme.TouchCustom);
                        this.SaveGameProvider.Persist();
                        this.updateCtnFromSaveGame();
                        this.CustomTouchPreview.UpdatePreview();
                    });
                    return true;
                }
                
                
                // A click under this panel that matches no button is logged and reported as not
                // handled.
                Debug.Log(this.name +": "+ target.name);
            }

            return false;
        }

        /// <summary>
        /// At most one of the three containers is active; a scheme that is none of these three
        /// hides all of them.
        /// </summary>
        protected void updateCtnFromSaveGame()
        {
            var controlScheme = this.SaveGameProvider.SaveGame.GetControlScheme();
            this.RightHandCtn.SetActive(controlScheme == GameControlScheme.TouchRightHand);
            this.LeftHandCtn.SetActive(controlScheme == GameControlScheme.TouchLeftHand);
            this.CustomCtn.SetActive(controlScheme == GameControlScheme.TouchCustom);
        }

        protected void updateTextfieldsFromSaveGame()
        {
            var text = Localize.Term(this.SaveGameProvider.SaveGame.UseGravityInvertedControls ? "On" : "Off");
            Localize.SetTermAndLocalizeFont(this.GravityInvertedControlsTf, "GravityControls", Localize.Font.FontHeader, Localize.Preset.Default, text);

            text = Localize.Term(this.SaveGameProvider.SaveGame.UseTiltInvertedControls ? "On" : "Off");
            Localize.SetTermAndLocalizeFont(this.TiltInvertedControlsTf, "RotationControls", Localize.Font.FontHeader, Localize.Preset.Default, text);
        }

        public bool OnKeyDown(KeyCode key)
        {
            return false;
        }

        public bool OnPointerDown(GameObject target)
        {
            return false;
        }

        public bool OnPointerUp(GameObject target)
        {
            return false;
        }

        public bool OnTouchEnd(GameObject target)
        {
            return false;
        }

        public bool OnTouchStart(GameObject target)
        {
            return false;
        }
    }
}
