/*
 * Holds the eight slot dropdowns that GameDebug fills and listens to when the slot panel opens; it
 * shares UiStack.Debug with the info panel, and GameDebug's click handling keeps only one of the
 * two open.
 */
using Zenvelin.Helpers;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Zenvelin.SBR2
{
	public class UiGameDebugSlots : Zenvelin.InputSystem.UiBaseForMatrix<Zenvelin.SBR2.UiStack>
	{
		public TMP_Dropdown DebugSlotAction0;
		public TMP_Dropdown DebugSlotAction1;
		public TMP_Dropdown DebugSlotAction2;
		public TMP_Dropdown DebugSlotBike;
		public TMP_Dropdown DebugSlotHelmet;
		public TMP_Dropdown DebugSlotSuit;
		public TMP_Dropdown DebugSlotAbility;
		public TMP_Dropdown DebugSlotConsumeable;

		protected GameDebug gameDebug;

		public override UiStack GetUiStack()
		{
			return UiStack.Debug;
		}

		void Awake()
		{
			gameDebug = Utils.FindObjectInAllLoadedScenes<GameDebug>();
		}
	}
}
