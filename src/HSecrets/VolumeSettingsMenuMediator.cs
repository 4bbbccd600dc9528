/*
 * Binds the volume menu's music, sound-effects and voice-over sliders and mute toggles to the save
 * game. Start waits for the SaveGameBehaviour singleton, copies the saved values into the controls
 * once, sets m_isInitialised and then polls for the Escape key every frame. Until that flag is
 * set, every toggle and slider handler returns early, so callbacks raised while the controls are
 * first filled in do not write back into the save game. Mute toggles flip the saved mute flag,
 * hide or show the matching slider and save immediately, while slider handlers only update the
 * in-memory volume.
 */
using UnityEngine;
using System.Collections;
using System;

using Belviro.Core;
using Belviro.GameEvents;

using Belviro;

namespace HSecrets
{
	public class VolumeSettingsMenuMediator : MonoBehaviour
	{
	#region Private data

		[SerializeField] private SceneTransition m_backToSettingsSceneTransition = null;

		[SerializeField] private UISlider m_musicVolumeSlider = null;
		[SerializeField] private UIToggle m_musicMuteToggle = null;
		[SerializeField] private UISlider m_soundEffectsVolumeSlider = null;
		[SerializeField] private UIToggle m_soundEffectsMuteToggle = null;
		[SerializeField] private UISlider m_voiceOverVolumeSlider = null;
		[SerializeField] private UIToggle m_voiceOverMuteToggle = null;

		/// <summary>
		/// False until Start has loaded the saved values; every change handler checks it.
		/// </summary>
		private bool m_isInitialised;

	#endregion
	
	#region Public API

		private IEnumerator Start()
		{
			m_isInitialised = false;

			while (!SingletonManager.IsReady<SaveGameBehaviour>())
			{
				yield return null;
			}
			
			UpdateVisualState();
			
			m_isInitialised = true;

			StartCoroutine(HandleBackButtonCoroutine());
		}
		
		public void SendGameEvent(Enum eventType)
		{
			if (SingletonManager.IsReady<GameEventRouter>())
			{
				SingletonManager.Get<GameEventRouter>().SendEvent(eventType, gameObject);
			}
			else
			{
				DebugUtils.Assert(false, string.Format("Attempted to SendGameEvent ({0}) before GameEventRouter was ready", eventType));
			}
		}
		
		public void OnBackToSettingsButtonPressed()
		{
			SendGameEvent(MapGameEvent.DialogGenericButtonPressed);

			m_backToSettingsSceneTransition.TransitionToScene();
		}
		
		private void UpdateVisualState()
		{
			SaveGame saveGame = GetSaveGame();

			// The control values are copied from the save game only on the first call, before
			// initialisation. Later calls, which come from the mute toggles, only adjust slider
			// visibility. Each toggle shows the inverse of its muted flag, so checked means the
			// channel is audible.
			if (!m_isInitialised)
			{
				m_musicMuteToggle.value = !saveGame.MusicMuted;
				m_soundEffectsMuteToggle.value = !saveGame.SoundEffectsMuted;
				m_voiceOverMuteToggle.value = !saveGame.VoiceOverMuted;

				m_musicVolumeSlider.value = saveGame.MusicVolume;
				m_soundEffectsVolumeSlider.value = saveGame.SoundEffectsVolume;
				m_voiceOverVolumeSlider.value = saveGame.VoiceOverVolume;
			}

			// A muted channel hides its slider; for example, MusicMuted true deactivates the music
			// slider.
			m_musicVolumeSlider.gameObject.SetActive(!saveGame.MusicMuted);
			m_soundEffectsVolumeSlider.gameObject.SetActive(!saveGame.SoundEffectsMuted);
			m_voiceOverVolumeSlider.gameObject.SetActive(!saveGame.VoiceOverMuted);
		}
		
		private SaveGame GetSaveGame()
		{
			return SingletonManager.Get<SaveGameBehaviour>().Data;
		}
		
		public void ToggleMusicMute()
		{
			SendGameEvent(MapGameEvent.DialogGenericButtonPressed);
			
			Logging.Log("VolumeSettingsMenuMediator: ToggleMusicMute");
			
			if (!m_isInitialised)
			{
				return;
			}

			var saveGame = GetSaveGame();

			if (saveGame != null)
			{
				// This keeps the current volume and inverts the mute flag, then refreshes slider
				// visibility and saves the settings at once.
				saveGame.SetMusicVolume(saveGame.MusicVolume, !saveGame.MusicMuted);
				UpdateVisualState();
				SingletonManager.Get<SaveGameBehaviour>().Data.SaveVolumeSettings();
			}
		}

		public void OnMusicVolumeChanged()
		{
			Logging.Log("VolumeSettingsMenuMediator: OnMusicVolumeChanged");

			if (!m_isInitialised)
			{
				return;
			}

			// UISlider.current is the slider raising this callback, so this handler must be wired
			// only to the music slider. The new volume goes into the save game data but is not
			// saved here, unlike the mute toggles.
			float volume = UISlider.current.value;

			SaveGame saveGame = GetSaveGame();

			if (saveGame != null)
			{
				saveGame.SetMusicVolume(volume, saveGame.MusicMuted);
			}
		}
		
		public void ToggleSoundEffectsMute()
		{
			SendGameEvent(MapGameEvent.DialogGenericButtonPressed);
			
			Logging.Log("VolumeSettingsMenuMediator: ToggleSoundEffectsMute");
			
			if (!m_isInitialised)
			{
				return;
			}

			var saveGame = GetSaveGame();

			if (saveGame != null)
			{
				saveGame.SetSoundEffectsVolume(saveGame.SoundEffectsVolume, !saveGame.SoundEffectsMuted);
				UpdateVisualState();
				SingletonManager.Get<SaveGameBehaviour>().Data.SaveVolumeSettings();
			}
		}

		public void OnSoundEffectsVolumeChanged()
		{
			Logging.Log("VolumeSettingsMenuMediator: OnSoundEffectsVolumeChanged");

			if (!m_isInitialised)
			{
				return;
			}

			float volume = UISlider.current.value;

			SaveGame saveGame = GetSaveGame();

			if (saveGame != null)
			{
				saveGame.SetSoundEffectsVolume(volume, saveGame.SoundEffectsMuted);
			}
		}
		
		public void ToggleVoiceOverMute()
		{
			SendGameEvent(MapGameEvent.DialogGenericButtonPressed);
			
			Logging.Log("VolumeSettingsMenuMediator: ToggleVoiceOverMute");
			
			if (!m_isInitialised)
			{
				return;
			}

			var saveGame = GetSaveGame();

			if (saveGame != null)
			{
				saveGame.SetVoiceOverVolume(saveGame.VoiceOverVolume, !saveGame.VoiceOverMuted);
				UpdateVisualState();
				SingletonManager.Get<SaveGameBehaviour>().Data.SaveVolumeSettings();
			}
		}
		
		public void OnVoiceOverVolumeChanged()
		{
			Logging.Log("VolumeSettingsMenuMediator: OnVoiceOverVolumeChanged");

			if (!m_isInitialised)
			{
				return;
			}

			float volume = UISlider.current.value;

			SaveGame saveGame = GetSaveGame();

			if (saveGame != null)
			{
				saveGame.SetVoiceOverVolume(volume, saveGame.VoiceOverMuted);
			}
		}

		/// <summary>
		/// Escape is checked once per frame for the life of this component and is ignored while a
		/// scene switch is underway. SetupNetworking gets the first chance to consume it, and only
		/// an unhandled press falls back to the back-to-settings transition.
		/// </summary>
		private IEnumerator HandleBackButtonCoroutine()
		{
			while (true)
			{
				yield return null;

				if (Input.GetKeyDown(KeyCode.Escape))
				{
					var sceneManager = SingletonManager.Get<SceneManager>();

					if (!sceneManager.IsSwitching())
					{
						bool backButtonWasHandledBySomethingElse = false;

						backButtonWasHandledBySomethingElse = SingletonManager.Get<SetupNetworking>().HandleBackButton();

						if (!backButtonWasHandledBySomethingElse)
						{
							OnBackToSettingsButtonPressed();
						}
					}
				}
			}
		}
		
	#endregion
	}
}
