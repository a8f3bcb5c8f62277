/*
 * Drives the general settings panel. A click on a child button is recognized by a substring of the
 * clicked object's name. It changes an audio or display value in the shared save game, applies
 * that value at once to MasterAudio or the debug overlays, and redraws the matching localized
 * label. A change only marks the save game as dirty, and it is written once through
 * SaveGameProvider.Persist when the component is disabled. While enabled, the panel also listens
 * for language changes and redraws every label.
 */
using System;
using UnityEngine;
using StringConstants = Zenvelin.Helpers.StringConstants;

namespace Zenvelin.SBR2
{
	public class UiSettingsContentGeneral : MonoBehaviour, Zenvelin.InputSystem.IUiEventReceiver, Zenvelin.InputSystem.IKeyEventReceiver
	{
		public SaveGameProvider SaveGameProvider;
		public TMPro.TextMeshProUGUI MusicVolumeTf;
		public TMPro.TextMeshProUGUI SoundEffectsVolumeTf;
		public TMPro.TextMeshProUGUI ShowDebugInfosTf;
		public TMPro.TextMeshProUGUI ButtonsSoundsTf;
		public TMPro.TextMeshProUGUI EnableAudioTf;

		/// <summary>
		/// Filled lazily by the Game getter through the "game" tag. The lookup runs again on each
		/// access while the field is still null.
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

		/// <summary>
		/// Cleared on enable and set by any change, so OnDisable persists only when something
		/// changed during this visit.
		/// </summary>
		protected bool saveNeeded = false;

		public void OnEnable()
		{
			saveNeeded = false;
			updateTextfieldsFromSaveGame();
			// Removing before adding keeps one subscription even if OnEnable runs twice without
			// OnDisable in between.
			I2.Loc.LocalizationManager.OnLocalizeEvent -= onLanguageChanged;
			I2.Loc.LocalizationManager.OnLocalizeEvent += onLanguageChanged;
		}

		public void OnDisable()
		{
			I2.Loc.LocalizationManager.OnLocalizeEvent -= onLanguageChanged;

			// Writing here collects all clicks of one visit into a single persist call.
			if (saveNeeded)
			{
				SaveGameProvider.Persist();
			}
		}

		private void onLanguageChanged()
		{
			updateTextfieldsFromSaveGame();
		}

		public bool OnKeyUp(KeyCode key)
		{
			return false;
		}

		public bool OnPointerClick(GameObject target)
		{
			// Clicks on objects outside this panel fall through to return false, leaving them for
			// other receivers.
			if (target.transform.IsChildOf(transform))
			{
				// Branches match with Contains and the first match wins, so a button name
				// containing two of these phrases takes the earlier branch.
				if(target.name.Contains("Btn Sound Effect Minus"))
				{
					// Steps are 0.1, clamped to 0..1. For example, 0.95 + 0.1 = 1.05 becomes 1,
					// which the label shows as "100".
					SaveGameProvider.SaveGame.SoundEffectsVolume = Mathf.Clamp(SaveGameProvider.SaveGame.SoundEffectsVolume - 0.1f, 0f, 1f);

					saveNeeded = true;
					updateSoundEffetcsVolume();
					updateSoundEffetcsVolumeText();
					return true;
				}
				else if (target.name.Contains("Btn Sound Effect Plus"))
				{
					SaveGameProvider.SaveGame.SoundEffectsVolume = Mathf.Clamp(SaveGameProvider.SaveGame.SoundEffectsVolume + 0.1f, 0f, 1f);

					saveNeeded = true;
					updateSoundEffetcsVolume();
					updateSoundEffetcsVolumeText();
					return true;
				}
				else if (target.name.Contains("Btn Music Minus"))
				{
					// Without a Main instance the volume stays unchanged and the click ends at
					// return false.
					if (Main.Instance)
					{
						SaveGameProvider.SaveGame.MusicVolume = Mathf.Clamp(SaveGameProvider.SaveGame.MusicVolume - 0.1f, 0f, 1f);

						saveNeeded = true;
						updateMusicVolume();
						updateMusicVolumeText();
						return true;
					}
				}
				else if (target.name.Contains("Btn Music Plus"))
				{
					if (Main.Instance)
					{
						SaveGameProvider.SaveGame.MusicVolume = Mathf.Clamp(SaveGameProvider.SaveGame.MusicVolume + 0.1f, 0f, 1f);

						saveNeeded = true;
						updateMusicVolume();
						updateMusicVolumeText();
						return true;
					}
				}

				else if (target.name.Contains("Btn Main Change Language"))
				{
					// This branch and the two toggles below do not return true, so these clicks
					// end at return false.
					Main.Instance.ShowChangeLanguageDialog();
				}

				else if (target.name.Contains("Btn Button Sounds"))
				{
					SaveGameProvider.SaveGame.ButtonSounds = !SaveGameProvider.SaveGame.ButtonSounds;

					saveNeeded = true;
					updateButtonSoundsText();
				}

				else if (target.name.Contains("Btn Enable Audio"))
				{
					SaveGameProvider.SaveGame.EnableAudio = !SaveGameProvider.SaveGame.EnableAudio;

					saveNeeded = true;
					updateEnableAudio();
					updateEnableAudioText();
				}

				else if (target.name.Contains("Btn Show Debug Info"))
				{
					SaveGameProvider.SaveGame.ShowBuildInfo = !SaveGameProvider.SaveGame.ShowBuildInfo;
					// ShowFps is set to the new ShowBuildInfo value, so both flags match
					// afterwards even if they differed before.
					SaveGameProvider.SaveGame.ShowFps = SaveGameProvider.SaveGame.ShowBuildInfo;

					saveNeeded = true;
					updateShowDebugInfosText();

					// Either overlay may be missing, and each one found is told to update its
					// visibility.
					var buildInfo = Zenvelin.Helpers.Utils.FindObjectInAllLoadedScenes<UiBuildInfo>(true);
					if (buildInfo != null)
						buildInfo.UpdateVisibility();

					var fps = Zenvelin.Helpers.Utils.FindObjectInAllLoadedScenes<UiFps>(true);
					if (fps != null)
						fps.UpdateVisibility();
				}

				else
				{
					// Unrecognized children of the panel are only logged.
					Debug.Log(name + ": " + target.name);
				}
			}
			return false;
		}

		/// <summary>
		/// Applies EnableAudio to all MasterAudio sound: off mutes everything, on unmutes
		/// everything.
		/// </summary>
		private void updateEnableAudio()
		{
			if (!SaveGameProvider.SaveGame.EnableAudio)
			{
				DarkTonic.MasterAudio.MasterAudio.MuteEverything();
			}
			else 
			{
				DarkTonic.MasterAudio.MasterAudio.UnmuteEverything();
			}
		}

		protected void updateSoundEffetcsVolume()
		{
			// The effects volume becomes the volume of the bus named by Config.AudioEffectsBusId.
			DarkTonic.MasterAudio.MasterAudio.SetBusVolumeByName(Config.AudioEffectsBusId, SaveGameProvider.SaveGame.SoundEffectsVolume);
		}

		protected void updateMusicVolume()
		{
			// The playlist controller is looked up by name on each call, then takes the saved
			// music volume.
			var playlistController = DarkTonic.MasterAudio.PlaylistController.InstanceByName(Config.AudioMusicPlaylistControllerId, true);
			playlistController.PlaylistVolume = SaveGameProvider.SaveGame.MusicVolume;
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
		/// Redraws every label from the save game; called on enable and after each language change.
		/// </summary>
		protected void updateTextfieldsFromSaveGame()
		{
			updateMusicVolumeText();
			updateSoundEffetcsVolumeText();
			updateShowDebugInfosText();
			updateButtonSoundsText();
			updateEnableAudioText();
		}

		protected void updateMusicVolumeText()
		{
			// The 0..1 volume times 100 is formatted with no decimals, so 0.3 shows "30".
			Localize.SetTermAndLocalizeFont(MusicVolumeTf, 
				"MusicVolume", 
				Localize.Font.FontHeader,
				Localize.Preset.Default,
				UtilsGame.FormatNumber(SaveGameProvider.SaveGame.MusicVolume * 100f, 0, false));
		}

		protected void updateSoundEffetcsVolumeText()
		{
			Localize.SetTermAndLocalizeFont(SoundEffectsVolumeTf, 
				"SoundEffectsVolume", 
				Localize.Font.FontHeader,
				Localize.Preset.Default,
				UtilsGame.FormatNumber(SaveGameProvider.SaveGame.SoundEffectsVolume * 100f, 0, false)
			);
		}

		protected void updateShowDebugInfosText()
		{
			// On and Off are localized terms too, so they follow the language.
			Localize.SetTermAndLocalizeFont(ShowDebugInfosTf,
				"ShowDebugInfos", 
				Localize.Font.FontHeader,
				Localize.Preset.Default,
				Localize.Term(SaveGameProvider.SaveGame.ShowBuildInfo ? "On" : "Off")
			);
		}

		protected void updateButtonSoundsText()
		{
			Localize.SetTermAndLocalizeFont(ButtonsSoundsTf,
				"ButtonSounds", 
				Localize.Font.FontHeader,
				Localize.Preset.Default,
				Localize.Term(SaveGameProvider.SaveGame.ButtonSounds ? "On" : "Off")
			);
		}

		protected void updateEnableAudioText()
		{
			Localize.SetTermAndLocalizeFont(EnableAudioTf,
				"EnableAudio", 
				Localize.Font.FontHeader,
				Localize.Preset.Default,
				Localize.Term(SaveGameProvider.SaveGame.EnableAudio ? "On" : "Off")
			);
		}
	}
}
