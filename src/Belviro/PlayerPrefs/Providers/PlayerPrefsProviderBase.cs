using System;
using System.Collections.Generic;
using System.Globalization;

namespace Belviro.PlayerPrefs.Providers
{
    /// <summary>
    /// Base of the providers that keep the player prefs for the PlayerPrefsManager, with the API of
    /// the engine's PlayerPrefs. This base keeps them in the device's player prefs (the "real"
    /// player prefs); a subclass can keep them elsewhere as well (in the cloud) and calls down to
    /// this for the device's copy. The device's player prefs cannot list their keys, so the keys
    /// written through a provider, and when they were last changed, are kept in the player prefs
    /// too.
    /// </summary>
    public abstract class PlayerPrefsProviderBase : ProviderBase
    {
        private const string PlayerPrefsKey_Keys = "PlayerPrefsProvider_Keys";
        private const string PlayerPrefsKey_LastModified = "PlayerPrefsProvider_LastModified";

        private List<string> m_realPlayerPrefsKeys;

        /// <summary>
        /// The keys written through a provider that the device's player prefs hold.
        /// </summary>
        protected IEnumerable<string> RealPlayerPrefsKeys
        {
            get { return new List<string>(GetRealPlayerPrefsKeys()); }
        }

        /// <summary>
        /// When the device's player prefs were last changed through a provider (UTC);
        /// DateTime.MinValue if never.
        /// </summary>
        protected DateTime RealPlayerPrefsLastModified
        {
            get
            {
                if (!UnityEngine.PlayerPrefs.HasKey(PlayerPrefsKey_LastModified))
                {
                    return DateTime.MinValue;
                }

                DateTime lastModified;
                if (DateTime.TryParse(UnityEngine.PlayerPrefs.GetString(PlayerPrefsKey_LastModified), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out lastModified))
                {
                    return lastModified;
                }
                return DateTime.MinValue;
            }
        }

        public override void Initialise(SingletonBehaviour.WaitingFor waitingFor)
        {
            base.Initialise(waitingFor);

            Load();
        }

        /// <summary>
        /// Gets the player prefs ready; the device's copy needs nothing, so this is ready at once.
        /// A subclass that loads from elsewhere sets IsReady itself.
        /// </summary>
        public virtual void Load()
        {
            IsReady = true;
        }

        /// <summary>
        /// Writes the device's player prefs to storage.
        /// </summary>
        public virtual void Save()
        {
            UnityEngine.PlayerPrefs.Save();
        }

        /// <summary>
        /// Deletes every key written through a provider from the device's player prefs.
        /// </summary>
        public virtual void DeleteAll()
        {
            List<string> keys = GetRealPlayerPrefsKeys();
            foreach (string key in keys)
            {
                UnityEngine.PlayerPrefs.DeleteKey(key);
            }
            keys.Clear();
            SaveRealPlayerPrefsKeys();
            MarkRealPlayerPrefsModified();
        }

        public virtual bool HasKey(string key)
        {
            return UnityEngine.PlayerPrefs.HasKey(key);
        }

        /// <summary>
        /// A value set with SetInt reads as its digits, so that a copy of every key (the cloud's)
        /// keeps it.
        /// </summary>
        public virtual string GetString(string key)
        {
            string stringValue = UnityEngine.PlayerPrefs.GetString(key, null);
            if (stringValue == null && UnityEngine.PlayerPrefs.HasKey(key))
            {
                return UnityEngine.PlayerPrefs.GetInt(key).ToString(CultureInfo.InvariantCulture);
            }
            return stringValue ?? string.Empty;
        }

        public virtual void SetString(string key, string stringValue)
        {
            UnityEngine.PlayerPrefs.SetString(key, stringValue);
            RememberRealPlayerPrefsKey(key);
            MarkRealPlayerPrefsModified();
        }

        public virtual int GetInt(string key)
        {
            return UnityEngine.PlayerPrefs.GetInt(key);
        }

        public virtual void SetInt(string key, int intValue)
        {
            UnityEngine.PlayerPrefs.SetInt(key, intValue);
            RememberRealPlayerPrefsKey(key);
            MarkRealPlayerPrefsModified();
        }

        private List<string> GetRealPlayerPrefsKeys()
        {
            if (m_realPlayerPrefsKeys == null)
            {
                if (UnityEngine.PlayerPrefs.HasKey(PlayerPrefsKey_Keys))
                {
                    try
                    {
                        m_realPlayerPrefsKeys = JSONSerialiserAlternative.Parse<List<string>>(UnityEngine.PlayerPrefs.GetString(PlayerPrefsKey_Keys));
                    }
                    catch (Exception ex)
                    {
                        Logging.LogError("PlayerPrefsProviderBase: The list of keys does not read: " + ex.Message);
                    }
                }
                if (m_realPlayerPrefsKeys == null)
                {
                    m_realPlayerPrefsKeys = new List<string>();
                }
            }
            return m_realPlayerPrefsKeys;
        }

        private void RememberRealPlayerPrefsKey(string key)
        {
            List<string> keys = GetRealPlayerPrefsKeys();
            if (!keys.Contains(key))
            {
                keys.Add(key);
                SaveRealPlayerPrefsKeys();
            }
        }

        private void SaveRealPlayerPrefsKeys()
        {
            UnityEngine.PlayerPrefs.SetString(PlayerPrefsKey_Keys, JSONSerialiserAlternative.AsString(GetRealPlayerPrefsKeys()));
        }

        private void MarkRealPlayerPrefsModified()
        {
            UnityEngine.PlayerPrefs.SetString(PlayerPrefsKey_LastModified, DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));
        }
    }
}
