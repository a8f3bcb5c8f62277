/*
 * Captures one key press to be used as a new key binding. Show records the key being replaced and
 * the keys already in use, then opens the modal. OnKeyDown previews the pressed key and warns if
 * it is already taken. OnKeyUp starts CloseDelayed, which waits in real time and then hides the
 * overlay. The caller's callback receives the key only if a counted key-down happened first.
 * Escape and the Cancel button close the overlay without calling back.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenvelin.InputSystem;
using System.Collections.Generic;
using Zenvelin.Helpers;
using TMPro;
using System.Collections;

namespace Zenvelin.SBR2
{
    public class UiSettingsAssignNewKeyOverlay : UiBaseForMatrix<UiStack>
    {
        public UiKey Key;
        public GameObject KeyAlreadyInUseMsg;

        public delegate void OnKeyPressed(KeyCode key);
        /// <summary>
        /// Receives the chosen key from CloseDelayed; Escape and Cancel never call it.
        /// </summary>
        protected OnKeyPressed onKeyPressed;

        /// <summary>
        /// Set only by a counted OnKeyDown and reset by Show; CloseDelayed commits a key only while
        /// it is true.
        /// </summary>
        protected bool pressing;
        /// <summary>
        /// When true, the next key-down is swallowed, so the key that opened the overlay is not
        /// taken as the new binding.
        /// </summary>
        protected bool ignoreFirstKeyPress;
        protected GameObject prevSelectedObject;
        protected List<KeyCode> alreadyAssignedKeys;

        public override UiStack GetUiStack()
        {
            return UiStack.Modal;
        }

        /// <summary>
        /// The caller's assignedKeys list is changed here: currentKey is taken out of it, so
        /// re-pressing the current binding does not trigger the in-use warning.
        /// </summary>
        public void Show(KeyCode currentKey, OnKeyPressed onKeyPressed, bool ignoreFirstKeyPress, List<KeyCode> assignedKeys)
        {
            // Remove the currentKey so that we can set it again.
            if (assignedKeys.Contains(currentKey))
            {
                // List.Remove drops only the first match; a key listed twice still counts as in
                // use.
                assignedKeys.Remove(currentKey);
            }
            this.alreadyAssignedKeys = assignedKeys;

            this.pressing = false;
            this.KeyAlreadyInUseMsg.SetActive(false);
            this.onKeyPressed = onKeyPressed;
            this.ignoreFirstKeyPress = ignoreFirstKeyPress;
            this.SetActiveAndInput(true);
            this.Key.SetKey(currentKey);
            // Remembered so that the UI selection can be handed back once the overlay has
            // finished.
            this.prevSelectedObject = EventSystem.current.currentSelectedGameObject;
        }

        public override bool OnKeyDown(KeyCode key)
        {
            if (this.ignoreFirstKeyPress)
            {
                this.ignoreFirstKeyPress = false;
                return true;
            }

            // Escape does nothing on key-down; its key-up closes the overlay without a callback.
            if (key == KeyCode.Escape)
            {
                return true;
            }

            // An in-use key is still accepted and previewed; only the warning is shown.
            this.KeyAlreadyInUseMsg.SetActive(this.alreadyAssignedKeys.Contains(key));
            this.pressing = true;
            this.Key.SetKey(key);
            return true;
        }
        
        public override bool OnKeyUp(KeyCode key)
        {
            if (key == KeyCode.Escape)
            {
                this.SetActiveAndInput(false);
                return true;
            }

            // An in-use key waits 1 second before closing so the warning can be read; any other
            // key closes after 0.1 seconds.
            if (this.alreadyAssignedKeys.Contains(key))
            {
                StartCoroutine(this.CloseDelayed(key, 1f));
            }
            else
            {
                StartCoroutine(this.CloseDelayed(key, 0.1f));
            }
            
            return true;
        }

        public IEnumerator CloseDelayed(KeyCode key, float delay = 1f)
        {
            // If Escape or Cancel has already hidden the overlay, the coroutine ends at once and
            // neither commits a key nor restores the selection.
            if (this.gameObject.activeSelf)
            {
                yield return new WaitForSecondsRealtime(delay);
                // A key-up whose key-down was swallowed leaves pressing false. Then the overlay
                // stays open and nothing is assigned, but the selection is still restored.
                if (this.pressing)
                {
                    this.SetActiveAndInput(false);
                    this.onKeyPressed(key);
                }
                EventSystem.current.SetSelectedGameObject(this.prevSelectedObject);
            }
        }

        public override bool OnPointerClick(GameObject target)
        {
            if (target.transform.IsChildOf(this.transform))
            {
                if (target.name.Contains("Cancel"))
                {
                    this.SetActiveAndInput(false);
                    return true;
                }
            }

            return false;
        }
    }
}
