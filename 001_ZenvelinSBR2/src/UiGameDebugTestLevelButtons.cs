/*
 * Input wrapper for the test-level button bar: it is registered on UiStack.DebugButtons2, takes
 * input while enabled, releases it when disabled, and forwards clicks to GameDebugTestLevel, which
 * handles only ChangeLevel.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenvelin.Helpers;
using TMPro;

namespace Zenvelin.SBR2
{
	public class UiGameDebugTestLevelButtons : Zenvelin.InputSystem.UiBaseForMatrix<Zenvelin.SBR2.UiStack>
	{
		protected GameDebugTestLevel gameDebugTestLevel;

		void Awake()
		{
			gameDebugTestLevel = Utils.FindObjectInAllLoadedScenes<GameDebugTestLevel>();
		}

		public override UiStack GetUiStack()
		{
			return UiStack.DebugButtons2;
		}

		void OnEnable()
		{
			// make clickable
			SetInputEnabled(true);
		}

		void OnDisable()
		{
			// make others clickable
			SetInputEnabled(false);
		}

		public override bool OnPointerClick(GameObject target)
		{
			return gameDebugTestLevel.OnPointerClick(target);
		}
	}
}
