using System;
using System.Collections;
using Belviro.Core;
using Belviro.Network.Analytics;
using HSecrets;
using UnityEngine;

namespace Belviro.Network.Advertising.AdvertProvider
{
    /// <summary>
    /// The service that shows adverts through the advert providers (BaseAdvertProvider) on its
    /// object: it decides from the settings and the save game whether an advert may be shown now,
    /// asks the first enabled provider for one, and passes on how the advert ended. Round adverts
    /// are shown between rounds; the others (shop adverts) reward the player once watched to the
    /// end, and are limited to a number of watches per allocation period.
    /// </summary>
    public class AdvertProviderManager : ProviderManager
    {
        public delegate void AdvertWatchedHandler(float duration);
        public delegate void AdvertCouldNotBeServedHandler();

        /// <summary>
        /// An advert was watched to the end; duration is how long it was watched (seconds).
        /// </summary>
        public event AdvertWatchedHandler OnAdvertWatchedSuccessfully;

        /// <summary>
        /// An advert was closed before its end; duration is how long it was watched (seconds).
        /// </summary>
        public event AdvertWatchedHandler OnAdvertWatchedFailed;

        public event AdvertCouldNotBeServedHandler OnAdvertCouldNotBeServed;

        private BaseAdvertProvider m_currentProvider;
        private bool m_isAdvertInProgress;
        private bool m_isRoundAdvertInProgress;

        /// <summary>
        /// When (real time) an advert last could not be served; adverts are not asked for again
        /// before the settings' retry time has passed.
        /// </summary>
        private float m_lastServeFailureTime = float.MinValue;

        /// <summary>
        /// Providers read the settings when they are initialised, so they are only collected once
        /// the settings are ready. Ready without waiting for the providers to sign in: a provider
        /// that is not enabled is simply not used.
        /// </summary>
        public override IEnumerator CoroutineInitialise()
        {
            WaitingFor.SetIsWaitingFor<SettingData>();
            while (!SingletonManager.IsReady<SettingData>())
            {
                yield return null;
            }

            WaitingFor.SetIsWaitingFor<AdvertProviderManager>();
            Initialise();

            IsReady = true;
        }

        /// <summary>
        /// Whether an advert can be shown now, and if not, why not.
        /// </summary>
        public AdvertsAvailableEnum AreAdvertsAvailable(bool isRoundAdvert)
        {
            SettingData settingData = SingletonManager.Get<SettingData>();
            if (!IsReady || settingData == null || !settingData.AdvertisingEnabled)
            {
                return AdvertsAvailableEnum.ManagerDisabled;
            }

            if (!SetupNetworking.IsNetworkReady)
            {
                return AdvertsAvailableEnum.NoNetwork;
            }

            SaveGameBehaviour saveGameBehaviour = SingletonManager.Get<SaveGameBehaviour>();
            SaveGame saveGame = saveGameBehaviour != null ? saveGameBehaviour.Data : null;
            if (saveGame == null)
            {
                return AdvertsAvailableEnum.Unavailable;
            }

            if (isRoundAdvert)
            {
                // Paying players get no round adverts: never after buying the removal of adverts,
                // and otherwise not within the amnesty period of their last purchase.
                if (saveGame.AdvertDisableIAP || (settingData.DisableAdsOnAnyIAP && saveGame.HasMadeAnyIAP))
                {
                    return AdvertsAvailableEnum.Disabled;
                }
                if (DateTime.UtcNow < saveGame.LastAdvertAmnestyParsedTime.AddMinutes(settingData.IAPAmnestyPeriodInMinutes))
                {
                    return AdvertsAvailableEnum.Disabled;
                }
            }
            else
            {
                // The watches allowed are counted from the first watch of an allocation period.
                if (saveGame.AdvertWatches > 0 && DateTime.UtcNow >= saveGame.LastAdvertWatchAllocationParsedTime.AddHours(settingData.AdvertResetTimeInHours))
                {
                    saveGame.ResetAdvertWatch();
                }
                if (saveGame.AdvertWatches >= settingData.MaxAdvertWatchesAllowed)
                {
                    return AdvertsAvailableEnum.OutOfWatches;
                }
            }

            if (m_isAdvertInProgress)
            {
                return AdvertsAvailableEnum.WaitingOnTimeout;
            }

            if (Time.realtimeSinceStartup - m_lastServeFailureTime < settingData.AdvertServeRetryTimeInSeconds)
            {
                return AdvertsAvailableEnum.Unavailable;
            }

            if (GetEnabledProvider() == null)
            {
                return AdvertsAvailableEnum.Unavailable;
            }

            return AdvertsAvailableEnum.Available;
        }

        /// <summary>
        /// Whether an advert is to be shown now. A round advert also needs the player to have
        /// reached the settings' location and played the settings' number of rounds since the
        /// last one.
        /// </summary>
        public bool GetCanWeWatchAnAdvertNow(bool isRoundAdvert)
        {
            AdvertsAvailableEnum advertsAvailable = AreAdvertsAvailable(isRoundAdvert);
            if (advertsAvailable != AdvertsAvailableEnum.Available)
            {
                Logging.Log("AdvertProviderManager: No advert now: " + advertsAvailable);
                return false;
            }

            if (isRoundAdvert)
            {
                SettingData settingData = SingletonManager.Get<SettingData>();
                SaveGame saveGame = SingletonManager.Get<SaveGameBehaviour>().Data;
                if (!saveGame.ReachedTrigger || saveGame.RoundsPlayedForAdverts < settingData.RoundsPlayedTillAdvert)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Asks the first enabled provider for an advert; how it ends comes through the events.
        /// </summary>
        public void ShowAdvert(string placement, bool isRoundAdvert)
        {
            BaseAdvertProvider provider = GetEnabledProvider();

            TelemetryParams parameters = new TelemetryParams("Placement", placement);
            parameters.Add("IsRoundAdvert", isRoundAdvert.ToString());
            if (provider != null)
            {
                provider.BuildTelemetryData(parameters);
            }
            SingletonManager.Get<TelemetryManager>().LogEvent("ShowAdvert", parameters);

            if (provider == null)
            {
                Logging.LogWarning("AdvertProviderManager: ShowAdvert: No advert provider is enabled");
                AdvertCouldNotBeServed();
                return;
            }

            if (isRoundAdvert)
            {
                SingletonManager.Get<SaveGameBehaviour>().Data.ResetRoundsPlayedForAdverts();
            }

            m_currentProvider = provider;
            m_isAdvertInProgress = true;
            m_isRoundAdvertInProgress = isRoundAdvert;
            provider.RequestAdvert();
        }

        /// <summary>
        /// Called by the provider once its advert is on screen.
        /// </summary>
        public void AdvertShowing()
        {
            Logging.Log("AdvertProviderManager: Advert showing");
            m_isAdvertInProgress = true;
        }

        /// <summary>
        /// Called by the provider when its advert has been closed after timeSpent seconds; true if
        /// the advert counts as watched (to the settings' length). A round advert closed early is
        /// shown again if the settings say so.
        /// </summary>
        public bool AdvertWatched(float timeSpent)
        {
            if (!m_isAdvertInProgress)
            {
                Logging.LogWarning("AdvertProviderManager: AdvertWatched: No advert was being shown");
                return false;
            }

            m_isAdvertInProgress = false;

            SettingData settingData = SingletonManager.Get<SettingData>();
            bool watched = timeSpent >= settingData.TemporaryWaitTimeUntilVideoIsWatched;

            TelemetryParams parameters = new TelemetryParams("TimeSpent", timeSpent.ToString(System.Globalization.CultureInfo.InvariantCulture));
            parameters.Add("Watched", watched.ToString());
            parameters.Add("IsRoundAdvert", m_isRoundAdvertInProgress.ToString());
            SingletonManager.Get<TelemetryManager>().LogEvent("AdvertWatched", parameters);

            if (watched)
            {
                AdvertWatchedHandler handler = OnAdvertWatchedSuccessfully;
                if (handler != null)
                {
                    handler(timeSpent);
                }
            }
            else
            {
                AdvertWatchedHandler handler = OnAdvertWatchedFailed;
                if (handler != null)
                {
                    handler(timeSpent);
                }

                if (m_isRoundAdvertInProgress && settingData.InterstitialShowAgainIfNotCompletedWatch && m_currentProvider != null && m_currentProvider.AdProviderEnabled)
                {
                    Logging.Log("AdvertProviderManager: Round advert not watched to the end, showing it again");
                    m_isAdvertInProgress = true;
                    m_currentProvider.RequestAdvert();
                }
            }

            return watched;
        }

        /// <summary>
        /// Called by the provider when it had no advert to show.
        /// </summary>
        public void AdvertCouldNotBeServed()
        {
            Logging.LogWarning("AdvertProviderManager: Advert could not be served");
            m_isAdvertInProgress = false;
            m_lastServeFailureTime = Time.realtimeSinceStartup;

            AdvertCouldNotBeServedHandler handler = OnAdvertCouldNotBeServed;
            if (handler != null)
            {
                handler();
            }
        }

        /// <summary>
        /// Called by a provider that failed (it has disabled itself); an advert it was showing
        /// ends as not served.
        /// </summary>
        public void ErrorOccurred(string errorDescription)
        {
            Logging.LogError("AdvertProviderManager: " + errorDescription);
            SingletonManager.Get<TelemetryManager>().LogError("AdvertProviderManager", errorDescription);

            if (m_isAdvertInProgress && (m_currentProvider == null || !m_currentProvider.AdProviderEnabled))
            {
                AdvertCouldNotBeServed();
            }
        }

        /// <summary>
        /// Null when no provider is set up and enabled.
        /// </summary>
        private BaseAdvertProvider GetEnabledProvider()
        {
            foreach (BaseAdvertProvider provider in AllProviders<BaseAdvertProvider>())
            {
                if (provider.AdProviderInitialised && provider.AdProviderEnabled)
                {
                    return provider;
                }
            }
            return null;
        }
    }
}
