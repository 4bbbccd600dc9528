/*
 * Wraps one social provider of type T. It forwards status, login, logout, info-refresh and
 * profile-picture calls to that provider, and falls back to false, empty strings or failure
 * callbacks while there is none. CoroutineInitialise drives startup: it waits for application
 * settings, networking and setting data, then calls Initialise. It then waits for the provider to
 * initialise and decides from the provider's state and a PlayerPrefs value whether to log in
 * automatically. Login writes its outcome back to that key, so each startup's choice depends on
 * the previous session's result. A networking subscription refreshes user info when connectivity
 * returns, and OnDestroy removes it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Belviro.Core;
using HSecrets;

namespace Belviro.Social.Common
{
	public abstract partial class SocialProviderManagerBase<T> : ProviderManager, ISocialProvider where T : ProviderBase, ISocialProvider
	{
		public abstract string PlayerPrefsAuthenticationKey { get; }
		public abstract string ProviderName { get; }

		public event OnUserInfoUpdatedHandler OnUserInfoUpdated;
		public event OnProfilesUpdatedHandler OnProfilesUpdated;
		public event OnAuthenticateCompleteHandler OnAuthenticateComplete;

		/// <summary>
		/// Set only during startup from the saved PlayerPrefs state; true when the last recorded
		/// login outcome was a success.
		/// </summary>
		private bool m_hasAuthenticatedBefore;
		/// <summary>
		/// Login sets this to the provider's result, but the startup login callbacks then set it
		/// true, so after a startup login it means the attempt ended, not that it succeeded.
		/// </summary>
		private bool m_authenticationComplete;

		// after this much time, we will consider ourselves logged out.
		private float m_waitTimeInSeconds = 10f;

		/// <summary>
		/// Guards the OnConnectionStateChanged subscription so startup adds it once and OnDestroy
		/// removes it only if it was added.
		/// </summary>
		private bool m_connectedToNetworking;

		/// <summary>
		/// Assigned by Initialise (SocialProviderManagerBase.Initialise.cs); while it stays null, every
		/// forwarding member returns its default and Login reports failure.
		/// </summary>
		private T m_provider = null;

		protected SocialProviderManagerBase()
		{
		}

		/// <summary>
		/// False until a provider exists, then whatever the provider reports; the startup wait loop
		/// polls this.
		/// </summary>
		public bool IsInitialised
		{
			get
			{
				if (m_provider == null)
				{ return false; }
				return m_provider.IsInitialised;
			}
		}

		public bool IsAuthenticationComplete
		{
			get
			{
				return m_authenticationComplete;
			}
		}

		public bool IsLoggedIn
		{
			get
			{
				if (m_provider == null)
				{ return false; }
				return m_provider.IsLoggedIn;
			}
		}

		public string UserId
		{
			get
			{
				if (m_provider == null)
				{ return string.Empty; }
				return m_provider.UserId;
			}
		}

		public string Username
		{
			get
			{
				if (m_provider == null)
				{ return string.Empty; }
				return m_provider.Username;
			}
		}

        /// <summary>
        /// Returns the field unchecked, so subclasses must test for null before use, as the score
        /// and Facebook managers do.
        /// </summary>
        protected T Provider
        {
            get
            {
                return m_provider;
            }
        }

        public override IEnumerator CoroutineInitialise()
        {
            // make sure we wait until core services are ready
            WaitingFor.SetIsWaitingFor<ApplicationSettingsBehaviour>();
            while (!SingletonManager.IsReady<ApplicationSettingsBehaviour>())
            {
				yield return null;
            }


			WaitingFor.SetIsWaitingFor<SetupNetworking>();

            while (!SingletonManager.IsReady<SetupNetworking>())
            {
                yield return null;
            }

            WaitingFor.SetIsWaitingFor<SettingData>();
            while (!SingletonManager.IsReady<SettingData>())
            {
                yield return null;
            }

            WaitingFor.SetIsWaitingFor<SocialProviderBase>();
            // Runs only after the three dependencies above report ready; every provider step below
            // is skipped if m_provider is still null afterwards.
            Initialise();

            var waitingForAuthentication = false;
            // The login start time is taken again after the game-data wait, so that wait does not
            // count toward the login timeout.
            var timeBeforeCheckingForInitialisation = Time.time;
            var timeBeforeWaitingForLogin = Time.time;
            float timeWaitingForInitialisation;
            float timeWaitingForLogin;

			if (m_provider != null)
            {
                // wait for it to initialise
                while (!IsInitialised)
                {
                    yield return null;
                    timeWaitingForInitialisation = Time.time - timeBeforeCheckingForInitialisation;
                    // This wait uses the default of 10 seconds, because the configured value is
                    // read later. On timeout the loop breaks with IsInitialised still false, so
                    // login and the networking subscription are skipped, but the coroutine still
                    // completes and sets IsReady.
                    if (timeWaitingForInitialisation > m_waitTimeInSeconds)
                    {
                        Logging.LogError(ProviderName + ": Timed out waiting for init");
                        break;
                    }
                }
                if (IsInitialised)
                {
                    // Three cases. If the provider is already logged in, log in through this
                    // manager. If a saved success exists, log in again. If there is no saved key,
                    // record DidNotLogin. A saved DidNotLogin leads to no login attempt at all.
                    if (m_provider.IsLoggedIn)
                    {
                        waitingForAuthentication = true;
                        Login(success =>
                        {
                            // Clearing waitingForAuthentication ends the login wait further down;
                            // when networking isn't ready Login calls back immediately, so that
                            // wait never loops.
                            m_authenticationComplete = true;
                            waitingForAuthentication = false;
                        });
                    }
                    else if (UnityEngine.PlayerPrefs.HasKey(PlayerPrefsAuthenticationKey))
                    {
                        m_hasAuthenticatedBefore = (UnityEngine.PlayerPrefs.GetInt(PlayerPrefsAuthenticationKey) == (int)EnumLoginState.DidLoginSuccessfully);
                        if (m_hasAuthenticatedBefore)
                        {
                            waitingForAuthentication = true;
                            Login(success =>
                            {
                                m_authenticationComplete = true;
                                waitingForAuthentication = false;
                            });
                        }
                    }
                    else
                    {
                        // First launch: writing the key sends later launches into the saved-state
                        // branch, where DidNotLogin means no automatic login.
                        UnityEngine.PlayerPrefs.SetInt(PlayerPrefsAuthenticationKey, (int)EnumLoginState.DidNotLogin);
                        UnityEngine.PlayerPrefs.Save();
                    }

                    if (!m_connectedToNetworking)
                    {
                        var networking = SingletonManager.Get<SetupNetworking>();
                        networking.OnConnectionStateChanged += networking_OnConnectionStateChanged;
                        m_connectedToNetworking = true;
                    }
                }
            }

            // delayed because game data is not ready yet.
            WaitingFor.SetIsWaitingFor<SettingData>();

            // Must finish before the login wait, since it may replace m_waitTimeInSeconds with the
            // configured timeout that the wait then uses.
            yield return StartCoroutine(WaitForGameDataAndGetTimeoutSettings());

            // wait for login if needed
            WaitingFor.SetIsWaitingFor<T>();
            timeBeforeWaitingForLogin = Time.time;
            // Loops only when a startup Login was started and its callback hasn't run yet; it
            // gives up after m_waitTimeInSeconds and still marks the manager ready.
            while (waitingForAuthentication)
            {
                yield return null;
                timeWaitingForLogin = Time.time - timeBeforeWaitingForLogin;

                if (timeWaitingForLogin > m_waitTimeInSeconds)
                {
                    Logging.LogError(ProviderName + ": Timed out waiting for login");
                    break;
                }
            }

            IsReady = true;
            yield return null;
        }

		private IEnumerator WaitForGameDataAndGetTimeoutSettings()
		{
			// wait for data - can't read this til a second or two has passed
			yield return new WaitForSeconds(1);
			while (!SingletonManager.IsReady<SettingData>())
			{
				yield return null;
			}

            var gameData = SingletonManager.Get<SettingData>();
			// Only positive values override: a setting of 0 or below keeps 10, while 15 makes the
			// later login wait time out after 15 seconds.
			if ( gameData.SocialLoginWaitTimeInSeconds > 0 )
			{
                m_waitTimeInSeconds = gameData.SocialLoginWaitTimeInSeconds;
			}

            Logging.Log("SocialProviderManagerBase: m_waitTimeInSeconds = " + m_waitTimeInSeconds);
		}

		protected override void OnDestroy()
		{
			// Unsubscribes only if startup subscribed; the null check covers Get returning no
			// networking instance during teardown.
			if (m_connectedToNetworking)
			{
				var networking = SingletonManager.Get<SetupNetworking>();
				if (networking != null)
				{
					networking.OnConnectionStateChanged -= networking_OnConnectionStateChanged;
				}
				m_connectedToNetworking = false;
			}
			base.OnDestroy();
		}

		public void Login(SocialProviderDelegate callback)
		{
			// Fails before touching PlayerPrefs, so a network outage keeps a saved successful
			// login for the next startup.
			if (!SetupNetworking.IsNetworkReady)
			{
				Logging.LogError(ProviderName + ": Cannot log in since networking is not available.");
				if (callback != null)
				{
					callback(false);
				}
				return;
			}

			if (m_provider != null)
			{
				m_provider.Login((success) =>
				{
					// Order: set the flag, persist the outcome for the next startup's auto-login
					// decision, raise OnAuthenticateComplete, then run the caller's callback.
					m_authenticationComplete = success;
					UnityEngine.PlayerPrefs.SetInt(PlayerPrefsAuthenticationKey, success ? (int)EnumLoginState.DidLoginSuccessfully : (int)EnumLoginState.DidNotLogin);
					UnityEngine.PlayerPrefs.Save();
					FireOnAuthenticateComplete(success);
					if (callback != null)
					{
						callback(success);
					}
				});
			}
			else
			{
				Logging.LogError(ProviderName + ": Login:  Provider is null");
				// With no provider, the saved state is reset so later startups won't try to log in
				// automatically.
				UnityEngine.PlayerPrefs.SetInt(PlayerPrefsAuthenticationKey, (int)EnumLoginState.DidNotLogin);
				UnityEngine.PlayerPrefs.Save();

				if (callback != null)
				{
					callback(false);
				}
			}
		}

		public void Logout()
		{
			// Saved before the provider call, so even without a provider the next startup won't
			// log in automatically.
			UnityEngine.PlayerPrefs.SetInt(PlayerPrefsAuthenticationKey, (int)EnumLoginState.DidNotLogin);
			UnityEngine.PlayerPrefs.Save();
			if (m_provider != null)
			{
				m_provider.Logout();
			}
			else
			{
				Logging.LogError(ProviderName + ": Logout:  Provider is null");
			}
		}

		public bool RefreshInfo(SocialProviderDelegate callback)
		{
			if (m_provider != null)
			{
				return m_provider.RefreshInfo(callback);
			}
			return false;
		}

		public bool GetProfilePicFor(string userId, PictureDownloadedDelegate callback)
		{
			if (m_provider != null)
			{
				return m_provider.GetProfilePicFor(userId, callback);
			}
			return false;
		}

		private void networking_OnConnectionStateChanged(bool hasConnection)
		{
			// Refreshes only when connectivity returns and the provider still reports a logged-in
			// user; passing null means no one receives the refresh result.
			if (hasConnection && m_provider != null && m_provider.IsLoggedIn)
			{
				m_provider.RefreshInfo(null);
			}
		}

		private void m_provider_OnUserInfoUpdated(UserInfo userInfo, bool picOnly)
		{
			FireOnUserInfoUpdated(userInfo, picOnly);
		}

		private void FireOnUserInfoUpdated(UserInfo userInfo, bool picOnly)
		{
			// The null check avoids a NullReferenceException when nobody has subscribed; the other
			// Fire methods follow the same pattern.
			if (OnUserInfoUpdated != null)
			{
				OnUserInfoUpdated(userInfo, picOnly);
			}
		}

		private void m_provider_OnProfilesUpdated(Dictionary<string, UserInfo> profileInfos)
		{
			FireOnProfilesUpdated(profileInfos);
		}

		private void FireOnProfilesUpdated(Dictionary<string, UserInfo> profileInfos)
		{
			if (OnProfilesUpdated != null)
			{
				OnProfilesUpdated(profileInfos);
			}
		}

		private void FireOnAuthenticateComplete(bool success)
		{
			if (OnAuthenticateComplete != null)
			{
				OnAuthenticateComplete(success);
			}
		}
	}
}
