/*
 * Links the map's pigeon hole reward to network status. Start waits for the networking singleton
 * and subscribes to its connection changes. Each change swaps the no-connection and transmitting
 * icons and re-runs the reward component's Initialise, so the reward re-reads save data and picks
 * its state again. Initialise, called with the map mediator, shows the reward root only when both
 * the save game and the settings enable it. The mediator is exposed so the reward can play
 * particle trails. OnDestroy unsubscribes only if Start got far enough to subscribe.
 */
using System.Collections;
using System;
using UnityEngine;
using Belviro;
using Belviro.Core;
using Belviro.Network.Analytics;
using Belviro.GameEvents;

namespace HSecrets
{
	/// <summary>
	/// Manages the Pigeon Hole connection with the backend 
	/// </summary>
	public class MapPigeonHoleMediator : MonoBehaviour
	{
#region Inspector
		/// <summary>
		/// Network error icon: Transmitting signal
		/// </summary>
		[SerializeField]
		private GameObject m_internetMeterTransmittingIcon;

		/// <summary>
		/// Network error icon: Unable to send signal
		/// </summary>
		[SerializeField]
		private GameObject m_internetMeterNoConnectionIcon;

		/// <summary>
		/// Root of the pigeon hole gui
		/// </summary>
		[SerializeField]
		private GameObject m_countDownReward_ROOT;
#endregion

		/// <summary>
		/// MapMediator
		/// </summary>
		private MapMediator m_mapMediator;

		/// <summary>
		/// Countdown reward manager
		/// </summary>
		private MapCountDownReward m_mapCountDownReward;

		/// <summary>
		/// Did the mediator connect to SetupNetworking events
		/// </summary>
		private bool m_connectedToNetworking = false;

		/// <summary>
		/// Runs as a coroutine, polling once per frame until networking is ready.
		/// </summary>
		private IEnumerator Start()
		{
			while (!SingletonManager.IsReady<SetupNetworking>())
			{
				yield return null;
			}

			var setupNetworking = SingletonManager.Get<SetupNetworking>();
			// Paired with the removal in OnDestroy. The flag below records that this line ran.
			setupNetworking.OnConnectionStateChanged += setupNetworking_OnConnectionStateChanged;
			m_connectedToNetworking = true;

			// First update here
			UpdateNetworkStatus();

			while (!SingletonManager.IsReady<SettingData>())
			{
				yield return null;
			}
		}

		void OnDestroy()
		{
			if (m_connectedToNetworking)
			{
				// The result is checked before unsubscribing, since the singleton may no longer be
				// available during teardown.
				var setupNetworking = SingletonManager.Get<SetupNetworking>();
				if (setupNetworking != null)
				{
					setupNetworking.OnConnectionStateChanged -= setupNetworking_OnConnectionStateChanged;
				}
				m_connectedToNetworking = false;
			}
		}

		public MapMediator MapMediator
		{
			get
			{
				return m_mapMediator;
			}
		}

		public void Initialise(MapMediator mapMediator)
		{
			m_mapMediator = mapMediator;

			// Load some parameters
			var saveGame = SingletonManager.Get<SaveGameBehaviour>().Data;
			var settingData = SingletonManager.Get<SettingData>();

			bool isCountDownRewardEnabled = saveGame.IsCountDownRewardEnabled;
			// The settings flag can turn off a reward that the save game enables, but it cannot
			// turn one on.
			if (!settingData.CountDownRewardEnabled)
			{
				isCountDownRewardEnabled = false;
			}

			// Start manager
			if (isCountDownRewardEnabled)
			{
				if (m_countDownReward_ROOT != null)
				{
					m_mapCountDownReward = m_countDownReward_ROOT.GetComponent<MapCountDownReward>();
					if (m_mapCountDownReward != null)
					{
						// Passes itself so the reward component can reach MapMediator for its
						// particle trails.
						m_mapCountDownReward.Initialise(this);
					}
					else
					{
						Logging.LogError("MapPigeonHoleMediator: Initialise: Failed to find MapCountDownReward");
					}

					// Show it
					m_countDownReward_ROOT.SetActive(true);
				}
			}
			else
			{
				Logging.Log("MapPigeonHoleMediator: Initialise: saveGame.IsCountDownRewardEnabled == false");
				if (m_countDownReward_ROOT != null)
				{
					// Hide it
					m_countDownReward_ROOT.SetActive(false);
				}
			}
		}

#region Calls to mediator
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
#endregion

#region Event handlers
		public void OnFailedIconClicked()
		{
			// Clicked loading
			if (SingletonManager.Get<SceneManager>().IsSwitching())
			{
				return;
			}

			// Send analytics
			SendGameEvent(MapGameEvent.OtherGenericButtonPressed);
			
			Logging.Log("MapPigeonHoleMediator: OnFailedIconClicked");

			SingletonManager.Get<SetupNetworking>().ShowConnectionErrorDialog();
		}
#endregion
		
		private void UpdateNetworkStatus()
		{
			if (SetupNetworking.IsNetworkReady)
			{
				HideNetworkErrorIcon();
			}
			else
			{
				ShowNetworkErrorIcon();
			}

			// Set only when the reward is enabled and the component was found. Otherwise a
			// connection change updates the icons alone.
			if (m_mapCountDownReward != null)
			{
				m_mapCountDownReward.Initialise(this);
			}
		}

		private void setupNetworking_OnConnectionStateChanged(bool hasConnection)
		{
			UpdateNetworkStatus();
		}

#region Network error icon
		private void ShowNetworkErrorIcon()
		{
			// Icon representing no internet meter
			if (m_internetMeterNoConnectionIcon != null)
			{
				// Activates the icon only when it is not already active in the hierarchy.
				if (!m_internetMeterNoConnectionIcon.activeInHierarchy)
				{
					m_internetMeterNoConnectionIcon.SetActive(true);
				}
			}

			// Icon representing transmit meter
			if (m_internetMeterTransmittingIcon != null)
			{
				if (m_internetMeterTransmittingIcon.activeInHierarchy)
				{
					m_internetMeterTransmittingIcon.SetActive(false);
				}
			}
		}

		/// <summary>
		/// With a connection, both icons are hidden.
		/// </summary>
		private void HideNetworkErrorIcon()
		{
			// Icon representing no internet meter
			if (m_internetMeterNoConnectionIcon != null)
			{
				m_internetMeterNoConnectionIcon.SetActive(false);
			}
			
			// Icon representing transmit meter
			if (m_internetMeterTransmittingIcon != null)
			{
				m_internetMeterTransmittingIcon.SetActive(false);
			}
		}
#endregion
	}
}
