/*
 * Drives the in-game debug overlay, which has a button container, an info panel and a slot panel
 * whose dropdowns edit the inventory's equipped items. UiGameDebugButtons passes clicks in as
 * GameObjects, and they are dispatched by name; opening one panel by click closes the other.
 * Opening the slot panel fills each dropdown from the inventory and hooks a per-slot handler. That
 * handler writes the chosen item into its slot, tells any GameDebugTestLevel, and schedules a game
 * restart. The Game reference found in Awake is read by the other debug components.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Zenvelin.Helpers;
using System.Collections.Generic;
using System.Linq;

namespace Zenvelin.SBR2
{
	public class GameDebug : MonoBehaviour
	{
		public UiGameDebugSlots UiGameDebugSlots;
		public UiGameDebugInfo UiGameDebugInfo;

		/// <summary>
		/// Its activeSelf is the on/off state that ToggleGameDebugButtons flips.
		/// </summary>
		public GameObject GameDebugButtonsCtn;

		/// <summary>
		/// Not serialized; it is looked up in Awake, and UiGameDebugButtons and UiGameDebugInfo
		/// read it through this component.
		/// </summary>
		[System.NonSerialized]
		public Game Game;

		void Awake()
		{
			Game = Utils.FindObjectInAllLoadedScenes<Game>();
		}
		
		void Update()
		{
			// Set every frame, so any other code that hides the cursor is overridden by the next
			// Update while this component runs.
			Cursor.visible = true;
		}

		public void ToggleGameDebugButtons()
		{
			// Closing hides both panels before the container; opening brings up the info panel,
			// never the slot panel.
			bool isOn = !GameDebugButtonsCtn.activeSelf;
			if (!isOn)
			{
				if (UiGameDebugInfo.IsActive())
				{
					UiGameDebugInfo.SetActiveAndInput(false);
				}
				if (UiGameDebugSlots.IsActive())
				{
					UiGameDebugSlots.SetActiveAndInput(false);
				}
			}
			else
			{
				if (!UiGameDebugInfo.IsActive())
				{
					UiGameDebugInfo.SetActiveAndInput(true);
				}
			}
			
			GameDebugButtonsCtn.SetActive(isOn);
		}

		/// <summary>
		/// Matches the clicked object's name by substring in a fixed order, so a name containing
		/// both 'ToggleSlots' and 'ToggleInfo' is treated as ToggleSlots; returns false for
		/// anything unmatched.
		/// </summary>
		public bool OnPointerClick(GameObject target)
		{
			// Toggle slots
			if (target.name.Contains("ToggleSlots"))
			{
				// Make sure the other UI is disabled.
				if (UiGameDebugInfo.IsActive())
				{
					UiGameDebugInfo.SetActiveAndInput(false);
				}

				// Read after the info panel is closed; the slot panel's own state decides whether
				// this click opens or closes it.
				bool isOn = !UiGameDebugSlots.IsActive();

				if(isOn)
				{
					// Listeners are added every time the panel opens and removed when it closes
					// through here; debugSetupSlotDropDown drops an earlier one first, as the panel
					// also closes through ToggleInfo and GameClose without removing them.
					debugSetupSlotDropDown(UiGameDebugSlots.DebugSlotAction0, MechanicCategory.Active, SlotCategory.Action0, debugOnSlotAction0ValueChanged);
					debugSetupSlotDropDown(UiGameDebugSlots.DebugSlotAction1, MechanicCategory.Active, SlotCategory.Action1, debugOnSlotAction1ValueChanged);
					debugSetupSlotDropDown(UiGameDebugSlots.DebugSlotAction2, MechanicCategory.Active, SlotCategory.Action2, debugOnSlotAction2ValueChanged);
					debugSetupSlotDropDown(UiGameDebugSlots.DebugSlotBike, MechanicCategory.Bike, SlotCategory.Bike0, debugOnSlotBike0ValueChanged);
					debugSetupSlotDropDown(UiGameDebugSlots.DebugSlotHelmet, MechanicCategory.Bike, SlotCategory.Bike1, debugOnSlotBike1ValueChanged);
					debugSetupSlotDropDown(UiGameDebugSlots.DebugSlotSuit, MechanicCategory.Bike, SlotCategory.Bike2, debugOnSlotBike2ValueChanged);
					debugSetupSlotDropDown(UiGameDebugSlots.DebugSlotAbility, MechanicCategory.Ability, SlotCategory.Ability, debugOnSlotAbilityValueChanged);
					debugSetupSlotDropDown(UiGameDebugSlots.DebugSlotConsumeable, MechanicCategory.Consumeable, SlotCategory.Consumeable, debugOnSlotConsumeableValueChanged);
				}
				else
				{
					UiGameDebugSlots.DebugSlotAction0.onValueChanged.RemoveListener(debugOnSlotAction0ValueChanged);
					UiGameDebugSlots.DebugSlotAction1.onValueChanged.RemoveListener(debugOnSlotAction1ValueChanged);
					UiGameDebugSlots.DebugSlotAction2.onValueChanged.RemoveListener(debugOnSlotAction2ValueChanged);
					UiGameDebugSlots.DebugSlotBike.onValueChanged.RemoveListener(debugOnSlotBike0ValueChanged);
					UiGameDebugSlots.DebugSlotHelmet.onValueChanged.RemoveListener(debugOnSlotBike1ValueChanged);
					UiGameDebugSlots.DebugSlotSuit.onValueChanged.RemoveListener(debugOnSlotBike2ValueChanged);
					UiGameDebugSlots.DebugSlotAbility.onValueChanged.RemoveListener(debugOnSlotAbilityValueChanged);
					UiGameDebugSlots.DebugSlotConsumeable.onValueChanged.RemoveListener(debugOnSlotConsumeableValueChanged);
				}
				
				UiGameDebugSlots.SetActiveAndInput(isOn);

				return true;
			}
			// Toggle info
			else if (target.name.Contains("ToggleInfo"))
			{
				// Make sure the other UI is disabled.
				if (UiGameDebugSlots.IsActive())
				{
					UiGameDebugSlots.SetActiveAndInput(false);
				}


				bool isOn = !UiGameDebugInfo.IsActive();

				UiGameDebugInfo.SetActiveAndInput(isOn);

				return true;
			}
			// Toggle debug buttons
			else if (target.name.Contains("Btn GameClose"))
			{
				// The close button runs the same toggle, so it also reopens the overlay when the
				// container is hidden.
				ToggleGameDebugButtons();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Rebuilds the dropdown as one 'InventoryId: debug name' option per item in the category,
		/// plus a trailing '-' for an empty slot, then selects the option for the slotted item.
		/// Example: items with ids 3 and 7 give ['3: …', '7: …', '-']; an empty slot selects index
		/// 2, and an item with id 7 selects index 1. If the slotted item is not in the category
		/// list, this method sets no index.
		/// </summary>
		void debugSetupSlotDropDown(TMPro.TMP_Dropdown dropDown, MechanicCategory category, SlotCategory slotCategory, UnityEngine.Events.UnityAction<int> call)
		{
			var items = Game.Inventory.GetItemsInCategory(category);
			dropDown.onValueChanged.RemoveListener(call);
			dropDown.onValueChanged.AddListener(call);
			dropDown.ClearOptions();
			List<string> options = items.Select(item => item.InventoryId + ": " + item.GetNameDebug()).ToList();
			options.Add("-");
			dropDown.AddOptions(options);
			var itemInSlot = Game.Inventory.GetItemInSlot(slotCategory);
			if (itemInSlot == null)
			{
				// SetValueWithoutNotify keeps setup from firing the handler, which would reassign
				// the slot and schedule a restart.
				dropDown.SetValueWithoutNotify(options.Count - 1);
			}
			else
			{
				int index = 0;
				foreach (var item in items)
				{
					if (itemInSlot != null && item.InventoryId == itemInSlot.InventoryId)
					{
						dropDown.SetValueWithoutNotify(index);
						break;
					}
					index++;
				}
			}
		}

		/// <summary>
		/// Reverses the option format built in debugSetupSlotDropDown: '-' empties the slot;
		/// otherwise the text before the first ':' is parsed as the inventory id, so '12: …' gives
		/// 12. Any GameDebugTestLevel found is then told, which makes its next
		/// DebugActivateItemsForLevel call skip the level preset.
		/// </summary>
		private void debugAssignItemToSlot(SlotCategory category, TMPro.TMP_Dropdown dropdown, int optionIndex)
		{
			// clear the slot if requested
			if (dropdown.options[optionIndex].text == "-")
			{
				Game.Inventory.SetItemInSlot(category, null);
			}
			// assign the item via its inventory id
			else
			{
				int inventoryId = int.Parse(dropdown.options[optionIndex].text.Split(':')[0]);
				var item = Game.Inventory.GetItemByInventoryId(inventoryId);
				Game.Inventory.SetItemInSlot(category, item);
			}
			
			// Let the current test level now.
			var level = Utils.FindObjectInAllLoadedScenes<GameDebugTestLevel>();
			if (level != null)
			{
				level.OnItemToSlotAssignedViaDebug();
			}
		}
		
		/// <summary>
		/// Each handler below pairs one dropdown with one slot, assigns the chosen option, then
		/// schedules a Restart; the assignment comes first, so the test-level skip flag is already
		/// set when the restart is scheduled.
		/// </summary>
		private void debugOnSlotAction0ValueChanged(int optionIndex)
		{
			debugAssignItemToSlot(SlotCategory.Action0, UiGameDebugSlots.DebugSlotAction0, optionIndex);
			Game.StateMachine.ScheduleStateChange(Game.GameState.Restart, false);
		}

		private void debugOnSlotAction1ValueChanged(int optionIndex)
		{
			debugAssignItemToSlot(SlotCategory.Action1, UiGameDebugSlots.DebugSlotAction1, optionIndex);
			Game.StateMachine.ScheduleStateChange(Game.GameState.Restart, false);
		}

		private void debugOnSlotAction2ValueChanged(int optionIndex)
		{
			debugAssignItemToSlot(SlotCategory.Action2, UiGameDebugSlots.DebugSlotAction2, optionIndex);
			Game.StateMachine.ScheduleStateChange(Game.GameState.Restart, false);
		}

		private void debugOnSlotBike0ValueChanged(int optionIndex)
		{
			debugAssignItemToSlot(SlotCategory.Bike0, UiGameDebugSlots.DebugSlotBike, optionIndex);
			Game.StateMachine.ScheduleStateChange(Game.GameState.Restart, false);
		}

		private void debugOnSlotBike1ValueChanged(int optionIndex)
		{
			debugAssignItemToSlot(SlotCategory.Bike1, UiGameDebugSlots.DebugSlotHelmet, optionIndex);
			Game.StateMachine.ScheduleStateChange(Game.GameState.Restart, false);
		}

		private void debugOnSlotBike2ValueChanged(int optionIndex)
		{
			debugAssignItemToSlot(SlotCategory.Bike2, UiGameDebugSlots.DebugSlotSuit, optionIndex);
			Game.StateMachine.ScheduleStateChange(Game.GameState.Restart, false);
		}

		private void debugOnSlotAbilityValueChanged(int optionIndex)
		{
			debugAssignItemToSlot(SlotCategory.Ability, UiGameDebugSlots.DebugSlotAbility, optionIndex);
			Game.StateMachine.ScheduleStateChange(Game.GameState.Restart, false);
		}

		private void debugOnSlotConsumeableValueChanged(int optionIndex)
		{
			debugAssignItemToSlot(SlotCategory.Consumeable, UiGameDebugSlots.DebugSlotConsumeable, optionIndex);
			Game.StateMachine.ScheduleStateChange(Game.GameState.Restart, false);
		}
	}
}
