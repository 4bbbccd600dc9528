namespace Belviro.Social.Common
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    using HSecrets;
    using Belviro.Core;
    
    /// <summary>
    /// Delegates used by social providers and the manager to report login, profile and user-info
    /// results.
    /// </summary>
    public delegate void EmptyDelegate();

    public delegate void SocialProviderDelegate(bool success);

    public delegate void OnUserInfoUpdatedHandler(UserInfo userInfo, bool picOnly);

    public delegate void OnProfilesUpdatedHandler(Dictionary<string, UserInfo> profileInfos);

    public delegate void OnAuthenticateCompleteHandler(bool success);

    /// <summary>
    /// Represents an abstract social provider manager.
    /// </summary>
    public abstract class SocialProviderManagerBase : ProviderManager, ISocialProvider, ISocialScoreProvider
    {
        // For determining whether the provider have just been authenticated.
        private float m_waitTimeInSeconds = 10.0f;

        // Whether player have authenticated before.
        private bool           m_hasAuthenticatedBefore;
        private bool           m_authenticationComplete;
        private bool           m_connectedToNetworking;
        private SocialProviderBase  m_provider;

        public event OnUserInfoUpdatedHandler  OnUserInfoUpdated;
        public event OnProfilesUpdatedHandler  OnProfilesUpdated;
        public event OnAuthenticateCompleteHandler OnAuthenticateComplete;

        public abstract string PlayerPrefsAuthenticationKey { get; }

        public abstract string ProviderName { get; }

        #region ISocialProvider Members

        /// <summary>
        /// Returns false rather than throwing when no provider was found.
        /// </summary>
        public bool IsInitialised
        {
            get
            {
                if (this.m_provider == null)
                {
                    return false;
                }

                return this.m_provider.IsInitialised;
            }
        }

        public bool IsAuthenticationComplete
        {
            get
            {
                return this.m_authenticationComplete;
            }
        }

        public bool IsLoggedIn
        {
            get
            {
                if (this.m_provider == null)
                {
                    return false;
                }

                return this.m_provider.IsLoggedIn;
            }
        }

        public string UserId
        {
            get
            {
                if (this.m_provider == null)
                {
                    return string.Empty;
                }

                return this.m_provider.UserId;
            }
        }

        public string Username
        {
            get
            {
                if (this.m_provider == null)
                {
                    return string.Empty;
                }

                return this.m_provider.Username;
            }
        }

        #endregion

        /// <summary>
        /// The order matters: networking must be ready before login is tried, and Login fails
        /// straight away without it. Settings must be loaded before the timeout is read.
        /// </summary>
        public override IEnumerator CoroutineInitialise()
        {
            this.WaitingFor.SetIsWaitingFor<SetupNetworking>();
            while (!SingletonManager.IsReady<SetupNetworking>())
            {
                yield return null;
            }

            WaitingFor.SetIsWaitingFor<SocialProviderBase>();
            Initialise();

            bool waitForAuthentication = false;

            if (m_provider != null)
            {
                while (!this.IsInitialised)
                {
                    yield return null;
                }

                // A session the provider already holds is re-authenticated no matter what is
                // stored in PlayerPrefs.
                if (m_provider.IsLoggedIn)
                {
                    waitForAuthentication = true;
                    Login((success) => {
                        // Authentication counts as complete even if login failed; the flag only
                        // means the attempt has finished here.
                        m_authenticationComplete = true;
                        waitForAuthentication = false;
                    });
                }
                else if (PlayerPrefs.HasKey(PlayerPrefsAuthenticationKey))
                {
                    // A stored 1 means the last login succeeded, so a silent login is tried. A
                    // stored 0 skips it.
                    m_hasAuthenticatedBefore = PlayerPrefs.GetInt(PlayerPrefsAuthenticationKey) == 1;
                    if (m_hasAuthenticatedBefore)
                    {
                        waitForAuthentication = true;
                        Login((success) => {
                            m_authenticationComplete = true;
                            waitForAuthentication = false;
                        });
                    }
                }
                else
                {
                    // On first run the stored value is written as 0, so later runs take the
                    // stored-value branch.
                    PlayerPrefs.SetInt(PlayerPrefsAuthenticationKey, 0);
                    PlayerPrefs.Save();
                }

                // The guard stops the handler from subscribing twice; OnDestroy unsubscribes only
                // when this flag is set.
                if (!m_connectedToNetworking)
                {
                    SetupNetworking networking = SingletonManager.Get<SetupNetworking>();
                    networking.OnConnectionStateChanged += networking_OnConnectionStateChanged;
                    m_connectedToNetworking = true;
                }
            }

            WaitingFor.SetIsWaitingFor<SettingData>();
            yield return StartCoroutine(this.WaitForGameDataAndGetTimeoutSettings());

            WaitingFor.SetIsWaitingFor<SocialProviderManagerBase>();
            // The timeout counts only from here, after the settings wait. The total wait can
            // therefore exceed the timeout by at least the one-second delay.
            float startedWaiting = Time.time;
            while (waitForAuthentication)
            {
                yield return null;

                float waitedFor = Time.time - startedWaiting;
                // On timeout the manager still becomes ready while login may still be pending.
                if (waitedFor > m_waitTimeInSeconds)
                {
                    Logging.LogError(ProviderName + ": Timed out waiting for login");
                    break;
                }
            }

            // IsReady is set on every path, including when there is no provider and when login
            // times out.
            IsReady = true;

            yield return null;
        }

        protected override void OnDestroy()
        {
            if (m_connectedToNetworking)
            {
                SetupNetworking networking = SingletonManager.Get<SetupNetworking>();
                // The networking singleton may already be gone during teardown, so the null check
                // is kept.
                if (networking != null)
                {
                    networking.OnConnectionStateChanged -= networking_OnConnectionStateChanged;
                }

                m_connectedToNetworking = false;
            }

            base.OnDestroy();
        }

        protected override void Initialise()
        {
            base.Initialise();

            // Only the first provider is used; any others are ignored.
            foreach (var provider in AllProviders<SocialProviderBase>())
            {
                m_provider = provider;
                break;
            }

            if (m_provider == null)
            {
                Logging.LogWarning(ProviderName + ": Failed to find a GameCircle provider");
            }
            else
            {
                m_provider.OnProfilesUpdated += m_provider_OnProfilesUpdated;
                m_provider.OnUserInfoUpdated += m_provider_OnUserInfoUpdated;
            }
        }

        /// <summary>
        /// The callback may be null. When it is given, it is always called exactly once on every
        /// path shown, either synchronously or when the provider replies.
        /// </summary>
        public void Login(SocialProviderDelegate callback)
        {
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
                m_provider.Login((success) => {
                    m_authenticationComplete = success;
                    // Both success and failure are stored, so a failed login stops the silent
                    // retry at the next startup.
                    PlayerPrefs.SetInt(PlayerPrefsAuthenticationKey, (success ? 1 : 0));
                    PlayerPrefs.Save();

                    FireOnAuthenticateComplete(success);

                    if (callback != null)
                    {
                        callback(success);
                    }
                });
            }
            else
            {
                PlayerPrefs.SetInt(PlayerPrefsAuthenticationKey, 0);
                PlayerPrefs.Save();

                if (callback != null)
                {
                    callback(false);
                }
            }
        }

        public void ShowAchievementsUI()
        {
            if (m_provider != null)
            {
                m_provider.ShowAchievementsUI();
            }
        }

        public void ShowLeaderboardUI()
        {
            if (m_provider != null)
            {
                m_provider.ShowLeaderboardUI();
            }
        }

        /// <summary>
        /// The stored flag is cleared before the provider logs out, so the next startup will not
        /// log in silently.
        /// </summary>
        public void Logout()
        {
            PlayerPrefs.SetInt(PlayerPrefsAuthenticationKey, 0);
            PlayerPrefs.Save();

            if (m_provider != null)
            {
                m_provider.Logout();
            }
        }

        /// <summary>
        /// Asynchronously refresh user's information and friends.
        /// </summary>
        /// <param name="callback"> If non-null, called when refresh is done.</param>
        /// <returns> Whether asynchronous refresh succeeded initializing </returns>
        public bool RefreshInfo(SocialProviderDelegate callback)
        {
            if (m_provider != null)
            {
                return m_provider.RefreshInfo(callback);
            }

            return false;
        }

        public bool GetProfilePicFor(string userId, SocialProviderBase.PictureDownloadedDelegate callback)
        {
            if (m_provider != null)
            {
                return m_provider.GetProfilePicFor(userId, callback);
            }
            
            return false;
        }

        private IEnumerator WaitForGameDataAndGetTimeoutSettings()
        {
            // The fixed one-second delay runs before the settings are checked, even when they are
            // already ready.
            yield return new WaitForSeconds(1.0f);

            while(!SingletonManager.IsReady<SettingData>())
            {
                yield return null;
            }

            SettingData settingData = SingletonManager.Get<SettingData>();
            // A value of zero or less keeps the default timeout.
            if (settingData.SocialLoginWaitTimeInSeconds > 0.0f)
            {
                m_waitTimeInSeconds = settingData.SocialLoginWaitTimeInSeconds;
            }

            Logging.Log("SocialProviderManagerBase: m_waitTimeInSeconds = " + m_waitTimeInSeconds);
        }

        #region Network event handling
        
        private void networking_OnConnectionStateChanged(bool hasConnection)
        {
            // If we are connected and authenticated this will sync our user information with the cloud, and also attempt to sync our saved data.
            if (hasConnection && m_provider != null && m_provider.IsLoggedIn)
            {
                m_provider.RefreshInfo(null);
            }
        }

        #endregion

        #region Event handling

        private void m_provider_OnUserInfoUpdated(UserInfo userInfo, bool picOnly)
        {
            FireOnUserInfoUpdated(userInfo, picOnly);
        }

        private void FireOnUserInfoUpdated(UserInfo userInfo, bool picOnly)
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot cause a null invocation.
            var handler = OnUserInfoUpdated;
            if (handler != null)
            {
                handler(userInfo, picOnly);
            }
        }

        private void m_provider_OnProfilesUpdated(Dictionary<string, UserInfo> profileInfos)
        {
            FireOnProfilesUpdated(profileInfos);
        }

        private void FireOnProfilesUpdated(Dictionary<string, UserInfo> profileInfos)
        {
            var handler = OnProfilesUpdated;
            if (handler != null)
            {
                handler(profileInfos);
            }
        }

        private void FireOnAuthenticateComplete(bool success)
        {
            var handler = OnAuthenticateComplete;
            if (handler != null)
            {
                handler(success);
            }
        }

        #endregion
    }
}
