/*
 * Input wrapper for the debug button bar: it is registered on UiStack.DebugButtons1, accepts input
 * while enabled, hides the ToggleSlots button until a level is loaded, and passes clicks to
 * GameDebug.
 */
using Zenvelin.Helpers;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Zenvelin.SBR2
{
	public class UiGameDebugButtons : Zenvelin.InputSystem.UiBaseForMatrix<Zenvelin.SBR2.UiStack>
	{
		protected GameDebug gameDebug;
		public GameObject ToggleSlotsBtn;

		void Awake()
		{
			gameDebug = Utils.FindObjectInAllLoadedScenes<GameDebug>();
		}

		public override UiStack GetUiStack()
		{
			return UiStack.DebugButtons1;
		}

		void OnEnable()
		{
			// make clickable
			SetInputEnabled(true);
		}

		void OnDisable()
		{
			// Returns early, leaving input enabled, whenever the button, GameDebug or its Game is
			// missing.
			if (this.ToggleSlotsBtn == null || this.ToggleSlotsBtn.gameObject == null 
				|| gameDebug == null || gameDebug.Game == null)
				return;

			// make others clickable
			SetInputEnabled(false);
		}

		void Update()
		{
			if (this.ToggleSlotsBtn == null || this.ToggleSlotsBtn.gameObject == null 
				|| gameDebug == null || gameDebug.Game == null)
				return;
			
			this.ToggleSlotsBtn.gameObject.SetActive(gameDebug.Game.IsALevelLoaded);
		}

		public override bool OnPointerClick(GameObject target)
		{
			return gameDebug.OnPointerClick(target);
		}
	}
}
