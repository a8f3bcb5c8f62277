/*
 * Turns Unity EventTrigger callbacks into calls on registered IUiEventReceiver listeners.
 * CreateEventTriggersInChildren appends six entries to each EventTrigger it finds and adds a
 * UiEventCatcherHelper, which reports deactivation back through OnObjectDisabled. The pointer
 * handlers resolve a target object in three steps: the hit-area parent, then the nearest
 * EventTrigger or Button ancestor, then the interactable filter. They may update the
 * touched-object ID list, then notify listeners from last to first. While a handler runs, added
 * listeners are parked in newListenerList and removed ones become null slots; both are settled
 * once the handler ends.
 */
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.UI;

namespace Zenvelin.InputSystem
{
	/// <summary>
	/// ATTENTION: No interfaces here! Interfaces are not supported by EventTrigger.Entry.callback.
	/// </summary>
	[CreateAssetMenu(fileName = "UiEventCatcher", menuName = "Input/UiEventCatcher", order = 1)]
	public class UiEventCatcher : ScriptableObject
	{
		/// <summary>
		/// Counts the objects examined, the start object included: with 5, the hit object and up to
		/// four ancestors are checked. With zero or less no search runs, and the hit object (or its
		/// hit-area parent) is returned as is.
		/// </summary>
		[Tooltip("Sometimes the object returned by the event trigger is not the originating button but a nested object. We therefore need to go up in the hierarchy to find the event trigger.")]
		public int MaxSearchLevels = 5;

        /// <summary>
        /// Turns on instance-ID tracking in addTouchedObject and removeTouchedObject. It is copied
        /// into each helper when the helper is created, so a later change does not reach helpers
        /// that already exist.
        /// </summary>
        [Tooltip("If an object is deactivated while still being pressed then normally this would not trigger a TouchEnd() or PointerUp() event.")]
        public bool TriggerEventsOnDeactivation = false;

        /// <summary>
        /// Only one level is skipped: a matching name swaps the object for its direct parent, and
        /// the normal EventTrigger/Button search then starts from that parent.
        /// </summary>
        [Tooltip("If an object with any of the names defined in 'HitAreaNames' (case sensitive) is hit, then search up in the hierarchy. Useful to create hitareas which are not limited to the buttons visuals dimensions.")]
        public bool UseHitAreas = false;

        /// <summary>
        /// Matched with List.Contains, so only an exact whole-name match counts.
        /// </summary>
        [Tooltip("If an objects name matches a hitarea name then the objects parent will be returned as the click target.")]
        public List<string> HitAreaNames = new List<string>(new string[] { "hitarea", "Hitarea", "HitArea" });

        /// <summary>
        /// Checked on the resolved object only. If it has a Button with interactable false, the
        /// handler calls no listener and does no touch tracking.
        /// </summary>
        [Tooltip("Set to true to filter out none interactiable buttons.\nATTENTION: if a button gets set to interactable = false while it is being pressed then NO PointerUp or TouchEnd will be triggered!")]
        public bool IgnoreNoneInteractableButtons = true;
		
        /// <summary>
        /// When false, the handlers still resolve targets and keep the touched-object list current,
        /// but call no listener.
        /// </summary>
        [System.NonSerialized]
		public bool NotifyListeners = true;
		[System.NonSerialized]
		protected List<IUiEventReceiver> listenerList = new List<IUiEventReceiver>();
		[System.NonSerialized]
		protected List<IUiEventReceiver> newListenerList;
		[System.NonSerialized]
		protected bool eventIsExecuting = false;

        [System.NonSerialized]
        protected List<int> currentlyTouchedObjects;

		#region Create EventTriggers

		/// <summary>
		/// Creates EventTriggers in all the children of the given Canvases.
		/// </summary>
		/// <param name="includeInactive"></param>
		public void CreateEventTriggersInChildren(Canvas[] canvases, bool includeInactive = true)
		{
			// Forwards each canvas's GameObject to the GameObject overload.
			foreach (var c in canvases)
			{
				CreateEventTriggersInChildren(c.gameObject, includeInactive);
			}
		}

		/// <summary>
		/// Creates EventTriggers in all the children of the given GameObjects.
		/// </summary>
		/// <param name="includeInactive"></param>
		public void CreateEventTriggersInChildren(GameObject[] gameObjects, bool includeInactive = true)
        {
            foreach (var g in gameObjects)
            {
                CreateEventTriggersInChildren(g, includeInactive);
            }
        }

        /// <summary>
        /// Creates EventTriggers in all the children of the given Canvas.
        /// This is called automatically when input for the components is enabled.
        /// </summary>
        /// <param name="includeInactive"></param>
        public void CreateEventTriggersInChildren(Canvas canvas, bool includeInactive = true)
        {
            CreateEventTriggersInChildren(canvas.gameObject, includeInactive);
        }

        /// <summary>
        /// Creates EventTriggers in all the children of the given MonoBehaviour.
        /// </summary>
        /// <param name="includeInactive"></param>
        public void CreateEventTriggersInChildren(MonoBehaviour mono, bool includeInactive = true)
        {
            CreateEventTriggersInChildren(mono.gameObject, includeInactive);
        }

        /// <summary>
        /// Creates EventTriggers in all the children of the given GameObject.
        /// This is called automatically when input for the components is enabled.
        /// </summary>
        /// <param name="gameObject"></param>
        /// <param name="includeInactive"></param>
        public void CreateEventTriggersInChildren(GameObject gameObject, bool includeInactive = true)
        {
            // Only objects that already carry an EventTrigger get wired. With includeInactive
            // true, hidden children are wired as well, so panels shown later already report
            // events.
            var eventTriggers = gameObject.GetComponentsInChildren<EventTrigger>(includeInactive);
            foreach (var trigger in eventTriggers)
            {
                // Only create event triggers if there isn't one already.
                if (trigger.gameObject.GetComponent<UiEventCatcherHelper>() == null)
                {
                    // Add new event triggers.
                    addEventTrigger(trigger, EventTriggerType.PointerDown, OnPointerDown);
                    addEventTrigger(trigger, EventTriggerType.PointerUp, OnPointerUp);
                    addEventTrigger(trigger, EventTriggerType.PointerEnter, OnPointerEnter);
                    addEventTrigger(trigger, EventTriggerType.PointerExit, OnPointerExit);
                    addEventTrigger(trigger, EventTriggerType.PointerClick, OnPointerClick);
                    // Submit, a confirm from keyboard or controller, goes to OnSubmit, which
                    // reports it to listeners as a click.
                    addEventTrigger(trigger, EventTriggerType.Submit, OnSubmit);

                    // Add UiEventCatcherHelper to the triggers gameObject for gameObject.SetActive updates
                    var helper = trigger.gameObject.AddComponent<UiEventCatcherHelper>();
                    // The helper is also the marker checked above. UiBaseForMatrix.SetInputEnabled
                    // calls this method on every enable, and the marker keeps repeated calls from
                    // adding a second set of entries.
                    helper.Init(this, TriggerEventsOnDeactivation);
                }
            }
        }

        /// <summary>
        /// Appends one entry without touching the existing ones, so callbacks set up on the trigger
        /// elsewhere still fire alongside these.
        /// </summary>
        protected void addEventTrigger(EventTrigger eventTrigger, EventTriggerType type, UnityEngine.Events.UnityAction<BaseEventData> call)
        {
            EventTrigger.Entry entry = new EventTrigger.Entry();
            entry.eventID = type;
            entry.callback.AddListener(call);
            eventTrigger.triggers.Add(entry);
        }
        #endregion

        #region Listener Mangement

        /// <summary>
        /// Add a new listener (IUiEventReceiver) to this UiEventCatcher.
        /// </summary>
        /// <param name="listeners"></param>
        public void AddListener(params IUiEventReceiver[] listeners)
        {
            // Recreates the list if it is null, so adding works even before any listener exists.
            if (listenerList == null)
            {
                listenerList = new List<IUiEventReceiver>();
            }

            var listToAddTo = listenerList;
            // During a handler, additions go to the pending list so the reverse loop over
            // listenerList is not changed mid-iteration.
            if (eventIsExecuting)
            {
                if (newListenerList == null)
                {
                    newListenerList = new List<IUiEventReceiver>();
                }
                listToAddTo = newListenerList;
            }

            foreach (var a in listeners)
            {
                // The duplicate check covers only the target list. A listener already in
                // listenerList can still enter newListenerList, but the later merge calls
                // AddListener again, which finds it and skips it.
                if (!listToAddTo.Contains(a))
                {
                    listToAddTo.Add(a);
                }
            }
        }

        /// <summary>
        /// Remove an existing listener from this UiEventCatcher.
        /// </summary>
        /// <param name="listeners"></param>
        public void RemoveListener(params IUiEventReceiver[] listeners)
        {
            // Pending additions are dropped outright, since no loop iterates over them.
            if (newListenerList != null)
            {
                foreach (var a in listeners)
                {
                    if (newListenerList.Contains(a))
                    {
                        newListenerList.Remove(a);
                    }
                }
            }
            if (listenerList != null)
            {
                foreach (var a in listeners)
                {
                    if (listenerList.Contains(a))
                    {
                        // If the event is currently executed then set the element to NULL.
                        // This prevents errors when the element was iterated over but ignore
                        // at the same time.
                        if (eventIsExecuting)
                        {
                            // Every occurrence is nulled in place so the indexes of the running
                            // reverse loop stay valid; removeAfterEventExecuted deletes the nulls
                            // later.
                            for (int i = 0; i < listenerList.Count; i++)
                            {
                                if (listenerList[i] == a)
                                {
                                    listenerList[i] = null;
                                }
                            }
                        }
                        // Otherwise just remove it.
                        else
                        {
                            // Removes the first match. AddListener keeps at most one entry per
                            // listener, so that match is the only one.
                            listenerList.Remove(a);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks if the given listeners is already registered as a listener in this event catcher.
        /// </summary>
        /// <param name="listener"></param>
        /// <returns></returns>
        public bool HasListener(IUiEventReceiver listener)
        {
            // Listeners still pending during an event count as registered.
            if ((newListenerList != null && newListenerList.Contains(listener))
                || (listenerList != null && listenerList.Contains(listener)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Debug method that lists all registered listeners.
        /// </summary>
        public void LogListeners()
        {
            // Lists only listenerList. Pending additions are not shown, and a null placeholder
            // prints as a bare " - ".
            if (listenerList != null)
            {
                Debug.Log("UiEventCatcher listeners:");
                foreach (var o in listenerList)
                {
                    Debug.Log(" - " + o);
                }
            }
        }

        public int CountListeners()
        {
            // Leaves out pending additions and counts null placeholders while an event is running.
            return listenerList.Count;
        }
        #endregion

        /// <summary>
        /// Maps a raycast hit to the object reported to listeners. Example: a Label whose parent
        /// has a Button, with MaxSearchLevels 5: the first pass checks the Label and moves up, the
        /// second finds the Button and returns the parent.
        /// </summary>
        private GameObject findGameObjectWithEventTriggerOrButton(GameObject gameObject)
        {
            if (gameObject == null)
            {
                // A null hit stays null, so the caller skips notification.
                return gameObject;
            }

            // Check for hitarea matches.
            if(gameObject != null && UseHitAreas && HitAreaNames.Contains(gameObject.name) && gameObject.transform.parent != null)
            {
                gameObject = gameObject.transform.parent.gameObject;
            }

            // Max search GameObject amount
            int safety = MaxSearchLevels;
            
            // Search the game object
            GameObject searchedGameObject = gameObject;
            // Each pass checks EventTrigger before Button on the same object. An EventTrigger
            // therefore wins even when a Button sits higher up.
            while (safety-- > 0)
            {
                var eventTrigger = searchedGameObject.GetComponent<EventTrigger>();
                if (eventTrigger != null)
                {
					gameObject = searchedGameObject;
                    break;
                }

                var button = searchedGameObject.GetComponent<Button>();
                if (button != null)
                {
					gameObject = searchedGameObject;
                    break;
                }

				// If nothing has been found go up a level
				if (searchedGameObject.transform.parent != null && searchedGameObject.transform.parent.gameObject != null)
				{
					searchedGameObject = searchedGameObject.transform.parent.gameObject;
				}
            }

            // Applied after the search. A disabled button turns the whole event into a no-op by
            // returning null.
            if (IgnoreNoneInteractableButtons)
            {
                var buttonComp = gameObject.GetComponent<Button>();
                if (gameObject != null && buttonComp != null && !buttonComp.interactable)
                {
                    gameObject = null;
                }
            }

			return gameObject;
        }

        /// <summary>
        /// Lazily creates the list used by the three tracking methods.
        /// </summary>
        protected void createTouchedObjectsListIfNecessary()
        {
            if (currentlyTouchedObjects == null)
            {
                currentlyTouchedObjects = new List<int>();
            }
        }
        /// <summary>
        /// Stores the instance ID once, and only when deactivation events are enabled.
        /// </summary>
        protected void addTouchedObject(GameObject obj)
        {
            if (TriggerEventsOnDeactivation)
            {
                createTouchedObjectsListIfNecessary();
                if (!currentlyTouchedObjects.Contains(obj.GetInstanceID()))
                {
                    currentlyTouchedObjects.Add(obj.GetInstanceID());
                }
            }
        }
        /// <summary>
        /// Untracks the ID; it does nothing if the ID was never stored or the option is off.
        /// </summary>
        protected void removeTouchedObject(GameObject obj)
        {
            if (TriggerEventsOnDeactivation)
            {
                createTouchedObjectsListIfNecessary();
                if (currentlyTouchedObjects.Contains(obj.GetInstanceID()))
                {
                    currentlyTouchedObjects.Remove(obj.GetInstanceID());
                }
            }
        }

        #region Event Handling
        /// <summary>
        /// The target passed to listeners is resolved from the object under the pointer's current
        /// raycast.
        /// </summary>
        private void OnPointerDown(BaseEventData eventData)
		{
            eventIsExecuting = true;

            // Execute all registered listeners
            var eventData2 = eventData as PointerEventData;
			GameObject gameObject;
            if (eventData2.pointerPress != null)
            {
				gameObject = eventData2.pointerPress;
			}
            else
            {
				gameObject = eventData2.pointerCurrentRaycast.gameObject;
			}

			gameObject = findGameObjectWithEventTriggerOrButton(eventData2.pointerCurrentRaycast.gameObject);

			if (gameObject != null)
			{
                // Tracked before listeners run, so a listener that deactivates the object still
                // triggers the synthetic release in OnObjectDisabled.
                addTouchedObject(gameObject);

				// Reverse order means the most recently added listener is called first. Every
				// listener is called whatever it returns.
				for (int i = listenerList.Count - 1; i >= 0; i--)
				{
					// The null check skips listeners nulled by RemoveListener during this loop;
					// the Count check skips indexes past a list that got shorter.
					if(listenerList != null && listenerList.Count > i && listenerList[i] != null && NotifyListeners)
					{
						listenerList[i].OnPointerDown(gameObject);
					}
				}
			}

            // Cleared before the merge, so the AddListener calls inside addAfterEventExecuted
            // write to listenerList directly.
            eventIsExecuting = false;

			// Adding runs before null removal. A listener removed and re-added in one event gets
			// added back (listenerList holds null, not it), then the null slot is dropped, leaving
			// it registered once.
			addAfterEventExecuted();
			removeAfterEventExecuted();
        }

		private void OnPointerUp(BaseEventData eventData)
		{
			eventIsExecuting = true;

			// Execute all registered listeners
			var eventData2 = eventData as PointerEventData;
			// Resolves from the pressed object in the event data rather than whatever is under the
			// pointer at release.
			GameObject gameObject = findGameObjectWithEventTriggerOrButton(eventData2.pointerPress.gameObject);

			if (gameObject != null)
			{
                // A release ends the press, so the object no longer needs a synthetic release on
                // deactivation.
                removeTouchedObject(gameObject);

				for (int i = listenerList.Count - 1; i >= 0; i--)
				{
					if (listenerList != null && listenerList.Count > i && listenerList[i] != null && NotifyListeners)
					{
						listenerList[i].OnPointerUp(gameObject);
					}
				}
			}

			eventIsExecuting = false;

			addAfterEventExecuted();
			removeAfterEventExecuted();
		}

		/// <summary>
		/// Uses the selected object directly. There is no hierarchy search, no interactable filter
		/// and no touch tracking, and listeners receive it as OnPointerClick.
		/// </summary>
		void OnSubmit(BaseEventData eventData)
		{
			eventIsExecuting = true;

			GameObject gameObject = eventData.selectedObject;

			// Execute all registered listeners
			if (gameObject != null)
			{
				for (int i = listenerList.Count - 1; i >= 0; i--)
				{
					if (listenerList != null && listenerList.Count > i && listenerList[i] != null && NotifyListeners)
					{
						listenerList[i].OnPointerClick(gameObject);
					}
				}
			}

			eventIsExecuting = false;

			addAfterEventExecuted();
			removeAfterEventExecuted();
		}

		void OnPointerClick(BaseEventData eventData)
		{
			eventIsExecuting = true;

			// Execute all registered listeners
			var eventData2 = eventData as PointerEventData;
			GameObject gameObject = findGameObjectWithEventTriggerOrButton(eventData2.pointerPress.gameObject);

			if (gameObject != null)
			{
                // A click also ends the press, so the object is untracked here as well.
                removeTouchedObject(gameObject);

				for (int i = listenerList.Count - 1; i >= 0; i--)
				{
					if (listenerList != null && listenerList.Count > i && listenerList[i] != null && NotifyListeners)
					{
						listenerList[i].OnPointerClick(gameObject);
					}
				}
			}

			eventIsExecuting = false;

			addAfterEventExecuted();
			removeAfterEventExecuted();
		}

		void OnPointerEnter(BaseEventData eventData)
		{
			eventIsExecuting = true;

			// Execute all registered listeners
			PointerEventData eventData2 = eventData as PointerEventData;
			GameObject gameObject = findGameObjectWithEventTriggerOrButton(eventData2.pointerEnter.gameObject);

			if (gameObject != null)
			{
				// Entering counts as a touch start only while the left mouse button is held or a
				// touch is active; plain hovering is ignored.
				if (Input.GetMouseButton(0) || Input.touchCount > 0)
				{
                    addTouchedObject(gameObject);

					for (int i = listenerList.Count - 1; i >= 0; i--)
					{
						if (listenerList != null && listenerList.Count > i && listenerList[i] != null && NotifyListeners)
						{
							listenerList[i].OnTouchStart(gameObject);
						}
					}
				}
			}

			eventIsExecuting = false;

			addAfterEventExecuted();
			removeAfterEventExecuted();
		}

		void OnPointerExit(BaseEventData eventData)
		{
			eventIsExecuting = true;

			// Execute all registered listeners
			PointerEventData eventData2 = eventData as PointerEventData;
			GameObject gameObject = findGameObjectWithEventTriggerOrButton(eventData2.pointerEnter.gameObject);

			if (gameObject != null)
			{
				// Mirrors OnPointerEnter: leaving while held reports OnTouchEnd and untracks the
				// object.
				if (Input.GetMouseButton(0) || Input.touchCount > 0)
				{
                    removeTouchedObject(gameObject);

					for (int i = listenerList.Count - 1; i >= 0; i--)
					{
						if (listenerList != null && listenerList.Count > i && listenerList[i] != null && NotifyListeners)
						{
							listenerList[i].OnTouchEnd(gameObject);
						}
					}
				}
			}

			eventIsExecuting = false;

			addAfterEventExecuted();
			removeAfterEventExecuted();
		}
		#endregion

		/// <summary>
		/// Runs with eventIsExecuting false, so each AddListener lands in listenerList. Clear keeps
		/// the pending list object for reuse.
		/// </summary>
		void addAfterEventExecuted()
		{
			// Add the new listeners from the new list.
			if (newListenerList != null && newListenerList.Count > 0)
			{
				foreach (var a in newListenerList)
				{
					AddListener(a);
				}
				newListenerList.Clear();
			}
		}

		void removeAfterEventExecuted()
		{
			// Remove null elments which were removed during the execution.
			if (listenerList != null && listenerList.Count > 0)
			{
				// Walks backwards so RemoveAt does not shift indexes not yet visited.
				for (int i = listenerList.Count - 1; i >= 0; i--)
				{
					if (listenerList[i] == null)
					{
						listenerList.RemoveAt(i);
					}
				}
			}
		}


        /// <summary>
        /// This is called by UiEventCatcherHelper when its GameObject is deactivated.
        /// </summary>
        /// <param name="gameObject"></param>
        public void OnObjectDisabled(GameObject gameObject)
        {
            // Reached from the helper's OnDisable and checks the current flag again.
            if (TriggerEventsOnDeactivation)
            {
                createTouchedObjectsListIfNecessary();

                // Matches only if the ID recorded at press time belongs to this same object. The
                // helper sits on the EventTrigger's object, which is the resolved target when that
                // object carries the trigger.
                if (currentlyTouchedObjects.Contains(gameObject.GetInstanceID()))
                {
                    // Each listener gets OnTouchEnd then OnPointerUp, so code waiting for a
                    // release still receives one. eventIsExecuting is not set here, so listener
                    // changes apply to listenerList directly.
                    for (int i = listenerList.Count - 1; i >= 0; i--)
                    {
                        if (listenerList != null && listenerList.Count > i && listenerList[i] != null)
                        {
                            if (NotifyListeners)
                            {
                                listenerList[i].OnTouchEnd(gameObject);
                            }
                            if (NotifyListeners)
                            {
                                listenerList[i].OnPointerUp(gameObject);
                            }
                        }
                    }
                }

                // Untracked even when NotifyListeners is false, so a later disable does not fire
                // again.
                removeTouchedObject(gameObject);
            }
        }
    }
}
