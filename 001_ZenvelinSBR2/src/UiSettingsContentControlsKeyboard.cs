/*
 * Shows the keyboard bindings for the seven game inputs and lets the player rebind or reset them.
 * It also toggles two inverted-control options. Each binding button opens the shared
 * key-assignment overlay, passing the current key and the list of keys in use. The overlay later
 * calls back into onKeyPressedInAssignOverlay, which writes the key to the matching save-game
 * field and persists it. OnEnable redraws the keys and labels from the save game, and every change
 * goes to the save game first, is persisted, then redrawn. Only pointer clicks are handled; every
 * other input callback returns false.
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
    public class UiSettingsContentControlsKeyboard : MonoBehaviour, IUiEventReceiver, IKeyEventReceiver
    {
        /// <summary>
        /// Holds the save game this panel reads and writes; every change is persisted through it
        /// immediately.
        /// </summary>
        public SaveGameProvider SaveGameProvider;
        public UiSettingsAssignNewKeyOverlay AssignKeyUi;

        public TextMeshProUGUI GravityInvertedControlsTf;
        public TextMeshProUGUI TiltInvertedControlsTf;

        public UiKey SpeedLeft;
        public UiKey SpeedRight;
        public UiKey TiltLeft;
        public UiKey TiltRight;
        public UiKey Action0;
        public UiKey Action1;
        public UiKey Action2;

        public TextMeshProUGUI Action0Tf;
        public TextMeshProUGUI Action1Tf;
        public TextMeshProUGUI Action2Tf;

        /// <summary>
        /// Redraws from the save game each time the panel is shown, so edits made elsewhere are
        /// picked up.
        /// </summary>
        public void OnEnable()
        {
            this.updateAssignedKeysFromSaveGame();
            this.updateTextfieldsFromSaveGame();
        }

        public bool OnKeyUp(KeyCode key)
        {
            return false;
        }

        /// <summary>
        /// Buttons are matched by a substring of their GameObject name, and only under this panel,
        /// in the order written. The first match handles the click and returns true.
        /// </summary>
        public bool OnPointerClick(GameObject target)
        {
            if (target.transform.IsChildOf(this.transform))
            {
                if (target.name.Contains("Btn Main Use Gravity Inverted Controls"))
                {
                    // Toggle, persist, then redraw the labels so the On/Off text matches the
                    // stored value.
                    this.SaveGameProvider.SaveGame.UseGravityInvertedControls = !this.SaveGameProvider.SaveGame.UseGravityInvertedControls;
                    this.SaveGameProvider.Persist();
                    this.updateTextfieldsFromSaveGame();
                    return true;
                }

                if (target.name.Contains("Btn Main Use Tilt Inverted Controls"))
                {
                    this.SaveGameProvider.SaveGame.UseTiltInvertedControls = !this.SaveGameProvider.SaveGame.UseTiltInvertedControls;
                    this.SaveGameProvider.Persist();
                    this.updateTextfieldsFromSaveGame();
                    return true;
                }

                #region Steering
                if (target.name.Contains("Btn Key SpeedLeft"))
                {
                    // Opens the overlay with the key now shown. Input.anyKeyDown is true when a
                    // key went down this frame, so a click made from the keyboard has its own
                    // key-down ignored by the overlay. The overlay removes the current key from
                    // the list it gets, which keeps a rebind to the same key from being flagged.
                    this.AssignKeyUi.Show(this.SpeedLeft.Key, 
                        delegate (KeyCode key)
                        {
                            // The delegate passes the UiKey field itself, which
                            // onKeyPressedInAssignOverlay uses to pick the save-game field to
                            // write.
                            this.onKeyPressedInAssignOverlay(key, this.SpeedLeft);
                        }, 
                        Input.anyKeyDown,
                        this.SaveGameProvider.SaveGame.GetListOfAssignedKeyboardKeys()
                    );
                    return true;
                }
                if (target.name.Contains("Btn Key SpeedRight"))
                {
                    this.AssignKeyUi.Show(this.SpeedRight.Key, 
                        delegate (KeyCode key)
                        {
                            this.onKeyPressedInAssignOverlay(key, this.SpeedRight);
                        }, 
                        Input.anyKeyDown,
                        this.SaveGameProvider.SaveGame.GetListOfAssignedKeyboardKeys()
                    );
                    return true;
                }
                if (target.name.Contains("Btn Key TiltLeft"))
                {
                    this.AssignKeyUi.Show(this.TiltLeft.Key, 
                        delegate (KeyCode key)
                        {
                            this.onKeyPressedInAssignOverlay(key, this.TiltLeft);
                        }, 
                        Input.anyKeyDown,
                        this.SaveGameProvider.SaveGame.GetListOfAssignedKeyboardKeys()
                    );
                    return true;
                }
                if (target.name.Contains("Btn Key TiltRight"))
                {
                    this.AssignKeyUi.Show(this.TiltRight.Key, 
                        delegate (KeyCode key)
                        {
                            this.onKeyPressedInAssignOverlay(key, this.TiltRight);
                        }, 
                        Input.anyKeyDown,
                        this.SaveGameProvider.SaveGame.GetListOfAssignedKeyboardKeys()
                    );
                    return true;
                }
                #endregion

                #region Mechanics

                if (target.name.Contains("Btn Key Action0"))
                {
                    // The three action bindings use the same overlay flow as the steering keys.
                    this.AssignKeyUi.Show(this.Action0.Key, 
                        delegate (KeyCode key)
                        {
                            this.onKeyPressedInAssignOverlay(key, this.Action0);
                        }, 
                        Input.anyKeyDown,
                        this.SaveGameProvider.SaveGame.GetListOfAssignedKeyboardKeys()
                    );
                    return true;
                }

                if (target.name.Contains("Btn Key Action1"))
                {
                    this.AssignKeyUi.Show(this.Action1.Key, 
                        delegate (KeyCode key)
                        {
                            this.onKeyPressedInAssignOverlay(key, this.Action1);
                        }, 
                        Input.anyKeyDown,
                        this.SaveGameProvider.SaveGame.GetListOfAssignedKeyboardKeys()
                    );
                    return true;
                }

                if (target.name.Contains("Btn Key Action2"))
                {
                    this.AssignKeyUi.Show(this.Action2.Key, 
                        delegate (KeyCode key)
                        {
                            this.onKeyPressedInAssignOverlay(key, this.Action2);
                        }, 
                        Input.anyKeyDown,
                        this.SaveGameProvider.SaveGame.GetListOfAssignedKeyboardKeys()
                    );
                    return true;
                }

                #endregion


                if (target.name.Contains("Btn Key ResetToDefault"))
                {
                    // Only the key widgets are redrawn afterwards; the inverted-control labels are
                    // not touched by this reset.
                    this.SaveGameProvider.SaveGame.ResetKeyboardKeysToDefault();
                    this.SaveGameProvider.Persist();
                    this.updateAssignedKeysFromSaveGame();
                    return true;
                }

                // A click under this panel that matches no button is logged and reported as not
                // handled.
                Debug.Log(this.name +": "+ target.name);
            }

            return false;
        }

        protected void updateTextfieldsFromSaveGame()
        {
            // The localized On or Off word is passed to the header term as an extra argument for
            // the label text.
            var text = Localize.Term(this.SaveGameProvider.SaveGame.UseGravityInvertedControls ? "On" : "Off");
            Localize.SetTermAndLocalizeFont(this.GravityInvertedControlsTf, "GravityControls", Localize.Font.FontHeader, Localize.Preset.Default, text);

            text = Localize.Term(this.SaveGameProvider.SaveGame.UseTiltInvertedControls ? "On" : "Off");
            Localize.SetTermAndLocalizeFont(this.TiltInvertedControlsTf, "RotationControls", Localize.Font.FontHeader, Localize.Preset.Default, text);
        }

        /// <summary>
        /// Copies the seven stored keys into their widgets and labels each action key with the
        /// mechanic in its inventory slot.
        /// </summary>
        protected void updateAssignedKeysFromSaveGame()
        {
            SaveGame saveGame = this.SaveGameProvider.SaveGame;
            this.SpeedLeft.SetKey(saveGame.KeyboardSpeedLeft);
            this.SpeedRight.SetKey(saveGame.KeyboardSpeedRight);
            this.TiltLeft.SetKey(saveGame.KeyboardTiltLeft);
            this.TiltRight.SetKey(saveGame.KeyboardTiltRight);
            this.Action0.SetKey(saveGame.KeyboardAction0);
            this.Action1.SetKey(saveGame.KeyboardAction1);
            this.Action2.SetKey(saveGame.KeyboardAction2);

            // A null result means the slot is empty; .Value is read only when it is not null.
            var mAction0 = saveGame.Inventory.GetMechanicInSlot(SlotCategory.Action0);
            var mAction1 = saveGame.Inventory.GetMechanicInSlot(SlotCategory.Action1);
            var mAction2 = saveGame.Inventory.GetMechanicInSlot(SlotCategory.Action2);
            var noKeyDefined = Localize.Term("NoKeyDefined");
            // The label shows the mechanic name, or the NoKeyDefined term for an empty slot, above
            // a half-size caption. Slot Action0 is captioned with the term "Action1", so captions
            // count from one. An empty Action0 slot reads "<NoKeyDefined text>\n<size=50%><Action1
            // text></size>".
            this.Action0Tf.text = (mAction0 != null ? Config.MechanicToLocalizedString(mAction0.Value) : noKeyDefined) + "\n<size=50%>"+Localize.Term("Action1")+"</size>";
            this.Action1Tf.text = (mAction1 != null ? Config.MechanicToLocalizedString(mAction1.Value) : noKeyDefined) + "\n<size=50%>"+Localize.Term("Action2")+"</size>";
            this.Action2Tf.text = (mAction2 != null ? Config.MechanicToLocalizedString(mAction2.Value) : noKeyDefined) + "\n<size=50%>"+Localize.Term("Action3")+"</size>";
        }

        /// <summary>
        /// Updates the widget, then compares receivingKey by reference against all seven fields and
        /// writes each matching save-game field. It persists once at the end. A key already bound
        /// elsewhere is stored anyway, so two inputs can share one key.
        /// </summary>
        public void onKeyPressedInAssignOverlay(KeyCode key, UiKey receivingKey)
        {
            receivingKey.SetKey(key);

            if (receivingKey == this.SpeedLeft)
            {
                this.SaveGameProvider.SaveGame.KeyboardSpeedLeft = key;
            }

            if (receivingKey == this.SpeedRight)
            {
                this.SaveGameProvider.SaveGame.KeyboardSpeedRight = key;
            }

            if (receivingKey == this.TiltLeft)
            {
                this.SaveGameProvider.SaveGame.KeyboardTiltLeft = key;
            }

            if (receivingKey == this.TiltRight)
            {
                this.SaveGameProvider.SaveGame.KeyboardTiltRight = key;
            }

            if (receivingKey == this.Action0)
            {
                this.SaveGameProvider.SaveGame.KeyboardAction0 = key;
            }

            if (receivingKey == this.Action1)
            {
                this.SaveGameProvider.SaveGame.KeyboardAction1 = key;
            }

            if (receivingKey == this.Action2)
            {
                this.SaveGameProvider.SaveGame.KeyboardAction2 = key;
            }

            this.SaveGameProvider.Persist();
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
