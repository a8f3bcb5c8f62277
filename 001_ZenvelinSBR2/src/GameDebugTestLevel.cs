/*
 * Cycles through a set of test level objects and equips each with a preset of action items. A
 * ChangeLevel click activates the next entry in DebugLevels, hides the rest, applies that level's
 * item preset and schedules a game restart. DebugActivateItemsForLevel first makes sure the
 * inventory holds an item for each listed mechanic, then fills the three action slots according to
 * words in the active level's name. A one-shot flag, set when GameDebug assigns a slot by hand,
 * makes the next preset call return without changing anything.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Zenvelin.Helpers;
using System.Collections.Generic;
using System.Linq;

namespace Zenvelin.SBR2
{
	public class GameDebugTestLevel : MonoBehaviour
	{
		/// <summary>
		/// Scene objects switched on one at a time; the first active one is the level whose name
		/// picks the slot items.
		/// </summary>
		public GameObject[] DebugLevels;

		/// <summary>
		/// -1 means no level is picked yet, so the first ChangeLevel click lands on index 0.
		/// </summary>
		protected int debugCurrentLevelIndex = -1;
		/// <summary>
		/// Set by OnItemToSlotAssignedViaDebug and cleared by the next DebugActivateItemsForLevel
		/// call, which it turns into a no-op.
		/// </summary>
		protected bool debugIgnoreNextActivateItemsForLevelEvent = false;

		/// <summary>
		/// Found in Awake from all loaded scenes; used for inventory and state machine access.
		/// </summary>
		protected Game game;

		void Awake()
		{
			game = Utils.FindObjectInAllLoadedScenes<Game>();
		}

		/// <summary>
		/// Returns true only for targets whose name contains 'ChangeLevel', so other clicks remain
		/// unhandled.
		/// </summary>
		public bool OnPointerClick(GameObject target)
		{
			if (target.name.Contains("ChangeLevel"))
			{
				debugChangeLevel();
				return true;
			}

			return false;
		}
		
		void debugSetupSlotDropDown(TMPro.TMP_Dropdown dropDown, MechanicCategory category, SlotCategory slotCategory, UnityEngine.Events.UnityAction<int> call)
		{
			var items = game.Inventory.GetItemsInCategory(category);
			dropDown.onValueChanged.AddListener(call);
			dropDown.ClearOptions();
			List<string> options = items.Select(item => item.InventoryId + ": " + item.GetNameDebug()).ToList();
			options.Add("-");
			dropDown.AddOptions(options);
			var itemInSlot = game.Inventory.GetItemInSlot(slotCategory);
			if (itemInSlot == null)
			{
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
		/// Called from GameDebug after a manual slot change, before it schedules a restart.
		/// </summary>
		public void OnItemToSlotAssignedViaDebug()
		{
			debugIgnoreNextActivateItemsForLevelEvent = true;
		}

		private void debugChangeLevel()
		{
			// Wraps around: with three levels the index goes -1, 0, 1, 2, 0. DebugLevels needs at
			// least one entry; with none, the modulo throws DivideByZeroException.
			debugCurrentLevelIndex = (debugCurrentLevelIndex + 1) % DebugLevels.Length;
			for (int i = 0; i < DebugLevels.Length; i++)
			{
				// Exactly one level stays active, which DebugActivateItemsForLevel relies on when
				// it looks for the first active entry.
				DebugLevels[i].SetActive(i == debugCurrentLevelIndex);
			}

			// Runs before the restart is scheduled. If the skip flag is still set from an earlier
			// manual slot change, this call consumes it and the new level keeps the current slots.
			DebugActivateItemsForLevel();

			game.StateMachine.ScheduleStateChange(Game.GameState.Restart, false);
		}

		/// <summary>
		/// Applies the slot preset for the active level unless the skip flag is set; in that case
		/// it clears the flag and returns once.
		/// </summary>
		public void DebugActivateItemsForLevel()
		{
			if (debugIgnoreNextActivateItemsForLevelEvent)
			{
				debugIgnoreNextActivateItemsForLevelEvent = false;
				return;
			}

			// Nothing to do without levels; this guard also keeps the indexing below in range.
			if (DebugLevels.Length == 0)
				return;

			// Defaults to 0 when no level is active, so the first entry's name then selects the
			// preset.
			int debugLevelIndex = 0;
			for (int i = 0; i < DebugLevels.Length; i++)
			{
				if (DebugLevels[i].activeSelf)
				{
					debugLevelIndex = i;
					break;
				}
			}

			// From here on the preset runs; a level whose name matches none of the words below
			// still gets the missing items but keeps its current slots.
			var inventory = game.Inventory;

			// make sure player has all items
			if (!inventory.HasMechanic(Mechanic.Jump))
				inventory.AddNewItem(ItemFactory.Instance.CreateItem(Mechanic.Jump, ItemQuality.Common, 1, 0, 1, true));
			if (!inventory.HasMechanic(Mechanic.Boost))
				inventory.AddNewItem(ItemFactory.Instance.CreateItem(Mechanic.Boost, ItemQuality.Common, 1, 0, 1, true));
			if (!inventory.HasMechanic(Mechanic.Teleport))
				inventory.AddNewItem(ItemFactory.Instance.CreateItem(Mechanic.Teleport, ItemQuality.Epic, 1, 2, 1, true));
			if (!inventory.HasMechanic(Mechanic.Glider))
				inventory.AddNewItem(ItemFactory.Instance.CreateItem(Mechanic.Glider, ItemQuality.Common, 1, 2, 1, true));
			if (!inventory.HasMechanic(Mechanic.ForceField))
				inventory.AddNewItem(ItemFactory.Instance.CreateItem(Mechanic.ForceField, ItemQuality.Common, 1, 2, 1, true));
			if (!inventory.HasMechanic(Mechanic.Size))
				inventory.AddNewItem(ItemFactory.Instance.CreateItem(Mechanic.Size, ItemQuality.Common, 1, 1, 1, true));
			if (!inventory.HasMechanic(Mechanic.Dash))
				inventory.AddNewItem(ItemFactory.Instance.CreateItem(Mechanic.Dash, ItemQuality.Common, 1, 1, 1, true));
			if (!inventory.HasMechanic(Mechanic.Jetpack))
				inventory.AddNewItem(ItemFactory.Instance.CreateItem(Mechanic.Jetpack, ItemQuality.Common, 1, 1, 1, true));
			if (!inventory.HasMechanic(Mechanic.TimeMachine))
				inventory.AddNewItem(ItemFactory.Instance.CreateItem(Mechanic.TimeMachine, ItemQuality.Common, 1, 1, 1, true));
			if (!inventory.HasMechanic(Mechanic.Gravity))
				inventory.AddNewItem(ItemFactory.Instance.CreateItem(Mechanic.Gravity, ItemQuality.Common, 1, 1, 1, true));
			if (!inventory.HasMechanic(Mechanic.Rocket))
				inventory.AddNewItem(ItemFactory.Instance.CreateItem(Mechanic.Rocket, ItemQuality.Common, 1, 1, 1, true));

			// The checks are independent ifs over substrings of the level name, not an else chain:
			// every matching block runs in order and the last write to a slot wins. For example,
			// 'Level Teleport' also contains 'Teleport', so Action0 is first set to Boost and then
			// emptied by the 'Level Teleport' block; 'Level Glider' also matches 'Glide'.
			if (DebugLevels[debugLevelIndex].name.Contains("Teleport"))
			{
				game.Inventory.SetItemInSlot(SlotCategory.Action0, inventory.GetFirstItemWithMechanic(Mechanic.Boost));
				game.Inventory.SetItemInSlot(SlotCategory.Action1, inventory.GetFirstItemWithMechanic(Mechanic.Jump));
				game.Inventory.SetItemInSlot(SlotCategory.Action2, inventory.GetFirstItemWithMechanic(Mechanic.Teleport));
			}
			if (DebugLevels[debugLevelIndex].name.Contains("Glide"))
			{
				game.Inventory.SetItemInSlot(SlotCategory.Action0, inventory.GetFirstItemWithMechanic(Mechanic.Boost));
				game.Inventory.SetItemInSlot(SlotCategory.Action1, inventory.GetFirstItemWithMechanic(Mechanic.Jump));
				game.Inventory.SetItemInSlot(SlotCategory.Action2, inventory.GetFirstItemWithMechanic(Mechanic.Glider));
			}
			if (DebugLevels[debugLevelIndex].name.Contains("Forcefield"))
			{
				game.Inventory.SetItemInSlot(SlotCategory.Action0, inventory.GetFirstItemWithMechanic(Mechanic.Boost));
				// Forcefield is the only preset with Rocket in Action1 instead of Jump.
				game.Inventory.SetItemInSlot(SlotCategory.Action1, inventory.GetFirstItemWithMechanic(Mechanic.Rocket));
				game.Inventory.SetItemInSlot(SlotCategory.Action2, inventory.GetFirstItemWithMechanic(Mechanic.ForceField));
			}
			if (DebugLevels[debugLevelIndex].name.Contains("Resize"))
			{
				game.Inventory.SetItemInSlot(SlotCategory.Action0, inventory.GetFirstItemWithMechanic(Mechanic.Boost));
				game.Inventory.SetItemInSlot(SlotCategory.Action1, inventory.GetFirstItemWithMechanic(Mechanic.Jump));
				game.Inventory.SetItemInSlot(SlotCategory.Action2, inventory.GetFirstItemWithMechanic(Mechanic.Size));
			}
			if (DebugLevels[debugLevelIndex].name.Contains("Turn"))
			{
				game.Inventory.SetItemInSlot(SlotCategory.Action0, inventory.GetFirstItemWithMechanic(Mechanic.Boost));
				game.Inventory.SetItemInSlot(SlotCategory.Action1, inventory.GetFirstItemWithMechanic(Mechanic.Jump));
				game.Inventory.SetItemInSlot(SlotCategory.Action2, inventory.GetFirstItemWithMechanic(Mechanic.Glider));
			}
			if (DebugLevels[debugLevelIndex].name.Contains("Rolling"))
			{
				game.Inventory.SetItemInSlot(SlotCategory.Action0, inventory.GetFirstItemWithMechanic(Mechanic.Boost));
				game.Inventory.SetItemInSlot(SlotCategory.Action1, inventory.GetFirstItemWithMechanic(Mechanic.Jump));
				game.Inventory.SetItemInSlot(SlotCategory.Action2, inventory.GetFirstItemWithMechanic(Mechanic.Glider));
			}
			if (DebugLevels[debugLevelIndex].name.Contains("Slopes"))
			{
				// Slopes is the only preset that puts Dash in Action0 instead of Boost.
				game.Inventory.SetItemInSlot(SlotCategory.Action0, inventory.GetFirstItemWithMechanic(Mechanic.Dash));
				game.Inventory.SetItemInSlot(SlotCategory.Action1, inventory.GetFirstItemWithMechanic(Mechanic.Jump));
				game.Inventory.SetItemInSlot(SlotCategory.Action2, inventory.GetFirstItemWithMechanic(Mechanic.Glider));
			}
			if (DebugLevels[debugLevelIndex].name.Contains("Gravity"))
			{
				game.Inventory.SetItemInSlot(SlotCategory.Action0, inventory.GetFirstItemWithMechanic(Mechanic.Boost));
				game.Inventory.SetItemInSlot(SlotCategory.Action1, inventory.GetFirstItemWithMechanic(Mechanic.Jump));
				game.Inventory.SetItemInSlot(SlotCategory.Action2, inventory.GetFirstItemWithMechanic(Mechanic.Gravity));
			}
			if (DebugLevels[debugLevelIndex].name.Contains("Jetpack"))
			{
				game.Inventory.SetItemInSlot(SlotCategory.Action0, inventory.GetFirstItemWithMechanic(Mechanic.Boost));
				game.Inventory.SetItemInSlot(SlotCategory.Action1, inventory.GetFirstItemWithMechanic(Mechanic.Jump));
				game.Inventory.SetItemInSlot(SlotCategory.Action2, inventory.GetFirstItemWithMechanic(Mechanic.Jetpack));
			}
			if (DebugLevels[debugLevelIndex].name.Contains("Level Boost"))
			{
				game.Inventory.SetItemInSlot(SlotCategory.Action0, inventory.GetFirstItemWithMechanic(Mechanic.Boost));
				game.Inventory.SetItemInSlot(SlotCategory.Action1, inventory.GetFirstItemWithMechanic(Mechanic.Jump));
				// Action2 is cleared rather than left holding whatever was there before.
				game.Inventory.SetItemInSlot(SlotCategory.Action2, null);
			}
			if (DebugLevels[debugLevelIndex].name.Contains("Level Gravity"))
			{
				game.Inventory.SetItemInSlot(SlotCategory.Action0, inventory.GetFirstItemWithMechanic(Mechanic.Boost));
				game.Inventory.SetItemInSlot(SlotCategory.Action1, inventory.GetFirstItemWithMechanic(Mechanic.Jump));
				game.Inventory.SetItemInSlot(SlotCategory.Action2, inventory.GetFirstItemWithMechanic(Mechanic.Gravity));
			}
			if (DebugLevels[debugLevelIndex].name.Contains("Level Glider"))
			{
				game.Inventory.SetItemInSlot(SlotCategory.Action0, inventory.GetFirstItemWithMechanic(Mechanic.Boost));
				game.Inventory.SetItemInSlot(SlotCategory.Action1, inventory.GetFirstItemWithMechanic(Mechanic.Jump));
				game.Inventory.SetItemInSlot(SlotCategory.Action2, inventory.GetFirstItemWithMechanic(Mechanic.Glider));
			}
			if (DebugLevels[debugLevelIndex].name.Contains("Level Rocket"))
			{
				game.Inventory.SetItemInSlot(SlotCategory.Action0, inventory.GetFirstItemWithMechanic(Mechanic.Boost));
				game.Inventory.SetItemInSlot(SlotCategory.Action1, inventory.GetFirstItemWithMechanic(Mechanic.Jump));
				game.Inventory.SetItemInSlot(SlotCategory.Action2, inventory.GetFirstItemWithMechanic(Mechanic.Rocket));
			}
			if (DebugLevels[debugLevelIndex].name.Contains("Level Teleport"))
			{
				game.Inventory.SetItemInSlot(SlotCategory.Action0, null);
				game.Inventory.SetItemInSlot(SlotCategory.Action1, inventory.GetFirstItemWithMechanic(Mechanic.Jump));
				game.Inventory.SetItemInSlot(SlotCategory.Action2, inventory.GetFirstItemWithMechanic(Mechanic.Teleport));
			}
			if (DebugLevels[debugLevelIndex].name.Contains("Level Jetpack"))
			{
				game.Inventory.SetItemInSlot(SlotCategory.Action0, inventory.GetFirstItemWithMechanic(Mechanic.Boost));
				game.Inventory.SetItemInSlot(SlotCategory.Action1, inventory.GetFirstItemWithMechanic(Mechanic.Jump));
				game.Inventory.SetItemInSlot(SlotCategory.Action2, inventory.GetFirstItemWithMechanic(Mechanic.Jetpack));
			}
			if (DebugLevels[debugLevelIndex].name.Contains("Level Timemachine"))
			{
				game.Inventory.SetItemInSlot(SlotCategory.Action0, inventory.GetFirstItemWithMechanic(Mechanic.Boost));
				game.Inventory.SetItemInSlot(SlotCategory.Action1, inventory.GetFirstItemWithMechanic(Mechanic.Jump));
				game.Inventory.SetItemInSlot(SlotCategory.Action2, inventory.GetFirstItemWithMechanic(Mechanic.TimeMachine));
			}
			if (DebugLevels[debugLevelIndex].name.Contains("Level CamZoomTest"))
			{
				game.Inventory.SetItemInSlot(SlotCategory.Action0, inventory.GetFirstItemWithMechanic(Mechanic.Boost));
				game.Inventory.SetItemInSlot(SlotCategory.Action1, inventory.GetFirstItemWithMechanic(Mechanic.Jump));
				game.Inventory.SetItemInSlot(SlotCategory.Action2, inventory.GetFirstItemWithMechanic(Mechanic.Glider));
			}
		}
	}
}
