using Belviro;
using Belviro.Localisation;
using Belviro.Core;
using Belviro.GameEvents;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Belviro.Network.Analytics;
using System.Globalization;
using HSecrets.Notifications;

namespace HSecrets
{
	/// <summary>
	/// Controls the pigeon hole countdown reward on the map
	/// </summary>
	public class MapCountDownReward : MonoBehaviour
	{
#region Inspector
		/// <summary>
		/// Collect button
		/// </summary>
		[SerializeField]
		private GameObject m_collectButton;

		/// <summary>
		/// Pigeon hole popup
		/// </summary>
		[SerializeField]
		private GameObject m_popup;

		/// <summary>
		/// Reward state: Clue
		/// </summary>
		[SerializeField]
		private GameObject m_popupRewardClue;

		/// <summary>
		/// Reward state: PGC
		/// </summary>
		[SerializeField]
		private GameObject m_popupRewardCoins;

		/// <summary>
		/// Reward state: Energy
		/// </summary>
		[SerializeField]
		private GameObject m_popupRewardEnergy;

		/// <summary>
		/// Timer
		/// </summary>
		[SerializeField]
		private GameObject m_timer;

		/// <summary>
		/// Timer label: Line 1
		/// </summary>
		[SerializeField]
		private UILabel m_timerLabelLine1;

		/// <summary>
		/// Timer label: Line 2
		/// </summary>
		[SerializeField]
		private UILabel m_timerLabelLine2;

		/// <summary>
		/// Timer label: Debug line
		/// </summary>
		[SerializeField]
		private UILabel m_timerDebugLabel;
#endregion

		private MapPigeonHoleMediator m_mediator;

		/// <summary>
		/// Countdown coroutine started
		/// </summary>
		private bool m_hasStartedCountdownCoroutine = false;

		/// <summary>
		/// Current state
		/// </summary>
		private MapCountdownRewardState m_state = MapCountdownRewardState.NotInitialised;

		/// <summary>
		/// Last pigeon hole reward UTC
		/// </summary>
		private DateTime m_lastCountDownRewardTimeUTC;

		/// <summary>
		/// Duration of the reward
		/// </summary>
		private TimeSpan m_countdownRewardDuration;

		/// <summary>
		/// Timer label: Line 1
		/// </summary>
		private string m_timerLine01;

		/// <summary>
		/// Timer label: Line 2 (Hours)
		/// </summary>
		private string m_timerLine02Hours;

		/// <summary>
		/// Timer label: Line 2 (Minutes)
		/// </summary>
		private string m_timerLine02Minutes;

		/// <summary>
		/// Timer label: Line 2 (Seconds)
		/// </summary>
		private string m_timerLine02Seconds;

		/// <summary>
		/// Timer label: Line 1 (Not available)
		/// </summary>
		private string m_timerLine01NotAvailable;

		/// <summary>
		/// Timer label: Line 2 (Not available)
		/// </summary>
		private string m_timerLine02NotAvailable;

		void Awake()
		{
		}

		/// <summary>
		/// The mediator also calls this on every connection state change, so it re-reads the save
		/// and settings each time and must cope with running more than once.
		/// </summary>
		public void Initialise(MapPigeonHoleMediator mediator)
		{
			m_mediator = mediator;

			// Fetch localisation for timer text
			var localisation = SingletonManager.Get<LocalisationBehaviour>();
			m_timerLine01 = localisation.GetText("MAP_PigeonHoleTimerLine01");
			m_timerLine02Hours = localisation.GetText("MAP_PigeonHoleTimerLine02Hours");
			m_timerLine02Minutes = localisation.GetText("MAP_PigeonHoleTimerLine02Minutes");
			m_timerLine02Seconds = localisation.GetText("MAP_PigeonHoleTimerLine02Seconds");
			m_timerLine01NotAvailable = localisation.GetText("MAP_PigeonHoleTimerLine01NotAvailable");
			m_timerLine02NotAvailable = localisation.GetText("MAP_PigeonHoleTimerLine02NotAvailable");

			// Load fields
			var saveGame = SingletonManager.Get<SaveGameBehaviour>().Data;
			var settingData = SingletonManager.Get<SettingData>();
			m_lastCountDownRewardTimeUTC = saveGame.LastCountDownRewardParsedTimeUTC;
			// The setting is in minutes; for example, 240 gives a four hour countdown.
			m_countdownRewardDuration = System.TimeSpan.FromMinutes(settingData.CountDownRewardDurationInMinutes);

			// Show popup widget
			if (m_popup != null)
			{
				m_popup.SetActive(true);
			}

			// Check network
			if (!SetupNetworking.IsNetworkReady)
			{
				// Without network, neither the reward nor the countdown is shown, only the
				// not-available text.
				ShowRewardNotAvailable();
				return;
			}

			// Display reward?
			if (saveGame.IsCountDownRewardEnabled)
			{
				bool isRewardAvailable = false;
				// A NextCountDownRewardIndex of -1 means no reward has ever been revealed. A
				// current index other than -1 means a reward was revealed but not collected, since
				// collecting resets it to -1.
				if (saveGame.NextCountDownRewardIndex == -1)
				{
					Logging.Log("MapCountDownReward: Initialise: First reward available");
					isRewardAvailable = true;
				}
				else if (saveGame.CurrentCountDownRewardIndex != -1)
				{
					Logging.Log("MapCountDownReward: Initialise: Previous reward available");
					isRewardAvailable = true;
				}
				else
				{
					Logging.Log("MapCountDownReward: Initialise: No reward available yet");
				}

				if (isRewardAvailable)
				{
					RevealRewardNow();
				}
				else
				{
					StartWaitingForNextReward();
				}
			}
			else
			{
				Logging.Log("MapCountDownReward: IsCountDownRewardEnabled = false");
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
		public void OnCollectButtonClicked()
		{
			// Clicked loading
			if (SingletonManager.Get<SceneManager>().IsSwitching())
			{
				return;
			}

			// Send analytics
			SendGameEvent(MapGameEvent.OtherGenericButtonPressed);

			// Play collect particle trail
			CollectRewardNow();
		}
#endregion

		/// <summary>
		/// Button and timer are not available
		/// </summary>
		private void ShowDisabledState()
		{
			// Disable button
			if (m_collectButton != null)
			{
				m_collectButton.SetActive(false);
			}

			// Disable timer
			if (m_timer != null)
			{
				m_timer.SetActive(false);
			}
		}

		/// <summary>
		/// No internet connection
		/// </summary>
		private void ShowRewardNotAvailable()
		{
			// Hide button
			if (m_collectButton != null)
			{
				m_collectButton.SetActive(false);
			}

			// Enable timer
			if (m_timer != null)
			{
				m_timer.SetActive(true);
			}

			// Update timer text
			if (m_timerLabelLine1 != null)
			{
				m_timerLabelLine1.text = m_timerLine01NotAvailable;
			}
			if (m_timerLabelLine2 != null)
			{
				m_timerLabelLine2.text = m_timerLine02NotAvailable;
			}
		}

		/// <summary>
		/// Waits for a reward to be available
		/// </summary>
		private void StartWaitingForNextReward()
		{
			// The state is set before the network check, so it reads WaitingForReward even when
			// only the not-available text is shown.
			m_state = MapCountdownRewardState.WaitingForReward;
			
			// Check network
			if (!SetupNetworking.IsNetworkReady)
			{
				ShowRewardNotAvailable();
				return;
			}

			// Show popup widget
			if (m_popup != null)
			{
				m_popup.SetActive(true);
			}

			// Hide button
			if (m_collectButton != null)
			{
				m_collectButton.SetActive(false);
			}

			// Enable timer
			if (m_timer != null)
			{
				m_timer.SetActive(true);
			}

			// Update timer text
			if (m_timerLabelLine1 != null)
			{
				m_timerLabelLine1.text = m_timerLine01;
			}

			// Show the current time
			var saveGame = SingletonManager.Get<SaveGameBehaviour>().Data;
			var timeToNextReward = saveGame.TimeToNextCountdownReward(m_countdownRewardDuration, m_lastCountDownRewardTimeUTC);
			if (m_timerLabelLine2 != null)
			{
				m_timerLabelLine2.text = GetTimerLine02Text(timeToNextReward);
			}

			// Schedule a notification
			var gameNotificationManager = SingletonManager.Get<HSecrets.Notifications.GameNotificationManager>();
			// The notification uses the same remaining time that the timer shows.
			gameNotificationManager.ScheduleAgencyBonusReadyNotification(timeToNextReward);

			// Start a coroutine to wait for the reward duration to elapse
			if (!m_hasStartedCountdownCoroutine)
			{
				StartCoroutine(RewardLoopCoroutine());
				m_hasStartedCountdownCoroutine = true;
			}
		}

		/// <summary>
		/// Wait for the reward duration to elapse
		/// </summary>
		private IEnumerator RewardLoopCoroutine()
		{
			m_hasStartedCountdownCoroutine = true;
			var saveGame = SingletonManager.Get<SaveGameBehaviour>().Data;

			while (true)
			{
				// Wait a frame
				yield return null;

				// Lost connection to networking
				if (!SetupNetworking.IsNetworkReady)
				{
					// Losing the network ends the loop, which restarts only through a later
					// StartWaitingForNextReward call.
					ShowRewardNotAvailable();
					break;
				}

				// Get time to next reward
				TimeSpan timeToNextReward = saveGame.TimeToNextCountdownReward(m_countdownRewardDuration, m_lastCountDownRewardTimeUTC);

				// Stop if less than 1 second left
				if (timeToNextReward.TotalSeconds < 1.0f)
				{
					Logging.Log("MapCountDownReward: RewardLoopCoroutine: Reward available");
					RevealRewardNow();
					break;
				}

				// Update timer
				if (m_timerLabelLine2 != null)
				{
					m_timerLabelLine2.text = GetTimerLine02Text(timeToNextReward);
				}

				// Update timer debug line
				if (m_timerDebugLabel != null && m_timerDebugLabel.gameObject.activeInHierarchy)
				{
					// Debug text is written only while its label is visible.
					m_timerDebugLabel.text = timeToNextReward.ToString();
				}

				// Wait 1 second before next loop
				yield return new WaitForSeconds(1.0f);
			}

			// Don't spawn multiple coroutines
			m_hasStartedCountdownCoroutine = false;
		}

		/// <summary>
		/// Update state
		/// </summary>
		private void RevealRewardNow()
		{
			var gameNotificationManager = SingletonManager.Get<HSecrets.Notifications.GameNotificationManager>();
			gameNotificationManager.ScheduleAgencyBonusReadyNotification(TimeSpan.FromSeconds(0));

			m_state = MapCountdownRewardState.RevealingReward;
			StartCoroutine(RevealRewardCoroutine());
		}

		/// <summary>
		/// Prepares and saves the reward indices, picks the icon and plays the open animation, and
		/// only then enables collecting.
		/// </summary>
		private IEnumerator RevealRewardCoroutine()
		{
			m_state = MapCountdownRewardState.RevealingReward;

			// Wait for everything we need
			while (!SingletonManager.IsReady<SaveGameBehaviour>())
				yield return null;
			while (!SingletonManager.IsReady<SettingData>())
				yield return null;

			// Show popup widget
			if (m_popup != null)
			{
				m_popup.SetActive(true);
			}

			// Setup countdown reward index for first sequence
			var saveGame = SingletonManager.Get<SaveGameBehaviour>().Data;
			var settingData = SingletonManager.Get<SettingData>();

			// For the first reward ever, current becomes 0 and next becomes 1.
			bool isFirstReward = (saveGame.NextCountDownRewardIndex == -1);
			if (isFirstReward)
			{
				saveGame.CurrentCountDownRewardIndex = 0;
				saveGame.NextCountDownRewardIndex = 1;
			}

			// Wraparound reward index
			if (saveGame.NextCountDownRewardIndex < 0)
			{
				saveGame.NextCountDownRewardIndex = 1;
			}
			// After a collect, current is -1 and next is promoted. For example, current -1 and
			// next 3 become current 3 and next 4.
			if (saveGame.CurrentCountDownRewardIndex < 0)
			{
				saveGame.CurrentCountDownRewardIndex = saveGame.NextCountDownRewardIndex;
				saveGame.NextCountDownRewardIndex = saveGame.CurrentCountDownRewardIndex + 1;
			}

			// Get reward details
			var countDownReward = settingData.FindCountDownReward(saveGame.CurrentCountDownRewardIndex);
			if (countDownReward == null)
			{
				// Failed to find reward, abort the sequence
				SingletonManager.Get<SaveGameBehaviour>().Save();
				Logging.LogError("MapCountDownReward: RevealRewardCoroutine: FindCountDownReward returned null");
				yield break;
			}

			// Update the reward index as it may loop around
			if (saveGame.CurrentCountDownRewardIndex != countDownReward.RewardIndex)
			{
				saveGame.CurrentCountDownRewardIndex = countDownReward.RewardIndex;
				saveGame.NextCountDownRewardIndex = saveGame.CurrentCountDownRewardIndex + 1;
			}

			// Save game
			SingletonManager.Get<SaveGameBehaviour>().Save();

			// Send analytics
			TelemetryParams parameters = new TelemetryParams("RewardState", "Revealing");
			parameters.Add("RewardType", countDownReward.RewardType.ToString());
			parameters.Add("RewardAmount", countDownReward.RewardAmount.ToString(CultureInfo.InvariantCulture));
			HSecretsTelemetry.AddCurrentInGameCurrencyLevels(parameters, saveGame, settingData);
			
			SingletonManager.Get<TelemetryManager>().LogEvent("CountDownReward", parameters);

			// Disable timer while animating
			if (m_timer != null)
			{
				m_timer.SetActive(false);
			}

			// Select correct symbol
			switch (countDownReward.RewardType)
			{
				case CountDownRewardType.EnergyReward:
				{
					if (m_popupRewardClue != null)
					{
						m_popupRewardClue.SetActive(false);
					}
					if (m_popupRewardCoins != null)
					{
						m_popupRewardCoins.SetActive(false);
					}
					if (m_popupRewardEnergy != null)
					{
						m_popupRewardEnergy.SetActive(true);
					}
					break;
				}

				case CountDownRewardType.ClueReward:
				{
					if (m_popupRewardClue != null)
					{
						m_popupRewardClue.SetActive(true);
					}
					if (m_popupRewardCoins != null)
					{
						m_popupRewardCoins.SetActive(false);
					}
					if (m_popupRewardEnergy != null)
					{
						m_popupRewardEnergy.SetActive(false);
					}
					break;
				}

				case CountDownRewardType.PGCReward:
				{
					if (m_popupRewardClue != null)
					{
						m_popupRewardClue.SetActive(false);
					}
					if (m_popupRewardCoins != null)
					{
						m_popupRewardCoins.SetActive(true);
					}
					if (m_popupRewardEnergy != null)
					{
						m_popupRewardEnergy.SetActive(false);
					}
					break;
				}

				// An unknown type ends here without enabling the collect button, leaving the state
				// at RevealingReward.
				default:
				{
					// Unknown reward
					if (m_popupRewardClue != null)
					{
						m_popupRewardClue.SetActive(false);
					}
					if (m_popupRewardCoins != null)
					{
						m_popupRewardCoins.SetActive(false);
					}
					if (m_popupRewardEnergy != null)
					{
						m_popupRewardEnergy.SetActive(false);
					}
					Logging.LogError("MapCountDownReward: RevealRewardCoroutine: Unknown reward Type " + countDownReward.RewardType);
					yield break;
				}
			}

			// Play open animation
			if (m_popup != null)
			{
				// Play returns false when the clip cannot be played, and the sequence carries on
				// regardless.
				if (!m_popup.animation.Play("GUI_PigeonHoleOpen"))
				{
					Logging.LogError("MapCountDownReward: RevealRewardCoroutine: Failed to play GUI_PigeonHoleOpen anim");
				}
			}

			// Small wait for the reward to pop-out
			yield return new WaitForSeconds(1.0f);

			// Wait for the user to click collect
			StartWaitingForCollect();
			yield return null;
		}

		/// <summary>
		/// Update state
		/// </summary>
		private void StartWaitingForCollect()
		{
			m_state = MapCountdownRewardState.WaitingForCollect;

			// Enable button
			if (m_collectButton != null)
			{
				m_collectButton.SetActive(true);
			}

			// Hide timer
			if (m_timer != null)
			{
				m_timer.SetActive(false);
			}
		}

		/// <summary>
		/// Update state
		/// </summary>
		private void CollectRewardNow()
		{
			// Repeated clicks while collecting are ignored until StartWaitingForNextReward moves
			// the state on.
			if (m_state != MapCountdownRewardState.CollectingReward)
			{
				m_state = MapCountdownRewardState.CollectingReward;
				StartCoroutine(CollectRewardCoroutine());
			}
		}

		/// <summary>
		/// Collects the reward
		/// </summary>
		private IEnumerator CollectRewardCoroutine()
		{
			m_state = MapCountdownRewardState.CollectingReward;

			// Wait for everything we need
			while (!SingletonManager.IsReady<SaveGameBehaviour>())
				yield return null;
			while (!SingletonManager.IsReady<SettingData>())
				yield return null;

			// Disable button
			if (m_collectButton != null)
			{
				m_collectButton.SetActive(false);
			}

			// Update timer
			if (m_timer != null)
			{
				m_timer.SetActive(true);
			}
			if (m_timerLabelLine1 != null)
			{
				m_timerLabelLine1.text = m_timerLine01;
			}
			if (m_timerLabelLine2 != null)
			{
				// The seconds format takes the count as {0}, and 0 is shown while the reward is
				// being collected.
				m_timerLabelLine2.text = string.Format(m_timerLine02Seconds, 0);
			}

			// Check game data
			var saveGame = SingletonManager.Get<SaveGameBehaviour>().Data;
			DebugUtils.Assert(saveGame != null, "MapCountDownReward: saveGame == null");
			var settingData = SingletonManager.Get<SettingData>();
			DebugUtils.Assert(settingData != null, "MapCountDownReward: settingData == null");

			// Assign reward to player
			var timeNow = SetupNetworking.ServerTimeUtcNow;
			var countDownReward = settingData.FindCountDownReward(saveGame.CurrentCountDownRewardIndex);
			DebugUtils.Assert(countDownReward != null, "MapCountDownReward: CollectRewardCoroutine: failed to find reward at index " + saveGame.CurrentCountDownRewardIndex);
			var rewardType = countDownReward.RewardType;

			// Play particle trail
			switch (rewardType)
			{
				case CountDownRewardType.EnergyReward:
				{
					// Started by name with one object argument, so the target method must keep
					// that name and a single object parameter. The reward is granted only after
					// the trail finishes.
					yield return StartCoroutine("DoEnergyRewardSequence", countDownReward);
					saveGame.BuyEnergy(countDownReward.RewardAmount);
					break;
				}

				case CountDownRewardType.ClueReward:
				{
					yield return StartCoroutine("DoClueRewardSequence", countDownReward);
					saveGame.IncreaseCluesForReward(countDownReward.RewardAmount);
					break;
				}

				case CountDownRewardType.PGCReward:
				{
					yield return StartCoroutine("DoPGCRewardSequence", countDownReward);
					saveGame.IncreasePremiumCurrency(countDownReward.RewardAmount, false);
					break;
				}
			}
			
			// Send analytics
			TelemetryParams parameters = new TelemetryParams("RewardState", "Collected");
			parameters.Add("RewardType", countDownReward.RewardType.ToString());
			parameters.Add("RewardAmount", countDownReward.RewardAmount.ToString(CultureInfo.InvariantCulture));
			HSecretsTelemetry.AddCurrentInGameCurrencyLevels(parameters, saveGame, settingData);
			
			SingletonManager.Get<TelemetryManager>().LogEvent("CountDownReward", parameters);

			// -1 marks the reward as collected, so a later Initialise waits for the next reward
			// instead of revealing this one again.
			saveGame.CurrentCountDownRewardIndex = -1;

			// Time stamp
			saveGame.LastCountDownRewardParsedTimeUTC = m_lastCountDownRewardTimeUTC = timeNow;
			
			// Save game
			SingletonManager.Get<SaveGameBehaviour>().Save();

			// Play close animation
			if (m_popup != null)
			{
				if (m_popup.animation.Play("GUI_PigeonHoleClose"))
				{
					// Waits only when the close animation actually played.
					yield return new WaitForSeconds(1.0f);
				}
				else
				{
					Logging.LogError("MapCountDownReward: RevealRewardCoroutine: Failed to play GUI_PigeonHoleClose anim");
				}
			}

			// Start waiting for the next reward
			StartWaitingForNextReward();
			yield return null;
		}

		private IEnumerator DoEnergyRewardSequence(object parameter)
		{
			CountDownReward countDownReward = (CountDownReward)parameter;

			// Expects m_popupRewardEnergy to be assigned, since its position is read directly.
			Vector3 emitLocation = m_popupRewardEnergy.transform.position;
			var emitParticleTrailParams = new MapMediator.ParticleTrailParameters
			{
				Location = emitLocation,
				ChangeAmount = countDownReward.RewardAmount,
				CallbackAfter = (totalAmount, currentAmount, location) =>
				{
				}
			};

			// Runs on the MapMediator object by name, and this sequence waits until that coroutine
			// finishes.
			yield return m_mediator.MapMediator.StartCoroutine("EnergyParticleTrailCoroutine", emitParticleTrailParams);
		}

		private IEnumerator DoClueRewardSequence(object parameter)
		{
			CountDownReward countDownReward = (CountDownReward)parameter;

			Vector3 emitLocation = m_popupRewardEnergy.transform.position;
			var emitParticleTrailParams = new MapMediator.ParticleTrailParameters
			{
				Location = emitLocation,
				ChangeAmount = countDownReward.RewardAmount,
				CallbackAfter = (totalAmount, currentAmount, location) =>
				{
				}
			};

			yield return m_mediator.MapMediator.StartCoroutine("ClueParticleTrailCoroutine", emitParticleTrailParams);
		}

		private IEnumerator DoPGCRewardSequence(object parameter)
		{
			CountDownReward countDownReward = (CountDownReward)parameter;

			Vector3 emitLocation = m_popupRewardEnergy.transform.position;
			var emitParticleTrailParams = new MapMediator.ParticleTrailParameters
			{
				Location = emitLocation,
				ChangeAmount = countDownReward.RewardAmount,
				CallbackAfter = (totalAmount, currentAmount, location) =>
				{
				}
			};
			
			yield return m_mediator.MapMediator.StartCoroutine("PGCParticleTrailCoroutine", emitParticleTrailParams);
		}

		/// <summary>
		/// Converts the time to next reward into a string
		/// </summary>
		private string GetTimerLine02Text(TimeSpan timeToNextReward)
		{
			// Hours
			if (timeToNextReward.TotalHours >= 1.0f)
			{
				// Each unit is rounded up. For example, 1 h 10 min shows 2 hours, 59 min 30 s
				// shows 60 minutes, and 1.5 s shows 2 seconds.
				return string.Format(m_timerLine02Hours, Mathf.CeilToInt((float)timeToNextReward.TotalHours));
			}

			// Minutes
			if (timeToNextReward.TotalMinutes >= 1.0f)
			{
				return string.Format(m_timerLine02Minutes, Mathf.CeilToInt((float)timeToNextReward.TotalMinutes));
			}

			// Seconds
			if (timeToNextReward.TotalSeconds >= 1.0f)
			{
				return string.Format(m_timerLine02Seconds, Mathf.CeilToInt((float)timeToNextReward.TotalSeconds));
			}

			// Below one second there is no text, and the countdown loop reveals the reward at that
			// point.
			return string.Empty;
		}
	}
}
