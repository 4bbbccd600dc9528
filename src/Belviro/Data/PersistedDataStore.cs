using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Belviro.Data
{
    /// <summary>
    /// Data of type T kept in the player prefs (through the PlayerPrefsManager, whose provider keeps
    /// the cloud copy in step) under three keys (PersistedDataStoreKeys) named
    /// after the store: the version of the data, when it was last saved (UTC), and the data as
    /// encrypted JSON. The data value starts with a hash of the stored text salted with
    /// DataHashCode, so text changed outside the game is refused on Load.
    /// Data saved at an older version is brought up to date on Load: every updater registered for
    /// a version above the stored one, up to Version, runs in version order on the stored text,
    /// then PostUpgrade, and the result is saved again. Updaters see decrypted JSON through the
    /// Wrap helpers. Older data was encrypted with the store's first key, current data with the
    /// second (see SetKey).
    /// </summary>
    public abstract class PersistedDataStore<T> where T : class, new()
    {
        private const char HashSeparator = ':';

        private readonly string m_key;
        private readonly SortedDictionary<int, Func<string, string>> m_versionUpdaters = new SortedDictionary<int, Func<string, string>>();
        private bool m_haveVersionUpdatersBeenAdded;

        private DataCypher m_oldDataCypher = new DataCypher(true, new byte[0]);
        private DataCypher m_dataCypher = new DataCypher(true, DataCypher.GetSafeKey(new byte[0]));
        private string m_lastCryptoError = string.Empty;

        private T m_data;
        private DateTime m_lastModified = DateTime.MinValue;

        /// <summary>
        /// The key names the store's entries in the player prefs; without one, Name does.
        /// </summary>
        protected PersistedDataStore(string key)
        {
            m_key = key;
        }

        /// <summary>
        /// Null until Load has run.
        /// </summary>
        public T Data
        {
            get { return m_data; }
        }

        /// <summary>
        /// DateTime.MinValue while nothing has been saved.
        /// </summary>
        public DateTime LastModified
        {
            get { return m_lastModified; }
        }

        /// <summary>
        /// The version of the data this store writes.
        /// </summary>
        protected abstract int Version { get; }

        /// <summary>
        /// Salt of the hash stored with the data.
        /// </summary>
        protected abstract string DataHashCode { get; }

        protected abstract string Name { get; }

        /// <summary>
        /// The data of a player with nothing saved yet.
        /// </summary>
        protected virtual T CreateNew()
        {
            return new T();
        }

        /// <summary>
        /// Registers the updaters (AddVersionUpdater); called once, on the first Load.
        /// </summary>
        protected virtual void AddVersionUpdaters()
        {
        }

        /// <summary>
        /// Runs on the stored (encrypted) text after the updaters, and returns the text to keep.
        /// </summary>
        protected virtual string PostUpgrade(string data)
        {
            return data;
        }

        /// <summary>
        /// Reads the data, upgrading it if it was saved at an older version; with nothing saved
        /// the data is CreateNew(). Throws if the stored data cannot be used (changed outside the
        /// game, saved by a newer version, or not decrypting); Data is then left as it was.
        /// </summary>
        public void Load()
        {
            if (!m_haveVersionUpdatersBeenAdded)
            {
                m_haveVersionUpdatersBeenAdded = true;
                AddVersionUpdaters();
            }

            string dataKey = GetPlayerPrefsKey(PersistedDataStoreKeys.Data);
            string storedData = PlayerPrefs.PlayerPrefsManager.HasKey(dataKey) ? PlayerPrefs.PlayerPrefsManager.GetString(dataKey) : string.Empty;
            if (string.IsNullOrEmpty(storedData))
            {
                Logging.Log(Name + ": Nothing saved, starting with new data");
                m_data = CreateNew();
                m_lastModified = DateTime.MinValue;
                return;
            }

            string data = RemoveHash(storedData);

            string versionKey = GetPlayerPrefsKey(PersistedDataStoreKeys.Version);
            int storedVersion = PlayerPrefs.PlayerPrefsManager.HasKey(versionKey) ? PlayerPrefs.PlayerPrefsManager.GetInt(versionKey) : 0;
            if (storedVersion > Version)
            {
                throw new Exception(Name + ": The saved data has version " + storedVersion + ", which is newer than " + Version);
            }

            bool hasUpgraded = false;
            foreach (KeyValuePair<int, Func<string, string>> versionUpdater in m_versionUpdaters)
            {
                if (versionUpdater.Key > storedVersion && versionUpdater.Key <= Version)
                {
                    Logging.Log(Name + ": Upgrading the saved data to version " + versionUpdater.Key);
                    data = versionUpdater.Value(data);
                    hasUpgraded = true;
                }
            }

            if (hasUpgraded)
            {
                data = PostUpgrade(data);
            }

            string json = Decrypt(data);
            if (string.IsNullOrEmpty(json))
            {
                throw new Exception(Name + ": The saved data does not decrypt: " + GetLastCryptoError());
            }

            m_data = JSONSerialiserAlternative.Parse<T>(json);
            m_lastModified = ReadLastModified();

            if (hasUpgraded)
            {
                Save();
            }
        }

        /// <summary>
        /// Writes the data at the current version and stamps it with the time now.
        /// </summary>
        public void Save()
        {
            if (m_data == null)
            {
                Logging.LogError(Name + ": Save: No data loaded, nothing saved");
                return;
            }

            string data = Encrypt(JSONSerialiserAlternative.AsString(m_data));
            if (data == null)
            {
                throw new Exception(Name + ": The data does not encrypt: " + GetLastCryptoError());
            }

            m_lastModified = DateTime.UtcNow;

            PlayerPrefs.PlayerPrefsManager.SetString(GetPlayerPrefsKey(PersistedDataStoreKeys.Data), ComputeHash(data) + HashSeparator + data);
            PlayerPrefs.PlayerPrefsManager.SetInt(GetPlayerPrefsKey(PersistedDataStoreKeys.Version), Version);
            PlayerPrefs.PlayerPrefsManager.SetString(GetPlayerPrefsKey(PersistedDataStoreKeys.LastModified), m_lastModified.ToString("o", CultureInfo.InvariantCulture));
            PlayerPrefs.PlayerPrefsManager.Save();
        }

        /// <summary>
        /// The first key encrypted the data of older versions (see OldWrapEncryption); the second,
        /// normally DataCypher.GetSafeKey of the first, encrypts the current data.
        /// </summary>
        protected void SetKey(byte[] key, byte[] safeKey)
        {
            m_oldDataCypher = new DataCypher(true, key);
            m_dataCypher = new DataCypher(true, safeKey);
        }

        /// <summary>
        /// The updater brings data of the version before this one up to this version.
        /// </summary>
        protected void AddVersionUpdater(int version, Func<string, string> updater)
        {
            m_versionUpdaters.Add(version, updater);
        }

        /// <summary>
        /// An updater for data encrypted the current way: it gets and returns JSON.
        /// </summary>
        protected Func<string, string> WrapEncryption(Func<string, string> updater)
        {
            return (string data) => EncryptOrThrow(m_dataCypher, updater(DecryptOrThrow(m_dataCypher, data)));
        }

        /// <summary>
        /// An updater for data encrypted the older way, which it stays in.
        /// </summary>
        protected Func<string, string> OldWrapEncryption(Func<string, string> updater)
        {
            return (string data) => EncryptOrThrow(m_oldDataCypher, updater(DecryptOrThrow(m_oldDataCypher, data)));
        }

        /// <summary>
        /// The updater that moves data from the older encryption to the current one.
        /// </summary>
        protected Func<string, string> OldToNewWrapEncryption(Func<string, string> updater)
        {
            return (string data) => EncryptOrThrow(m_dataCypher, updater(DecryptOrThrow(m_oldDataCypher, data)));
        }

        /// <summary>
        /// Encrypts the current way; null on failure (see GetLastCryptoError).
        /// </summary>
        protected string Encrypt(string data)
        {
            string encrypted = m_dataCypher.Encrypt(data);
            m_lastCryptoError = m_dataCypher.LastError;
            return encrypted;
        }

        /// <summary>
        /// Decrypts the current way; null on failure (see GetLastCryptoError).
        /// </summary>
        protected string Decrypt(string data)
        {
            string decrypted = m_dataCypher.Decrypt(data);
            m_lastCryptoError = m_dataCypher.LastError;
            return decrypted;
        }

        /// <summary>
        /// Why the last encryption or decryption failed; empty if it did not.
        /// </summary>
        protected string GetLastCryptoError()
        {
            return m_lastCryptoError;
        }

        private string EncryptOrThrow(DataCypher dataCypher, string data)
        {
            string encrypted = dataCypher.Encrypt(data);
            m_lastCryptoError = dataCypher.LastError;
            if (encrypted == null)
            {
                throw new Exception(Name + ": The upgraded data does not encrypt: " + m_lastCryptoError);
            }
            return encrypted;
        }

        private string DecryptOrThrow(DataCypher dataCypher, string data)
        {
            string decrypted = dataCypher.Decrypt(data);
            m_lastCryptoError = dataCypher.LastError;
            if (string.IsNullOrEmpty(decrypted))
            {
                throw new Exception(Name + ": The saved data does not decrypt for upgrading: " + m_lastCryptoError);
            }
            return decrypted;
        }

        private string GetPlayerPrefsKey(PersistedDataStoreKeys key)
        {
            string storeName = string.IsNullOrEmpty(m_key) ? Name : m_key;
            return storeName + "_" + key;
        }

        private string ComputeHash(string data)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                return Convert.ToBase64String(sha256.ComputeHash(Encoding.UTF8.GetBytes(DataHashCode + data)));
            }
        }

        private string RemoveHash(string storedData)
        {
            int separatorIndex = storedData.IndexOf(HashSeparator);
            if (separatorIndex < 0)
            {
                throw new Exception(Name + ": The saved data has no hash");
            }

            string data = storedData.Substring(separatorIndex + 1);
            if (storedData.Substring(0, separatorIndex) != ComputeHash(data))
            {
                throw new Exception(Name + ": The saved data was changed outside the game");
            }
            return data;
        }

        private DateTime ReadLastModified()
        {
            string lastModifiedKey = GetPlayerPrefsKey(PersistedDataStoreKeys.LastModified);
            if (!PlayerPrefs.PlayerPrefsManager.HasKey(lastModifiedKey))
            {
                return DateTime.MinValue;
            }

            string lastModifiedText = PlayerPrefs.PlayerPrefsManager.GetString(lastModifiedKey);
            DateTime lastModified;
            if (DateTime.TryParse(lastModifiedText, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out lastModified))
            {
                return lastModified;
            }
            return DateTime.MinValue;
        }
    }
}
