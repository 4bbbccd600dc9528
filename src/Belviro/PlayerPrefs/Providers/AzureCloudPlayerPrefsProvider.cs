/*
 * Keeps an in-memory copy of player preferences as a key-to-string dictionary on top of the base
 * provider's local store, and syncs that copy with a remote save-game service. Load starts a
 * coroutine that waits for several singletons and settings, downloads on a worker thread while
 * polling a ManualResetEvent each frame, then reconciles cloud and local by last-modified time.
 * Reads check the dictionary first and fall back to the base store; writes go to both and stamp
 * the dictionary's LastModified. Save raises a flag that a once-per-second polling coroutine turns
 * into a throttled upload on another worker thread. m_lock guards the dictionary and the ID fields
 * that the main thread and the worker threads share.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using SystemConvert = System.Convert;

using UnityEngine;

using SystemApplication = UnityEngine.Application;

using HSecrets;
using Belviro.Core;
using Belviro.Localisation;
using Belviro.Network;
using Belviro.Network.Analytics;
using Belviro.Network.Security;
using Belviro.PlayerPrefs.Providers.Data;
using Belviro.Social.Facebook;
using Belviro.Social.GameCenter;
using Belviro.Social.GameCircle;
using Belviro.Social.GooglePlay;
using Belviro.Social.Twitter;

namespace Belviro.PlayerPrefs.Providers
{
    /// <summary>
    /// Provider whose overrides send each call to the downloaded CloudData when it exists and
    /// always pass the call on to the base provider, so the local store stays a full fallback
    /// before and after a download.
    /// </summary>
    public class AzureCloudPlayerPrefsProvider : PlayerPrefsProviderBase
    {
        /// <summary>
        /// Single monitor shared by the main-thread overrides, the locked properties and the worker
        /// threads; it guards m_data's dictionary, serialisation during upload, the social and user
        /// IDs and the save flag.
        /// </summary>
        private object m_lock = new object();

        /// <summary>
        /// Starts true and is cleared at the end of LoadCoroutine; LoadAndThenSaveCoroutine reads
        /// it so a Save during a running load does not start a second load.
        /// </summary>
        private bool m_isLoading = true;

        /// <summary>
        /// Serialized Unity field picking the server for both the get and put requests; left at
        /// None, GetServerDetails decides what comes back, and a null result makes both requests
        /// fail early.
        /// </summary>
        [SerializeField] private Servers m_server = Servers.None;

        /// <summary>
        /// Null until a load ends in a download, a newly built store or the offline fallback; every
        /// override treats null as not loaded yet and uses only the base provider.
        /// </summary>
        private CloudData m_data;

        /// <summary>
        /// Set by Save and LoadAndThenSaveCoroutine, cleared by PollSaveCoroutine just before it
        /// starts an upload.
        /// </summary>
        private bool m_shouldSave;

        /// <summary>
        /// Keeps a single PollSaveCoroutine running even when LoadCoroutine runs again through
        /// LoadAndThenSaveCoroutine.
        /// </summary>
        private bool m_savePollingStarted;

        /// <summary>
        /// UTC time of the last upload that got a response; CreateNewData resets it to MinValue.
        /// </summary>
        private DateTime m_lastUploaded = DateTime.MinValue;

        /// <summary>
        /// UTC time of the last successful download; CreateNewData resets it to MinValue.
        /// </summary>
        private DateTime m_lastDownloaded = DateTime.MinValue;

        /// <summary>
        /// Linked social account IDs, refreshed by SetCurrentlyLinkedSocialIds before the download
        /// and before each upload; each is empty when its manager is missing or not initialised.
        /// </summary>
        private string m_facebookId = string.Empty;
        private string m_googlePlusId = string.Empty;
        private string m_twitterId = string.Empty;
        private string m_gameCenterId = string.Empty;
        private string m_gameCircleId = string.Empty;
        /// <summary>
        /// Server-assigned user ID, Guid.Empty until a download response sets it; an upload
        /// response with a different non-empty ID replaces it.
        /// </summary>
        private Guid m_userId = Guid.Empty;
        /// <summary>
        /// Profile, resolution, version, platform and system info are captured on the main thread
        /// in Load and LoadCoroutine and afterwards only read, including by worker threads building
        /// request content.
        /// </summary>
        private ProfileFriendlyName m_currentFriendlyProfileName;
        private ProfileType m_currentProfileType;
        private Resolution m_currentResolution;
        private string m_gameVersion;
        private string m_devicePlatform;
        private string m_sysInfo;

        /// <summary>
        /// False until WaitForGameDataAndGetTimeoutSettings copies the setting; it gates the
        /// download, the reload in LoadAndThenSaveCoroutine and the start of save polling.
        /// </summary>
        private bool m_isCloudSaveEnabled;

        /// <summary>
        /// Time.time when the last upload began; starting at 0, no upload can start until Time.time
        /// reaches the wait interval, e.g. at Time.time 12 with a 30 second interval, 12 - 0 &lt;
        /// 30 and the poll skips.
        /// </summary>
        private float m_lastSyncInSeconds;
        /// <summary>
        /// Minimum seconds of game time between upload starts; WaitForGameDataAndGetTimeoutSettings
        /// replaces it with the setting when that is positive.
        /// </summary>
        private float m_waitIntervalBetweenSyncInSeconds = 30f;

        #region Nested types

        /// <summary>
        /// Hand-off object between a coroutine and its worker thread: the thread writes Succeeded
        /// and CloudData, then sets FinishedEvent in a finally block; the coroutine reads the
        /// results only after WaitOne(0) reports the event set.
        /// </summary>
        private class CloudThreadParameter
        {
            private bool m_succeeded;
            private CloudData m_cloudData;
            /// <summary>
            /// Created unsignalled, so the polling loop keeps yielding until the worker calls Set.
            /// </summary>
            private ManualResetEvent m_event = new ManualResetEvent(false);

            public bool Succeeded
            {
                get { return m_succeeded; }
                set { m_succeeded = value; }
            }

            public ManualResetEvent FinishedEvent
            {
                get { return m_event; }
                set { m_event = value; }
            }

            public CloudData CloudData
            {
                get { return m_cloudData; }
                set { m_cloudData = value; }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Locked because both the upload worker and CreateNewData on the main thread write it.
        /// </summary>
        private DateTime LastUploaded
        {
            get
            {
                lock (m_lock)
                {
                    return m_lastUploaded;
                }
            }

            set
            {
                lock (m_lock)
                {
                    m_lastUploaded = value;
                }
            }
        }

        /// <summary>
        /// The getter takes m_lock; it is written by the download worker and by CreateNewData.
        /// </summary>
        private DateTime LastDownloaded
        {
            get
            {
                lock (m_lock)
                {
                    return m_lastDownloaded;
                }
            }

            set { m_lastDownloaded = value; }
        }

        private string DevicePlatform
        {
            get { return m_devicePlatform; }
        }

        private Resolution CurrentResolution
        {
            get { return m_currentResolution; }
        }

        private ProfileType CurrentProfileType
        {
            get { return m_currentProfileType; }
        }

        private ProfileFriendlyName CurrentProfileFriendlyName
        {
            get { return m_currentFriendlyProfileName; }
        }

        private string SysInfo
        {
            get { return m_sysInfo; }
        }

        private string GameVersion
        {
            get { return m_gameVersion; }
        }

        /// <summary>
        /// Social ID properties take m_lock because the main thread writes them and worker threads
        /// read them into request content.
        /// </summary>
        private string FacebookId
        {
            get
            {
                lock (m_lock)
                {
                    return m_facebookId;
                }
            }

            set
            {
                lock (m_lock)
                {
                    m_facebookId = value;
                }
            }
        }

        private string TwitterId
        {
            get
            {
                lock (m_lock)
                {
                    return m_twitterId;
                }
            }

            set
            {
                lock (m_lock)
                {
                    m_twitterId = value;
                }
            }
        }

        private string GooglePlusId
        {
            get
            {
                lock (m_lock)
                {
                    return m_googlePlusId;
                }
            }

            set
            {
                lock (m_lock)
                {
                    m_googlePlusId = value;
                }
            }
        }

        private string GameCenterId
        {
            get
            {
                lock (m_lock)
                {
                    return m_gameCenterId;
                }
            }

            set
            {
                lock (m_lock)
                {
                    m_gameCenterId = value;
                }
            }
        }

        private string GameCircleId
        {
            get
            {
                lock (m_lock)
                {
                    return m_gameCircleId;
                }
            }

            set
            {
                lock (m_lock)
                {
                    m_gameCircleId = value;
                }
            }
        }

        /// <summary>
        /// Written by the download worker from each response and by the upload worker when the
        /// server reports a different ID.
        /// </summary>
        private Guid UserId
        {
            get
            {
                lock (m_lock)
                {
                    return m_userId;
                }
            }

            set
            {
                lock (m_lock)
                {
                    m_userId = value;
                }
            }
        }

        #endregion

        #region Overriden Properties

        /// <summary>
        /// Fixed name reported to the base provider.
        /// </summary>
        protected override String ProviderName
        {
            get { return "AzureCloudPlayerPrefsProvider"; }
        }

        /// <summary>
        /// Locked wrapper over m_shouldSave for the polling coroutine and LoadAndThenSaveCoroutine;
        /// Save writes the field directly inside its own lock.
        /// </summary>
        private bool ShouldSave
        {
            get
            {
                lock (m_lock)
                {
                    return m_shouldSave;
                }
            }

            set
            {
                lock (m_lock)
                {
                    m_shouldSave = value;
                }
            }
        }

        #endregion

        #region MonoBehaviour methods

        /// <summary>
        /// Load PlayerPrefs from the cloud (if available)
        /// </summary>
        public override void Load()
        {
            // indicate that we are loading (so any requests should be done synchronously)
            m_isLoading = true;

            // get system information
            m_sysInfo = NetworkHelper.GetSysInfo();

            // cache of platform is it is used a lot during upload/download
            m_devicePlatform = SystemApplication.platform.ToString();

            // start asynchronous download pipeline
            StartCoroutine(LoadCoroutine());
        }

        #endregion

        #region Overriden methods

        /// <summary>
        /// Before any data exists, a load is started and the save flag is raised when it ends;
        /// otherwise the flag is raised at once. In both cases base.Save runs for the local store
        /// straight away.
        /// </summary>
        public override void Save()
        {
            lock (m_lock)
            {
                // do we yet have the download done?
                if (m_data == null)
                {
                    // try to load the data from the cloud now
                    StartCoroutine(LoadAndThenSaveCoroutine());
                }
                else
                {
                    // indicate we wish to save
                    m_shouldSave = true;
                }
            }

            base.Save();
        }

        /// <summary>
        /// Clearing the dictionary and stamping LastModified makes the empty store the newest
        /// change, so a later upload carries the empty store and a later reconcile favours it.
        /// </summary>
        public override void DeleteAll()
        {
            lock (m_lock)
            {
                // do we yet have the download done?
                if (m_data != null)
                {
                    // remove everything from the data store
                    m_data.DataStore.Clear();

                    // update the last modified timestamp
                    UpdateLastModifiedTimestamp();
                }
            }

            base.DeleteAll();
        }

        /// <summary>
        /// True if the cloud dictionary holds the key; otherwise the base answer decides, so a key
        /// present only locally still reports true.
        /// </summary>
        public override bool HasKey(string key)
        {
            lock (m_lock)
            {
                // do we yet have the download done?
                if (m_data != null && m_data.DataStore.ContainsKey(key))
                {
                    return true;
                }
            }

            return base.HasKey(key);
        }

        /// <summary>
        /// A cloud value wins over the local one for the same key; a key missing from the
        /// dictionary, or any key before loading, comes from the base provider.
        /// </summary>
        public override string GetString(string key)
        {
            lock (m_lock)
            {
                // do we yet have the download done?
                if (m_data != null)
                {
                    if (m_data.DataStore.ContainsKey(key))
                    {
                        return m_data.DataStore[key];
                    }
                }
            }

            return base.GetString(key);
        }

        /// <summary>
        /// Writes go to both stores, so the local copy stays current even if no upload ever
        /// succeeds; before loading only the base provider receives the value.
        /// </summary>
        public override void SetString(string key, string stringValue)
        {
            lock (m_lock)
            {
                // do we yet have the download done?
                if (m_data != null)
                {
                    // add to the current store
                    if (m_data.DataStore.ContainsKey(key))
                    {
                        m_data.DataStore[key] = stringValue;
                    }
                    else
                    {
                        m_data.DataStore.Add(key, stringValue);
                    }

                    // update the last modified timestamp
                    UpdateLastModifiedTimestamp();
                }
            }

            base.SetString(key, stringValue);
        }

        /// <summary>
        /// Values are stored as strings, so they are parsed with the invariant culture: "42"
        /// returns 42, while "4.2", "" or "abc" fail and fall through to base.GetInt.
        /// </summary>
        public override int GetInt(string key)
        {
            lock (m_lock)
            {
                // do we yet have the download done?
                if (m_data != null)
                {
                    if (m_data.DataStore.ContainsKey(key))
                    {
                        string data = m_data.DataStore[key];
                        int val;
                        if (!string.IsNullOrEmpty(data) &&
                            int.TryParse(data, NumberStyles.Integer, CultureInfo.InvariantCulture, out val))
                        {
                            return val;
                        }
                    }
                }
            }

            return base.GetInt(key);
        }

        /// <summary>
        /// Formatting with the invariant culture keeps the stored text the same on every device
        /// culture, e.g. -5 becomes "-5", which GetInt parses back.
        /// </summary>
        public override void SetInt(string key, int intValue)
        {
            lock (m_lock)
            {
                // do we yet have the download done?
                if (m_data != null)
                {
                    string data = intValue.ToString(CultureInfo.InvariantCulture);

                    // add to the current store
                    if (m_data.DataStore.ContainsKey(key))
                    {
                        m_data.DataStore[key] = data;
                    }
                    else
                    {
                        m_data.DataStore.Add(key, data);
                    }

                    // update the last modified timestamp
                    UpdateLastModifiedTimestamp();
                }
            }

            base.SetInt(key, intValue);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Waits one second and then for SettingData, copies the sync interval only when it is
        /// above zero (0 or negative keeps the 30 second default), and copies the cloud save
        /// switch.
        /// </summary>
        private IEnumerator WaitForGameDataAndGetTimeoutSettings()
        {
            yield return new WaitForSeconds(1f);
            while (!SingletonManager.IsReady<SettingData>())
            {
                yield return null;
            }

            var settingData = SingletonManager.Get<SettingData>();

            // obtain the current cloudSave settings
            if (settingData.SaveWaitIntervalBetweenSyncInSeconds > 0f)
            {
                m_waitIntervalBetweenSyncInSeconds = settingData.SaveWaitIntervalBetweenSyncInSeconds;
            }
            Logging.Log("AzureCloudPlayerPrefsProvider: m_waitIntervalBetweenSyncInSeconds = " +
                             m_waitIntervalBetweenSyncInSeconds);
            m_isCloudSaveEnabled = settingData.IsCloudSaveEnabled;
            Logging.Log("AzureCloudPlayerPrefsProvider: m_isCloudSaveEnabled = " + m_isCloudSaveEnabled);
        }

        /// <summary>
        /// Waits for each dependency in turn, recording it with WaitingFor, then caches settings
        /// and social IDs and downloads if the network is ready and cloud save is on. A download
        /// with data is reconciled, one with no save builds a store from local prefs, a failure
        /// leaves m_data as it was, and offline runs build a store only if none exists.
        /// </summary>
        private IEnumerator LoadCoroutine()
        {
            m_isLoading = true;

            WaitingFor.SetIsWaitingFor<SetupNetworking>();
            while (!SingletonManager.IsReady<SetupNetworking>())
            {
                yield return null;
            }

            WaitingFor.SetIsWaitingFor<LocalisationBehaviour>();
            while (!SingletonManager.IsReady<LocalisationBehaviour>())
            {
                yield return null;
            }

            WaitingFor.SetIsWaitingFor<ApplicationSettingsBehaviour>();
            while (!SingletonManager.IsReady<ApplicationSettingsBehaviour>())
            {
                yield return null;
            }

            WaitingFor.SetIsWaitingFor<FacebookManager>();
            while (!SingletonManager.IsReady<FacebookManager>())
            {
                yield return null;
            }

            WaitingFor.SetIsWaitingFor<GameCenterManager>();
            while (!SingletonManager.IsReady<GameCenterManager>())
            {
                yield return null;
            }

            WaitingFor.SetIsWaitingFor<GooglePlayManager>();
            while (!SingletonManager.IsReady<GooglePlayManager>())
            {
                yield return null;
            }

            WaitingFor.SetIsWaitingFor<AmazonGameCircleManager>();
            while (!SingletonManager.IsReady<AmazonGameCircleManager>())
            {
                yield return null;
            }

            WaitingFor.SetIsWaitingFor<SettingData>();
            // Yielding on the nested coroutine waits for it to finish, so m_isCloudSaveEnabled and
            // the interval are set before the network check below reads them.
            yield return StartCoroutine(WaitForGameDataAndGetTimeoutSettings());

            WaitingFor.SetIsWaitingFor<AzureCloudPlayerPrefsProvider>();

            // Captured here on the main thread so the download request built on the worker thread
            // carries current IDs.
            SetCurrentlyLinkedSocialIds();

            // Settings copied into fields here are later read by the worker threads through the
            // private getters.
            var applicationSettingsBehaviour = SingletonManager.Get<ApplicationSettingsBehaviour>();

            m_currentFriendlyProfileName = applicationSettingsBehaviour.ApplicationSettings.friendlyProfileName;
            m_currentProfileType = applicationSettingsBehaviour.ApplicationSettings.profileType;
            m_currentResolution = applicationSettingsBehaviour.ApplicationSettings.resolution;
            m_gameVersion = applicationSettingsBehaviour.ApplicationSettings.bundleVersion;
            // Preload server details so that the parallelised download doesn't have to wait for it
            SetupNetworking.GetServerDetails(Servers.Impala);

            // Stays true except when reconcile refuses the cloud data; then IsReady is never set
            // and save polling does not start.
            bool shouldSetIsReady = true;

            // networking enabled?
            if (SetupNetworking.IsNetworkReady && m_isCloudSaveEnabled)
            {
                // A fresh hand-off object per download, so a previous run's event or results
                // cannot leak into this one.
                CloudThreadParameter cloudThreadParameter = new CloudThreadParameter();

                // try to download the data
                cloudThreadParameter.Succeeded = false;
                // Seeded with the current data; LoadPlayerPrefsFromAzure overwrites CloudData on
                // each path that reports success.
                cloudThreadParameter.CloudData = m_data;

                // The network request runs off the main thread; the loop below yields a frame at a
                // time, polling with a zero timeout so the game keeps running.
                Thread workerThread = new Thread(DownloadThread);
                workerThread.Start(cloudThreadParameter);

                // poll for the thread to be finished
                while (!cloudThreadParameter.FinishedEvent.WaitOne(0))
                {
                    yield return null;
                }

                // was the download successful?
                if (cloudThreadParameter.Succeeded)
                {
                    // replace our lost in space PlayerPrefs data with the NEWLY downloaded version
                    if (cloudThreadParameter.CloudData == null)
                    {
                        // reset the data since there is no cloud version to downoad and make-up a new one instead
                        m_data = CreateNewData(true);
                    }
                    else
                    {
                        // reset the data to be the latest downloaded cloud version
                        m_data = cloudThreadParameter.CloudData;

                        // attempt to reconcile the recently downloaded cloud version with the existing local version
                        if (!ReconcileCloudAndLocal())
                        {
                            shouldSetIsReady = false;
                        }
                    }
                }
                else
                {
                    // m_data keeps its earlier value, which may be null; then the overrides stay
                    // on the base provider and a later Save starts another load through
                    // LoadAndThenSaveCoroutine.
                    Logging.LogError("AzureCloudPlayerPrefsProvider: LoadCoroutine: Failed to download");
                }
            }
            else
            {
                Logging.LogWarning(
                    "AzureCloudPlayerPrefsProvider: Download: Skipping PlayerPrefs from cloud since networking is disabled (and using local PlayerPrefs as default data)");

                // do we need to create some local data
                if (m_data == null)
                {
                    // Offline or with cloud save off, the in-memory store is built from the local
                    // prefs so the overrides have data to work with.
                    m_data = CreateNewData(true);
                }
            }

            // Cleared before the ready check so a later Save can start a reload through
            // LoadAndThenSaveCoroutine.
            m_isLoading = false;

            if (shouldSetIsReady)
            {
                // start the PollSaveCoroutine if it had not yet been started before
                if (m_isCloudSaveEnabled && !m_savePollingStarted)
                {
                    // Started once, and only when cloud save is enabled; with it off, the save
                    // flag is raised but never acted upon.
                    StartCoroutine(PollSaveCoroutine());
                    m_savePollingStarted = true;
                }

                // PollSaveCoroutine waits on this flag before it starts checking for saves.
                IsReady = true;
            }
        }

        /// <summary>
        /// Worker-thread entry for downloads: any exception is logged, and the finally block always
        /// signals the event so the polling coroutine can move on.
        /// </summary>
        private void DownloadThread(object parameter)
        {
            CloudThreadParameter cloudThreadParameter = (CloudThreadParameter) parameter;
            try
            {
                cloudThreadParameter.Succeeded = false;
                LoadPlayerPrefsFromAzure(cloudThreadParameter);
            }
            catch (Exception exception)
            {
                Logging.LogError("AzureCloudPlayerPrefsProvider: Download: Failed to download data: " +
                                 exception.ToString());
            }
            finally
            {
                cloudThreadParameter.FinishedEvent.Set();
            }
        }

        /// <summary>
        /// For each of the five social managers, stores its user ID if the manager exists and is
        /// initialised, otherwise an empty string; it calls SingletonManager from the main thread.
        /// </summary>
        private void SetCurrentlyLinkedSocialIds()
        {
            // FB
            var facebookManager = SingletonManager.Get<FacebookManager>();
            if (facebookManager != null && facebookManager.IsInitialised)
            {
                FacebookId = facebookManager.UserId;
            }
            else
            {
                FacebookId = string.Empty;
            }

            // GameCenter
            var gameCenterManager = SingletonManager.Get<GameCenterManager>();
            if (gameCenterManager != null && gameCenterManager.IsInitialised)
            {
                GameCenterId = gameCenterManager.UserId;
            }
            else
            {
                GameCenterId = string.Empty;
            }

            // GooglePlus
            var googlePlayManager = SingletonManager.Get<GooglePlayManager>();
            if (googlePlayManager != null && googlePlayManager.IsInitialised)
            {
                GooglePlusId = googlePlayManager.UserId;
            }
            else
            {
                GooglePlusId = string.Empty;
            }

            // GameCircle
            var amazonGameCircleManager = SingletonManager.Get<AmazonGameCircleManager>();
            if (amazonGameCircleManager != null && amazonGameCircleManager.IsInitialised)
            {
                GameCircleId = amazonGameCircleManager.UserId;
            }
            else
            {
                GameCircleId = string.Empty;
            }

            // Twitter
            var twitterManager = SingletonManager.Get<RSTwitterManager>();
            if (twitterManager != null && twitterManager.IsInitialised)
            {
                TwitterId = twitterManager.UserId;
            }
            else
            {
                TwitterId = string.Empty;
            }
        }

        /// <summary>
        /// After waiting for networking, settings and this provider's readiness, checks once per
        /// second for a pending save, a ready network, data and an elapsed interval; e.g. with a 30
        /// second interval and a last sync at 100, a check at 125 skips and one at 131 uploads.
        /// </summary>
        private IEnumerator PollSaveCoroutine()
        {
            while (!SingletonManager.Get<SetupNetworking>().IsReady)
            {
                yield return null;
            }

            while (!SingletonManager.Get<ApplicationSettingsBehaviour>().IsReady)
            {
                yield return null;
            }

            while (!IsReady)
            {
                yield return null;
            }

            while (true)
            {
                yield return new WaitForSeconds(1f);

                if (!ShouldSave)
                {
                    continue;
                }

                if (!SetupNetworking.IsNetworkReady)
                {
                    continue;
                }

                if (m_data == null)
                {
                    continue;
                }

                float currentTimeInSeconds = Time.time;
                float durationInSeconds = currentTimeInSeconds - m_lastSyncInSeconds;
                if (durationInSeconds < m_waitIntervalBetweenSyncInSeconds)
                {
                    continue;
                }

                // Recorded before the upload starts, so the interval runs from the start of one
                // upload to the start of the next.
                m_lastSyncInSeconds = currentTimeInSeconds;

                // we are handling the data so ok to reset back to FALSE
                ShouldSave = false;

                // update the social information
                SetCurrentlyLinkedSocialIds();

                // ensure the data we are saving has the correct version
                m_data.GameVersionUsedForSave = GameVersion;

                CloudThreadParameter cloudThreadParameter = new CloudThreadParameter();

                // try to upload the data
                cloudThreadParameter.Succeeded = false;

                // Same worker-thread pattern as the download: the coroutine yields each frame
                // until the event is set, then reads Succeeded.
                Thread workerThread = new Thread(UploadThread);
                workerThread.Start(cloudThreadParameter);

                // poll for the thread to be finished
                while (!cloudThreadParameter.FinishedEvent.WaitOne(0))
                {
                    yield return null;
                }

                // was the upload successful?
                if (!cloudThreadParameter.Succeeded)
                {
                    Logging.LogError("AzureCloudPlayerPrefsProvider: PollSaveCoroutine: Failed to save");
                }
            }
        }

        /// <summary>
        /// Worker-thread entry for uploads: serialises m_data to JSON under m_lock, encodes it as
        /// UTF-8 then Base64, and sends it; Succeeded is set only when SavePlayerPrefsToAzure
        /// returns true, and the finally block always signals the event.
        /// </summary>
        private void UploadThread(object parameter)
        {
            CloudThreadParameter cloudThreadParameter = (CloudThreadParameter) parameter;
            try
            {
                // is there any data?
                if (m_data == null)
                {
                    Logging.LogError("AzureCloudPlayerPrefsProvider: Upload: m_data == null");
                    // Returning here leaves Succeeded false, and the finally block still signals
                    // the event.
                    return;
                }

                string dataToUpload;
                UTF8Encoding encoder = new UTF8Encoding();

                string serializedString;
                lock (m_lock)
                {
                    // Serialising under the lock keeps main-thread Set calls from changing the
                    // dictionary while it is being read.
                    serializedString = JSONSerialiserAlternative.AsString(m_data);
                }

                // Base64 over UTF-8, e.g. the text "{}" gives bytes 7B 7D and the string "e30=";
                // the download path reverses this order.
                dataToUpload = SystemConvert.ToBase64String(encoder.GetBytes(serializedString));

                if (!SavePlayerPrefsToAzure(dataToUpload))
                {
                    DebugNotifications.AddNotification("Error: Failed to save to cloud", TimeSpan.FromSeconds(15.0));
                }
                else
                {
                    cloudThreadParameter.Succeeded = true;
                }
            }
            catch (Exception exception)
            {
                Logging.LogError("AzureCloudPlayerPrefsProvider: Upload: Failed to upload data: " +
                                 exception.ToString());
            }
            finally
            {
                cloudThreadParameter.FinishedEvent.Set();
            }
        }

        /// <summary>
        /// Reloads only if no load is running and cloud save is on, waits for it to finish, then
        /// raises the save flag; the poll still skips while m_data is null.
        /// </summary>
        private IEnumerator LoadAndThenSaveCoroutine()
        {
            // wait until it is loaded (only if the loading has not yet started, otherwise we can infinitely loop!)
            if (!m_isLoading && m_isCloudSaveEnabled)
            {
                yield return StartCoroutine(LoadCoroutine());
            }

            ShouldSave = true;
        }

        /// <summary>
        /// Runs on the download worker: builds the get URL and request details, posts device,
        /// profile and social fields, checks that the echoed RequestId matches, then takes inline
        /// Base64 data, a file URL fetched by a second request, or no data as a first-time user.
        /// Any exception ends in failure with CloudData cleared.
        /// </summary>
        private void LoadPlayerPrefsFromAzure(CloudThreadParameter cloudThreadParameter)
        {
            try
            {
                cloudThreadParameter.Succeeded = false;

                // get the server
                StaticRequestDetails serverDetails = SetupNetworking.GetServerDetails(m_server);
                // Without server details there is no URL to build, so the method returns with
                // Succeeded still false.
                if (serverDetails == null)
                {
                    Logging.LogError("AzureCloudPlayerPrefsProvider: LoadPlayerPrefsFromAzure: serverDetails == null");
                    return;
                }

                // build the url
                AzureCloudPlayerPrefsRequestBuilder requestBuilder = new AzureCloudPlayerPrefsRequestBuilder();
                requestBuilder.StaticRequestDetails = serverDetails;
                string urlForGet = requestBuilder.UrlForGet();

                RequestDetails requestDetails = new RequestDetails()
                {
                    ContentType = ContentType.JSON,
                    SendClientCertificate = false,
                    Compress = true,
                    Encrypt = true
                };

                // Certificate checks and the server's SSL protocol are used only for https; plain
                // http skips validation.
                if (serverDetails.Protocol == Protocol.https)
                {
                    requestDetails.ValidateServerCertificate = ValidateServerCertificate.Check;
                    requestDetails.SslProtocol = serverDetails.ServerProtocol;
                }
                else
                {
                    requestDetails.ValidateServerCertificate = ValidateServerCertificate.None;
                }

                // create the request content
                UTF8Encoding encoder = new UTF8Encoding();
                // RequestId is the Base64 of the UTF-8 local time string; the server must echo it
                // back, and a missing or different value marks the response as untrusted.
                AzureGetSaveGameServiceRequestContent requestContent = new AzureGetSaveGameServiceRequestContent()
                {
                    RequestId = SystemConvert.ToBase64String(encoder.GetBytes(DateTime.Now.ToString())),
                    SessionId = TelemetryManager.SessionId,
                    DeviceId = TelemetryManager.DeviceId,
                    ProfileFriendlyName = CurrentProfileFriendlyName,
                    ProfileType = CurrentProfileType,
                    Resolution = CurrentResolution,
                    SysInfo = SysInfo,
                    DevicePlatform = DevicePlatform,
                    FacebookId = FacebookId,
                    TwitterId = TwitterId,
                    GooglePlusId = GooglePlusId,
                    GameCenterId = GameCenterId,
                    GameCircleId = GameCircleId
                };

                // send the request
                cloudThreadParameter.Succeeded = false;
                AzureGetSaveGameServiceRequestResponse requestResponse =
                    RESTfulApi.GetItem<AzureGetSaveGameServiceRequestResponse, AzureGetSaveGameServiceRequestContent>(
                        HttpVerb.POST, urlForGet, requestContent, requestDetails);

                // did we receive any response?
                if (requestResponse == null)
                {
                    Logging.LogError("AzureCloudPlayerPrefsProvider: Download: Did not receive a response from server.");
                    return;
                }

                // do we have a request id at all (check for corruptness in the response)?
                if (string.IsNullOrEmpty(requestResponse.RequestId))
                {
                    Logging.LogError(
                        "AzureCloudPlayerPrefsProvider: Download: Did not receive a RequestId back from server. Not trusting this response.");
                }
                // crosscheck the request id is the the one we required in the response (check for corruptness in the response)?
                else if (String.Compare(requestResponse.RequestId, requestContent.RequestId) != 0)
                {
                    Logging.LogError(
                        "AzureCloudPlayerPrefsProvider: Download: Received a different RequestId back from server than the one we sent. Not trusting this response.");
                }
                // we have data so we can use this
                else if (!string.IsNullOrEmpty(requestResponse.Data))
                {
                    // Inline data path: the Base64 blob is decoded to UTF-8 JSON and parsed into
                    // CloudData, the reverse of UploadThread's encoding.
                    UserId = requestResponse.UserId;

                    // decompress the cloud data into local usable form
                    string dataAsBase64 = requestResponse.Data;

                    string serializedString = encoder.GetString(SystemConvert.FromBase64String(dataAsBase64));

                    cloudThreadParameter.CloudData = JSONSerialiserAlternative.Parse<CloudData>(serializedString);

                    LastDownloaded = DateTime.UtcNow;

                    cloudThreadParameter.Succeeded = true;
                }
                // We do not have data but a link to the data instead so we need to read this away
                else if (!string.IsNullOrEmpty(requestResponse.FileUrl))
                {
                    UserId = requestResponse.UserId;

                    string httpDate = SetupNetworking.ServerTimeFormattedForHttpHeader;

                    // When a Base64 copy of the URL is present it is decoded and compared; a
                    // mismatch is only logged and the download still proceeds.
                    if (!string.IsNullOrEmpty(requestResponse.FileUrlBase64))
                    {
                        // check direct url with decoded url
                        string dataAsBase64 = requestResponse.FileUrlBase64;

                        string decodedUrl = encoder.GetString(SystemConvert.FromBase64String(dataAsBase64));

                        if (String.Compare(decodedUrl, requestResponse.FileUrl) != 0)
                        {
                            Logging.LogError(
                                "AzureCloudPlayerPrefsProvider: Download: Decoded url and original url are different.");
                        }
                    }

                    // Extract host name since needed in header params for Azure strorage conmtainer hold so that Azure can validate the SharedAccesssignature
                    // See https://msdn.microsoft.com/en-us/library/azure/dn140255.aspx#BackToSAS
                    Uri fileUrl = new Uri(requestResponse.FileUrl);

                    Dictionary<string, string> customData = new Dictionary<string, string>()
                    {
                        {"date", httpDate},
                        {"content-type", "application/json"},
                        {"accept-encoding", "gzip"},
                        {"host", fileUrl.Host}
                    };

                    // The second request always checks certificates and uses TLS 1.2, whatever
                    // protocol the first server used.
                    requestDetails = new RequestDetails
                    {
                        Headers = customData,
                        SendClientCertificate = false,
                        ValidateServerCertificate = ValidateServerCertificate.Check,
                        SslProtocol = SslProtocols.Tls12,
                        ContentType = ContentType.JSON,
                        Compress = true, // the file is compressed, but is not indicated by string REST content
                        Encrypt = true
                    };

                    // get the cloud data from the provided url
                    cloudThreadParameter.CloudData = RESTfulApi.GetItem<CloudData>(requestResponse.FileUrl,
                        requestDetails);

                    LastDownloaded = DateTime.UtcNow;

                    cloudThreadParameter.Succeeded = true;
                }
                else if (string.IsNullOrEmpty(requestResponse.Data))
                {
                    // No inline data and no file URL: treated as a user with no cloud save, so
                    // LoadCoroutine builds data from local prefs and a later upload sends it.
                    UserId = requestResponse.UserId;
                    cloudThreadParameter.CloudData = null;

                    cloudThreadParameter.Succeeded =
                        true; // so we will continue the game. Note that later we will need to send the local data back to the server
                }
                else
                {
                    Logging.LogError(
                        "AzureCloudPlayerPrefsProvider: Download: Received invalid data back from server. Not trusting this response.");
                }
            }
            catch (Exception exception)
            {
                Logging.LogError(
                    "AzureCloudPlayerPrefsProvider: Download: caught exception " + exception);

                // Clears any partial result so LoadCoroutine cannot pick up half-parsed data after
                // an exception.
                if (cloudThreadParameter != null)
                {
                    cloudThreadParameter.Succeeded = false;
                    cloudThreadParameter.CloudData = null;
                }
            }
        }

        /// <summary>
        /// Runs on the upload worker and mirrors the download request, adding UserId and the Base64
        /// blob. It returns false when there are no server details, no response or an exception;
        /// any response returns true, with RequestId problems and HasSaved false only logged and
        /// shown as a notification.
        /// </summary>
        private bool SavePlayerPrefsToAzure(string saveGameData)
        {
            try
            {
                Logging.Log("AzureCloudPlayerPrefsProvider: SavePlayerPrefsToAzure: Started");

                // get the server
                StaticRequestDetails serverDetails = SetupNetworking.GetServerDetails(m_server);
                if (serverDetails == null)
                {
                    Logging.LogError("AzureCloudPlayerPrefsProvider: SavePlayerPrefsToAzure: serverDetails == null");
                    return false;
                }

                // build the url
                AzureCloudPlayerPrefsRequestBuilder requestBuilder = new AzureCloudPlayerPrefsRequestBuilder();
                requestBuilder.StaticRequestDetails = serverDetails;
                string urlForPut = requestBuilder.UrlForPut();

                RequestDetails requestDetails = new RequestDetails
                {
                    ContentType = ContentType.JSON,
                    SendClientCertificate = false,
                    Compress = true,
                    Encrypt = true
                };

                if (serverDetails.Protocol == Protocol.https)
                {
                    requestDetails.ValidateServerCertificate = ValidateServerCertificate.Check;
                    requestDetails.SslProtocol = serverDetails.ServerProtocol;
                }
                else
                {
                    requestDetails.ValidateServerCertificate = ValidateServerCertificate.None;
                }

                // create the request content
                UTF8Encoding encoder = new UTF8Encoding();
                AzurePutSaveGameServiceRequestContent requestContent = new AzurePutSaveGameServiceRequestContent()
                {
                    RequestId = SystemConvert.ToBase64String(encoder.GetBytes(DateTime.Now.ToString())),
                    SessionId = TelemetryManager.SessionId,
                    DeviceId = TelemetryManager.DeviceId,
                    ProfileFriendlyName = CurrentProfileFriendlyName,
                    ProfileType = CurrentProfileType,
                    Resolution = CurrentResolution,
                    SysInfo = SysInfo,
                    FacebookId = FacebookId,
                    TwitterId = TwitterId,
                    GooglePlusId = GooglePlusId,
                    GameCenterId = GameCenterId,
                    GameCircleId = GameCircleId,
                    UserId = UserId,
                    SaveData = saveGameData
                };

                // send the request
                bool hadRequestIdError = false;
                // Sent as a POST to the put URL; a null result is the only response outcome that
                // returns false.
                AzurePutSaveGameServiceRequestResponse requestResponse =
                    RESTfulApi.GetItem<AzurePutSaveGameServiceRequestResponse, AzurePutSaveGameServiceRequestContent>(
                        HttpVerb.POST, urlForPut, requestContent, requestDetails);
                if (requestResponse == null)
                {
                    Logging.LogError("AzureCloudPlayerPrefsProvider: Upload: Did not receive a response from server.");
                    return false;
                }
                else
                {
                    // do we have a request id at all (check for corruptness in the response)?
                    if (string.IsNullOrEmpty(requestResponse.RequestId))
                    {
                        hadRequestIdError = true;
                        Logging.LogError(
                            "AzureCloudPlayerPrefsProvider: Upload: Did not receive a RequestId back from server. Not trusting this response.");
                    }
                    // crosscheck the request id is the the one we required in the response (check for corruptness in the response)?
                    else if (string.Compare(requestResponse.RequestId, requestContent.RequestId) != 0)
                    {
                        hadRequestIdError = true;
                        Logging.LogError(
                            "AzureCloudPlayerPrefsProvider: Upload: Received a different RequestId back from server than the one we sent. Not trusting this response.");
                    }

                    // Stamped whenever a response arrives, even one whose RequestId failed the
                    // checks.
                    LastUploaded = DateTime.UtcNow;

                    // check the user id is consistent with the cached version
                    if (requestResponse.UserId != Guid.Empty && requestResponse.UserId != UserId)
                    {
                        Logging.Log("AzureCloudPlayerPrefsProvider: Detected UserId has changed (old = " + UserId +
                                         ", new = " + requestResponse.UserId + ")");
                        UserId = requestResponse.UserId;
                    }

                    if (!requestResponse.HasSaved)
                    {
                        Logging.LogWarning(
                            "AzureCloudPlayerPrefsProvider: Detected Save game on server has not correctly saved (userid=" +
                            UserId + ")");
                    }

                    if (requestResponse.SavedAsUserId)
                    {
                        Logging.Log("AzureCloudPlayerPrefsProvider: Detected Save game on server has saved as UserId");
                    }
                    else
                    {
                        Logging.Log("AzureCloudPlayerPrefsProvider: Detected Save game on server has saved as DeviceId");
                    }

                    if (hadRequestIdError)
                    {
                        DebugNotifications.AddNotification("Error: Problem with save to cloud",
                            TimeSpan.FromSeconds(15.0));
                    }
                    else
                    {
                        DebugNotifications.AddNotification("Cloud Save Game updated for user " + UserId,
                            TimeSpan.FromSeconds(15.0));
                    }
                }

                Logging.Log("AzureCloudPlayerPrefsProvider: SavePlayerPrefsToAzure: Finished");
                return true;
            }
            catch (Exception exception)
            {
                Logging.LogError("AzureCloudPlayerPrefsProvider: Upload: caught exception " + exception);
            }

            return false;
        }

        /// <summary>
        /// Builds a store with LastModified at MinValue, meaning never modified, and resets both
        /// transfer times; with copyPlayerPrefs each local key is copied in as a string taken
        /// through base.GetString.
        /// </summary>
        private CloudData CreateNewData(bool copyPlayerPrefs)
        {
            // reset download states since we are creating a new empty blob
            LastDownloaded = DateTime.MinValue;
            LastUploaded = DateTime.MinValue;

            CloudData data = new CloudData()
            {
                LastModified = DateTime.MinValue, // NOT UtcNow!!!
                GameVersionUsedForSave = GameVersion,
                DataStore = new Dictionary<string, string>()
            };

            // optionally copy the existing local PlayerPrefs
            if (copyPlayerPrefs)
            {
                foreach (string key in RealPlayerPrefsKeys)
                {
                    data.DataStore.Add(key, base.GetString(key));
                }
            }

            return data;
        }

        /// <summary>
        /// Stamped in UTC on every cloud-side change; ReconcileCloudAndLocal compares this value
        /// with RealPlayerPrefsLastModified.
        /// </summary>
        private void UpdateLastModifiedTimestamp()
        {
            if (m_data != null)
            {
                m_data.LastModified = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Returns false for null data or a save from a newer build (after showing a fatal error);
        /// otherwise copies whichever side is newer over the other, replacing it wholesale, and
        /// returns true.
        /// </summary>
        private bool ReconcileCloudAndLocal()
        {
            if (m_data == null)
            {
                Logging.LogError("AzureCloudPlayerPrefsProvider: ReconcileCloudAndLocal: m_data == null");
                return false;
            }

            lock (m_lock)
            {
                string gameVersion = GameVersion;

                // Running versions starting with "0.00" skip the version check entirely.
                if (gameVersion.StartsWith("0.00"))
                {
                    Logging.Log("AzureCloudPlayerPrefsProvider: Skipping game version check since current game version is " +
                                gameVersion);
                }
                else
                {
                    // sanity check - 1.06 used for saves prior to 1.1 since "old" data was missing field
                    string currentGameVersionUsedForSave = "1.06";
                    // A save without a stored version is treated as "1.06".
                    if (!string.IsNullOrEmpty(m_data.GameVersionUsedForSave))
                    {
                        currentGameVersionUsedForSave = m_data.GameVersionUsedForSave;
                    }

                    // The save's version is passed first and the running version second; a true
                    // result is handled as a save from a newer build, which blocks loading and
                    // shows a fatal error with delete, support and website buttons.
                    if (GameVersionComparer.IsCurrentVersionNewer(currentGameVersionUsedForSave, gameVersion))
                    {
                        // have the save from the cloud, but its save by a newer game version than is currently being played
                        Logging.LogError(
                            "AzureCloudPlayerPrefsProvider: Detected a fatal error: Cloud save game was saved with a newer game version");
                        string newerVersionMessage =
                            SingletonManager.Get<LocalisationBehaviour>()
                                .GetText("FE_FatalErrorDlg_SaveGameNewerVersionMessage");
                        SingletonManager.Get<TelemetryManager>().LogError("AzureCloudPlayerPrefsProvider",
                            "SaveGameVersionNewer");
                        ShowFatalError.ShowNow(
                            new FatalErrorParameters
                            {
                                LocalisedErrorMessage = newerVersionMessage,
                                ShowDeleteSaveGameButton = true,
                                ShowSupportButton = true,
                                ShowWebsiteButton = true
                            });
                        return false;
                    }
                }

                bool useAzure = false;
                // A cloud store still at MinValue never wins, so local data is kept and copied
                // into the cloud store.
                if (m_data.LastModified != DateTime.MinValue)
                {
                    // compute the minute delta between the 2 date times
                    TimeSpan timeDiff = m_data.LastModified - RealPlayerPrefsLastModified;
                    // Cloud wins only when it is over one minute newer: cloud 12:05 against local
                    // 12:03 gives 2.0 and uses the cloud; cloud 12:03:30 against local 12:03 gives
                    // 0.5 and keeps local.
                    float totalMinutes = (float) timeDiff.TotalMinutes;
                    if (totalMinutes > 1.0f)
                    {
                        useAzure = true;
                        Logging.LogWarning("AzureCloudPlayerPrefsProvider: totalMinutes > 1.0f (" +
                                             totalMinutes + ")");
                    }

                    // If local prefs have never been modified, the cloud copy is used whatever the
                    // minute difference.
                    if (RealPlayerPrefsLastModified == DateTime.MinValue)
                    {
                        useAzure = true;
                        Logging.LogWarning(
                            "AzureCloudPlayerPrefsProvider: RealPlayerPrefsLastModified == DateTime.MinValue");
                    }
                }
                else
                {
                    Logging.LogWarning("AzureCloudPlayerPrefsProvider: m_data.LastModified == DateTime.MinValue");
                }

                // overwrite local PlayerPrefs or cloud PlayerPrefs with the latest (and NOT delete everything first!)
                if (useAzure)
                {
                    Logging.Log(
                        "AzureCloudPlayerPrefsProvider: ReconcileCloudAndLocal : cloud is newer - overwriting local");

                    // delete the existing local data rather than "back-mixing" the cloud data with the local data
                    base.DeleteAll();

                    // Each cloud value is written back with base.SetString, so every local value
                    // ends up stored as a string.
                    foreach (string key in m_data.DataStore.Keys)
                    {
                        base.SetString(key, m_data.DataStore[key]);
                    }
                }
                else
                {
                    Logging.Log(
                        "AzureCloudPlayerPrefsProvider: ReconcileCloudAndLocal : local is newer - overwriting cloud");

                    // delete the existing cloud data rather than "back-mixing" the local data with the cloud data
                    m_data.DataStore.Clear();

                    // The cloud store is rebuilt from every local key and restamped, so the next
                    // upload sends the local data.
                    foreach (string key in RealPlayerPrefsKeys)
                    {
                        m_data.DataStore.Add(key, base.GetString(key));
                    }

                    // update the last modified timestamp
                    UpdateLastModifiedTimestamp();
                }
            }

            return true;
        }

        #endregion
    }
}
