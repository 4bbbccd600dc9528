/*
 * Drives one social-provider block of a settings screen: login, logout, leaderboard and
 * achievements buttons, a username label and a profile picture. Initialise must be called before
 * the buttons are used, because every handler goes through the shared m_mediator and passes it the
 * serialized provider type. Each button handler first sends a generic button-pressed game event.
 * After a successful login or logout, a coroutine waits two seconds and then UpdateVisualState
 * shows either the logged-in controls or only the login button, based on the provider's
 * IsLoggedIn. LogoutButtonPressed only hands this component to the mediator's confirmation popup,
 * and ActuallyLogout performs the logout request.
 */
using UnityEngine;
using System;
using System.Collections;
using Belviro.Social.Common;

using Belviro.Core;
using Belviro.GameEvents;

using Belviro;

namespace HSecrets
{
	public class SettingsSocialProvider : MonoBehaviour
	{
	#region Private data

		private SettingsSocialMediator m_mediator;
		private ISocialProvider m_provider;
		
		[SerializeField] private GameObject m_profilePic_ROOT = null;
		[SerializeField] private GameObject m_loginButton = null;
		[SerializeField] private GameObject m_logoutButton = null;
		[SerializeField] private UILabel m_usernameLabel = null;
		[SerializeField] protected GameObject m_leaderboardButton = null;
		[SerializeField] protected GameObject m_achievementsButton = null;
		
		[SerializeField] private SocialProviderType m_providerType;

	#endregion
	
	#region Public API

		public SocialProviderType SocialProviderType
		{
			get { return m_providerType; }
		}
		
		public GameObject ProfilePicROOT
		{
			get { return m_profilePic_ROOT; }
		}
		
		public delegate void ButtonPressedHandler(SettingsSocialProvider sender);

		public void Initialise(SettingsSocialMediator mediator, ISocialProvider provider)
		{
			m_mediator = mediator;
			m_provider = provider;
		}
		
		/// <summary>
		/// The event is sent only when the GameEventRouter singleton is ready; otherwise a
		/// DebugUtils assertion is raised instead of sending.
		/// </summary>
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
		
		public void LoginButtonPressed()
		{
			SendGameEvent(MapGameEvent.DialogGenericButtonPressed);
			
			// Without a network, no login is attempted and the networking connection-error dialog
			// is shown instead. Without a provider from Initialise, the press does nothing beyond
			// the event.
			if (SetupNetworking.IsNetworkReady)
			{
				if (m_provider != null)
				{
					// The delayed refresh starts only when the callback reports success, so a
					// failed login leaves the buttons as they were.
					m_mediator.Login(m_providerType, result => {
						if (result)
						{
							StartCoroutine(DelayedUpdateButtonLabelsCoroutine());
						}
					});
				}
			}
			else
			{
				SingletonManager.Get<SetupNetworking>().ShowConnectionErrorDialog();
			}
		}
		
		public void LogoutButtonPressed()
		{
			SendGameEvent(MapGameEvent.DialogGenericButtonPressed);
			
			m_mediator.ShowLogoutConfirmationPopup(this);
		}
		
		public void ActuallyLogout()
		{
			if (m_provider != null)
			{
				m_mediator.Logout(m_providerType, result => {
					if (result)
					{
						StartCoroutine(DelayedUpdateButtonLabelsCoroutine());
					}
				});
			}
		}
		
		public void LeaderboardButtonPressed()
		{
			SendGameEvent(MapGameEvent.DialogGenericButtonPressed);

			m_mediator.ShowLeaderboard(m_providerType);
		}
		
		public void AchievementsButtonPressed()
		{
			SendGameEvent(MapGameEvent.DialogGenericButtonPressed);

			m_mediator.ShowAchievements(m_providerType);
		}
		

		
	#endregion

	#region Private Methods

		/// <summary>
		/// Updates our login/logout button labels a few seconds after the login process has finished. This ensures the
		/// callbacks have been received and our state is updated.
		/// </summary>
		private IEnumerator DelayedUpdateButtonLabelsCoroutine()
		{
			yield return new WaitForSeconds(2.0f);

			// Any exception from UpdateVisualState is logged here rather than left to escape the
			// coroutine.
			try
			{
				UpdateVisualState();
			}
			catch (Exception ex)
			{
				Logging.LogError("SettingsSocialProvider: Exception: " + ex.ToString());
			}
		}

		/// <summary>
		/// With no provider, nothing changes. Otherwise every optional reference is null-checked,
		/// so any unassigned inspector field is simply skipped. The logged-in state shows logout,
		/// username, picture, leaderboard and achievements and hides login, and the logged-out
		/// state is the exact inverse.
		/// </summary>
		public void UpdateVisualState()
		{
			if (m_provider == null)
			{
				return;
			}

			if (m_provider.IsLoggedIn)
			{
				// Logged in

				if (m_loginButton != null)
				{
					m_loginButton.SetActive(false);
				}

				if (m_logoutButton != null)
				{
					m_logoutButton.SetActive(true);
				}

				if (m_usernameLabel != null)
				{
					m_usernameLabel.gameObject.SetActive(true);

					// An empty username keeps the label visible but clears its text.
					if (!string.IsNullOrEmpty(m_provider.Username))
					{
						m_usernameLabel.text = m_provider.Username;
						Logging.LogWarning("SettingsSocialProvider: " + m_provider.Username);
					}
					else
					{
						Logging.LogError("SettingsSocialProvider: null Username ");
						m_usernameLabel.text = string.Empty;
					}
				}

				if (m_profilePic_ROOT != null)
				{
					m_profilePic_ROOT.SetActive(true);
				}

				if (m_leaderboardButton != null)
				{
					m_leaderboardButton.SetActive(true);
				}

				if (m_achievementsButton != null)
				{
					m_achievementsButton.SetActive(true);
				}
			}
			else
			{
				// Not logged in

				if (m_loginButton != null)
				{
					m_loginButton.SetActive(true);
				}

				if (m_logoutButton != null)
				{
					m_logoutButton.SetActive(false);
				}

				if (m_usernameLabel != null)
				{
					m_usernameLabel.gameObject.SetActive(false);
				}

				if (m_profilePic_ROOT != null)
				{
					m_profilePic_ROOT.SetActive(false);
				}

				if (m_leaderboardButton != null)
				{
					m_leaderboardButton.SetActive(false);
				}

				if (m_achievementsButton != null)
				{
					m_achievementsButton.SetActive(false);
				}
			}
		}
		
	#endregion
	}
}
