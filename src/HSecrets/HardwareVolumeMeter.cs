using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Belviro;
using Belviro.Core;

namespace HSecrets
{
	/// <summary>
	/// Reads device volume and headphone state on Android and reports them with the player's audio
	/// settings to telemetry; other platforms report zero volume and no headphones.
	/// </summary>
	public class HardwareVolumeMeter : SingletonBehaviour
	{
		private bool? m_lastHeadphonesPluggedIn = null;
		private float? m_lastHardwareVolume = null;
		private static AndroidJavaClass s_HardwareSettingsJava = null;

		override public IEnumerator CoroutineInitialise()
		{
			// cache the java objects
			if ( RuntimePlatform.Android == Application.platform )
			{
				// Only created on Android; elsewhere it stays null, and every native call below is
				// guarded by the platform check.
				s_HardwareSettingsJava = new AndroidJavaClass( "generalplus.com.GPLib.HardwareSettings" );

				using ( AndroidJavaClass unityPlayer = new AndroidJavaClass( "com.unity3d.player.UnityPlayer" ) )
				{
					AndroidJavaObject currentActivity = unityPlayer.GetStatic< AndroidJavaObject >( "currentActivity" );
					// The native helper needs the current activity before its volume queries can
					// be used.
					s_HardwareSettingsJava.CallStatic( "_setActivity", currentActivity );
				}
			}

			// Ready is set even when the native setup is skipped, so telemetry still sends on
			// non-Android platforms.
			IsReady = true;
			yield return null;
		}

		// send the initial audio information to the telemetry
		public void SendStartupAudioTelemetry()
		{
			// start a coroutine to wait for the settings singleton to be ready
			StartCoroutine( SendStartupAudioInformationCoroutine() );
		}

		/// <summary>
		/// The caller's parameters are extended in place with the audio fields and sent under the
		/// event name "AudioInfo".
		/// </summary>
		public void SendAudioTelemetry( Belviro.Network.Analytics.TelemetryParams parameters )
		{
			// start a coroutine to wait for the settings singleton to be ready
			StartCoroutine("SendAudioSendAudioTelemetryCoroutine", parameters);
		}

		/// <summary>
		/// Shares its last-sent state with the other telemetry coroutine, so a startup report can
		/// stop a later one that carries the same values.
		/// </summary>
		private IEnumerator SendStartupAudioInformationCoroutine()
		{
			// yield 1 frame to wait for ::Awake calls to finish
			yield return null;

			// wait for these singletons to be ready
			while ( !SingletonManager.IsReady< Belviro.Network.Analytics.TelemetryManager >() )
			{
				yield return null;
			}
			while ( !SingletonManager.IsReady< SaveGameBehaviour >() )
			{
				yield return null;
			}

			if ( IsReady == true )
			{
				// get the save game status
				SaveGame saveGame = SingletonManager.Get< SaveGameBehaviour >().Data;
				bool headphonesPluggedIn = AreHeadphonesPluggedIn();
				float hardwareVolume = GetHardwareVolume();

				// turn the values into a telemetry event
				// should send if the headphones state has changed
				bool shouldSendTelemetry = false;
				// The first report always sends, because the last values start out null.
				if ( !m_lastHeadphonesPluggedIn.HasValue || m_lastHeadphonesPluggedIn.Value != headphonesPluggedIn )
				{
					shouldSendTelemetry = true;
				}

				// should send if the hardware volume has changed
				if ( !m_lastHardwareVolume.HasValue || Mathf.Abs( m_lastHardwareVolume.Value - hardwareVolume ) > 0.01f )
				{
					shouldSendTelemetry = true;
				}

				// send if we want
				if ( shouldSendTelemetry == true )
				{
					// update last hardware setting states
					m_lastHeadphonesPluggedIn = headphonesPluggedIn;
					// The cached values change only when an event goes out, so small drifts are
					// measured against the last sent value and never against the last read value.
					m_lastHardwareVolume = hardwareVolume;


					// send
					Belviro.Network.Analytics.TelemetryParams telemetryParams = new Belviro.Network.Analytics.TelemetryParams( "HardwareVolume", hardwareVolume.ToString( CultureInfo.InvariantCulture ) );
					telemetryParams.Add( "HeadphonesPluggedIn", headphonesPluggedIn.ToString( CultureInfo.InvariantCulture ) );
					telemetryParams.Add( "MusicVolume", saveGame.MusicVolume.ToString( CultureInfo.InvariantCulture ) );
					telemetryParams.Add( "SoundEffectsVolume", saveGame.SoundEffectsVolume.ToString( CultureInfo.InvariantCulture ) );
					telemetryParams.Add( "VoiceOverVolume", saveGame.VoiceOverVolume.ToString( CultureInfo.InvariantCulture ) );
					telemetryParams.Add( "MusicMuted", saveGame.MusicMuted.ToString( CultureInfo.InvariantCulture ) );
					telemetryParams.Add( "SoundEffectsMuted", saveGame.SoundEffectsMuted.ToString( CultureInfo.InvariantCulture ) );
					telemetryParams.Add( "VoiceOverMuted", saveGame.VoiceOverMuted.ToString( CultureInfo.InvariantCulture ) );
					SingletonManager.Get< Belviro.Network.Analytics.TelemetryManager >().LogEvent( "AudioStartupInfo", telemetryParams );
				}
			}
		}

		/// <summary>
		/// Takes object because it is started by its method name through StartCoroutine, which
		/// passes a single object argument.
		/// </summary>
		private IEnumerator SendAudioSendAudioTelemetryCoroutine(object parameters)
		{
			Belviro.Network.Analytics.TelemetryParams telemetryParams = (Belviro.Network.Analytics.TelemetryParams)parameters;

			// yield 1 frame to wait for ::Awake calls to finish
			yield return null;

			// wait for these singletons to be ready
			while (!SingletonManager.IsReady<Belviro.Network.Analytics.TelemetryManager>())
			{
				yield return null;
			}
			while (!SingletonManager.IsReady<SaveGameBehaviour>())
			{
				yield return null;
			}

			if (IsReady == true)
			{
				// get the save game status
				SaveGame saveGame = SingletonManager.Get<SaveGameBehaviour>().Data;
				bool headphonesPluggedIn = AreHeadphonesPluggedIn();
				float hardwareVolume = GetHardwareVolume();

				// turn the values into a telemetry event
				// should send if the headphones state has changed
				bool shouldSendTelemetry = false;
				if (!m_lastHeadphonesPluggedIn.HasValue || m_lastHeadphonesPluggedIn.Value != headphonesPluggedIn)
				{
					shouldSendTelemetry = true;
				}

				// should send if the hardware volume has changed
				if (!m_lastHardwareVolume.HasValue || Mathf.Abs(m_lastHardwareVolume.Value - hardwareVolume) > 0.01f)
				{
					shouldSendTelemetry = true;
				}

				// send if we want
				if (shouldSendTelemetry == true)
				{
					// update last hardware setting states
					m_lastHeadphonesPluggedIn = headphonesPluggedIn;
					m_lastHardwareVolume = hardwareVolume;


					// send
					telemetryParams.Add("HardwareVolume", hardwareVolume.ToString(CultureInfo.InvariantCulture));
					telemetryParams.Add("HeadphonesPluggedIn", headphonesPluggedIn.ToString(CultureInfo.InvariantCulture));
					telemetryParams.Add("MusicVolume", saveGame.MusicVolume.ToString(CultureInfo.InvariantCulture));
					telemetryParams.Add("SoundEffectsVolume", saveGame.SoundEffectsVolume.ToString(CultureInfo.InvariantCulture));
					telemetryParams.Add("VoiceOverVolume", saveGame.VoiceOverVolume.ToString(CultureInfo.InvariantCulture));
					telemetryParams.Add("MusicMuted", saveGame.MusicMuted.ToString(CultureInfo.InvariantCulture));
					telemetryParams.Add("SoundEffectsMuted", saveGame.SoundEffectsMuted.ToString(CultureInfo.InvariantCulture));
					telemetryParams.Add("VoiceOverMuted", saveGame.VoiceOverMuted.ToString(CultureInfo.InvariantCulture));
					SingletonManager.Get<Belviro.Network.Analytics.TelemetryManager>().LogEvent("AudioInfo", telemetryParams);
				}
			}
		}

		private float GetHardwareVolume()
		{
			try
			{
				if ( RuntimePlatform.Android == Application.platform )
				{
					if ( s_HardwareSettingsJava != null )
					{
						// Any native failure is logged and falls through to 0, which
						// CanPlayerHearVoiceOver treats as inaudible.
						return s_HardwareSettingsJava.CallStatic< float >( "_getHardwareVolume" );
					}
				}
			}
			catch ( System.Exception ex )
			{
				Logging.LogError( "GetHardwareVolume: exception " + ex.ToString() );
			}
			// on other platforms return a default value
			return 0.0f;
		}

		private void SetHardwareVolume( float volume )
		{
			try
			{
				if ( RuntimePlatform.Android == Application.platform )
				{
					s_HardwareSettingsJava.CallStatic( "_setHardwareVolume", volume );
				}
			}
			catch ( System.Exception ex )
			{
				Logging.LogError( "SetHardwareVolume: exception " + ex.ToString() );
			}
		}

		private bool AreHeadphonesPluggedIn()
		{
			try
			{
				if ( RuntimePlatform.Android == Application.platform )
				{
					return s_HardwareSettingsJava.CallStatic< bool >( "_areHeadphonesPluggedIn" );
				}
			}
			catch ( System.Exception ex )
			{
				Logging.LogError( "AreHeadphonesPluggedIn: exception " + ex.ToString() );
			}
			// on other platforms return a default value
			return false;
		}

		/// <summary>
		/// Gives false if the device volume, the voice-over mute or the voice-over volume would
		/// silence voice-over. On platforms other than Android the device volume reads 0, so this
		/// gives false there.
		/// </summary>
		public bool CanPlayerHearVoiceOver()
		{
			// get the current hardware audio volume
			float hardwareVolume = GetHardwareVolume();

			// its lower than the threshold, assume the player can't hear vo
			// threshold should be about 1 bar of volume
			if ( hardwareVolume < 0.01f )
			{
				return false;
			}

			// check the players settings
			SaveGame saveGame = SingletonManager.Get< SaveGameBehaviour >().Data;

			// is the vo muted?
			if ( saveGame.VoiceOverMuted == true )
			{
				return false;
			}

			// is there no master volume?
			if ( saveGame.VoiceOverVolume < 0.01f )
			{
				return false;
			}

			// everything seems okay
			return true;
		}
	}
}
