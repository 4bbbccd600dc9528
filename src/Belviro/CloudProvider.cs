/*
 * Holds one blob of game data of type T and decides where it comes from: the network, the last
 * saved copy in PlayerPrefs, or an encrypted text asset shipped with the game. Initialise builds
 * the ciphers from the subclass's Key and picks a default. It prefers the PlayerPrefs copy when
 * the subclass validates it, then the decrypted asset, then an empty T. DownloadBlobDataCoroutine
 * runs the subclass's DownloadBlobDataWorker on a background thread, polls its finished event once
 * per frame until a timeout, then either adopts the results or restores the default.
 * SaveDownloadedDataToPlayerPrefs stores the current blob for the next Initialise, which must
 * already have run so the ciphers exist.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Threading;
using CoreBehaviour.SharedDllSourceCode.CoreBehaviour;
using Belviro.Data;
using Belviro.Network.Analytics;
using UnityEngine;

namespace Belviro
{
    public abstract class CloudProvider<T> : ProviderBase
      where T : class, new()
    {
        // int: A version number of what this provider expects the data format to follow
        // Increment this number when GameData format changes.
        private const int Version = 7;

        /// <summary>
        /// These keys are shared by LoadDataFromPlayerPrefs and SaveDownloadedDataToPlayerPrefs.
        /// Renaming one makes data already stored under it invisible to the next load.
        /// </summary>
        private const string PlayerPrefsKey_LastModified = "CloudProvider_LastModified";
        private const string PlayerPrefsKey_Version = "CloudProvider_Version";
        private const string PlayerPrefsKey_Data = "CloudProvider_Data";
        private const string PlayerPrefsKey_Filename = "CloudProvider_Filename";
        private const string PlayerPrefsKey_Cohort = "CloudProvider_Cohort";

        /// <summary>
        /// This name is reported as the filename of the bundled default data until a PlayerPrefs
        /// copy or a download supplies another.
        /// </summary>
        [SerializeField]
        private string m_filename;

        [SerializeField]
        private string m_containerName;

        /// <summary>
        /// The asset text is decrypted with m_dataCypher, which uses the full Key, not the safe
        /// cipher used for PlayerPrefs.
        /// </summary>
        [SerializeField]
        private TextAsset m_defaultData;

        /// <summary>
        /// How long to wait in seconds before giving up for a response
        /// </summary>
        private float m_waitTimeInSeconds = 10.0f;

        /// <summary>
        /// This is set only when saving, and is written to PlayerPrefs as an invariant-culture
        /// string.
        /// </summary>
        private DateTime m_lastModified = DateTime.MinValue;
        /// <summary>
        /// m_blobData is the data in use. m_blobDefaultData is the fallback chosen once in
        /// Initialise and restored by UseDefaultData.
        /// </summary>
        private T m_blobData;
        private T m_blobDefaultData;

        private bool m_downloadSucceeded;
        private string m_downloadedFilename = string.Empty;                                 // Actual downloaded filename
        /// <summary>
        /// The m_playerPrefs* fields are filled by LoadDataFromPlayerPrefs. They are copied into
        /// the m_default* fields only when the stored blob passes IsDataVersionValid, and the
        /// m_default* fields are what UseDefaultData restores.
        /// </summary>
        private string m_playerPrefsDownloadedFilename = string.Empty;
        private string m_defaultDownloadedFilename = string.Empty;
        private int? m_cohort;
        private int? m_playerPrefsCohort;
        private int? m_defaultCohort;

        /// <summary>
        /// Initialise overwrites this starting value with whichever source it actually chose.
        /// </summary>
        private GameDataSource m_defaultGameDataSource = GameDataSource.Default;
        private GameDataSource m_gameDataSource = GameDataSource.Default;

        /// <summary>
        /// Both ciphers are null until Initialise runs. m_safeDataCypher uses a key derived by
        /// GetSafeKey and must decrypt whatever SaveDownloadedDataToPlayerPrefs encrypted.
        /// </summary>
        private DataCypher m_dataCypher;
        private DataCypher m_safeDataCypher;

        /// <summary>
        /// The lock guards the property accessors only. Initialise and UseDefaultData write the
        /// fields directly.
        /// </summary>
        private object m_lock = new object();

        /// <summary>
        /// Starting with an empty T means BlobData is not null even before Initialise.
        /// </summary>
        protected CloudProvider()
        {
            // Make no assumptions for now. Will be set after networking.
            m_gameDataSource = GameDataSource.None;

            // Set to empty object
            m_blobData = new T();
        }

        public T BlobData
        {
            get
            {
                lock (m_lock)
                {
                    return m_blobData;
                }
            }

            // Assigning null records the default source while the blob itself stays null. The
            // coroutine does exactly this when it clears state. A non-null value marks the data as
            // coming from the cloud.
            protected set
            {
                lock (m_lock)
                {
                    m_blobData = value;

                    if (m_blobData == null )
                    {
                        m_gameDataSource = m_defaultGameDataSource;
                    } else
                    {
                        m_gameDataSource = GameDataSource.Cloud;
                    }
                }
            }
        }

        protected string Filename
        {
            get
            {
                lock (m_lock)
                {
                    return m_filename;
                }
            }
            private set
            {
                lock(m_lock)
                {
                    m_filename = value;
                }
            }
        }

        protected string ContainerName
        {
            get
            {
                return m_containerName;
            }
        }

        public bool DownloadSucceeded
        {
            get
            {
                lock (m_lock)
                {
                    return m_downloadSucceeded;
                }
            }
            private set
            {
                lock(m_lock)
                {
                    m_downloadSucceeded = value;
                }
            }
        }

        /// <summary>
        /// Actual filename returned by server
        /// Returns empty string if unknown.
        /// </summary>
        public string DownloadedFilename
        {
            get
            {
                lock (m_lock)
                {
                    return m_downloadedFilename;
                }
            }
            protected set
            {
                lock(m_lock)
                {
                    m_downloadedFilename = value;
                }
            }
        }

        // If unknown, null
        public int? ABTestCohort
        {
            get
            {
                lock (m_lock)
                {
                    return m_cohort;
                }
            }
            protected set
            {
                lock(m_lock)
                {
                    m_cohort = value;
                }
            }
        }

        public virtual string GameDataDescription
        {
            get
            {
                return m_gameDataSource.ToString();
            }
        }

        protected bool HasDefaultData
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Loading order is: read PlayerPrefs, decrypt the asset, then let valid PlayerPrefs data
        /// replace the asset data. Any exception outside the inner PlayerPrefs try drops to an
        /// empty T with source None.
        /// </summary>
        public override void Initialise( SingletonBehaviour.WaitingFor waitingFor )
        {
            base.Initialise(waitingFor);

            try
            {
                // XOR key
                byte[] inputKey = Key;
                // The safe key is derived from the same input key, so both ciphers change if Key
                // changes.
                byte[] safeKey = DataCypher.GetSafeKey(inputKey);

                m_dataCypher = new DataCypher(true, inputKey);
                m_safeDataCypher = new DataCypher(true, safeKey);

                m_defaultDownloadedFilename = m_filename;

                T playerPrefsData = (T)null;

                // Try to fetch from player prefs
                try
                {
                    // Parse errors in stored data are treated the same as having no stored data.
                    playerPrefsData = LoadDataFromPlayerPrefs();
                }
                catch (Exception e)
                {
                    Logging.LogError("CloudProvider: Failed to parse PlayerPrefs data : " + e.ToString());
                    playerPrefsData = null;
                }


                // Try fetch from default data

                if (m_defaultData == null || string.IsNullOrEmpty(m_defaultData.text))
                {
                    Logging.LogError("CloudProvider: Default Data not set up. Creating empty object!");
                    m_defaultGameDataSource = GameDataSource.None;
                    m_blobDefaultData = new T();
                }
                else
                {
                    DownloadedFilename = m_filename;

                    // An empty decryption result counts as failure. It gives an empty T rather
                    // than an exception.
                    string decryptedJSON = m_dataCypher.Decrypt(m_defaultData.text);
                    if (string.IsNullOrEmpty(decryptedJSON))
                    {
                        Logging.LogError("CloudProvider: Failed to decrypt default data");
                        m_defaultGameDataSource = GameDataSource.None;
                        m_blobDefaultData = new T();
                    }
                    else
                    {
                        m_defaultGameDataSource = GameDataSource.Default;
                        m_blobDefaultData = JSONSerialiserAlternative.Parse<T>(decryptedJSON);
                    }

                    Logging.LogWarning("CloudProvider: Loaded default data from asset");
                }

                // Prefer the PlayerPrefs data over the asset data if it is valid
                bool checkPlayerPrefsTimestamp = false;
                // The timestamp check is disabled here. PlayerPrefs data wins only when it is
                // non-null and the subclass accepts it, and then its stored filename and cohort
                // replace the default ones.
                if (playerPrefsData != null && IsDataVersionValid(playerPrefsData, checkPlayerPrefsTimestamp, "PlayerPrefs"))
                {
                    Logging.LogWarning("CloudProvider: Loaded default data from PlayerPrefs");
                    m_defaultGameDataSource = GameDataSource.PlayerPrefs;
                    m_defaultDownloadedFilename = m_playerPrefsDownloadedFilename;
                    m_defaultCohort = m_playerPrefsCohort;
                    m_blobDefaultData = playerPrefsData;
                }
                else
                {
                    Logging.LogWarning("CloudProvider: PlayerPrefs data is invalid. Keeping default data.");
                }
            }
            catch (Exception e)
            {
                // Reaching this catch means the asset failed to parse or the ciphers could not be
                // built, so the default becomes an empty T.
                Logging.LogError("CloudProvider: Failed to parse default data : " + e.ToString());
                m_defaultGameDataSource = GameDataSource.None;
                m_blobDefaultData = new T();
            }

            // This adopts the chosen default as the current data, as UseDefaultData does, but
            // without its error log.
            m_gameDataSource = m_defaultGameDataSource;
            m_blobData = m_blobDefaultData;
            m_cohort = m_defaultCohort;
            m_downloadedFilename = m_defaultDownloadedFilename;
        }

        /// <summary>
        /// Adds the default and current sources to telemetry. A missing default cohort is sent as
        /// an empty string and a present one in invariant culture, so 3 becomes "3".
        /// </summary>
        public virtual void AddDefaultVersionInfo(TelemetryParams parameters)
        {
            parameters.Add("DefaultGameDataSource", m_defaultGameDataSource.ToString());
            parameters.Add("GameDataSource", m_gameDataSource.ToString());

            if (m_defaultCohort.HasValue)
            {
                parameters.Add("DefaultCohort", m_defaultCohort.Value.ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                parameters.Add("DefaultCohort", string.Empty);
            }

            parameters.Add("DefaultDownloadedFilename", m_defaultDownloadedFilename);
        }

        public IEnumerator DownloadBlobDataCoroutine()
        {
            // Current state is cleared first, so a failed or skipped download never leaves an
            // earlier download's values in place.
            DownloadSucceeded = false;
            BlobData = null;
            DownloadedFilename = string.Empty;
            ABTestCohort = null;

            if (SetupNetworking.IsNetworkReady)
            {
                // To use LitJson, the Thread.yield() and the GC.SuppressFinalize() crashes, so call it via a waiting event

                // Pass and wait for this data to be downloaded onto separate thread
                var gameDataDownloadParameter = new GameDataDownloadParameter
                {
                    DownloadSucceeded = false,
                    ABTestCohort = null,
                    BlobData = null,
                    DownloadedFilename = string.Empty
                };

                // The worker writes only into the parameter object. Provider fields are updated
                // afterwards on the coroutine's side.
                Thread downloadBlobThread = new Thread(DownloadBlobThread);
                downloadBlobThread.Start(gameDataDownloadParameter);

                // The timeout is measured with Time.time, which is scaled game time sampled once
                // per frame. With the 10-second limit, the loop breaks on the first frame where
                // more than 10 seconds have elapsed.
                float startedToWait = Time.time;

                // You may be asking yourself, why is WaitOne(0) parameter here?
                // It just means to wait whatever time yields within the Coroutine frame
                while (!gameDataDownloadParameter.FinishedEvent.WaitOne(0))
                {
                    yield return null;

                    float waitedForSeconds = Time.time - startedToWait;
                    if (waitedForSeconds > m_waitTimeInSeconds)
                    {
                        Logging.LogError("CloudProvider: Timed out waiting to download GameData");
                        break;
                    }
                }

                // After a timeout the flag holds whatever the worker has set so far. While it is
                // still false, the defaults are restored.
                DownloadSucceeded = gameDataDownloadParameter.DownloadSucceeded;
                if (DownloadSucceeded)
                {
                    // The parameter stores an object, so the worker must put a T or null there for
                    // this cast to succeed.
                    BlobData = (T)gameDataDownloadParameter.BlobData;
                    DownloadedFilename = gameDataDownloadParameter.DownloadedFilename;
                    ABTestCohort = gameDataDownloadParameter.ABTestCohort;
                }
                else
                {
                    UseDefaultData();
                }

                Logging.Log("CloudProvider: ServerGameData downloaded is ready.");
            }
            else
            {
                Logging.LogWarning("CloudProvider:Skipping blob data from cloud since networking is disabled");
                UseDefaultData();
            }
        }

        /// <summary>
        /// Downloads the server game data with timeout
        /// </summary>
        private void DownloadBlobThread(object parameter)
        {
            // This runs on the background thread. Exceptions are logged and leave
            // DownloadSucceeded false, and the finally block always signals the event so the
            // coroutine stops waiting.
            GameDataDownloadParameter gameDataDownloadParameter = (GameDataDownloadParameter)parameter;

            try
            {
                gameDataDownloadParameter.DownloadSucceeded = DownloadBlobDataWorker(gameDataDownloadParameter);
            }
            catch (Exception e)
            {
                Logging.LogError("CloudProvider: DownloadBlobDataWorker: Failed: " + e.ToString());
            }
            finally
            {
                gameDataDownloadParameter.FinishedEvent.Set();
            }
        }

        /// <summary>
        /// Subclasses fetch the data here, off the main thread, filling the parameter's BlobData,
        /// DownloadedFilename and ABTestCohort and returning true on success.
        /// </summary>
        protected abstract bool DownloadBlobDataWorker(GameDataDownloadParameter gameDataDownloadParameter);

        /// <summary>
        /// Tries to load the last downloaded GameData from PlayerPrefs.
        /// If unable to find or parse it, null is returned.
        /// </summary>
        private T LoadDataFromPlayerPrefs()
        {
            // Checks run in order: the version key, the matching Version, filename and cohort,
            // then the encrypted data. Any failure returns null.
            if (! UnityEngine.PlayerPrefs.HasKey(PlayerPrefsKey_Version))
            {
                Logging.LogWarning("CloudProvider: Failed to find key CloudProvider_Version");
                return null;
            }

            int playerPrefsDataVersion = UnityEngine.PlayerPrefs.GetInt(PlayerPrefsKey_Version);
            // A stored version of 6 against the current 7, for example, rejects the stored data
            // before anything else is read.
            if (playerPrefsDataVersion != CloudProvider<T>.Version)
            {
                Logging.LogWarning("CloudProvider: PlayerPrefs data version not what was expected ("
                    + playerPrefsDataVersion + " != " + CloudProvider<T>.Version + ")");
                return null;
            }

            // The filename and cohort are read before the data is checked, so they may be set even
            // when null is returned. Initialise uses them only if the data is accepted.
            if (UnityEngine.PlayerPrefs.HasKey(PlayerPrefsKey_Filename))
            {
                m_playerPrefsDownloadedFilename = UnityEngine.PlayerPrefs.GetString(PlayerPrefsKey_Filename);
            } else
            {
                m_playerPrefsDownloadedFilename = string.Empty;
            }

            if ( UnityEngine.PlayerPrefs.HasKey(PlayerPrefsKey_Cohort))
            {
                m_playerPrefsCohort = UnityEngine.PlayerPrefs.GetInt(PlayerPrefsKey_Cohort);
            } else
            {
                m_playerPrefsCohort = null;
            }

            // Load
            {
                if (!UnityEngine.PlayerPrefs.HasKey(PlayerPrefsKey_Data))
                {
                    Logging.LogError("CloudProvider: Failed to find key CloudProvider_Data");
                    return null;
                }

                string encryptedData = UnityEngine.PlayerPrefs.GetString(PlayerPrefsKey_Data);
                if (string.IsNullOrEmpty(encryptedData))
                {
                    Logging.LogError("CloudProvider: Value for key CloudProvider_Data was invalid");
                    return null;
                }

                // This uses the safe cipher, which matches what SaveDownloadedDataToPlayerPrefs
                // uses.
                string decryptedData = m_safeDataCypher.Decrypt(encryptedData);
                if (string.IsNullOrEmpty(decryptedData))
                {
                    Logging.LogError("CloudProvider: Value for key CloudProvider_Data failed to decrypt");
                    return null;
                }

                T data = JSONSerialiserAlternative.Parse<T>(decryptedData);
                return data;
            }
        }

        /// <summary>
        /// The last successfully downloaded data should be saved to player prefs
        /// Used for the next attempt to load data.
        /// Do not save to Default Data
        /// </summary>
        public void SaveDownloadedDataToPlayerPrefs()
        {
            // Saves the current blob, version, filename and cohort so the next Initialise can
            // prefer them over the bundled asset.
            m_lastModified = DateTime.UtcNow;
            UnityEngine.PlayerPrefs.SetString(PlayerPrefsKey_LastModified, m_lastModified.ToString(CultureInfo.InvariantCulture));
            UnityEngine.PlayerPrefs.SetInt(PlayerPrefsKey_Version, CloudProvider<T>.Version);

            // A null cohort deletes the key, so the next load reads null rather than a stale
            // cohort. The filename below is handled the same way when empty.
            if (ABTestCohort.HasValue)
            {
                UnityEngine.PlayerPrefs.SetInt(PlayerPrefsKey_Cohort, ABTestCohort.Value);
            }
            else if ( UnityEngine.PlayerPrefs.HasKey(PlayerPrefsKey_Cohort))
            {
                UnityEngine.PlayerPrefs.DeleteKey(PlayerPrefsKey_Cohort);
            }

            if (!string.IsNullOrEmpty(DownloadedFilename))
            {
                UnityEngine.PlayerPrefs.SetString(PlayerPrefsKey_Filename, DownloadedFilename);
            }
            else if (UnityEngine.PlayerPrefs.HasKey(PlayerPrefsKey_Filename))
            {
                UnityEngine.PlayerPrefs.DeleteKey(PlayerPrefsKey_Filename);
            }
            
            // Save as encrypted JSON
            string rawJSON = string.Empty;
            // A null blob is saved as an empty string, which LoadDataFromPlayerPrefs later rejects
            // as invalid.
            if (BlobData != null)
            {
                rawJSON = JSONSerialiserAlternative.AsString(BlobData);
            }

            const bool isCryptEnabled = true;
            string encryptedJSON = string.Empty;
            if (!string.IsNullOrEmpty(rawJSON))
            {
                encryptedJSON = m_safeDataCypher.Encrypt(rawJSON, isCryptEnabled);
            }

            UnityEngine.PlayerPrefs.SetString(PlayerPrefsKey_Data, encryptedJSON);
            // This flushes PlayerPrefs to storage immediately.
            UnityEngine.PlayerPrefs.Save();
        }

        /// <summary>
        /// Subclasses decide whether data is usable. Initialise passes false for checkTimestamp and
        /// "PlayerPrefs" as the context.
        /// </summary>
        protected abstract bool IsDataVersionValid(T data, bool checkTimestamp, string context);

        /// <summary>
        /// This writes fields directly, bypassing the BlobData setter, so the recorded source is
        /// the default source rather than Cloud.
        /// </summary>
        protected void UseDefaultData()
        {
            Logging.LogError("CloudProvider: Using default data.");
            m_gameDataSource = m_defaultGameDataSource;
            m_blobData = m_blobDefaultData;
            m_cohort = m_defaultCohort;
            m_downloadedFilename = m_defaultDownloadedFilename;
        }

        protected T GetDefaultData()
        {
            return m_blobDefaultData;
        }

        protected abstract byte[] Key
        {
            get;
        }

        /// <summary>
        /// Returns null for empty input or on any parse exception, logging the exception.
        /// </summary>
        protected T ParseData(string data)
        {
            try
            {
                if (string.IsNullOrEmpty(data))
                {
                    return null;
                }

                return JSONSerialiserAlternative.Parse<T>(data);
            }
            catch (Exception e)
            {
                Logging.LogError("CloudProvider: Failed to parse data : " + e.ToString());
                return null;
            }
        }
    }
}
