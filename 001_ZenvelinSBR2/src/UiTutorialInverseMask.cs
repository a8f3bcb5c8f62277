/*
 * Tutorial overlay that fits an inverse-mask rect around target UI elements and lets the player
 * continue only by clicking or submitting on those targets. Targets are the EventTriggers in
 * ActiveTriggers or, when that list is empty, the objects in SubmitHandlers, which get an
 * EventTrigger added where missing. OnEnable mutes input-matrix listener notification and wires
 * click and submit listeners. A matching click hides the overlay, runs the completion callback
 * with Tutorial, and then re-sends the click to the target. OnDisable restores notification and
 * unwires the listeners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenvelin.Helpers;
using Zenvelin.InputSystem;
using SelectionHelper = Zenvelin.Helpers.SelectionHelper;

namespace Zenvelin.SBR2
{
	public class UiTutorialInverseMask : MonoBehaviour, IUiTutorial
	{
		[Header("Tutorial")]
		public SaveGame.Tutorial Tutorial;
		public int TutorialStep = 0;

		[Header("Targets")]
		public List<EventTrigger> ActiveTriggers;
		public List<GameObject> SubmitHandlers;
		public RectTransform[] EncapsulationTargets;
		[Tooltip("Update it every frame (enable for moving targets")]
		public bool UpdateEncapsulationTarget;
		public Vector2 EncapsulationPadding = Vector2.zero;
		public Vector2 EncapsulationOffset = Vector2.zero;
		public bool AutoSelectFirstTarget = true;

		[Header("Other")]
		public InputMatrixProvider InputMatrixProvider;
		public RectTransform InverseMask;
		public UiTooltipWithText UiTooltip;

		protected Action<SaveGame.Tutorial> onCompleteAction;

		public SaveGame.Tutorial GetTutorial()
		{
			return Tutorial;
		}

		public int GetTutorialStep()
		{
			return TutorialStep;
		}

		public bool IsTutorial(SaveGame.Tutorial tutorial, int step)
		{
			return GetTutorial() == tutorial && GetTutorialStep() == step;
		}

		/// <summary>
		/// A non-null target array replaces the targets; each target counts as an event trigger if
		/// one is in its children, otherwise as a submit handler. A scan that finds no target keeps
		/// the previous lists; otherwise the triggers are replaced, and the submit handlers when the
		/// scan found at least one.
		/// </summary>
		public void Show(string text, Action<SaveGame.Tutorial> onComplete, RectTransform[] encapsulationTargets = null)
		{
			if (encapsulationTargets != null)
			{
				EncapsulationTargets = encapsulationTargets;

				List<EventTrigger> eventTriggers = new List<EventTrigger>();
				List<GameObject> submitHandlers = new List<GameObject>();

				for (int i = 0; i < encapsulationTargets.Length; i++)
				{
					var et = encapsulationTargets[i].GetComponentInChildren<EventTrigger>();
					if (et != null)
					{
						eventTriggers.Add(et);
					}
					else
					{
						var submitHandler = encapsulationTargets[i].GetComponentInChildren<ISubmitHandler>();
						if (submitHandler != null)
						{
							submitHandlers.Add(encapsulationTargets[i].gameObject);
						}
					}

				}

				if (eventTriggers.Count > 0 || submitHandlers.Count > 0)
				{
					ActiveTriggers = eventTriggers;
				}

				if (submitHandlers.Count > 0)
				{
					SubmitHandlers = submitHandlers;
				}
			}

			// OnDisable clears this callback, so the callback holds only until the overlay is next
			// hidden.
			onCompleteAction = onComplete;

			// Activation runs OnEnable, which wires listeners from the lists assigned above, so
			// those lists must be set first; if the object is already active, OnEnable does not
			// run again.
			gameObject.SetActive(true);
			UiTooltip.SetData(text);
			// A null or empty text hides the tooltip.
			UiTooltip.gameObject.SetActive(!string.IsNullOrEmpty(text));
		}

		public void OnEnable()
		{
			// Listener notification stays off for as long as the overlay is enabled.
			InputMatrixProvider.InputMatrix.SetNotifyListeners(false);
			// Reset so that each enable repeats the two-frame mask fitting and the frame-3
			// selection in Update.
			frameInUpdate = 0;
			// Clearing first drops any listeners left from an earlier enable, so each click calls
			// back only once.
			clearEventTriggers();
			createEventTriggers();

			if (AutoSelectFirstTarget)
			{
				// Prefers the first event trigger and otherwise falls back to the first submit
				// handler.
				SelectionHelper.UiSelectionHelperRoot.Instance.RequestSelection(ActiveTriggers.Count > 0 ? ActiveTriggers[0].gameObject : SubmitHandlers[0].gameObject, 11);
			}
		}

		public void OnDisable()
		{
			InputMatrixProvider.InputMatrix.SetNotifyListeners(true);
			onCompleteAction = null;
			clearEventTriggers();
		}

		/// <summary>
		/// Counts frames since Start or the last enable, and drives the timing in Update.
		/// </summary>
		protected int frameInUpdate = 0;
		public void Start()
		{
			frameInUpdate = 0;
			// Start runs only once per component lifetime, so later enables rely on Update for the
			// fitting.
			EncapsulateWithInverseMask(InverseMask, EncapsulationTargets);
		}

		public void Update()
		{
			frameInUpdate++;

			// The mask is refitted on frames 1 and 2 while the layout settles; after that, only
			// when UpdateEncapsulationTarget is set.
			if(frameInUpdate <= 2 || UpdateEncapsulationTarget)
			{
				EncapsulateWithInverseMask(InverseMask, EncapsulationTargets);
			}

			// We need to select the first target after the layout has been done on Start().
			if(frameInUpdate == 3 && AutoSelectFirstTarget)
			{
				SelectionHelper.UiSelectionHelperRoot.Instance.RequestSelection(ActiveTriggers.Count > 0 ? ActiveTriggers[0].gameObject : SubmitHandlers[0].gameObject, 11);
			}
		}

		/// <summary>
		/// Adds a click entry and a submit entry pointing at this overlay to each non-null active
		/// trigger; only when there are none does it do the same for each submit-handler object,
		/// adding an EventTrigger component where one is missing.
		/// </summary>
		protected void createEventTriggers()
		{
			if(ActiveTriggers.Count > 0)
			{
				foreach (var trigger in ActiveTriggers)
				{
					if (trigger != null)
					{
						addEventTrigger(trigger, EventTriggerType.PointerClick, onTriggerPointerClick);
						addEventTrigger(trigger, EventTriggerType.Submit, onTriggerSubmit);
					}
				}
			}
			else
			{
				if(SubmitHandlers.Count > 0)
				{
					foreach (var go in SubmitHandlers)
					{
						if (go != null)
						{
							var trigger = go.gameObject.GetComponent<EventTrigger>();
							if (trigger == null)
								trigger = go.gameObject.AddComponent<EventTrigger>();
							addEventTrigger(trigger, EventTriggerType.PointerClick, onTriggerPointerClick);
							addEventTrigger(trigger, EventTriggerType.Submit, onTriggerSubmit);
						}
					}
				}
			}
		}

		/// <summary>
		/// Each call appends a new entry rather than reusing an existing entry of the same type.
		/// </summary>
		protected void addEventTrigger(EventTrigger eventTrigger, EventTriggerType type, UnityEngine.Events.UnityAction<BaseEventData> call)
		{
			var entry = new EventTrigger.Entry();
			entry.eventID = type;
			entry.callback.AddListener(call);
			eventTrigger.triggers.Add(entry);
		}

		/// <summary>
		/// Mirrors createEventTriggers by removing this overlay's listeners from the click and
		/// submit entries of the same objects; on the submit-handler path, an EventTrigger left
		/// with no entries is destroyed with SmartDestroy.
		/// </summary>
		protected void clearEventTriggers()
		{
			if (ActiveTriggers.Count > 0)
			{
				foreach (var trigger in ActiveTriggers)
				{
					if (trigger != null)
					{
						foreach (var entry in trigger.triggers)
						{
							if (entry.eventID == EventTriggerType.PointerClick)
							{
								entry.callback.RemoveListener(onTriggerPointerClick);
							}
							else if (entry.eventID == EventTriggerType.Submit)
							{
								entry.callback.RemoveListener(onTriggerSubmit);
							}
						}
					}
				}
			}
			else
			{
				if (SubmitHandlers.Count > 0)
				{
					foreach (var go in SubmitHandlers)
					{
						if (go != null)
						{
							var trigger = go.gameObject.GetComponent<EventTrigger>();
							if (trigger != null)
							{
								foreach (var entry in trigger.triggers)
								{
									if (entry.eventID == EventTriggerType.PointerClick)
									{
										entry.callback.RemoveListener(onTriggerPointerClick);
									}
									else if (entry.eventID == EventTriggerType.Submit)
									{
										entry.callback.RemoveListener(onTriggerSubmit);
									}
								}

								if(trigger.triggers.Count == 0)
								{
									go.gameObject.GetComponent<EventTrigger>().SmartDestroy();
								}
							}
						}
					}
				}
			}
		}


		/// <summary>
		/// For a keyboard or gamepad submit, the selected object stands in for the clicked one.
		/// </summary>
		private void onTriggerSubmit(BaseEventData eventData)
		{
			var go = eventData.selectedObject;
			if (go != null)
			{
				OnPointerClick(go);
			}
		}

		private void onTriggerPointerClick(BaseEventData eventData)
		{
			var go = (eventData as PointerEventData).pointerPress.gameObject;
			if (go != null)
			{
				OnPointerClick(go);
			}
		}

		/// <summary>
		/// Fits target, in its parent's local space, to the axis-aligned box around the four world
		/// corners of every source, then shifts it by EncapsulationOffset and grows each side by
		/// EncapsulationPadding. Example: sources spanning x from -50 to 150, with padding x of 10
		/// and no offset, give a local x of 50 and a width of 200 + 20 = 220. The target must have
		/// a parent.
		/// </summary>
		public void EncapsulateWithInverseMask(RectTransform target, params RectTransform[] sources)
		{
			Vector3[] worldCorners = new Vector3[4];

			// With no sources, the mask keeps its last position and size.
			if (sources.Length == 0)
				return;

			Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
			Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
			Matrix4x4 worldToLocalMat = target.transform.parent.worldToLocalMatrix;

			for (int s = 0, sCnt = sources.Length; s < sCnt; s++)
			{
				// Get the corners of the source transform's rect
				sources[s].GetWorldCorners(worldCorners);

				for (int i = 0; i < 4; ++i)
				{
					// Transform world space position of corner to target space
					Vector3 v = worldToLocalMat.MultiplyPoint3x4(worldCorners[i]);
					min = Vector3.Min(v, min);
					max = Vector3.Max(v, max);
				}
			}

			// A zero-size box at min, grown to include max, spans exactly from min to max.
			var bounds = new Bounds(min, Vector3.zero);
			bounds.Encapsulate(max);

			// expand the rect if desired
			target.transform.localPosition = bounds.center + new Vector3(EncapsulationOffset.x, EncapsulationOffset.y, 0);
			target.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, bounds.size.x + EncapsulationPadding.x * 2f);
			target.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,   bounds.size.y + EncapsulationPadding.y * 2f);
		}

		/// <summary>
		/// Compares the nearest EventTrigger at or above target with each active trigger, or, when
		/// there are no active triggers, with each submit handler's EventTrigger.
		/// </summary>
		public void OnPointerClick(GameObject target)
		{
			if (ActiveTriggers.Count > 0)
			{
				foreach (var trigger in ActiveTriggers)
				{
					if (target.GetComponentInParent<EventTrigger>() == trigger)
					{
						// Captured before deactivation, because OnDisable sets onCompleteAction to
						// null.
						var action = onCompleteAction;

						// Deactivating runs OnDisable, which removes this overlay's listeners, so
						// the click re-sent below reaches the target's own handlers without coming
						// back into this method.
						gameObject.SetActive(false);

						InputMatrixProvider.InputMatrix.SetNotifyListeners(true);

						action?.Invoke(this.Tutorial);

						var eData = new PointerEventData(EventSystem.current);
						eData.pointerPress = target;
						// The synthetic event is placed at the target's screen point as seen
						// through Camera.main.
						eData.position = RectTransformUtility.WorldToScreenPoint(Camera.main, target.transform.position);
						ExecuteEvents.Execute(target, eData, ExecuteEvents.pointerClickHandler);
					}
				}
			}
			else
			{
				if (SubmitHandlers.Count > 0)
				{
					foreach (var hGo in SubmitHandlers)
					{
						var trigger = hGo.GetComponent<EventTrigger>();
						if (target.GetComponentInParent<EventTrigger>() == trigger)
						{
							// Follows the same order as the trigger path above, for the same
							// reasons.
							var action = onCompleteAction;

							gameObject.SetActive(false);

							InputMatrixProvider.InputMatrix.SetNotifyListeners(true);

							action?.Invoke(this.Tutorial);

							var eData = new PointerEventData(EventSystem.current);
							eData.pointerPress = target;
							eData.position = RectTransformUtility.WorldToScreenPoint(Camera.main, target.transform.position);
							ExecuteEvents.Execute(target, eData, ExecuteEvents.pointerClickHandler);
						}
					}
				}
			}
		}
	}
}
