/*
 * Drives a debug menu panel. Each click on a child button is matched by a substring of its
 * GameObject name and applies one change: saving, granting a test reward, resetting save data, or
 * adjusting quality, render scale, post-processing, frame rate, HUD visibility, camera distance
 * and main-light shadows. Input is registered with the input matrix in Update once a matrix exists
 * and released in OnDisable, and addedToMatrix keeps those two calls paired. OnEnable fills the
 * button labels through the update*Text helpers, each of which re-reads live engine or game state.
 * The panel hands control to the game debug buttons or the server debug panel by deactivating
 * itself.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenvelin.Helpers;
using System;
using TMPro;
using Zenvelin.InputSystem;
using System.Linq;
using Zenvelin.Rewind;
using UnityEngine.Video;
using Candlelight.UI;
using UnityEngine.Rendering.Universal;

namespace Zenvelin.SBR2
{
	public class UiDebugMainCtn : UiBaseForMatrix<UiStack>
	{
		public UserAnchorProvider UserAnchorProvider;
		public SaveGameProvider SaveGameProvider;
		public RuntimeDataProvider RuntimeDataProvider;
		public TextMeshProUGUI QualityBtnText;
		public TextMeshProUGUI RenderScaleText;
		public TextMeshProUGUI PostProText;
		public TextMeshProUGUI FpsText;
		public TextMeshProUGUI ToggleHudText;
		public TextMeshProUGUI CamOffsetText;
		public TextMeshProUGUI CastShadowsText;

		public UiDebugServerCtn UiDebugServerCtn;

		/// <summary>
		/// Canvases hidden by the HUD toggle. A non-empty list is the only record that the HUD is
		/// hidden, so it is cleared once they are re-enabled.
		/// </summary>
		protected List<Canvas> hiddenCanvases = new List<Canvas>();
		protected bool addedToMatrix;

		/// <summary>
		/// Copy of Application.targetFrameRate, taken in OnEnable and after each FPS toggle. The
		/// toggle branches on this copy, not on the engine value.
		/// </summary>
		protected int currentFPS;

		protected Game game;
		/// <summary>
		/// Finds the Game in any loaded scene on first access and caches it. The camera offset
		/// buttons and their label reach Cameraman through this property.
		/// </summary>
		public Game Game
		{
			get
			{
				if (game == null)
					game = Utils.FindObjectInAllLoadedScenes<Game>();
				return game;
			}
		}

		public override UiStack GetUiStack()
		{
			return UiStack.Debug;
		}

		public void Update()
		{
			// Registration waits until the input matrix exists, because the panel may be enabled
			// earlier. The flag makes registration happen once per enable.
			if (!addedToMatrix && InputMatrixProvider.InputMatrix.HasMatrix())
			{
				SetInputEnabled(true);
				addedToMatrix = true;
			}
		}

		public void OnEnable()
		{
			// Deactivate game debug
			var gameDebug = Utils.FindObjectInAllLoadedScenes<GameDebug>(false);
			// Turns off the game debug buttons if they are showing, so the two debug UIs are never
			// shown together. The Debug Game button does the reverse handover.
			if (gameDebug != null && gameDebug.GameDebugButtonsCtn.activeSelf)
			{
				gameDebug.ToggleGameDebugButtons();
			}

			currentFPS = Application.targetFrameRate;

			updateQualityText();
			updateRenderScaleText();
			updatePostProText();
			updateFpsText();
			updateHudText();
			updateCamOffsetText();
			updateCastShadowsText();
		}

		public void OnDisable()
		{
			// Unregisters only if Update registered, so a panel disabled before the matrix existed
			// makes no unbalanced call.
			if (addedToMatrix)
			{
				addedToMatrix = false;
				SetInputEnabled(false);
			}
		}

		public override bool OnPointerClick(GameObject target)
		{
			// Clicks outside this panel's hierarchy are not handled and return false. Every test
			// below is a substring match on the clicked object's name, so branch order matters
			// where names overlap.
			if (target.transform.IsChildOf(this.transform))
			{
				bool hideAfter = true;

				if (target.name.Contains("Btn Main Debug Save"))
				{
					var game = Utils.FindObjectInAllLoadedScenes<Game>();
					// Links the current inventory into the save before persisting. The logged
					// value is whatever Persist returns.
					this.SaveGameProvider.SaveGame.LinkInventory(game.Inventory);
					Debug.Log("Debug saving, result: " + this.SaveGameProvider.Persist());
					return true;
				}
				else if (target.name.Contains("Btn Main Debug Reward"))
				{
					var rewards = Utils.FindObjectInAllLoadedScenes<Rewards>();
					AbilityReward armor = null;
					// A bundle with 5 as its sixth value (chips), the only non-zero amount.
					var chips = new ResourceBundle(0, 0, 0, 0, 0, 5, 0);

					var reward = new RewardBundle(null, armor, chips, 0);
					
					string title = null;
					string subline = null;
					rewards.ShowGenericRewards(rewards:reward, persistRewards:true, Rewards.PresentAs.None, presentEachResource:true, title, subline, null, false);
					return true;
				}
				else if (target.name.Contains("Btn Main Debug Reset") && !target.name.Contains("Btn Main Debug Reset Completely"))
				{
					this.SaveGameProvider.SaveGame.Reset(resetInitializationData: false);
					this.SaveGameProvider.Persist();
					return true;
				}
				else if (target.name.Contains("Btn Main Debug Reset Completely"))
				{
					// A full reset also clears initialization data, deletes the user anchor and
					// quits the application.
					this.SaveGameProvider.SaveGame.Reset(resetInitializationData: true);
					this.SaveGameProvider.Persist();
					this.UserAnchorProvider.DoReset(delete: true);
					Utils.Quit();
					return true;
				}
				else if (target.name.Contains("Btn Main Use Gravity Inverted Controls"))
				{
					this.SaveGameProvider.SaveGame.UseGravityInvertedControls = !this.SaveGameProvider.SaveGame.UseGravityInvertedControls;

					this.SaveGameProvider.Persist();

					// Relabels the first TextMeshPro text under the clicked button with the new
					// state.
					var label = target.gameObject.GetComponentInChildren<TextMeshProUGUI>();
					label.text = "Gravity Inv. Controls\n<size=70%> currently " + (this.SaveGameProvider.SaveGame.UseGravityInvertedControls ? "ON" : "OFF") + " </size>";
					return true;
				}
				else if (target.name.Contains("Btn Main Debug Game"))
				{
					var gameDebug = Utils.FindObjectInAllLoadedScenes<GameDebug>(false);
					if (gameDebug)
					{
						this.gameObject.SetActive(false);
						SetActiveAndInput(false);
						gameDebug.ToggleGameDebugButtons();
					}
					return true;
				}
				else if (target.name.Contains("Btn Main Quality Plus"))
				{
					var main = Utils.FindObjectInAllLoadedScenes<Main>(false);
					if (main)
					{
						// Quality indices run from 0 to 4. At level 4, 4 + 1 = 5 fails the test
						// and nothing changes, and the minus branch stops at 0 the same way.
						// updateQualityText then refreshes the dependent labels.
						if (QualitySettings.GetQualityLevel() + 1 < 5)
							main.ChangeQualityIgnoringSaveGame(QualitySettings.GetQualityLevel() + 1);
						updateQualityText();
					}
					hideAfter = false;
					return true;
				}
				else if (target.name.Contains("Btn Main Quality Minus"))
				{
					var main = Utils.FindObjectInAllLoadedScenes<Main>(false);
					if (main)
					{
						if (QualitySettings.GetQualityLevel() > 0)
							main.ChangeQualityIgnoringSaveGame(QualitySettings.GetQualityLevel() - 1);
						updateQualityText();
					}
					hideAfter = false;
					return true;
				}
				else if (target.name.Contains("Btn Main Quality Render Scale Minus"))
				{
					UniversalRenderPipelineAsset pipelineAsset = QualitySettings.GetRenderPipelineAssetAt(QualitySettings.GetQualityLevel()) as UniversalRenderPipelineAsset;
					// Changes the URP asset of the current quality level in steps of 0.1, kept
					// within 0.1 to 1.9. For example, 0.1 - 0.1 = 0.0 is clamped back to 0.1.
					pipelineAsset.renderScale = Mathf.Clamp(pipelineAsset.renderScale - 0.1f, 0.1f, 1.9f);
					updateRenderScaleText();
					hideAfter = false;
					return true;
				}
				else if (target.name.Contains("Btn Main Quality Render Scale Plus"))
				{
					UniversalRenderPipelineAsset pipelineAsset = QualitySettings.GetRenderPipelineAssetAt(QualitySettings.GetQualityLevel()) as UniversalRenderPipelineAsset;
					pipelineAsset.renderScale = Mathf.Clamp(pipelineAsset.renderScale + 0.1f, 0.1f, 1.9f);
					updateRenderScaleText();
					hideAfter = false;
					return true;
				}
				else if (target.name.Contains("Btn Main Toggle PostProcessing"))
				{
					// Toggles post-processing on the main camera only.
					var cameraData = Camera.main.gameObject.GetComponent<UniversalAdditionalCameraData>();
					cameraData.renderPostProcessing = !cameraData.renderPostProcessing;
					updatePostProText();
					return true;
				}
				else if (target.name.Contains("Btn Main Toggle Fps"))
				{
					// Switches between 30 and the display refresh rate. A stored 60 becomes 30,
					// and a stored 30 becomes the refresh rate, such as 144. A value below 30,
					// such as -1, matches neither branch and stays as it is.
					if (currentFPS > 30)
					{
						Application.targetFrameRate = 30;
					}
					else if (currentFPS == 30)
					{
						Application.targetFrameRate = Screen.currentResolution.refreshRate;
					}
					currentFPS = Application.targetFrameRate;
					updateFpsText();
					return true;
				}
				else if (target.name.Contains("Btn Main Toggle HUD"))
				{
					if (hiddenCanvases.Count > 0) // enable
					{
						foreach (var canvas in hiddenCanvases)
						{
							canvas.enabled = true;
						}
						hiddenCanvases.Clear();
					}
					else // disable
					{
						// Hides every canvas that is not under this panel's parent, so the debug
						// UI itself stays visible. The hidden canvases are remembered so the next
						// click re-enables exactly those.
						hiddenCanvases = Utils.FindObjectsInAllLoadedScenes<Canvas>(false).Where(c => !c.transform.IsChildOf(this.transform.parent)).ToList();
						foreach (var canvas in hiddenCanvases)
						{
							canvas.enabled = false;
						}
					}

					updateHudText();
					return true;
				}
				else if (target.name.Contains("Btn Main Cam Plus"))
				{
					// Changes the camera's distance offset by one per click. No bound is applied
					// here.
					Game.Cameraman.DistanceOffset++;
					updateCamOffsetText();
					hideAfter = false;
					return true;
				}
				else if (target.name.Contains("Btn Main Cam Minus"))
				{
					Game.Cameraman.DistanceOffset--;
					updateCamOffsetText();
					hideAfter = false;
					return true;
				}
				else if (target.name.Contains("Btn Main Debug Server"))
				{
					// Hides this panel and its input, then activates the server debug panel with
					// input.
					this.gameObject.SetActive(false);
					SetActiveAndInput(false);
					this.UiDebugServerCtn.SetActiveAndInput(true);
					return true;
				}
				else if (target.name.Contains("Btn Main Toggle Shadows"))
				{
					// Flips the main-light shadow flag through the static helper and leaves the
					// panel open.
					UtilsUniversalRenderPipelineAsset.CurrentMainLightCastShadows = !UtilsUniversalRenderPipelineAsset.CurrentMainLightCastShadows;
					updateCastShadowsText();
					hideAfter = false;
					return true;
				}

				// Every matched button above returns before this point, so the hideAfter = false
				// assignments never reach it. Only unmatched names get here, and hideAfter is
				// always true at this point.
				if (hideAfter)
				{
					this.gameObject.SetActive(false);
				}

			}
			return false;
		}

		protected void updateQualityText()
		{
			string qualityText = "";
			// Maps indices 0 to 4 to names. Any other index leaves the name empty, so only the
			// number is shown.
			if (QualitySettings.GetQualityLevel() == 0) qualityText = "bad";
			if (QualitySettings.GetQualityLevel() == 1) qualityText = "low";
			if (QualitySettings.GetQualityLevel() == 2) qualityText = "mid";
			if (QualitySettings.GetQualityLevel() == 3) qualityText = "high";
			if (QualitySettings.GetQualityLevel() == 4) qualityText = "ultra";

			QualityBtnText.text = "Quality:\n<size=70%>" + QualitySettings.GetQualityLevel() + " " + qualityText + "</size>";
			// The render scale label reads the asset of the current level, so it and the other two
			// labels are refreshed after a quality change.
			updateRenderScaleText();
			updatePostProText();
			updateCastShadowsText();
		}

		protected void updateRenderScaleText()
		{
			UniversalRenderPipelineAsset pipelineAsset = QualitySettings.GetRenderPipelineAssetAt(QualitySettings.GetQualityLevel()) as UniversalRenderPipelineAsset;
			// Shows the scale formatted with two digits.
			RenderScaleText.text = "RenderScale:\n<size=70%>" + UtilsGame.FormatNumber(pipelineAsset.renderScale, digits: 2) + "</size>";
		}

		protected void updatePostProText()
		{
			var cameraData = Camera.main.gameObject.GetComponent<UniversalAdditionalCameraData>();
			bool isOn = cameraData.renderPostProcessing;
			PostProText.text = "Toggle PostPro\n<size=70%>is " + (isOn ? "ON" : "OFF") + "</size>";
		}

		protected void updateFpsText()
		{
			FpsText.text = "Toggle FPS\n<size=70%>is " + currentFPS + "</size>";
		}

		protected void updateHudText()
		{
			// Prints the bool, showing True while canvases are hidden and False otherwise.
			ToggleHudText.text = "Toggle HUD\n<size=70%>is " + (hiddenCanvases.Count > 0) + "</size>";
		}

		protected void updateCamOffsetText()
		{
			CamOffsetText.text = "Cam Offset\n<size=70%>is " + Game.Cameraman.DistanceOffset + "</size>";
		}

		protected void updateCastShadowsText()
		{
			CastShadowsText.text = "Shadows\n<size=70%>is " + (UtilsUniversalRenderPipelineAsset.CurrentMainLightCastShadows ? "ON" : "OFF") + "</size>";
		}
	}
}
