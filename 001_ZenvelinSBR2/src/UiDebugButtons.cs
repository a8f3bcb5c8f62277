/*
 * Debug-button panel that joins the input matrix on the first Update after a matrix exists and
 * leaves it on disable. It shows its Canvas only while the runtime data allows both in-game and
 * debug HUDs. Clicks are recognised by button name: one toggles the main debug container, and the
 * other flips the static ShowDebugCanvases flag. Flipping it either hides every UiDebugCanvas and
 * records each one in the static HiddenDebugCanvases list, or re-shows the recorded ones.
 * UiDebugCanvas reads the same two statics in Awake, so canvases created while debug canvases are
 * hidden join that list as well.
 */
using System.Collections.Generic;
using Zenvelin.Helpers;
using Zenvelin.InputSystem;
using UnityEngine;

namespace Zenvelin.SBR2
{
	public class UiDebugButtons : UiBaseForMatrix<UiStack>
	{
		public SaveGameProvider SaveGameProvider;
		public RuntimeDataProvider RuntimeDataProvider;

		public GameObject MainDebugCtn;
		public GameObject ShowDebugCtnBtn;
		public GameObject Fps;

		public static bool ShowDebugCanvases = true;
		public static List<UiDebugCanvas> HiddenDebugCanvases = new List<UiDebugCanvas>();

		protected bool addedToMatrix = false;

		protected Canvas canvas;
		public Canvas Canvas
		{
			get
			{
				if (canvas == null)
					canvas = GetComponent<Canvas>();

				return canvas;
			}
		}

		public override UiStack GetUiStack()
		{
			return UiStack.DebugButtons0;
		}

		public void Update()
		{
			if (!addedToMatrix && InputMatrixProvider.InputMatrix.HasMatrix())
			{
				SetInputEnabled(true);
				addedToMatrix = true;
			}

			// Runtime data that is still null counts as hidden.
			bool shouldBeVisible = RuntimeDataProvider.Data != null && RuntimeDataProvider.Data.ShowInGameHUDs && RuntimeDataProvider.Data.ShowDebugHUDs;
			if (Canvas.enabled != shouldBeVisible)
			{
				Canvas.enabled = shouldBeVisible;
			}
		}

		public void OnDisable()
		{
			if (addedToMatrix)
			{
				// Cleared so that the next Update after re-enabling registers with the input
				// matrix again.
				addedToMatrix = false;
				SetInputEnabled(false);
			}
		}

		public override bool OnPointerClick(GameObject target)
		{
			if (target.transform.IsChildOf(transform))
			{
				if (target.name.Contains("Btn Main Debug Open Ctn"))
				{
					MainDebugCtn.SetActive(!MainDebugCtn.activeSelf);
					return true;
				}
				else if (target.name.Contains("Btn Main Debug Show Buttons"))
				{
					ShowDebugCanvases = !ShowDebugCanvases;
					if(ShowDebugCtnBtn.activeSelf)
						MainDebugCtn.SetActive(false);
					ShowDebugCtnBtn.SetActive(ShowDebugCanvases);
					Fps.SetActive(ShowDebugCanvases);

					if (!ShowDebugCanvases)
					{
						Utils.FindObjectsInAllLoadedScenes<UiDebugCanvas>(false).ForEach((c) =>
						{
							c.SetVisible(ShowDebugCanvases);
							HiddenDebugCanvases.Add(c);
						});
					}
					else
					{
						HiddenDebugCanvases.ForEach((c) =>
						{
							// Skips entries whose objects were destroyed while they were hidden.
							if(c != null)
								c.SetVisible(ShowDebugCanvases);
						});
						HiddenDebugCanvases.Clear();
					}
					return true;
				}
			}
			return false;
		}
	}
}
