/*
 * Drives the graphics settings panel. A click on a child button, matched by a substring of its
 * name, changes render scale, quality level, post-processing, main-light shadows or fullscreen.
 * The change is applied at once to the Universal Render Pipeline asset, the camera or the screen,
 * and the localized labels are redrawn. Render scale, post-processing and shadow values are copied
 * into the shared save game, and quality changes go through Main and then
 * Game.CopyQualitySettingsToSaveGame. Labels read the live render and screen state, so they show
 * what is in effect.
 */
using System;
using UnityEngine;
using StringConstants = Zenvelin.Helpers.StringConstants;

namespace Zenvelin.SBR2
{
	public class UiSettingsContentGraphics : MonoBehaviour, Zenvelin.InputSystem.IUiEventReceiver, Zenvelin.InputSystem.IKeyEventReceiver
	{
		public SaveGameProvider SaveGameProvider;
		public TMPro.TextMeshProUGUI QualityTextTf;
		public TMPro.TextMeshProUGUI RenderScaleTextTf;
		public TMPro.TextMeshProUGUI PostProTextTf;
		public TMPro.TextMeshProUGUI ShadowsTextTf;
		public TMPro.TextMeshProUGUI FullScreenTextTf;

		/// <summary>
		/// Filled lazily by the Game getter through the "game" tag. Game.Camera supplies the camera
		/// data used for post-processing.
		/// </summary>
		protected Game game;
		public Game Game
		{
			get
			{
				if (game == null)
					game = GameObject.FindGameObjectWithTag("game").GetComponent<Game>();
				return game;
			}
		}

		public void OnEnable()
		{
			updateTextfieldsFromSaveGame();
		}



		public bool OnKeyUp(KeyCode key)
		{
			return false;
		}

		public bool OnPointerClick(GameObject target)
		{
			if (target.transform.IsChildOf(transform))
			{
				if (target.name.Contains("Btn Main Render Scale Minus"))
				{
					// Render scale lives on the pipeline asset of the current quality level, read
					// as a URP asset, so a change affects only that level.
					UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset pipeline = UnityEngine.QualitySettings.GetRenderPipelineAssetAt(UnityEngine.QualitySettings.GetQualityLevel()) as UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset;

					// Steps are 0.1, clamped to 0.1..1.9. For example, 0.15 - 0.1 = 0.05 becomes
					// 0.1, and the clamped pipeline value is what gets saved.
					pipeline.renderScale = Mathf.Clamp(pipeline.renderScale - 0.1f, 0.1f, 1.9f);
					SaveGameProvider.SaveGame.GfxRenderScale = pipeline.renderScale;

					updateRenderScaleText();
					return true;
				}
				else if (target.name.Contains("Btn Main Render Scale Plus"))
				{
					UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset pipeline = UnityEngine.QualitySettings.GetRenderPipelineAssetAt(UnityEngine.QualitySettings.GetQualityLevel()) as UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset;

					pipeline.renderScale = Mathf.Clamp(pipeline.renderScale + 0.1f, 0.1f, 1.9f);
					SaveGameProvider.SaveGame.GfxRenderScale = pipeline.renderScale;

					updateRenderScaleText();
					return true;
				}
				else if (target.name.Contains("Btn Main Quality Minus"))
				{
					if (Main.Instance)
					{
						// At level 0 nothing changes, but the labels are still redrawn and the
						// click counts as handled.
						if (UnityEngine.QualitySettings.GetQualityLevel() > 0)
						{
							// The level is switched first, and then the resulting settings are
							// copied into the save game.
							Main.Instance.ChangeQualityIgnoringSaveGame(UnityEngine.QualitySettings.GetQualityLevel() - 1);
							Game.CopyQualitySettingsToSaveGame();
						}
						updateQualityText();
						return true;
					}
				}
				else if (target.name.Contains("Btn Main Quality Plus"))
				{
					if (Main.Instance)
					{
						// With the count fixed at five, level 4 is the highest. A plus click there
						// only redraws the labels.
						int numQualityLevels = 5;
						if (UnityEngine.QualitySettings.GetQualityLevel() + 1 < numQualityLevels)
						{
							Main.Instance.ChangeQualityIgnoringSaveGame(UnityEngine.QualitySettings.GetQualityLevel() + 1);
							Game.CopyQualitySettingsToSaveGame();
						}
						updateQualityText();
						return true;
					}
				}
				else if (target.name.Contains("Btn Main Toggle PostProcessing"))
				{
					// Post-processing is a flag on Game.Camera's URP camera data and is saved as 1
					// or 0.
					var cameraData = Game.Camera.GetComponent<UnityEngine.Rendering.Universal.UniversalAdditionalCameraData>();
					cameraData.renderPostProcessing = !cameraData.renderPostProcessing;
					SaveGameProvider.SaveGame.GfxPostProcessing = cameraData.renderPostProcessing ? 1 : 0;
					updatePostProText();
					return true;
				}
				else if (target.name.Contains("Btn Main Toggle Shadows"))
				{
					// The value read back after the toggle drives both the saved 1 or 0 and the
					// label.
					Zenvelin.Helpers.UtilsUniversalRenderPipelineAsset.CurrentMainLightCastShadows = !Zenvelin.Helpers.UtilsUniversalRenderPipelineAsset.CurrentMainLightCastShadows;
					SaveGameProvider.SaveGame.GfxShadows = Zenvelin.Helpers.UtilsUniversalRenderPipelineAsset.CurrentMainLightCastShadows ? 1 : 0;
					updateCastShadowsText();
					return true;
				}
				else if (target.name.Contains("Btn Main Toggle Fullscreen"))
				{
					// The label below reads Screen.fullScreen after the toggle.
					Zenvelin.Helpers.Utils.ToggleFullscreen(1200, 675);
					updateFullScreenText();
					return true;
				}

				else if (target.name.Contains("Btn Main Change Language"))
				{
					// Not marked as handled, so the click ends at return false.
					Main.Instance.ShowChangeLanguageDialog();
				}

				else
				{
					// Unrecognized children of the panel are only logged.
					Debug.Log(name + ": " + target.name);
				}
			}
			return false;
		}

		public bool OnKeyDown(KeyCode key)
		{
			return false;
		}

		public bool OnPointerDown(GameObject target)
		{
			return false;
		}

		public bool OnPointerUp(GameObject target)
		{
			return false;
		}

		public bool OnTouchEnd(GameObject target)
		{
			return false;
		}

		public bool OnTouchStart(GameObject target)
		{
			return false;
		}



		/// <summary>
		/// Goes through updateQualityText, which redraws all five labels.
		/// </summary>
		protected void updateTextfieldsFromSaveGame()
		{
			updateQualityText();
		}

		/// <summary>
		/// Redraws the quality label and then every other label, since a quality change switches
		/// the pipeline asset that render scale is read from.
		/// </summary>
		protected void updateQualityText()
		{
			// Level names are looked up as "QualityLevel" plus the index, so level 2 uses the term
			// "QualityLevel2".
			string levelName = Localize.Term("QualityLevel" + UnityEngine.QualitySettings.GetQualityLevel());

			Localize.SetTermAndLocalizeFont(QualityTextTf,
				"QualityLevel",
				Localize.Font.FontHeader,
				Localize.Preset.Default,
				levelName
			);

			updateRenderScaleText();

			updatePostProText();

			updateCastShadowsText();

			updateFullScreenText();
		}

		protected void updateRenderScaleText()
		{
			UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset pipeline = UnityEngine.QualitySettings.GetRenderPipelineAssetAt(UnityEngine.QualitySettings.GetQualityLevel()) as UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset;

			// Shown as a whole percentage, so a scale of 0.9 shows "90".
			Localize.SetTermAndLocalizeFont(RenderScaleTextTf,
				"RenderScale",
				Localize.Font.FontHeader,
				Localize.Preset.Default,
				UtilsGame.FormatNumber(pipeline.renderScale * 100f, 0, false)
			);
		}

		protected void updatePostProText()
		{
			// The label reflects the camera's current flag, not the saved value.
			var cameraData = Game.Camera.GetComponent<UnityEngine.Rendering.Universal.UniversalAdditionalCameraData>();

			Localize.SetTermAndLocalizeFont(PostProTextTf,
				"PostEffectSetting",
				Localize.Font.FontHeader,
				Localize.Preset.Default,
				Localize.Term(cameraData.renderPostProcessing ? "On" : "Off")
			);
		}

		protected void updateCastShadowsText()
		{
			Localize.SetTermAndLocalizeFont(ShadowsTextTf,
				"ShadowsSetting",
				Localize.Font.FontHeader,
				Localize.Preset.Default,
				Localize.Term(Zenvelin.Helpers.UtilsUniversalRenderPipelineAsset.CurrentMainLightCastShadows ? "On" : "Off")
			);
		}

		protected void updateFullScreenText()
		{
			// Reads the live screen state rather than any saved value.
			bool isFullScreen = UnityEngine.Screen.fullScreen;

			Localize.SetTermAndLocalizeFont(FullScreenTextTf,
				"FullscreenSetting",
				Localize.Font.FontHeader,
				Localize.Preset.Default,
				Localize.Term(isFullScreen ? "On" : "Off")
			);
		}
	}
}
