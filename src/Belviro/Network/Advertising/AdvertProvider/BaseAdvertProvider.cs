using Belviro.Core;
using Belviro.Network.Analytics;
using RsDebugMenu;
using System.Diagnostics;
using System.Globalization;
using CoreBehaviour.SharedDllSourceCode.CoreBehaviour;
using HSecrets;

namespace Belviro.Network.Advertising.AdvertProvider
{
    /// <summary>
    /// Base class for all Advert providers to extend
    /// </summary>
    public abstract class BaseAdvertProvider : ProviderBase
    {
        /// <summary>
        /// Is the provider enabled and active.
        /// </summary>
        public bool AdProviderEnabled { get; set; }

        /// <summary>
        /// Is the provider initialised. This lets us know if the Setup method has been called.
        /// </summary>
        public bool AdProviderInitialised { get; set; }

        private bool m_showingAd;
        private int m_requests;
        private int m_unsuccessfulRequests;
        private int m_numberOfAdvertsWatched;
        private int m_totalAdvertImpressions;
        private float m_totalAdvertTimeWatched;
        private int m_successfulRequests;
        private Stopwatch m_advertClock = new Stopwatch();

        /// <summary>
        /// The percentage of requests which resulted in success
        /// </summary>
        protected float FillRate
        {
            get
            {
                // The request and failure counters are updated separately, so this guard stops a
                // negative fill rate.
                if (m_unsuccessfulRequests > m_requests)
                {
                    return 0.0f;
                }
                else if (m_requests > 0 && m_unsuccessfulRequests == 0)
                {
                    // A request with no recorded failures reports as fully filled.
                    return 100.0f;
                }
                else if (m_requests == 0 || m_unsuccessfulRequests == 0)
                {
                    // Reached only when no requests have been made, which reports as 0.
                    return 0.0f;
                }
                else
                {
                    // Success here is requests minus failures, not m_successfulRequests. Example:
                    // 10 requests with 3 failures gives 7 successes and a fill rate of 70.
                    int successfulRequests = m_requests - m_unsuccessfulRequests;
                    if (successfulRequests == 0) return 0.0f;
                    return (1.0f / m_requests) * successfulRequests * 100.0f;
                }
            }
        }

        /// <summary>
        /// Provides the credentials and IDs (AppID, Space IDs, tokens, etc) required to integrate with the advert SDK
        /// </summary>
        protected AdvertProviderData m_providerCredentialsData;

        /// <summary>
        /// Setup is called on setup of the provider.
        /// </summary>
        public abstract void Setup();

        /// <summary>
        /// Initialise with the waiting flags.
        /// </summary>
        /// <param name="waitingFor">Waiting flags.</param>
        public override void Initialise(SingletonBehaviour.WaitingFor waitingFor)
        {
            base.Initialise(waitingFor);
            // Both flags are cleared first, so a provider with no matching configuration stays
            // uninitialised and disabled.
            AdProviderInitialised = false;
            AdProviderEnabled = false;

            SettingData configData = Belviro.Core.SingletonManager.Get<SettingData>();
            string providerName = ProviderName;

            // Providers are set up only when the enabled list is non-empty and the config has an
            // entry keyed by this provider's name.
            if (!string.IsNullOrEmpty(configData.AdvertisingProvidersEnabled))
            {
                if (configData.AdvertisingAPIData.ContainsKey(providerName))
                {
                    // The credentials are stored before Setup runs, so Setup can read them.
                    m_providerCredentialsData = configData.AdvertisingAPIData[providerName];
                    AdProviderInitialised = true;
                    Setup();
                }
            }
        }

        /// <summary>
        /// Abstract method, called when a session is started for the game.
        /// </summary>
        protected abstract void OnSessionStarted();

        /// <summary>
        /// Starts showing a fullscreen advert through the provider is the show flag has been set
        /// </summary>
        protected abstract void ShowAdvert();

        /// <summary>
        /// Checks to see if the game is waiting for an Advert
        /// </summary>
        protected bool IsWaitingForAd
        {
            get
            {
                // Waiting while some requests have neither shown nor failed yet.
                return m_requests > m_successfulRequests + m_unsuccessfulRequests;
            }
        }

        /// <summary>
        /// Explicit request for an advert
        /// </summary>
        public virtual void RequestAdvert()
        {
            // This count feeds FillRate and the telemetry, so overrides should call the base
            // method.
            m_requests++;
        }

        /// <summary>
        /// Resets the initialised and showing state (does not cancel existing fullscreen adverts, only to be used when provider is not initialised.)
        /// </summary>
        public virtual void HardReset()
        {
            // Telemetry counters are left untouched; only the state flags are cleared.
            AdProviderInitialised = false;
            m_showingAd = false;
        }

        /// <summary>
        /// Build telemetry data collected by the provider
        /// </summary>
        /// <param name="parameters">Dictionary of details</param>
        public void BuildTelemetryData(TelemetryParams parameters)
        {
            parameters.Add("CurrentProvider", ProviderName);
            // Invariant culture keeps number formats the same on every device locale.
            parameters.Add(ProviderName + "_AdvertRequestNumber", m_requests.ToString(CultureInfo.InvariantCulture));

            // The ad space id is sent only when credentials were loaded and the id is non-empty.
            if (m_providerCredentialsData != null)
            {
                if (!string.IsNullOrEmpty(m_providerCredentialsData.AdSpaceID))
                {
                    parameters.Add(ProviderName + "_IDSpace", m_providerCredentialsData.AdSpaceID.ToString(CultureInfo.InvariantCulture));
                }
            }

            parameters.Add(ProviderName + "_CurrentFillRate", FillRate.ToString(CultureInfo.InvariantCulture));
            parameters.Add(ProviderName + "_NumberOfAdvertsWatched", m_numberOfAdvertsWatched.ToString(CultureInfo.InvariantCulture));
            parameters.Add(ProviderName + "_TotalAdvertImpressions", m_totalAdvertImpressions.ToString(CultureInfo.InvariantCulture));
            // This is a float of seconds, so its decimal separator relies on the invariant
            // culture.
            parameters.Add(ProviderName + "_TotalAdvertWatchTime", m_totalAdvertTimeWatched.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Prints an RS inspector menu
        /// </summary>
        public void PrintDebugMenu()
        {
            Helpers.Space();
            Helpers.Header("Advertising Telemetry - " + ProviderName);

            Helpers.ShowProperty("Enabled", AdProviderEnabled.ToString() + " / Initialised: " + AdProviderInitialised.ToString());
            Helpers.ShowProperty("Request Count", m_requests.ToString());
            Helpers.ShowProperty("Unsuccessful Requests", m_unsuccessfulRequests.ToString());
            Helpers.ShowProperty("Successful Requests", m_successfulRequests.ToString());
            Helpers.ShowProperty("Total impressions", m_totalAdvertImpressions.ToString());
            Helpers.ShowProperty("FillRate", FillRate + " %");

            Helpers.Space();

            Helpers.Header("Advert Watches/Times (per session)");
            Helpers.ShowProperty("Total advert time", m_totalAdvertTimeWatched + " seconds");
            Helpers.ShowProperty("Adverts watched", m_numberOfAdvertsWatched.ToString());
        }

        /// <summary>
        /// Logs out a session login error
        /// </summary>
        /// <param name="error">Error code</param>
        protected virtual void SessionLoginError(int error)
        {
            string errorDesc = "BaseAdvertProvider: Could not sign in to provider '" + ProviderName + "' with error " + error;

            Logging.LogError(errorDesc);
            // The provider is disabled before the manager is told, so any manager reaction sees it
            // as off.
            AdProviderEnabled = false;
            SingletonManager.Get<AdvertProviderManager>().ErrorOccurred(errorDesc);
        }

        #region Events

        /// <summary>
        /// Called when the provider could not serve an advert.
        /// </summary>
        protected void OnAdvertCouldNotBeServed()
        {
            SingletonManager.Get<AdvertProviderManager>().AdvertCouldNotBeServed();
            // Failures raise the failure count that FillRate subtracts from the request count.
            m_unsuccessfulRequests++;
        }

        /// <summary>
        /// Called before the advert begins to show. Can be useful to run the provider on "about to show" telemetry
        /// </summary>
        protected void OnAdvertAboutToShow()
        {
        }

        /// <summary>
        /// Called when the provider confirmed that it is about to show an advert
        /// </summary>
        protected void OnAdvertShowing()
        {
            SingletonManager.Get<AdvertProviderManager>().AdvertShowing();

            Logging.Log("BaseAdvertProvider:Showing advert through " + ProviderName + ", starting clock...");
            // Reset before Start means the elapsed time covers only this advert, not earlier ones.
            m_advertClock.Reset();
            m_advertClock.Start();
            m_totalAdvertImpressions++;
            // A request counts as successful once an advert shows, not when it is watched.
            m_successfulRequests++;
            // This flag tells AdvertWatched and the resume handler that an advert is on screen.
            m_showingAd= true;
        }

        /// <summary>
        /// Called when the user returns to the application after showing an advert (aswell as on AdvertClosed being called by the ad provider if available)
        /// </summary>
        protected void AdvertWatched()
        {
            // Both the close callback and the resume handler can get here, and this guard counts
            // each advert once.
            if (!m_showingAd)
            {
                return;
            }

            m_advertClock.Stop();
            // Milliseconds become seconds, for example 15250 ms gives 15.25 seconds.
            float timeSpent = (float)(m_advertClock.ElapsedMilliseconds / 1000f);
            Logging.Log("BaseAdvertProvider: Watched an advert through " + ProviderName + " for " + timeSpent + " seconds");

            AdvertProviderManager manager = SingletonManager.Get<AdvertProviderManager>();
            // Watch time and count grow only when the manager accepts the watch.
            if (manager != null && manager.AdvertWatched(timeSpent))
            {
                m_totalAdvertTimeWatched += timeSpent;
                m_numberOfAdvertsWatched++;
            }

            // The flag is cleared whether or not the manager accepted the watch, so a later resume
            // won't count it again.
            m_showingAd = false;
        }

        /// <summary>
        /// This is called on pause, as applications on Android by default are unpaused when showing a fullscreen advert over the top of it.
        /// Only plugins which do not manually call AdvertWatched can rely on this method.
        /// </summary>
        /// <param name="pausing"></param>
        private void OnApplicationPause(bool pausing)
        {
            // Only resuming counts. Pausing while an advert shows is ignored.
            if (!pausing && m_showingAd)
            {
                this.AdvertWatched();
            }
        }

        #endregion
    }
}
