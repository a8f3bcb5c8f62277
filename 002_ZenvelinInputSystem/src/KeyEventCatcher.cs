/*
 * Checks a configurable set of key codes each time Update is called and forwards every press and
 * release to registered IKeyEventReceiver listeners, newest first. While a dispatch runs,
 * eventIsExecuting sends additions to newListenerList and turns removals into null slots, so the
 * list being walked never changes length. Once the event ends, pending additions are merged and
 * the null gaps are removed. NotifyListeners turns delivery on or off without touching
 * registration, and RefreshKeyDown replays keys that are being held to a single listener. Optional
 * logs report handled keys and keys pressed outside the configured set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenvelin.InputSystem
{
    /// <summary>
    /// Catches, stores and distributes Key events to all listeners.
    /// </summary>
    [CreateAssetMenu(fileName = "KeyEventCatcher", menuName = "Input/KeyEventCatcher", order = 1)]
    public class KeyEventCatcher : ScriptableObject
    {
        /// <summary>
        /// Each entry is checked for down and up in every Update call and for being held in
        /// RefreshKeyDown, so a key missing here never reaches listeners and shows up only in the
        /// uncaught-key log.
        /// </summary>
        [Tooltip("Only the keys which are listed here will be handled by the KeyEventCatcher")]
        [Header("Key Codes")]
        [SerializeField]
        public KeyCode[] KeyCodesToHandle = DefaultKeyCodesToHandle;

        // https://docs.unity3d.com/ScriptReference/KeyCode.html
        public static readonly KeyCode[] DefaultKeyCodesToHandle = new KeyCode[]
        {
            // Control
            KeyCode.Escape, 
            KeyCode.Space, 
            KeyCode.Return, 
            KeyCode.LeftShift, 
            KeyCode.RightShift, 
            KeyCode.LeftControl, 
            KeyCode.RightControl,
            KeyCode.Backspace,
            KeyCode.LeftAlt, 
            KeyCode.RightAlt,
            // Arrows
            KeyCode.DownArrow, 
            KeyCode.LeftArrow, 
            KeyCode.RightArrow, 
            KeyCode.UpArrow, 
            KeyCode.LeftCommand, 
            KeyCode.RightCommand, 
            KeyCode.Tab,
            // Letters and Numbers
            KeyCode.A, 
            KeyCode.B, 
            KeyCode.C, 
            KeyCode.D, 
            KeyCode.E, 
            KeyCode.F, 
            KeyCode.G, 
            KeyCode.H, 
            KeyCode.I, 
            KeyCode.J, 
            KeyCode.K,
            KeyCode.L, 
            KeyCode.M, 
            KeyCode.N, 
            KeyCode.O, 
            KeyCode.P, 
            KeyCode.Q, 
            KeyCode.R, 
            KeyCode.S, 
            KeyCode.T, 
            KeyCode.U, 
            KeyCode.V, 
            KeyCode.W, 
            KeyCode.X, 
            KeyCode.Y, 
            KeyCode.Z,
            KeyCode.Alpha0, 
            KeyCode.Alpha1, 
            KeyCode.Alpha2, 
            KeyCode.Alpha3, 
            KeyCode.Alpha4, 
            KeyCode.Alpha5, 
            KeyCode.Alpha6, 
            KeyCode.Alpha7, 
            KeyCode.Alpha8, 
            KeyCode.Alpha9,
            KeyCode.Period, 
            KeyCode.Plus, 
            KeyCode.Minus, 
            KeyCode.Asterisk, 
            KeyCode.Hash, 
            KeyCode.Colon, 
            KeyCode.Comma, 
            KeyCode.Semicolon,
            KeyCode.At,
            // Joystick Buttons
            KeyCode.JoystickButton0,
            KeyCode.JoystickButton1,
            KeyCode.JoystickButton2,
            KeyCode.JoystickButton3,
            KeyCode.JoystickButton4,
            KeyCode.JoystickButton5,
            KeyCode.JoystickButton6,
            KeyCode.JoystickButton7,
            KeyCode.JoystickButton8,
            KeyCode.JoystickButton9,
            KeyCode.JoystickButton10,
            KeyCode.JoystickButton11,
            KeyCode.JoystickButton12,
            KeyCode.JoystickButton13,
            KeyCode.JoystickButton14,
            KeyCode.JoystickButton15,
            KeyCode.JoystickButton16,
            KeyCode.JoystickButton17,
            KeyCode.JoystickButton18,
            KeyCode.JoystickButton19,
        };

        /// <summary>
        /// Applies to RefreshKeyDown as well, where held keys are logged with the same down
        /// message.
        /// </summary>
        [Tooltip("Log a message if a key is pressed?")]
        public bool debugLogCaughtKeys = false;

        /// <summary>
        /// This flag is tested first, so with it off the scan over every KeyCode value in Update is
        /// skipped.
        /// </summary>
        [Tooltip("Log a message if an uncaught key is pressed? It will ignore mouse presses though.")]
        public bool debugLogUncaughtKeys = true;

        /// <summary>
        /// WARNING: Do not use this! That will cause errors if the listener removes itself after receiving said event!
        /// Call <see cref="RefreshKeyDown(IKeyEventReceiver)"/> instead if you want to reset a listener.
        /// </summary>
        [NonSerialized]
        public bool NotifyListeners = true;

        [NonSerialized]
        public Dictionary<string, float> AxisValueMemory = new Dictionary<string, float>();

        /// <summary>
        /// Null until the first AddListener call. During a dispatch its length stays fixed and
        /// removed entries become null slots, which removeAfterEventExecuted compacts afterwards.
        /// </summary>
        [NonSerialized]
        protected List<IKeyEventReceiver> listenerList = null;

        /// <summary>
        /// Holds listeners added while a dispatch runs; they join listenerList only after that
        /// event finishes, so they miss the event during which they were added.
        /// </summary>
        [NonSerialized]
        protected List<IKeyEventReceiver> newListenerList = null;

        /// <summary>
        /// Used to evade modification of the 'listenerList' during key event firing.
        /// </summary>
        [NonSerialized]
        protected bool eventIsExecuting = false;

        /// <summary>
        /// Duplicates are checked only against the list being written to. Example: during an event,
        /// a listener already in listenerList can also land in newListenerList, but the merge calls
        /// AddListener again with eventIsExecuting false, and the Contains check against
        /// listenerList drops the duplicate.
        /// </summary>
        public void AddListener(params IKeyEventReceiver[] listeners)
        {
            if (listenerList == null)
                listenerList = new List<IKeyEventReceiver>();

            List<IKeyEventReceiver> targetList = listenerList;
            if (eventIsExecuting)
            {
                if (newListenerList == null)
                    newListenerList = new List<IKeyEventReceiver>();
                targetList = newListenerList;
            }

            var length = listeners.Length;
            for (int i = 0; i < length; i++)
            {
                if (!targetList.Contains(listeners[i]))
                {
                    targetList.Add(listeners[i]);
                }
            }
        }

        /// <summary>
        /// Pending additions are dropped first, so a listener added and removed within one dispatch
        /// is never merged. During a dispatch every matching slot in listenerList is set to null
        /// instead of shrinking the list, which keeps the reverse loop's indices valid; outside a
        /// dispatch List.Remove drops the first match, enough because AddListener keeps entries
        /// unique.
        /// </summary>
        public void RemoveListener(params IKeyEventReceiver[] listeners)
        {
			if(newListenerList != null)
			{
				var length = listeners.Length;
				for (int i = 0; i < length; i++)
				{
					if (newListenerList.Contains(listeners[i]))
					{
						newListenerList.Remove(listeners[i]);
					}
				}
			}

			if (listenerList != null)
            {
                var length = listeners.Length;
                for (int i = 0; i < length; i++)
                {
                    if (listenerList.Contains(listeners[i]))
                    {
                        if (eventIsExecuting)
                        {
                            for(int n=0; n<listenerList.Count; n++)
                            {
                                if (listenerList[n] == listeners[i])
                                    listenerList[n] = null;
                            }
                        }
                        else
                        {
                            listenerList.Remove(listeners[i]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pending additions count as registered, while a listener removed during a dispatch
        /// already reports false because its slot holds null.
        /// </summary>
        public bool HasListener(IKeyEventReceiver listener)
        {
            if (newListenerList != null && newListenerList.Contains(listener))
                return true;

            if (listenerList != null && listenerList.Contains(listener))
                return true;

            return false;
        }

		/// <summary>
		/// Writes all <see cref="IKeyEventReceiver"/> to the console.
		/// </summary>
		public void LogListeners()
        {
            // Only listenerList is printed: pending additions are left out, and a null slot left
            // by a removal during dispatch prints as a bare dash.
            if (listenerList != null)
            {
                Debug.Log("KeyEventCatcher listeners:");
                foreach (var listener in listenerList)
                {
                    Debug.Log(" - " + listener);
                }
            }
        }

		/// <returns>Number of listeners in <see cref="listenerList"/>.</returns>
		public int CountListeners()
        {
            // Excludes pending additions and, during a dispatch, includes the null slots of
            // removed listeners.
            return listenerList == null ? 0 : listenerList.Count;
        }

        /// <summary>
        /// A key pressed and released in the same frame produces a down event followed by an up
        /// event.
        /// </summary>
        public void Update()
        {
            bool hasHandledAnyKey = false;

            // check all in custom list for down press and release
            foreach (var key in KeyCodesToHandle)
            {
                if (Input.GetKeyDown(key))
                {
                    OnKeyDown(key);

                    hasHandledAnyKey = true;

                    if (debugLogCaughtKeys)
                    {
                        Debug.Log("KeyEventCatcher: '"+key+"' down.");
                    }
                }

                if (Input.GetKeyUp(key))
                {
                    OnKeyUp(key);

                    hasHandledAnyKey = true;

                    if (debugLogCaughtKeys)
                    {
                        Debug.Log("KeyEventCatcher: '" + key + "' up.");
                    }
                }
            }

            // log uncaught key presses
            if (debugLogUncaughtKeys && !hasHandledAnyKey && Input.anyKeyDown && !Input.GetMouseButtonDown(0) && !Input.GetMouseButtonDown(1) && !Input.GetMouseButtonDown(2) && !Input.GetMouseButtonDown(3) && !Input.GetMouseButtonDown(4) && !Input.GetMouseButtonDown(5) && !Input.GetMouseButtonDown(6))
            {
                // get exact KeyCode if possible
                foreach(KeyCode kcode in Enum.GetValues(typeof(KeyCode)))
                {
                    // Reached only when no configured key went down or up this frame, some key
                    // went down, and none of mouse buttons 0 to 6 did. Every KeyCode value is
                    // scanned, so several uncaught keys pressed together each log a warning, while
                    // an uncaught key pressed in the same frame as a configured one is not
                    // reported.
                    if (Input.GetKeyDown(kcode))
                    {
                        Debug.LogWarning("KeyEventCatcher: uncaught key '"+ kcode + "' pressed (maybe add it to the list in the KeyEventCatcher).");
                    }
                }
            }
        }

		/// <summary>
		/// Sends <see cref="IKeyEventReceiver.OnKeyDown(KeyCode)"/> events to the given listener for all keys which are currently pressed.
		/// </summary>
		/// <param name="listener"></param>
		public void RefreshKeyDown(IKeyEventReceiver listener)
        {
            // Uses Input.GetKey, so a down event is sent for every configured key being held, not
            // only keys pressed this frame. Calls go straight to the given listener, bypassing
            // listenerList, eventIsExecuting and the deferred add and remove steps.
            if (listener == null)
                return;

            bool hasHandledAnyKey = false;
            // check all in custom list for down press
            {
                foreach (var key in KeyCodesToHandle)
                {
                    if (Input.GetKey(key))
                    {
                        // With NotifyListeners off nothing is sent, yet held keys still count as
                        // handled and are still logged.
                        if (NotifyListeners)
                            listener.OnKeyDown(key);

                        hasHandledAnyKey = true;

                        if (debugLogCaughtKeys)
                        {
                            Debug.Log("KeyEventCatcher: '" + key + "' down.");
                        }
                    }
                }
            }

            // log uncaught key presses
            if (debugLogUncaughtKeys && !hasHandledAnyKey && Input.anyKeyDown && !Input.GetMouseButtonDown(0) && !Input.GetMouseButtonDown(1) && !Input.GetMouseButtonDown(2) && !Input.GetMouseButtonDown(3) && !Input.GetMouseButtonDown(4) && !Input.GetMouseButtonDown(5) && !Input.GetMouseButtonDown(6))
            {
                // Unlike the check in Update, this warning does not name the key.
                Debug.LogWarning("KeyEventCatcher: uncaught key pressed (maybe add it to the list in the KeyEventCatcher).");
            }
        }

        private void OnKeyDown(KeyCode key)
        {
            eventIsExecuting = true;

            if (listenerList != null)
            {
                // Walks from the last added listener to the first, so newer listeners receive the
                // event first. Example: listeners A, B and C added in that order get the event as
                // C, B, A; if B removes itself, its slot becomes null and A at index 0 still
                // receives the event.
                for (int i = listenerList.Count - 1; i >= 0; i--)
                {
                    // NotifyListeners is read again for each listener, so a listener that clears
                    // it stops delivery to the rest of this loop.
                    if (listenerList != null && listenerList.Count > i && listenerList[i] != null && NotifyListeners)
                        listenerList[i].OnKeyDown(key);
                }
            }
            
            // Cleared before the merge so that AddListener in addAfterEventExecuted writes to
            // listenerList; otherwise each pending listener would be found already in
            // newListenerList, skipped, and then lost by the Clear.
            eventIsExecuting = false;

            addAfterEventExecuted();
            removeAfterEventExecuted();
        }

        /// <summary>
        /// Mirrors OnKeyDown, with the same reverse order and the same deferred list changes.
        /// </summary>
        private void OnKeyUp(KeyCode key)
        {
            eventIsExecuting = true;

            if (listenerList != null)
            {
                for (int i = listenerList.Count - 1; i >= 0; i--)
                {
                    if (listenerList != null && listenerList.Count > i && listenerList[i] != null && NotifyListeners)
                        listenerList[i].OnKeyUp(key);
                }
            }

            eventIsExecuting = false;

            addAfterEventExecuted();
            removeAfterEventExecuted();
        }

        /// <summary>
        /// Example: if listener X removes itself and adds itself again during one event, its old
        /// slot is null and X waits in newListenerList; the merge appends X at the end because the
        /// null slot no longer matches, and removeAfterEventExecuted then drops the gap.
        /// </summary>
        private void addAfterEventExecuted()
        {
            if (newListenerList != null && newListenerList.Count > 0)
            {
                foreach (var newListener in newListenerList)
                    AddListener(newListener);
                newListenerList.Clear();
            }
        }

        private void removeAfterEventExecuted()
        {
            // Walks backwards so RemoveAt does not shift the indices still to be checked.
            if (listenerList != null && listenerList.Count > 0)
            {
                // remove the gaps left by listeners removed during event execution
                for (int i = listenerList.Count - 1; i >= 0; i--)
                {
                    if (listenerList[i] == null)
                    {
                        listenerList.RemoveAt(i);
                    }
                }
            }
        }
    }
}
